/*
 * Empty class with only a parameterless constructor; it holds no state and has no behaviour.
 */
using Xamarin.Forms;

namespace com.jallarel.dotnet.stockrf.webservices  {
    public class DialogMessage {
        public DialogMessage () {
        }
    }
}
