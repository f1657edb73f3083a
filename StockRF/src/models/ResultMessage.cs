/*
 * Pairs a status flag with a message; the parameterless constructor starts as false with an empty
 * message instead of null.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class ResultMessage
    {
        public virtual bool Status { get; set; }

        public virtual string Message { get; set; }

        public ResultMessage()
        {
            Status = false;
            Message = string.Empty;
        }

        public ResultMessage(bool status, string message)
        {
            Status = status;
            Message = message;
        }
    }
}
