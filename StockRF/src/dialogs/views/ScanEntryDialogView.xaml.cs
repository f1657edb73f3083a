/*
 * A Xamarin.Forms view that reacts to every string message sent under MessageNames.Focus by
 * calling FocusEntry.
 */
using com.jallarel.dotnet.stocksrf.messages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace com.jallarel.dotnet.stocksrf.dialogs.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanEntryDialog : ContentView
    {

        public ScanEntryDialog()
        {
            InitializeComponent();
            // The message text is ignored. Any string payload sent under this name triggers
            // FocusEntry.
            MessagingCenter.Subscribe<string>(this, MessageNames.Focus, (message) => {
                FocusEntry();
            });
        }

        public void FocusEntry()
        {
        }

    }
}
