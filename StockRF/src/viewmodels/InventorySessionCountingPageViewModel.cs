/*
 * Drives the counting step of an inventory session: a scanned code, or a request for a proposal,
 * is turned into a transaction, and the page then opens the detail page or shows an alert. When
 * the double-scan service manages a code, the page first opens the double-scan page and stops.
 * Back navigation re-runs DoInitialize, which reloads the shared session service and the second
 * code and resumes validation if the pair is valid. The session service instance is handed between
 * pages through navigation parameters, so its session, transaction, scan and back route are state
 * shared with the other pages. The End command loads the session list and navigates to the back
 * route kept on that service.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Most steps are virtual, so a subclass can replace scanning, validation or navigation while
    /// keeping the command wiring.
    /// </summary>
    public class InventorySessionCountingPageViewModel : ViewModelBase
    {
        // Service
        protected IInventorySessionService _InventorySessionService;
        /// <summary>
        /// Created once in the constructor. Unlike the session service, navigation parameters never
        /// replace it.
        /// </summary>
        protected IDoubleScanService _DoubleScanService;

        #region Properties implementing INotifyPropertyChanged

        /// <summary>
        /// Copy of the service's session, refreshed by SetPropertiesFromInventorySessionService on
        /// each initialization.
        /// </summary>
        protected InventorySession _InventorySession;
        /// <summary>
        /// The first scanned code. The constructor adds a not-null-or-empty rule to it.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second code returned under the DoubleScanCode key. It holds an empty string when there
        /// is none and is cleared after every validation attempt.
        /// </summary>
        protected string _Scan2;

        public ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }

        public InventorySession InventorySession
        {
            get { return _InventorySession; }
            set { SetProperty(ref _InventorySession, value); }
        }
        #endregion

        #region Commands
        
        /// <summary>
        /// These three commands are enabled only while CanNavigate is true, through
        /// ObservesCanExecute.
        /// </summary>
        public ICommand OkCommand { get; private set; }
        public ICommand ProposeCommand { get; private set; }
        public ICommand EndCommand { get; private set; }

        // Virtual
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        /// <summary>
        /// Its parameter is the scan Entry, which TryToValidateScan(Object) casts so it can set
        /// focus back after an error.
        /// </summary>
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        #endregion

        public InventorySessionCountingPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = NavigationManager.CurrentOption.Libelle;

            // Instance used only until DoInitialize receives a service under
            // InventorySessionServiceKey and replaces it.
            _InventorySessionService = InventorySessionServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();

            Scan = new ValidatableObject<string>(true);

            IValidationRule<string> Not = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(Not);
            // Starts empty rather than null, so the double-scan check and the transaction factory
            // get a string before any double scan.
            _Scan2 = string.Empty;

            this.ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            this.ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);

            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            ProposeCommand = new DelegateCommand(DoProposeCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        #region Command Actions

        /// <summary>
        /// The parameter must be an Entry, because the cast throws for any other type.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(Object obj)
        {
            ((Entry)obj).Focus();
        }

        protected virtual async void DoScanEntryCompletedCommand(Object obj)
        {
            await ExecuteTaskWithObjectParameters(async (Object param) =>
            {
                await TryToValidateScan(param);

            }, obj);
        }

        protected async void DoOkCommand()
        {
            await ExecuteTask(async () =>
            {
                // Same path as the scan Entry, but no Entry is passed, so there is nothing to
                // refocus on error.
                await TryToValidateScan();

            });
        }

        protected async void DoProposeCommand()
        {
            await ExecuteTask(async () =>
            {
                await TryToValidateFromPropose();

            });
        }

        protected async void DoEndCommand()
        {
            await ExecuteTask(async () =>
            {
                await TryToLoadInventorySessionListAndNavigateBackToStartFunction();

            });
        }
        #endregion

        #region Actions

        /// <summary>
        /// An empty scan returns at once: no transaction, no alert and no reset.
        /// </summary>
        protected async Task TryToValidate()
        {
            if (!Scan.Value.Equals(string.Empty))
            {
                await TryToValidateAndNavigateToDetail(InventorySession.ListContext.Scan);
            }
        }

        protected virtual async Task TryToValidateFromPropose()
        {
            // The scan is cleared first, so the factory receives an empty first code with the
            // Proposition context.
            Scan.Value = string.Empty;
            await TryToValidateAndNavigateToDetail(InventorySession.ListContext.Proposition);
        }

        /// <summary>
        /// The context is written on the shared session before the transaction is built, because
        /// the factory reads that session. With a transaction, the page shows its message and then
        /// opens the detail page if the session has a line or a line may be added; otherwise it
        /// alerts NoLinesToBeTreated. A null transaction means IncorrectScan, and exceptions are
        /// shown as Information.
        /// </summary>
        protected virtual async Task TryToValidateAndNavigateToDetail(InventorySession.ListContext option)
        {
            _InventorySessionService.InventorySession.Contexte = option;

            try
            {
                await GetInventorySessionTransaction();

                if (_InventorySessionService.InventorySessionTransaction != null)
                {
                    await ShowTransactionMessage();

                    if (_InventorySessionService.SessionHasLine())
                    {
                        await NavigateToDetailWithParameters();
                    }
                    else
                    {
                        if (_InventorySessionService.InventorySessionTransaction.AddLineIsPossible)
                        {
                            await NavigateToDetailWithParameters();
                        }
                        else
                        {
                            await PageDialogService.DisplayAlertAsync(
                                translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                                translations.message.ResourceManager.GetString("NoLinesToBeTreated", Config.SelectedLanguage),
                                translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                        }
                    }
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(
                        translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                        translations.message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage),
                        translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                   translations.Common.ResourceManager.GetString("Information", Config.SelectedLanguage),
                   e.Message,
                   translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            // Runs after navigation, after alerts and after caught exceptions alike, so both codes
            // are empty when the page is shown again.
            ResetScan();
        }

        /// <summary>
        /// The route is read before anything can change it. If loading fails, GoBack1Page is
        /// appended for this one navigation. The inner finally restores the saved route even when
        /// navigation throws, so repeated End presses do not pile up suffixes.
        /// </summary>
        protected virtual async Task TryToLoadInventorySessionListAndNavigateBackToStartFunction()
        {
            var backRoute = _InventorySessionService.NavigationBackfromCounting;
            try
            {
                await GetInventorySessionListTransaction();
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    translations.Common.ResourceManager.GetString("Information", Config.SelectedLanguage),
                    e.Message,
                    translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));

                SetNavigationBackToMenu();
            }
            finally
            {
                try
                {
                    await NavigateBackToStartFunction();
                }
                finally
                {
                    _InventorySessionService.NavigationBackfromCounting = backRoute;
                }
            }
        }

        /// <summary>
        /// The factory runs on the thread pool, and its result is stored on the service, where
        /// TryToValidateAndNavigateToDetail reads it.
        /// </summary>
        protected virtual async Task GetInventorySessionTransaction()
        {
            await Task.Run(() =>
            {
                _InventorySessionService.InventorySessionTransaction = InventorySessionTransactionFactory.GetInventorySessionTransaction(Scan.Value, _Scan2, _InventorySessionService.InventorySession, 0);
            });
        }

        /// <summary>
        /// Clears only the first code, while ResetScan also clears the second.
        /// </summary>
        protected void InitializeScan()
        {
            Scan.Value = string.Empty;
        }

        protected async Task NavigateToDetailWithParameters()
        {
            // Copied to the service before the caller's ResetScan clears Scan, so the detail page
            // still gets the code.
            _InventorySessionService.Scan = Scan.Value;

            // Navigation paramz
            NavigationParameters navigationParams = new NavigationParameters();
            // The detail page receives this same service instance, so changes it makes are seen
            // here after back navigation.
            navigationParams.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);

            await NavigationService.NavigateAsync(
                NavigationUris.InventorySessionDetailPage,
                navigationParams);
        }

        protected async Task NavigateBackToStartFunction()
        {
            NavigationParameters navigationParams = new NavigationParameters();
            navigationParams.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);

            // Uses the route held on the service, which the End flow may have extended for this
            // call only.
            await NavigationService.NavigateAsync(
                _InventorySessionService.NavigationBackfromCounting,
                navigationParams);
        }

        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters navigationParams = new NavigationParameters();
            // Sends the current second code. DoInitialize reads the same key when navigation comes
            // back here.
            navigationParams.Add(DoubleScanService.DoubleScanCode, _Scan2);

            await NavigationService.NavigateAsync(
                NavigationUris.DoubleScanPage,
                navigationParams);
        }

        protected virtual void SetNavigationBackToMenu()
        {
            // This appends GoBack1Page to the route kept on the shared service; the caller puts
            // the original route back once it has navigated.
            _InventorySessionService.NavigationBackfromCounting += NavigationUris.GoBack1Page;
        }
        #endregion

        #region Implementation of INavigationAware

        /// <summary>
        /// Runs on first arrival. Failures are logged and shown instead of being thrown.
        /// </summary>
        public async override Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception e)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);

                await PageDialogService.DisplayAlertAsync(
                    translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    e.Message,
                    translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only back navigation re-initializes, which picks up the second code and any updated
            // service.
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                await ExecuteTaskWithParameters(DoInitialize, parameters);
        }
        #endregion

        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                // Parameter reading runs on the thread pool. The service is replaced only when its
                // key is present.
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
                        _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);

                    if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                        _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);

                    SetPropertiesFromInventorySessionService();
                });

                // This resumes a scan suspended by IsScanCompleted once the pair of codes passes
                // the double-scan check.
                if (IsDoubleScanValid())
                    await TryToValidate();
            }
            catch (Exception e)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);

                await PageDialogService.DisplayAlertAsync(
                    translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    e.Message,
                    translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task GetInventorySessionListTransaction()
        {
            await Task.Run(() =>
            {
                // Replaces the scan transaction on the same service property with the list
                // transaction.
                _InventorySessionService.InventorySessionTransaction = InventorySessionTransactionFactory.GetInventorySessionListTransaction();
            });
        }

        protected void SetPropertiesFromInventorySessionService()
        {
            InventorySession = _InventorySessionService.InventorySession;
        }

        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }

        /// <summary>
        /// Delegates to the double-scan service with both codes, which may be empty.
        /// </summary>
        protected virtual bool IsDoubleScanValid()
        {
            return _DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2);
        }

        protected virtual async Task OpenDoubleScan()
        {
            await NavigateToDoubleScan();
        }

        /// <summary>
        /// On error the Entry is focused again so the user can rescan at once.
        /// </summary>
        protected virtual async Task TryToValidateScan(Object obj)
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToValidate();
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    e.Message,
                    translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));

                SetFocusEntry((Entry)obj);
            }
        }

        protected virtual async Task TryToValidateScan()
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToValidate();
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    e.Message,
                    translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// When the double-scan service manages the code, the page opens the double-scan page and
        /// returns false, so the caller does not validate yet. Otherwise it returns true and
        /// validation proceeds immediately.
        /// </summary>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            bool isCompleted = false;
            if (_DoubleScanService.IsDoubleScanManaged(scan))
            {
                await OpenDoubleScan();
                isCompleted = false;
            }
            else
            {
                isCompleted = true;
            }

            return isCompleted;
        }

        protected virtual string GetTransactionMessage()
        {
            return _InventorySessionService.GetTransactionMessage();
        }

        protected virtual async Task ShowTransactionMessage()
        {
            string message = GetTransactionMessage();

            // A null or empty message shows nothing. Any alert appears before the
            // navigate-or-alert decision.
            if (!string.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(
                    translations.Common.ResourceManager.GetString("Information", Config.SelectedLanguage),
                    message,
                    translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
    }
}
