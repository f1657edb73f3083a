/*
 * View model for a scan page where the user enters or scans a transaction value to open an
 * inventory session. The scanned value goes to the inventory session service for verification.
 * Depending on the session's NombreComptage, the view model then navigates straight to the
 * counting page or to the counting choice page. The service instance arrives through navigation
 * parameters under InventorySessionServiceKey and is passed on the same way, so the following
 * pages share the verified session. Any failure shows an alert and resets the scan. The End
 * command navigates back one page.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class InventorySessionScanPageViewModel : ViewModelBase
    {
        #region Fields
        protected ValidatableObject<string> _Scan;
        protected IInventorySessionService _InventorySessionService;
        #endregion

        #region Properties
        public ValidatableObject<string> Scan { get { return _Scan; } set { SetProperty(ref _Scan, value); } }
        #endregion

        #region Commands
        public ICommand OkCommand { get; private set; }
        public ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryUnfocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        #endregion

        public InventorySessionScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // The page title is read once at construction from the current navigation option's
            // Libelle.
            Title = NavigationManager.CurrentOption.Libelle;

            Scan = new ValidatableObject<string>(true);

            // The scan value is invalid while null or empty.
            IValidationRule<string> rule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(rule);

            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand(DoScanEntryCompletedCommand);
            // OK and End can run only while CanNavigate is true, and ObservesCanExecute
            // re-evaluates them whenever CanNavigate raises a change notification.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        #region Commands Method
        /// <summary>
        /// Verifies the scan and chooses the next page from the number of counts. For example,
        /// NombreComptage 0 gives Classique with NumeroComptage 0, and NombreComptage 1 gives
        /// Comptage with NumeroComptage 1; both go to the counting page. A value of 2 or more goes
        /// to the choice page. A negative value takes the Comptage branch, because it is at most 1
        /// but not 0.
        /// </summary>
        protected async Task GetInventorySessionInfosAndNavigateToCountingChoice()
        {
            try
            {
                _InventorySessionService.VerifyInventorySessionFromTransaction(Scan.Value);
                if (_InventorySessionService.InventorySession is not null)
                {
                    if (_InventorySessionService.InventorySession.NombreComptage <= 1)
                    {
                        if (_InventorySessionService.InventorySession.NombreComptage == 0)
                        {
                            _InventorySessionService.InventorySession.TypeInventaire = InventorySession.ListInventoryType.Classique;
                            _InventorySessionService.InventorySession.NumeroComptage = 0;
                        }
                        else
                        {
                            _InventorySessionService.InventorySession.TypeInventaire = InventorySession.ListInventoryType.Comptage;
                            _InventorySessionService.InventorySession.NumeroComptage = 1;
                        }
                        await NavigateToCountingWithParameters();
                    }
                    else
                    {
                        await NavigateToCountingChoiceWithParameters();
                    }
                }
                else
                {
                    // A scan with no matching session is thrown so it reaches the same catch as
                    // service or navigation errors: alert, then reset.
                    throw new Exception(translations.message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage));
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(ex.Message, ErrorMessage, "OK");
                InitializeScan();
            }
        }

        /// <summary>
        /// Clears both the entry and the service's session, so the next scan starts without a stale
        /// session.
        /// </summary>
        protected void InitializeScan()
        {
            Scan.Value = string.Empty;
            _InventorySessionService.InventorySession = null;
        }

        protected async Task NavigateToCountingWithParameters()
        {
            // Stores the back-navigation target on the shared service: one page here, because
            // counting is pushed directly onto this page, and two pages on the choice path, where
            // an extra page sits in between.
            _InventorySessionService.NavigationBackfromCounting = NavigationUris.GoBack1Page;

            NavigationParameters navigationParameters = new();
            // The same service instance is handed on, carrying the session just verified.
            navigationParameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);

            await NavigationService.NavigateAsync(NavigationUris.InventorySessionCountingPage, navigationParameters);
        }

        protected async Task NavigateToCountingChoiceWithParameters()
        {
            _InventorySessionService.NavigationBackfromCounting = NavigationUris.GoBack2Pages;

            NavigationParameters navigationParameters = new();
            navigationParameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);

            await NavigationService.NavigateAsync(NavigationUris.InventorySessionCountingChoicePage, navigationParameters);
        }

        protected async Task NavigateBackToMenu()
        {
            await NavigationService.GoBackAsync();
        }
        #endregion

        /// <summary>
        /// Exceptions are logged and shown rather than rethrown, so a failed initialization leaves
        /// the page open with an alert.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// This method is async void, so its exceptions must be caught here. Returning by back
        /// navigation skips initialization and keeps the current scan and session.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                    return;

                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        #region Execute Methods
        /// <summary>
        /// Runs on the thread pool. The service is replaced only when the parameters carry it,
        /// otherwise the previous instance stays. The scan is then reset.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
                {
                    _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);
                }
                SetPropertiesFromInventorySessionService();
            });
        }

        protected void SetPropertiesFromInventorySessionService()
        {
            InitializeScan();
        }
        #endregion

        /// <summary>
        /// The command parameter must be an Entry; any other object makes the cast throw.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            Entry entry = (Entry)obj;
            entry.Focus();
        }

        protected virtual async void DoScanEntryCompletedCommand()
        {
            await ExecuteTask(async () =>
            {
                await TryToValidateFromUnfocus();
            });
        }

        protected virtual async Task TryToValidateFromUnfocus()
        {
            // A completed entry with an empty value is ignored, so no lookup or alert happens.
            if (!string.IsNullOrEmpty(Scan.Value))
            {
                try
                {
                    // Most errors are already handled inside this call. This catch only sees
                    // failures raised from that method's own error handling.
                    await GetInventorySessionInfosAndNavigateToCountingChoice();
                }
                catch (Exception ex)
                {
                    await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
        }

        /// <summary>
        /// Runs the same lookup as entry completion but without the empty check, so an empty scan
        /// still reaches the service.
        /// </summary>
        protected async void DoOkCommand() => await ExecuteTask(async () =>
        {
            await GetInventorySessionInfosAndNavigateToCountingChoice();
        });

        protected async void DoEndCommand() => await ExecuteTask(async () =>
        {
            await NavigateBackToMenu();
        });
    }
}
