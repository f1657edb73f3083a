/*
 * A view model for the recount page of an inventory session. It shares one
 * IInventorySessionService instance with the pages around it, passing it in and out through
 * navigation parameters under InventorySessionServiceKey, and copies that service's session,
 * column config and lines into bindable properties. OK sends a typed code for lookup, but first
 * detours to the double scan page when the double scan service manages that code; on return,
 * DoInitialize reads the second code and resumes validation. Propose runs the same lookup with a
 * different session context, and both paths go to the detail page only when the loaded transaction
 * has lines. End reloads the session list transaction and then always navigates back to the
 * destination the service names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Common;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Message = com.jallarel.dotnet.stocksrf.translations.message;
using Translations = com.jallarel.dotnet.stocksrf.translations;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Shared state lives in the service rather than in this class: DoInitialize refreshes the
    /// bindable properties from it each time the page is initialized or navigated back to.
    /// </summary>
    public class InventorySessionRecountingPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Service to manage inventory session
        /// </summary>
        protected IInventorySessionService _InventorySessionService;

        /// <summary>
        /// Service to manage double scan
        /// </summary>
        protected IDoubleScanService _DoubleScanService;

        /// <summary>
        /// Barcode equipment, articles, sub-elements, containers, fields, locations,...
        /// </summary>
        protected ValidatableObject<string> _Scan;

        /// <summary>
        /// Second barcode, use for ordered list
        /// </summary>
        protected string _Scan2;

        /// <summary>
        /// List of lines
        /// </summary>
        protected List<ElementTransactionRF> _Lines;

        /// <summary>
        /// Selected line
        /// </summary>
        protected ElementTransactionRF _SelectedLine;

        /// <summary>
        /// Index of the selected line
        /// </summary>
        protected int _SelectedLineIndex;
        /// <summary>
        /// Session informations
        /// </summary>
        protected InventorySession _InventorySession;

        /// <summary>
        /// Columns config
        /// </summary>
        protected ColumnConfig _ColumnConfig;

        /// <summary>
        /// Columns
        /// </summary>
        protected Columns _Columns;

        /// <summary>
        /// Barcode equipment, articles, sub-elements, containers, fields, locations,...
        /// </summary>
        public ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        /// <summary>
        /// Columns config
        /// </summary>
        public ColumnConfig ColumnConfig
        {
            get => _ColumnConfig;
            set => SetProperty(ref _ColumnConfig, value);
        }

        /// <summary>
        /// Columns
        /// </summary>
        public Columns Columns
        {
            get => _Columns;
            set => SetProperty(ref _Columns, value);
        }

        /// <summary>
        /// List of lines
        /// </summary>
        public List<ElementTransactionRF> Lines
        {
            get => _Lines;
            set => SetProperty(ref _Lines, value);
        }

        /// <summary>
        /// Selected line
        /// </summary>
        public ElementTransactionRF SelectedLine
        {
            get => _SelectedLine;
            set => SetProperty(ref _SelectedLine, value);
        }

        /// <summary>
        /// Index of the selected line
        /// </summary>
        public int SelectedLineIndex
        {
            get => _SelectedLineIndex;
            set => SetProperty(ref _SelectedLineIndex, value);
        }

        /// <summary>
        /// Session informations
        /// </summary>
        public InventorySession InventorySession
        {
            get => _InventorySession;
            set => SetProperty(ref _InventorySession, value);
        }

        /// <summary>
        /// OK button command
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Propose command
        /// </summary>
        public ICommand ProposeCommand { get; private set; }

        /// <summary>
        /// Fin button command
        /// </summary>
        public ICommand EndCommand { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService">The navigation service</param>
        public InventorySessionRecountingPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // The title is read once, from the current navigation option at construction time.
            Title = NavigationManager.CurrentOption.Libelle;

            // These instances are only defaults: DoInitialize replaces the session service when
            // navigation parameters carry one, which is the usual case.
            _InventorySessionService = InventorySessionServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();
            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> validationRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(validationRule);
            // This empty column set shows until SetPropertiesFromInventorySessionService builds
            // the real one from the transaction's column config.
            Columns = new Columns();
            // All three commands observe CanNavigate, so the buttons are disabled whenever that
            // base property is false.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            ProposeCommand = new DelegateCommand(DoProposeCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        /// <summary>
        /// Ok command
        /// </summary>
        protected async void DoOkCommand()
        {
            // Scanning goes through TryToValidateScan rather than TryToValidate directly, so a
            // code needing a second scan opens the double scan page first.
            await ExecuteTask(TryToValidateScan);
        }

        /// <summary>
        /// Propose command
        /// </summary>
        protected async void DoProposeCommand()
        {
            await ExecuteTask(TryToProposeAndNavigateToDetail);
        }

        /// <summary>
        /// End command
        /// </summary>
        protected async void DoEndCommand()
        {
            await ExecuteTask(TryToReloadSessionListTransactionAndNavigateBack);
        }

        /// <summary>
        /// Try to validate the scanned code
        /// </summary>
        protected virtual async Task TryToValidate()
        {
            try
            {
                // Setting the context on the session matters because
                // LoadInventorySessionTransaction passes this session to the factory. The context
                // is the only difference between this path (Scan) and
                // TryToProposeAndNavigateToDetail (Proposition).
                _InventorySessionService.InventorySession.Contexte = InventorySession.ListContext.Scan;
                _InventorySessionService.Scan = Scan.Value;
                // The load must finish before the control step, because
                // ControlTransactionAndNavigateToDetail reads the InventorySessionTransaction that
                // the load just replaced.
                await LoadInventorySessionTransaction();
                await ControlTransactionAndNavigateToDetail();
                // InitializeScan is reached only on success; after an exception, the catch skips
                // it and both codes stay in place for another attempt.
                InitializeScan();
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exception.Message, Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Control the transaction and navigate on detail
        /// </summary>
        protected virtual async Task ControlTransactionAndNavigateToDetail()
        {
            // A null transaction means the factory found nothing for the codes given, so the user
            // sees IncorrectScan and no navigation happens.
            if (_InventorySessionService.InventorySessionTransaction != null)
            {
                // The transaction message is shown before the line check, so informational text
                // also appears when the result then turns out to have no lines.
                await ShowTransactionMessage();

                // Only a session with lines leads to the detail page; otherwise the user stays
                // here with the NoLinesToBeTreated alert.
                if (_InventorySessionService.SessionHasLine())
                {
                    await NavigateToDetailWithParameters();
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), Message.ResourceManager.GetString("NoLinesToBeTreated", Config.SelectedLanguage), Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), Message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Init scan
        /// </summary>
        protected void InitializeScan()
        {
            // Both codes are cleared together so that the next DoInitialize, for example on
            // returning from the detail page, checks an empty pair rather than the codes just
            // processed.
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }

        /// <summary>
        /// Try to propose recounting
        /// </summary>
        protected virtual async Task TryToProposeAndNavigateToDetail()
        {
            try
            {
                // The same sequence as TryToValidate, but the Proposition context lets the lookup
                // work from the session even when Scan.Value is empty.
                _InventorySessionService.InventorySession.Contexte = InventorySession.ListContext.Proposition;
                _InventorySessionService.Scan = Scan.Value;
                await LoadInventorySessionTransaction();
                await ControlTransactionAndNavigateToDetail();
                InitializeScan();
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exception.Message, Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Try to reload session list and navigate back
        /// </summary>
        protected virtual async Task TryToReloadSessionListTransactionAndNavigateBack()
        {
            try
            {
                // The list transaction replaces the service's current transaction, and the same
                // service instance is then handed to the page navigated back to.
                await GetInventorySessionListTransaction();
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exception.Message, Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            finally
            {
                // Placed in finally, this navigation happens even when reloading fails, after the
                // error alert has been dismissed.
                await NavigateBackToStartFunction();
            }
        }

        /// <summary>
        /// Get list transaction
        /// </summary>
        protected virtual async Task GetInventorySessionListTransaction()
        {
            await Task.Run(() =>
            {
                // Runs on a background thread; the result becomes visible to other pages only
                // through the shared service.
                _InventorySessionService.InventorySessionTransaction = InventorySessionTransactionFactory.GetInventorySessionListTransaction();
            });
        }

        /// <summary>
        /// Load inventory transaction
        /// </summary>
        protected virtual async Task LoadInventorySessionTransaction()
        {
            // The factory call runs off the calling thread and reads Scan.Value and _Scan2 at that
            // moment. _Scan2 is empty unless a double scan has returned a code since the last
            // InitializeScan.
            await Task.Run(() =>
            {
                _InventorySessionService.InventorySessionTransaction =
                    InventorySessionTransactionFactory.GetInventorySessionTransaction(Scan.Value, _Scan2,
                        _InventorySessionService.InventorySession, 0);
            });
        }

        /// <summary>
        /// Navigate to the detail page
        /// </summary>
        protected async Task NavigateToDetailWithParameters()
        {
            var navigationParameters = new NavigationParameters();
            // The detail page receives this same service instance, so whatever it changes is what
            // DoInitialize reads back here on return.
            navigationParameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            await NavigationService.NavigateAsync(NavigationUris.InventorySessionDetailPage, navigationParameters);
        }

        /// <summary>
        /// Retour
        /// </summary>
        protected async Task NavigateBack()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            // The GoBack2Pages route is used, still handing back the shared service.
            await NavigationService.NavigateAsync(NavigationUris.GoBack2Pages, navigationParameters);
        }

        /// <summary>
        /// Retour
        /// </summary>
        protected async Task NavigateBackToStartFunction()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            // The destination comes from the service's NavigationBackfromCounting, so whoever set
            // up the service decides where End returns.
            await NavigationService.NavigateAsync(_InventorySessionService.NavigationBackfromCounting, navigationParameters);
        }

        /// <summary>
        /// Navigate to the double scan page
        /// </summary>
        protected virtual async Task NavigateToDoubleScan()
        {
            var navigationParameters = new NavigationParameters();
            // The current second code is sent under DoubleScanCode; DoInitialize looks for a value
            // under the same key when this page is navigated back to.
            navigationParameters.Add(DoubleScanService.DoubleScanCode, _Scan2);
            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, navigationParameters);
        }

        /// <summary>
        /// Called when the page is initialized
        /// </summary>
        /// <param name="parameters">The parameters</param>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // This handles first arrival. OnNavigatedTo re-runs DoInitialize only in Back
                // mode, so a forward arrival is not initialized twice.
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception exception)
            {
                // The error is logged before the alert, so it is recorded even if the alert itself
                // fails.
                LogException(Translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exception);
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exception.Message, Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Called when the page is navigated to
        /// </summary>
        /// <param name="parameters">The parameters</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Back mode covers returns from the double scan and detail pages. In those cases
                // the parameters may carry an updated service or a second code.
                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception exception)
            {
                LogException(Translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exception);
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exception.Message, Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Initialize data
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                // When the key is absent, the previously held service is kept. It must already
                // hold a transaction; otherwise SetPropertiesFromInventorySessionService throws
                // and the caller shows a navigation error.
                if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
                {
                    _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);
                }
                // The second scan has been asked
                if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                {
                    // When no code is passed, _Scan2 keeps its previous value, usually the empty
                    // string left by InitializeScan.
                    _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                }
                // These property setters run on the Task.Run thread, after the service has been
                // swapped in above.
                SetPropertiesFromInventorySessionService();
            });
            // Double scan has been checked and the result is valid
            if (IsDoubleScanValid())
            {
                // This is the resume point of the OK flow. Scan.Value still holds the code typed
                // before the detour, and TryToValidate is called directly, skipping
                // IsScanCompleted so the double scan page does not open a second time.
                await TryToValidate();
            }
            else
            {
                // Without a valid pair, the page simply shows the refreshed lines with a default
                // selection.
                SelectLineByDefault();
            }
        }

        /// <summary>
        /// Inialize properties from inventory session
        /// </summary>
        protected void SetPropertiesFromInventorySessionService()
        {
            InventorySession = _InventorySessionService.InventorySession;
            ColumnConfig = _InventorySessionService.InventorySessionTransaction.ColumnConfig;
            // Columns are rebuilt from the config on every initialization, so a transaction with a
            // different config changes the grid layout.
            Columns = ColumnConfig.SetColumns();
            Lines = _InventorySessionService.InventorySessionTransaction.LinesTransaction;
        }

        /// <summary>
        /// Select one line
        /// </summary>
        protected virtual void SelectLineByDefault()
        {
            // With an empty list, SelectedLine keeps whatever value it already had;
            // SelectedLineIndex is not touched in either case.
            if (Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }

        /// <summary>
        /// Check if double scan is valid
        /// </summary>
        protected virtual bool IsDoubleScanValid()
        {
            // Both the typed code and the code returned from the double scan page are handed to
            // the service, which decides whether the pair is valid.
            return _DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2);
        }

        /// <summary>
        /// Open the double scan
        /// </summary>
        protected virtual async Task OpenDoubleScan()
        {
            await NavigateToDoubleScan();
        }

        /// <summary>
        /// Try to validate a scan
        /// </summary>
        protected virtual async Task TryToValidateScan()
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToValidate();
                }
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exception.Message, Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Check if read is completed
        /// </summary>
        /// <param name="scan">The scan</param>
        /// <returns></returns>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            var result = false;

            // When the service manages a double scan for this code, the page opens the double scan
            // screen and reports the scan as incomplete. TryToValidateScan then stops, and
            // validation resumes later in DoInitialize.
            if (_DoubleScanService.IsDoubleScanManaged(scan))
            {
                await OpenDoubleScan();
                result = false;
            }
            else
            {
                // Codes without double scan handling are complete as typed and go straight to
                // TryToValidate.
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Get transaction message
        /// </summary>
        /// <returns></returns>
        protected virtual string GetTransactionMessage()
        {
            // The text comes from the service, which holds the transaction just loaded by
            // LoadInventorySessionTransaction.
            return _InventorySessionService.GetTransactionMessage();
        }

        /// <summary>
        /// Show the transaction message
        /// </summary>
        protected virtual async Task ShowTransactionMessage()
        {
            var message = GetTransactionMessage();
            // A null or empty message shows no dialog, so only transactions that carry text
            // interrupt the flow before navigation.
            if (!string.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message, Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
    }
}
