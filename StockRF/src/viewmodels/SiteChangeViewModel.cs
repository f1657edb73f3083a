/*
 * Handles changing the user's working site. The constructor copies the current user's site code
 * and zone into the displayed current values and creates the validate and cancel commands.
 * Validating a non-empty scan runs on a worker thread while the busy flag is set: it clears the
 * scan, copies the user's site code and zone into the new values and shows a localized success
 * text, or shows a localized error text followed by the exception message. Cancelling pops the
 * current page.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.interfaces;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using Prism.Navigation;
using StockRF.models;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class SiteChangeViewModel : BaseViewModel
    {
        protected string m_Scan;
        public string Scan { get { return m_Scan; }
            set
            {
                SetProperty(ref m_Scan, value);
            }
        }

        protected string m_ErrorMessage;
        public string ErrorMessage { get { return m_ErrorMessage; }
            set
            {
                SetProperty(ref m_ErrorMessage, value);
            }
        }

        public string CurrentUserCode {
            // Read from the current user on every access; no change notification is ever raised
            // for it.
            get { return User.Current.Code; }
        }

        protected string _CurrentSiteCode;
        public string CurrentSiteCode {
            get { return _CurrentSiteCode; }
            set { SetProperty(ref _CurrentSiteCode, value); }
        }

        protected string _CurrentZone;
        public string CurrentZone
        {
            get { return _CurrentZone; }
            set { SetProperty(ref _CurrentZone, value); }
        }

        protected string _NewSiteCode;
        public string NewSiteCode
        {
            get { return _NewSiteCode; }
            set { SetProperty(ref _NewSiteCode, value); }
        }

        protected string _NewZone;
        public string NewZone
        {
            get { return _NewZone; }
            set { SetProperty(ref _NewZone, value); }
        }

        public IAsyncCommand ValidateScan { get; private set; }

        public IAsyncCommand CancelScan { get; private set; }

        public SiteChangeViewModel()
            : base()
        {
            // Assigned to the backing fields directly, so no change notification is raised during
            // construction.
            _CurrentSiteCode = User.Current.Site.Code;
            _CurrentZone = User.Current.Site.Zone;

            ValidateScan = new AsyncCommand(DoValidateScan, CanExecuteCommand, this);
            CancelScan = new AsyncCommand(DoCancelScan);
        }

        protected async Task DoValidateScan()
        {
            IsBusy = true;

            await Task.Run(() =>
            {

                Logger.Info("Changement de site...");

                // Cleared first so an earlier outcome does not stay on screen; a null or empty
                // scan stops here and leaves no message.
                ErrorMessage = string.Empty;
                if (!string.IsNullOrEmpty(m_Scan))
                {
                    try
                    {
                        ErrorMessage = message.ResourceManager.GetString("LoginChangeOk", Config.SelectedLanguage);
                        // The new values are read back from the current user's site, not taken
                        // from the scanned text.
                        NewSiteCode = User.Current.Site.Code;
                        NewZone = User.Current.Site.Zone;
                        Scan = string.Empty;
                        
                    }
                    catch (Exception ex)
                    {
                        // The localized prefix and the exception message are joined with no
                        // separator, so any spacing has to come from the resource text.
                        ErrorMessage = message.ResourceManager.GetString("LoginChangeError", Config.SelectedLanguage) + ex.Message;
                        Logger.Info(ex.Message);
                    }
                }

            });
            IsBusy = false;

        }

        protected async Task DoCancelScan() {
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
