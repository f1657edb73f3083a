/*
 * Drives the detail page of one intersite transfer, where the operator scans codes to add stock to
 * the transfer, then validates it or goes back to the list. A scan enters through the
 * entry-completed or OK command and goes through IsScanCompleted. If the code needs a second scan,
 * the double-scan page opens and the flow resumes in OnNavigatedTo when navigation comes back. A
 * completed scan then goes through TryToTransfert, which records it on the shared
 * IIntersiteTransferService and either opens the validation page or processes it at once. That
 * service is passed in and out through navigation parameters and holds the transaction, list and
 * lines that the bound properties are rebuilt from.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Bound to the transfer detail page; all service work runs through Task.Run, and failures are
    /// turned into dialogs rather than rethrown.
    /// </summary>
    public class IntersiteTransferDetailPageViewModel : ViewModelBase
    {
        #region -- Public properties --

        public IntersiteTransfer IntersiteTransfer 
        { 
            get => _IntersiteTransfer;
            set => SetProperty(ref _IntersiteTransfer, value);
        }
        /// <summary>
        /// Holds the first scanned code; it is validated by the not-null-or-empty rule added in the
        /// constructor.
        /// </summary>
        public ValidatableObject<string> Scan 
        { 
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }
        public List<ElementTransactionRF> Lines
        {
            get => _Lines;
            set => SetProperty(ref _Lines, value);
        }
        public string LblOrigin 
        { 
            get => _LblOrigin;
            set => SetProperty(ref _LblOrigin, value);
        }
        public string LblProperties
        {
            get => _LblProperties;
            set => SetProperty(ref _LblProperties, value);
        }
        public ColumnConfig ColumnConfig 
        { 
            get => _ColumnConfig;
            set => SetProperty(ref _ColumnConfig, value);
        }
        public Columns Columns
        {
            get => _Columns;
            set => SetProperty(ref _Columns, value);
        }

        public virtual ICommand OkCommand
        {
            get;
            protected set;
        }
        public virtual ICommand ValidateCommand
        {
            get;
            protected set;
        }
        public virtual ICommand EndCommand
        {
            get;
            protected set;
        }
        public virtual ICommand ScanEntryFocusedCommand
        {
            get;
            private set;
        }
        public virtual ICommand ScanEntryCompletedCommand
        {
            get;
            private set;
        }

        #endregion -- Public properties --

        #region -- Constructors --

        /// <summary>
        /// Services come from factories here, but DoInitialize replaces the transfer service with
        /// the one passed in navigation parameters when present. The OK, Validate and End commands
        /// are enabled only while CanNavigate is true.
        /// </summary>
        public IntersiteTransferDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> ScanIsNotNullOrEmpty = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(ScanIsNotNullOrEmpty);
            _Scan2 = string.Empty;
            _IntersiteTransferService = IntersiteTransferServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();
            _Columns = new Columns();
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
        }

        #endregion -- Constructors --

        #region -- Public methods --

        /// <summary>
        /// The command parameter must be the Entry itself; any other object makes the cast throw.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            Entry entry = (Entry)obj;
            entry.Focus();
        }
        /// <summary>
        /// async void because it is a command handler; exceptions inside TryToValidateScan are
        /// caught there and shown in a dialog.
        /// </summary>
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }
        /// <summary>
        /// Same scan flow as the entry-completed command, but without an Entry, so no refocus is
        /// done when the transfer fails.
        /// </summary>
        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToValidateScan);
        }
        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToValidateAndNavigateBackToList);
        }
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(RefreshListAndNavigateBackToList);
        }
        /// <summary>
        /// Passes the shared service so the validation page works on the same transaction and
        /// lines.
        /// </summary>
        protected virtual async Task NavigateToValidationWithParameters()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(IntersiteTransferService.IntersiteTransferServiceKey, _IntersiteTransferService);
            await NavigationService.NavigateAsync(NavigationUris.IntersiteTransferValidationPage, parameters);
        }
        protected virtual async Task NavigateBackToList()
        {
            // Back to intersite transfer list page
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(IntersiteTransferService.IntersiteTransferServiceKey, _IntersiteTransferService);
            // The target route comes from the service itself, so the list page to return to is
            // chosen by whoever configured the service.
            await NavigationService.NavigateAsync(_IntersiteTransferService.NavigationDetailToList, parameters);
        }
        /// <summary>
        /// Only _Scan2 is passed; the first scan stays in Scan.Value on this view model so that
        /// DoInitialize can pair them on return.
        /// </summary>
        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(DoubleScanService.DoubleScanCode, _Scan2);
            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, parameters);
        }
        /// <summary>
        /// Runs on first navigation to the page; any failure in DoInitialize is logged and shown as
        /// a navigation error, and the page stays open.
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
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only back navigation re-runs DoInitialize, which is how the result of the
                // double-scan page or the validation page is picked up; forward arrivals are
                // handled by InitializeAsync.
                if (NavigationParametersExtensions.GetNavigationMode(parameters).Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Reads the optional service and second scan from the parameters, then rebuilds the bound
        /// properties. Missing keys keep the current values. If Scan.Value and _Scan2 form a valid
        /// double scan (for example, a first code still held from before the double-scan page and
        /// the second code it returned), the transfer is attempted straight away.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                if (parameters.ContainsKey(IntersiteTransferService.IntersiteTransferServiceKey))
                {
                    _IntersiteTransferService = parameters.GetValue<IIntersiteTransferService>(IntersiteTransferService.IntersiteTransferServiceKey);
                }
                if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                {
                    _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                }
                SetPropertiesFromIntersiteTransferTransaction();
            });
            if (IsDoubleScanValid())
            {
                await TryToTransfert();
            }
        }
        /// <summary>
        /// TryToRefreshList swallows its own errors, so navigation back to the list happens even
        /// when the refresh fails.
        /// </summary>
        protected virtual async Task RefreshListAndNavigateBackToList()
        {
            await TryToRefreshList();
            await NavigateBackToList();
        }
        protected virtual async Task TryToRefreshList()
        {
            try
            {
                await GetIntersiteTransferList();
                await GetIntersiteTransferList();
            }
            catch (Exception ex) { LogException(Common.ResourceManager.GetString("TryToRefreshList", Config.SelectedLanguage), ex); await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); }
        }
        protected virtual async Task GetIntersiteTransferTransaction()
        {
            await Task.Run(() =>
            {
                _IntersiteTransferService.IntersiteTransferTransaction = IntersiteTransferTransactionFactory.GetIntersiteTransferTransaction(null);
            });
        }
        /// <summary>
        /// Reloads the service's transfer list filtered by the destination site of the current
        /// transaction, so a transaction must already be set on the service.
        /// </summary>
        protected virtual async Task GetIntersiteTransferList()
        {
            await Task.Run(() =>
            {
                _IntersiteTransferService.IntersiteTransferList = _IntersiteTransferService.DoGetIntersiteTransferList(
                                                                  _IntersiteTransferService.IntersiteTransferTransaction.IntersiteTransferDestinationSite);
            });
        }
        /// <summary>
        /// Returns true only when the scan was valid and SetTransaction succeeded; false covers
        /// both an invalid scan and a rejected one.
        /// </summary>
        protected virtual async Task<bool> TryToTransfert()
        {
            if (IsScanValid())
            {
                bool isErrorReturned = false;
                try
                {
                    await SetTransaction();
                }
                catch (Exception ex) { isErrorReturned = true; await PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); }
                // Both scans are cleared whether or not the transaction was set, so the next scan
                // always starts empty.
                ResetScan();
                if (!isErrorReturned)
                {
                    await ShowTransactionMessage();
                    // When the scanned stock lines are already integrated, the operator is offered
                    // to cancel them, and neither validation navigation nor processing happens for
                    // this scan.
                    if ( await AreStockLinesAlreadyIntegrated() )
                    {
                        await TryToCancelPallet();
                        return true;
                    }
                    await NavigateSelonTypeValidation();
                    return true;
                }
                // Error path: rebuild the grid and labels from whatever transaction the service
                // now holds.
                await Task.Run(() =>
                {
                    SetPropertiesFromIntersiteTransferTransaction();
                });
            }
            return false;
        }
        /// <summary>
        /// Entry-based variant: when the transfer is rejected, clears the scan and puts focus back
        /// on the Entry so the operator can rescan at once.
        /// </summary>
        protected virtual async Task TryToTransfert(object obj)
        {
            try
            {
                if (IsScanValid())
                {
                    bool isOK = await TryToTransfert();
                    if (!isOK)
                    {
                        ResetScan();
                        SetFocusEntry((Entry)obj);
                    }
                }
            }
            catch (Exception ex) { await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); }
        }
        /// <summary>
        /// Passes both codes to the service; _Scan2 is empty when no double scan was needed.
        /// </summary>
        protected virtual async Task SetTransaction()
        {
            await Task.Run(() =>
            {
                _IntersiteTransferService.SetTransaction(Scan.Value, _Scan2);
            });
        }
        /// <summary>
        /// Also updates the validation state of Scan that the page can bind to.
        /// </summary>
        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }
        protected virtual async Task<bool> AreStockLinesAlreadyIntegrated()
        { 
            bool areStockLinesAlreadyIntegrated = false;
            await Task.Run(() =>
            {
                areStockLinesAlreadyIntegrated = _IntersiteTransferService.AreStockLinesAlreadyIntegrated();
            });
            return areStockLinesAlreadyIntegrated;
        }
        /// <summary>
        /// Yes deletes the scanned stock lines and reloads the transaction; No leaves everything as
        /// it is. Errors from either step are shown without a title.
        /// </summary>
        protected virtual async Task TryToCancelPallet()
        {
            try
            {
                bool isResultOk = await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("SSCCAlreadyInPrepa", Config.SelectedLanguage), message.ResourceManager.GetString("DoYouWantToDeleteIt", Config.SelectedLanguage), Common.ResourceManager.GetString("Yes", Config.SelectedLanguage), Common.ResourceManager.GetString("No", Config.SelectedLanguage));
                if (isResultOk)
                {
                    await CancelScannedStockLine();
                    await RefreshCurrentIntersiteTransfert();
                }
            }
            catch (Exception ex) { await PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); }
        }
        protected virtual async Task CancelScannedStockLine()
        {
            await Task.Run(() =>
            {
                _IntersiteTransferService.CancelScannedStockLines();
            });
        }
        /// <summary>
        /// Rebuilds the transaction from the service's current IntersiteTransfer, then refreshes
        /// the grid and labels from it.
        /// </summary>
        protected virtual async Task RefreshCurrentIntersiteTransfert()
        {
            await Task.Run(() =>
            {
                _IntersiteTransferService.IntersiteTransferTransaction = IntersiteTransferTransactionFactory.GetIntersiteTransferTransaction(_IntersiteTransferService.IntersiteTransfer);
                SetPropertiesFromIntersiteTransferTransaction();
            });
        }
        /// <summary>
        /// Button-validated transactions go to the validation page and stop there. Every other
        /// case, including a null transaction, processes the scan here and then reloads the
        /// transfer. The reload runs even when processing failed, so the grid matches the service's
        /// state.
        /// </summary>
        protected async Task NavigateSelonTypeValidation()
        {
            if (_IntersiteTransferService.IntersiteTransferTransaction != null)
            { 
                if (_IntersiteTransferService.IntersiteTransferTransaction.ValidationMouvement.Equals(TransactionRfBase.MouvementValidationTypes.Button))
                {
                    await NavigateToValidationWithParameters();
                    return;
                }
            }
            try
            {
                await ProcessTransferScan();
            }
            catch (Exception ex) { await PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); }
            await RefreshCurrentIntersiteTransfert();
        }
        protected virtual async Task ProcessTransferScan()
        {
            await Task.Run(() =>
            {
                _IntersiteTransferService.ProcessIntersiteTransferScan();
            });
        }
        /// <summary>
        /// If ValidateTransfer throws, the alert is shown and the page stays open; the list is
        /// refreshed and left only after a successful validation.
        /// </summary>
        protected virtual async Task TryToValidateAndNavigateBackToList()
        {
            try
            {
                await ValidateTransfer();
                await RefreshListAndNavigateBackToList();
            }
            catch (Exception ex) { await PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); }
        }
        protected virtual async Task ValidateTransfer()
        {
            await Task.Run(() =>
            {
                _IntersiteTransferService.ValidateIntersiteTransfer();
            });
        }
        /// <summary>
        /// Copies everything the page binds to out of the service's current transaction and
        /// transfer, and stores the transaction's stock lines back on the service as
        /// IntersiteTransferLines. The transaction and the transfer with its sites and creating
        /// user must be non-null, or this throws. The labels fill {0} and {1} by plain text
        /// replacement: a template like "{0} -&gt; {1}" with origin code A and destination code B
        /// gives "A -&gt; B".
        /// </summary>
        protected virtual void SetPropertiesFromIntersiteTransferTransaction()
        {
            // Syncfusion DataGrid
            ColumnConfig = _IntersiteTransferService.IntersiteTransferTransaction.ColumnConfig;
            Columns = ColumnConfig.SetColumns();
            Lines = _IntersiteTransferService.IntersiteTransferTransaction.LinesTransaction;
            _IntersiteTransferService.IntersiteTransferLines = _IntersiteTransferService.IntersiteTransferTransaction.GetLignesStock();
            // Current intersite transfer
            IntersiteTransfer = _IntersiteTransferService.IntersiteTransfer;
            // Label
            LblOrigin = message.ResourceManager.GetString("TransferSiteFromTo", Config.SelectedLanguage).Replace("{0}", IntersiteTransfer.SiteOrigine.Code).Replace("{1}",  IntersiteTransfer.SiteDestination.Code);
            LblProperties = message.ResourceManager.GetString("TransferProperty", Config.SelectedLanguage).Replace("{0}", IntersiteTransfer.DateCreation.ToShortDateString()).Replace("{1}", IntersiteTransfer.UserCreation.Code);
        }
        /// <summary>
        /// Clears the first and the second scan together so that a stale second code is never
        /// paired with a new first code.
        /// </summary>
        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }
        /// <summary>
        /// Both codes are given to the double-scan service, which decides whether the pair is
        /// acceptable; with no second scan yet, _Scan2 is empty.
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
        /// Entry variant of the scan flow; on an error the alert is shown and focus returns to the
        /// Entry.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                // False means the double-scan page was opened and the transfer will resume from
                // DoInitialize after back navigation.
                bool isScanCompleted = await IsScanCompleted(Scan.Value);
                if (isScanCompleted)
                {
                    await TryToTransfert(obj);
                }
            }
            catch (Exception ex) { await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); SetFocusEntry((Entry)obj); }
        }
        protected virtual async Task TryToValidateScan()
        {
            try
            {
                bool isScanCompleted = await IsScanCompleted(Scan.Value);
                if (isScanCompleted)
                {
                    await TryToTransfert();
                }
            }
            catch (Exception ex) { await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage)); }
        }
        /// <summary>
        /// For a code that needs a second scan, this opens the double-scan page and reports the
        /// scan as not complete; any other code counts as complete immediately.
        /// </summary>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            bool isScanCompleted = false;
            if (_DoubleScanService.IsDoubleScanManaged(scan))
            {
                await OpenDoubleScan();
                isScanCompleted = false;
            }
            else
            {
                isScanCompleted = true;
            }
            return isScanCompleted;
        }
        protected virtual string GetTransactionMessage()
        {
            return _IntersiteTransferService.GetTransactionMessage();
        }
        /// <summary>
        /// Shows the service's message in an information dialog only when there is one; a null or
        /// empty message shows nothing.
        /// </summary>
        protected virtual async Task ShowTransactionMessage()
        {
            string message = GetTransactionMessage();
            if (!string.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        #endregion -- Public methods --

        #region -- attributes --
        /// <summary>
        /// Shared with the list, validation and detail pages through navigation parameters, and
        /// holds the transaction this page displays.
        /// </summary>
        protected IIntersiteTransferService _IntersiteTransferService;
        protected IntersiteTransfer _IntersiteTransfer;
        protected IDoubleScanService _DoubleScanService;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
        protected List<ElementTransactionRF> _Lines;
        protected string _LblOrigin;
        protected string _LblProperties;
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second code returned by the double-scan page; empty when there is none, and reset
        /// together with Scan by ResetScan.
        /// </summary>
        protected string _Scan2;
        #endregion -- attributes --
    }
}
