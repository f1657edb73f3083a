using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Common = com.jallarel.dotnet.stocksrf.translations.Common;
using Menu = com.jallarel.dotnet.stocksrf.translations.Menu;
using Message = com.jallarel.dotnet.stocksrf.translations.message;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// ViewModel to change the site of the current user
    /// </summary>
    public class SiteChangePageViewModel : ViewModelBase
    {
        #region Attributes
        /// <summary>
        /// Site Change Service
        /// </summary>
        protected ISiteChangeService _SiteChangeService;

        /// <summary>
        /// Scan
        /// </summary>
        protected ValidatableObject<string> m_Scan;

        /// <summary>
        /// Current Site Code
        /// </summary>
        protected string _CurrentSiteCode;

        /// <summary>
        /// Current Zone
        /// </summary>
        protected string _CurrentZone;

        /// <summary>
        /// New Site Code
        /// </summary>
        protected string _NewSiteCode;

        /// <summary>
        /// New Zone
        /// </summary>
        protected string _NewZone;
        #endregion

        #region Accessors
        /// <summary>
        /// Scan accessor
        /// </summary>
        public ValidatableObject<string> Scan
        {
            get { return m_Scan; }
            set
            {
                SetProperty(ref m_Scan, value);
            }
        }

        /// <summary>
        /// Current user code
        /// </summary>
        public string CurrentUserCode
        {
            get
            {
                return User.Current.Code;
            }
        }

        /// <summary>
        /// Current Site code accessor
        /// </summary>
        public string CurrentSiteCode
        {
            get { return _CurrentSiteCode; }
            set { SetProperty(ref _CurrentSiteCode, value); }
        }

        /// <summary>
        /// Current Zone accessor
        /// </summary>
        public string CurrentZone
        {
            get { return _CurrentZone; }
            set { SetProperty(ref _CurrentZone, value); }
        }

        /// <summary>
        /// New Site code accessor
        /// </summary>
        public string NewSiteCode
        {
            get { return _NewSiteCode; }
            set { SetProperty(ref _NewSiteCode, value); }
        }

        /// <summary>
        /// New Zone accessor
        /// </summary>
        public string NewZone
        {
            get { return _NewZone; }
            set { SetProperty(ref _NewZone, value); }
        }

        /// <summary>
        /// Validate Action accessor
        /// </summary>
        public virtual ICommand ValidateCommand { get; private set; }

        /// <summary>
        /// End Command accessor
        /// </summary>
        public virtual ICommand EndCommand { get; private set; }

        /// <summary>
        /// Entry Focused Command Accessor
        /// </summary>
        public virtual ICommand EntryFocusedCommand { get; private set; }
        #endregion

        /// <summary>
        /// Site change page view model constructor
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="dialogService"></param>
        public SiteChangePageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base (navigationService, dialogService)
        {
            Title = Menu.ResourceManager.GetString( "SiteChange", Config.SelectedLanguage);
            _SiteChangeService = SiteChangeServiceFactory.New();
            // The current site and zone are captured once, when the page is built. They are not
            // updated after a change, so the page shows the old values beside the new ones.
            _CurrentSiteCode = User.Current.Site.Code;
            _CurrentZone = User.Current.Site.Zone;

            Scan = new ValidatableObject<string>(true);

            // A null or empty scan fails validation. The missingScan alert is then shown and the
            // service is never called.
            IValidationRule<string> rule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(rule);            
            

            // Both commands are enabled only while CanNavigate is true. They are re-evaluated
            // whenever CanNavigate raises a property change notification.
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);
        }

        /// <summary>
        /// Validate Command the page
        /// </summary>
        protected virtual async void DoValidateCommand()
        {
            // This is async void because ICommand handlers cannot return a task. TryToChangeSite
            // catches its own exceptions, so none come from it to this point.
            await ExecuteTask(TryToChangeSite);
        }

        /// <summary>
        /// End this command page
        /// </summary>
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        /// <summary>
        /// Focus has been set to a specific Entry zone
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void DoEntryFocusedCommand(object obj)
        {
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Command to navigate back
        /// </summary>
        /// <returns></returns>
        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Check is scan is valid
        /// </summary>
        /// <returns>true if scan is valid</returns>
        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }

        /// <summary>
        /// Try to change the site
        /// </summary>
        /// <returns>task</returns>
        protected virtual async Task TryToChangeSite()
        {
            try
            {
                if (IsScanValid())
                {
                    await SiteChange();

                    // The new site and zone are read back from User.Current after the service
                    // call. The page therefore shows what the service left on the current user,
                    // not the scanned text. This line is reached only if SiteChange did not throw.
                    NewSiteCode = User.Current.Site.Code;
                    NewZone = User.Current.Site.Zone;
                    // The scan is cleared only after a successful change. After a failure the
                    // scanned value stays in place so it can be retried.
                    Scan.Value = string.Empty;
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), Message.ResourceManager.GetString("missingScan", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended straight after the translated text with no
                // separator. Any spacing or punctuation must come from the translation.
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), Message.ResourceManager.GetString("LocationChangeError", Config.SelectedLanguage) + ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Call the site changer serice
        /// </summary>
        /// <returns></returns>
        protected virtual async Task SiteChange()
        {
            // Runs the synchronous service call off the UI thread so the page stays responsive. An
            // exception thrown inside comes back through the await and reaches the catch in
            // TryToChangeSite.
            await Task.Run( () =>
            {
                _SiteChangeService.SiteChange(Scan.Value, true);
            });
        }
    }
}
