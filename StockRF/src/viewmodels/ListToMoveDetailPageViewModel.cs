/*
 * Drives a page that lists the lines of a list to move and lets the operator scan a code to move
 * the selected line, open stock for a line, mark a line suspended or in anomaly, or unlock and
 * leave. State arrives through navigation parameters: DoInitialize takes the IListToMoveService,
 * fills grid columns, lines, counters and button flags from its current transaction, and selects
 * the first line. A completed scan first goes through the double-scan service, which can open the
 * double-scan page; when that page is left, DoInitialize receives the second code and resumes
 * validation if the pair is valid. Validation checks the scan, that the list still loads, and that
 * the scan matches the selected line, then loads a location-change transaction and navigates to
 * the location-change page. Shared state is mainly _ListToMoveService, SelectedLine, Scan and
 * _Scan2, which later steps read after earlier ones set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using static com.jallarel.dotnet.stocksrf.models.ListToMove;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    using webservices = com.jallarel.dotnet.stockrf.webservices;

    #region "ListToMoveDetailPageViewModel"

    public class ListToMoveDetailPageViewModel : ViewModelBase
    {
        #region "Attributes"

        /// <summary>
        /// Set only in DoInitialize from navigation parameters; all later members assume it is set,
        /// and the same instance is handed to the stock and location-change pages so they work on
        /// one shared transaction.
        /// </summary>
        protected IListToMoveService _ListToMoveService;
        protected IDoubleScanService _DoubleScanService;
        /// <summary>
        /// Taken from the parent list of the transaction's first line; the null-conditional chain
        /// leaves it null when the transaction, its lines or the parent is missing.
        /// </summary>
        protected ListToMove _ListToMove;
        /// <summary>
        /// The scanned code; the constructor adds a not-null-or-empty rule, so Validate fails on an
        /// empty scan.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second code returned from the double-scan page; empty means no second scan, and
        /// ResetScan clears it together with Scan.
        /// </summary>
        protected string _Scan2;
        protected string _LabelOriginOrDestination;
        protected string _OriginOrDestination;
        protected int _NumberOfCountedLines;
        protected int _NumberOfLines;
        protected List<ElementTransactionRF> _Lines;
        /// <summary>
        /// ClearLineSelected sets it to -1 to drop the grid's row highlight without touching
        /// SelectedLine.
        /// </summary>
        protected int _SelectedLineIndex;
        /// <summary>
        /// Both button flags start true and keep that value until SetButtonsVisibility copies the
        /// service's flags.
        /// </summary>
        protected bool _IsSuspendEnabled = true;
        protected bool _IsAnomalyEnabled = true;
        /// <summary>
        /// Stays as set until replaced; SelectLineByDefault fills it only while it is null, so a
        /// line the user picked survives reloads.
        /// </summary>
        protected ElementTransactionRF _SelectedLine;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;

        #endregion

        #region "Properties"

        public virtual ListToMove ListToMove
        {
            get => _ListToMove;
            set => SetProperty(ref _ListToMove, value);
        }

        public virtual ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        public ColumnConfig ColumnConfig
        {
            get => _ColumnConfig;
            set => SetProperty(ref _ColumnConfig, value);
        }

        public ElementTransactionRF SelectedLine
        {
            get => _SelectedLine;
            set => SetProperty(ref _SelectedLine, value);
        }

        public int SelectedLineIndex
        {
            get => _SelectedLineIndex;
            set => SetProperty(ref _SelectedLineIndex, value);
        }

        public List<ElementTransactionRF> Lines
        {
            get => _Lines;
            set => SetProperty(ref _Lines, value);
        }

        public Columns Columns
        {
            get => _Columns;
            set => SetProperty(ref _Columns, value);
        }

        public string LabelOriginOrDestination
        {
            get => _LabelOriginOrDestination;
            set => SetProperty(ref _LabelOriginOrDestination, value);
        }

        protected string OriginOrDestination
        {
            get => _OriginOrDestination;
            set => SetProperty(ref _OriginOrDestination, value);
        }

        public bool IsSuspendEnabled
        {
            get => _IsSuspendEnabled;
            set => SetProperty(ref _IsSuspendEnabled, value);
        }

        public bool IsAnomalyEnabled
        {
            get => _IsAnomalyEnabled;
            set => SetProperty(ref _IsAnomalyEnabled, value);
        }

        public int NumberOfCountedLines
        {
            get => _NumberOfCountedLines;
            set => SetProperty(ref _NumberOfCountedLines, value);
        }

        public int NumberOfLines
        {
            get => _NumberOfLines;
            set => SetProperty(ref _NumberOfLines, value);
        }

        /// <summary>
        /// Captured by ScanEntrySetReferenceCommand so DoInitialize can pass the entry to
        /// TryToValidate when validation resumes after a double scan without any entry event.
        /// </summary>
        public virtual Entry ScanEntryReference { get; private set; }

        #endregion

        #region "Commands"

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand StockCommand { get; private set; }
        public virtual ICommand SuspendCommand { get; private set; }
        public virtual ICommand AnomalyCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntrySetReferenceCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        /// <summary>
        /// The command parameter must be an Entry; any other object makes the cast throw.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            ((Entry)obj).Focus();
        }

        protected virtual void DoScanEntrySetReferenceCommand(object obj)
        {
            ScanEntryReference = (Entry)obj;
        }

        /// <summary>
        /// Returns void so it can back a command; the Entry parameter is passed through to
        /// TryToValidateScan, which uses it to restore focus after a failure.
        /// </summary>
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }

        /// <summary>
        /// Runs validation directly, skipping the double-scan check, the scan reset and the refocus
        /// that the entry-completed path adds through TryToValidate.
        /// </summary>
        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToLoadAndNavigateToLocationChange);
        }

        public virtual async void DoStockCommand()
        {
            await ExecuteTask(TryToLoadStockAndNavigateToListToMoveStock);
        }

        public virtual async void DoSuspendCommand()
        {
            await ExecuteTask(SetListToMoveSuspended);
        }

        public virtual async void DoAnomalyCommand()
        {
            await ExecuteTask(SetListToMoveAnomaly);
        }

        public virtual async void DoEndCommand()
        {
            await ExecuteTask(UnlockAndNavigateBack);
        }

        #endregion

        #region "Constructor"

        /// <summary>
        /// The five page commands share CanNavigate from the base class as their can-execute state,
        /// while the three entry commands are always executable; the list-to-move service is not
        /// created here and only arrives with navigation parameters.
        /// </summary>
        public ListToMoveDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _Columns = new Columns();
            _DoubleScanService = DoubleScanServiceFactory.New();
            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> _Validation = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(_Validation);
            _Scan2 = string.Empty;
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            StockCommand = new DelegateCommand(DoStockCommand).ObservesCanExecute(() => CanNavigate);
            SuspendCommand = new DelegateCommand(DoSuspendCommand).ObservesCanExecute(() => CanNavigate);
            AnomalyCommand = new DelegateCommand(DoAnomalyCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntrySetReferenceCommand = new DelegateCommand<object>(DoScanEntrySetReferenceCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
        }

        #endregion

        #region "Navigation methods"

        /// <summary>
        /// Sends only the current transaction, under ListToMoveTransactionKey, to the detail page.
        /// </summary>
        protected virtual async Task NavigateToDetail()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(ListToMoveService.ListToMoveTransactionKey, _ListToMoveService.ListToMoveTransaction);
            await NavigationService.NavigateAsync(NavigationUris.ListToMoveDetailPage, navigationParameters);
        }

        /// <summary>
        /// Precondition: _SelectedLine is not null, because its document line is sent with the
        /// shared service and the loaded stock service.
        /// </summary>
        protected virtual async Task NavigateToListToMoveStock(IStockConsultationService stockConsultationService)
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(ListToMoveService.ListToMoveServiceKey, _ListToMoveService);
            navigationParameters.Add(ListToMoveService.ListToMoveLineKey, _SelectedLine.LigneListeDeplacer);
            navigationParameters.Add(StockConsultationService.StockConsultationServiceKey, stockConsultationService);
            await NavigationService.NavigateAsync(NavigationUris.ListToMoveStockPage, navigationParameters);
        }

        /// <summary>
        /// Sends the scan as the origin code along with the shared service and the selected line;
        /// since the service instance is shared, changes made on that page are seen here when
        /// DoInitialize reloads on return.
        /// </summary>
        protected virtual async Task NavigateToLocationChangeWithParameters(ILocationChangeService locationChangeService)
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(LocationChangeService.LocationChangeServiceKey, locationChangeService);
            navigationParameters.Add(LocationChangeService.LocationChangeScanOriginKey, Scan.Value);
            navigationParameters.Add(ListToMoveService.ListToMoveServiceKey, _ListToMoveService);
            navigationParameters.Add(ListToMoveService.ListToMoveLineKey, SelectedLine.LigneListeDeplacer);
            await NavigationService.NavigateAsync(NavigationUris.LocationChangePage, navigationParameters);
        }

        /// <summary>
        /// Sends the first part in _Scan2 under DoubleScanCode; DoInitialize reads the same key
        /// when the page navigates back here.
        /// </summary>
        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(DoubleScanService.DoubleScanCode, _Scan2);
            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, navigationParameters);
        }

        /// <summary>
        /// The unlock runs on a worker thread before going back; if Unlock throws, GoBackAsync is
        /// never reached and the exception goes to the caller.
        /// </summary>
        protected virtual async Task UnlockAndNavigateBack()
        {
            await Task.Run(() =>
            {
                _ListToMoveService.Unlock(ListToMove);
            });
            await NavigationService.GoBackAsync();
        }

        #endregion

        #region "Initialization"

        /// <summary>
        /// First-time setup runs here; OnNavigatedTo handles only back navigation, so the initial
        /// load is not repeated.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        /// <summary>
        /// Any mode other than Back returns at once; returning from the stock, location-change or
        /// double-scan pages reloads state with the parameters they send back.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            NavigationMode navigationMode = parameters.GetNavigationMode();
            if (!navigationMode.Equals(NavigationMode.Back))
            {
                return;
            }

            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        /// <summary>
        /// Order matters: the service is read first because SetPropertiesFromListToMoveTransaction
        /// and SetButtonsVisibility need it; when a back navigation carries no service key, the one
        /// kept from an earlier call is used.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(ListToMoveService.ListToMoveServiceKey))
                    {
                        _ListToMoveService = parameters.GetValue<IListToMoveService>(ListToMoveService.ListToMoveServiceKey);
                        // LinesTransaction being empty makes First throw, which the catch below
                        // reports as a navigation error.
                        ListToMove = _ListToMoveService.ListToMoveTransaction?.LinesTransaction?.First()?.LigneListeDeplacer?.ListeADeplacer;
                    }
                    // Coming back from the stock page clears both scan parts so an earlier code is
                    // not validated again.
                    if (parameters.ContainsKey(StockConsultationService.StockConsultationReturnKey))
                    {
                        ResetScan();
                    }
                    if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                    {
                        _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                    }
                    SetPropertiesFromListToMoveTransaction();
                    SetButtonsVisibility();
                });
                // Clearing the index then selecting by default leaves no row highlighted while
                // SelectedLine still holds a line when lines exist.
                ClearLineSelected();
                SelectLineByDefault();
                // A completed list skips revalidation and unlocks then leaves this page as well.
                if (parameters.ContainsKey(ListToMoveService.ListToMoveCompleted))
                {
                    await UnlockAndNavigateBack();
                    return;
                }
                // After a double scan, Scan still holds the first code and _Scan2 the second; a
                // valid pair resumes validation without user action, using the stored entry for
                // refocus.
                if (IsDoubleScanValid())
                {
                    await TryToValidate(ScanEntryReference);
                }
            }
            catch (Exception e)
            {
                // Any failure in the steps above is logged and shown with the localized
                // NavigationError title; nothing is rethrown.
                LogException(translations.Common.ResourceManager.GetString("NavigationError", webservices.Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", webservices.Config.SelectedLanguage), e.Message, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
            }
        }

        protected virtual bool IsValidScanDestination()
        {
            return Scan.Validate();
        }

        #endregion

        #region "Set ListToMove Status"

        protected virtual async Task SetListToMoveSuspended()
        {
            await TryToSetListToMoveStatus(ListStatus.Suspended);
        }

        protected virtual async Task SetListToMoveAnomaly()
        {
            await TryToSetListToMoveStatus(ListStatus.Anomaly);
        }

        /// <summary>
        /// Does nothing when no line is selected; on success the transaction is reloaded so grid,
        /// counters and label show the new status, and any error is shown instead of rethrown.
        /// </summary>
        protected virtual async Task TryToSetListToMoveStatus(ListStatus status)
        {
            if (IsSelectedLineValid())
            {
                try
                {
                    await SetListToMoveStatus(status);
                    await ReLoadTransaction();
                }
                catch (Exception e)
                {
                    ErrorMessage = e.Message;
                    await PageDialogService.DisplayAlertAsync("Erreur en mise à jour du statut de la ligne à déplacer", ErrorMessage, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
                }
            }
        }

        protected virtual async Task SetListToMoveStatus(ListStatus status)
        {
            await Task.Run(() =>
            {
                // Updates the status of the selected line of _ListToMove through the shared
                // service on a worker thread.
                _ListToMoveService.UpdateListToMoveStatus(_ListToMove, SelectedLine.LigneListeDeplacer, status);
            });
        }

        /// <summary>
        /// Rebuilds the transaction from _ListToMove and stores it back on the shared service
        /// before refreshing bound properties; SelectLineByDefault then changes SelectedLine only
        /// if it is null.
        /// </summary>
        protected virtual async Task ReLoadTransaction()
        {
            await Task.Run(() =>
            {
                _ListToMoveService.ListToMoveTransaction = ListToMoveTransactionFactory.GetListToMoveLinesTransaction(_ListToMove);
                SetPropertiesFromListToMoveTransaction();
            });
            SelectLineByDefault();
        }

        #endregion

        #region "Validating"

        /// <summary>
        /// Picks the first line if none is selected, loads stock for it, and navigates only on
        /// success; on failure the loader's message is shown with an empty title.
        /// </summary>
        protected virtual async Task TryToLoadStockAndNavigateToListToMoveStock()
        {
            SelectLineByDefault();
            IStockConsultationService stockConsultationService = StockConsultationServiceFactory.New();
            if (await LoadStockConsultationTransaction(stockConsultationService))
            {
                await NavigateToListToMoveStock(stockConsultationService);
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("", ErrorMessage, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// The exception is caught inside the worker task, so the awaited result is always a flag;
        /// ErrorMessage holds the reason when it is false.
        /// </summary>
        protected virtual async Task<bool> LoadStockConsultationTransaction(IStockConsultationService stockConsultationService)
        {
            bool isStockTransactionLoaded = false;
            await Task.Run(() =>
            {
                try
                {
                    stockConsultationService.LoadTransactionFromDocument(SelectedLine.LigneListeDeplacer);
                    isStockTransactionLoaded = true;
                }
                catch (Exception e)
                {
                    ErrorMessage = e.Message;
                    isStockTransactionLoaded = false;
                }
            });
            return isStockTransactionLoaded;
        }

        /// <summary>
        /// Returns true only when navigation took place; each failing check shows its own alert and
        /// falls through to false.
        /// </summary>
        protected virtual async Task<bool> TryToLoadAndNavigateToLocationChange()
        {
            if (Scan.Validate())
            {
                if (await IsListToMoveNotTerminated())
                {
                    if (await IsScanDestinationValid())
                    {
                        // Replaces the selection with the line whose number equals the service's
                        // ListToMoveSelectedNumeroLine; Find returns null when no line matches,
                        // and the load below then fails and is reported as a load error.
                        SelectedLine = Lines.Find(xElement => xElement.LigneListeDeplacer.NumeroLigne.Equals(_ListToMoveService.ListToMoveSelectedNumeroLine));
                        ILocationChangeService locationChangeService = LocationChangeServiceFactory.New();
                        if (await IsLocationChangeTransactionLoaded(locationChangeService))
                        {
                            await NavigateToLocationChangeWithParameters(locationChangeService);
                            return true;
                        }
                        else
                        {
                            await PageDialogService.DisplayAlertAsync("Erreur en chargement de changement d'emplacement", ErrorMessage, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
                        }
                    }
                    else
                    {
                        await PageDialogService.DisplayAlertAsync(translations.message.ResourceManager.GetString("IncorrectScan", webservices.Config.SelectedLanguage),
                                                                  ErrorMessage, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
                    }
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(string.Empty, "Liste à déplacer terminée", translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("Scan incorrect", ErrorMessage, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
            }
            return false;
        }

        protected virtual bool IsSelectedLineValid()
        {
            return SelectedLine != null;
        }

        /// <summary>
        /// True exactly when IsListToMoveAccessible succeeds; otherwise ErrorMessage holds the
        /// service's message for the caller's alert.
        /// </summary>
        protected virtual async Task<bool> IsScanDestinationValid()
        {
            bool isScanDestinationControled = false;
            if (await IsListToMoveAccessible())
            {
                isScanDestinationControled = true;
            }
            return isScanDestinationControled;
        }

        /// <summary>
        /// The factory's result is discarded; only whether it throws matters, and any exception is
        /// read as the list being terminated.
        /// </summary>
        protected virtual async Task<bool> IsListToMoveNotTerminated()
        {
            bool isListToMoveNotTerminated = true;
            await Task.Run(() =>
            {
                try
                {
                    ListToMoveTransactionFactory.GetListToMoveLinesTransaction(ListToMove);
                }
                catch (Exception)
                {
                    isListToMoveNotTerminated = false;
                }
            });
            return isListToMoveNotTerminated;
        }

        /// <summary>
        /// Picks the first line if none is selected, then lets the service check the scan against
        /// that line; any exception, including one from a null SelectedLine when there are no
        /// lines, gives false with its message in ErrorMessage.
        /// </summary>
        protected virtual async Task<bool> IsListToMoveAccessible()
        {
            bool isListToMoveAccessible = true;
            SelectLineByDefault();
            await Task.Run(() =>
            {
                try
                {
                    _ListToMoveService.GetListToMoveLineFromControlScan(Scan.Value, SelectedLine.LigneListeDeplacer);
                }
                catch (Exception e)
                {
                    ErrorMessage = e.Message;
                    isListToMoveAccessible = false;
                }
            });
            return isListToMoveAccessible;
        }

        /// <summary>
        /// Turns any exception from the background load into false with the message kept in
        /// ErrorMessage.
        /// </summary>
        protected virtual async Task<bool> IsLocationChangeTransactionLoaded(ILocationChangeService locationChangeService)
        {
            bool isLocationChangeTransactionLoaded = true;
            try
            {
                await LoadLocationChangeTransaction(locationChangeService);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                isLocationChangeTransactionLoaded = false;
            }
            return isLocationChangeTransactionLoaded;
        }

        /// <summary>
        /// Loads with both scan parts, the second possibly empty, then removes transaction lines
        /// whose article differs from the selected line's article.
        /// </summary>
        protected virtual async Task LoadLocationChangeTransaction(ILocationChangeService locationChangeService)
        {
            await Task.Run(() =>
            {
                locationChangeService.LoadTransaction(Scan.Value, _Scan2);
                locationChangeService.ExcludeTransactionLinesWithOtherArticle(SelectedLine.LigneListeDeplacer.Article);
            });
        }

        #endregion

        #region "Utilities"

        /// <summary>
        /// Copies config, columns, lines, counters and label from the service's current
        /// transaction; a null transaction or null ListToMove makes these steps throw.
        /// </summary>
        protected virtual void SetPropertiesFromListToMoveTransaction()
        {
            ColumnConfig = _ListToMoveService.ListToMoveTransaction.ColumnConfig;
            Columns = ColumnConfig.SetColumns();
            Lines = _ListToMoveService.ListToMoveTransaction.LinesTransaction;
            SetNumberOfLines();
            SetLabelOriginOrDestination();
        }

        protected virtual void SetButtonsVisibility()
        {
            IsSuspendEnabled = _ListToMoveService.IsSuspendEnabled;
            IsAnomalyEnabled = _ListToMoveService.IsAnomalyEnabled;
        }

        /// <summary>
        /// Counters come from the list header, not from Lines.Count.
        /// </summary>
        protected virtual void SetNumberOfLines()
        {
            NumberOfCountedLines = ListToMove.NombreLignesComptees;
            NumberOfLines = ListToMove.NombreLignes;
        }

        /// <summary>
        /// A Transfert1N of 2 shows the short origin label; any other value shows the short
        /// destination label.
        /// </summary>
        protected virtual void SetLabelOriginOrDestination()
        {
            if (ListToMove.Transfert1N.Equals(2))
            {
                LabelOriginOrDestination = translations.Common.ResourceManager.GetString("ShortOrigine", webservices.Config.SelectedLanguage);
                return;
            }
            LabelOriginOrDestination = translations.Common.ResourceManager.GetString("ShortDestination", webservices.Config.SelectedLanguage);
        }

        /// <summary>
        /// With a null selection and, say, three lines, the first line is selected; an existing
        /// selection or a null or empty line list leaves it unchanged.
        /// </summary>
        protected virtual void SelectLineByDefault()
        {
            if (SelectedLine == null && Lines != null && Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }
        protected virtual void ClearLineSelected()
        {
            SelectedLineIndex = -1;
        }

        /// <summary>
        /// An empty scan does nothing; otherwise the scan is cleared after every attempt, and the
        /// passed Entry gets focus back only when navigation did not happen.
        /// </summary>
        protected virtual async Task TryToValidate(object obj)
        {
            try
            {
                if (IsValidScanDestination())
                {
                    bool destinationValidated = await TryToLoadAndNavigateToLocationChange();
                    ResetScan();
                    if (!destinationValidated)
                    {
                        SetFocusEntry((Entry)obj);
                    }
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", webservices.Config.SelectedLanguage),
                                                          e.Message, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Both parts are cleared together so a later double-scan check never pairs a new first
        /// code with an old second one.
        /// </summary>
        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }

        /// <summary>
        /// The service decides whether the first code and the stored second code form a valid pair.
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
        /// Validation runs now only when the scan needs no second code; otherwise it resumes in
        /// DoInitialize after the double-scan page. Errors are shown and focus returns to the
        /// entry.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToValidate(obj);
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", webservices.Config.SelectedLanguage), e.Message, translations.Common.ResourceManager.GetString("OK", webservices.Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// False means validation is deferred to the double-scan page, not that the scan is wrong.
        /// </summary>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            bool isScanCompleted;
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

        #endregion
    }

    #endregion
}
