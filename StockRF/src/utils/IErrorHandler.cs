/*
 * Declares one callback that receives an Exception to handle.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.utils
{
    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }
}
