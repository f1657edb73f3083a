/*
 * Pushes a message page modally and returns a task that completes only when that same page is
 * popped, so callers can await the user closing it.
 */
using com.jallarel.dotnet.stocksrf.views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.utils.factories
{
    /// <summary>
    /// Shows a DialogMessagePage modally over the current page; the task ends when it is closed.
    /// </summary>
    public static class DialogMessageFactory
    {
        public enum ButtonType { Ok, YesNo, YesNoCancel }

        public enum LogoType { Information, Warning, Error }

        public static Task ShowError(string pMessage)
        {
            return Show(new DialogMessagePage(pMessage, ButtonType.Ok, LogoType.Error));
        }

        public static Task ShowQuestionYesNo(string pMessage)
        {
            return Show(new DialogMessagePage(pMessage, ButtonType.YesNo, LogoType.Warning));
        }

        private static async Task Show(Page pPage)
        {
            TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();
            EventHandler<ModalPoppedEventArgs> popped = null;
            popped = (sender, e) =>
            {
                // Pops of other modal pages are ignored; the handler unsubscribes itself once its
                // page closes, so the static event keeps no reference to it.
                if (e.Modal == pPage)
                {
                    Application.Current.ModalPopped -= popped;
                    closed.TrySetResult(true);
                }
            };
            // Subscribed before the push so the pop cannot be missed.
            Application.Current.ModalPopped += popped;
            await Application.Current.MainPage.Navigation.PushModalAsync(pPage);
            await closed.Task;
        }
    }
}
