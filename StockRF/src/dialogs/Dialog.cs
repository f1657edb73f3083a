/*
 * Enumerations for dialog icons and the Yes, No or Cancel result a dialog returns.
 */
namespace com.jallarel.dotnet.stocksrf.dialogs
{
    public class Dialog
    {
        public enum Icons
        {
            Information,
            Warning,
            Error
        }

        public enum ResultStatus
        {
            Yes,
            No,
            Cancel
        }
    }
}
