/*
 * Shows a dialog view that moves keyboard focus into its entry fields whenever a Focus message is
 * published through MessagingCenter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.messages;

namespace com.jallarel.dotnet.stocksrf.dialogs.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SampleDialog : ContentView
    {
        public SampleDialog()
        {
            InitializeComponent();
            // Only messages sent with a string sender reach this handler, and their text is
            // ignored.
            MessagingCenter.Subscribe<string>(this,MessageNames.Focus, (string message) =>
            {
                FocusEntry();
            });
        }

        public void FocusEntry()
        {

            ScanEntry.Focus();
            var focus = ScanEntry.IsFocused;
            // Requested last, so TestEntry keeps focus if both requests succeed.
            TestEntry.Focus();
        }
    }
}
