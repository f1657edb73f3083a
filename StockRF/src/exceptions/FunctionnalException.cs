using System;

namespace com.jallarel.dotnet.stocksrf.exceptions
{
    /// <summary>
    /// A business rule refused the operation; the message is meant for the user.
    /// </summary>
    public class FunctionnalException : Exception
    {
        public FunctionnalException(string message) : base(message)
        {
        }
    }
}
