/*
 * Drives a scan-led preparation screen. The operator scans a destination pallet code, and the view
 * model then either opens the detail page to prepare the matching sheet line or, if that pallet is
 * already prepared, offers to cancel it. A preparation service arrives through navigation
 * parameters and holds the shared state (sheet, transaction, current pallet, overpacking); every
 * step reads and changes it, and blocking service calls run inside Task.Run. DoInitialize runs on
 * first navigation and again on each back navigation: it reads parameters, recomputes the SSCC
 * button states, then routes. Commands run their work through ExecuteTask, and most failures are
 * reported through alert dialogs.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using System.Collections.Generic;
using Prism.Commands;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using static com.jallarel.dotnet.stocksrf.translations.Common;
using static com.jallarel.dotnet.stocksrf.translations.preparation;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using System.Globalization;
using static com.jallarel.dotnet.stocksrf.translations.message;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Relies on ViewModelBase for CanNavigate, ExecuteTask, the navigation and dialog services and
    /// logging. Members that dereference _PreparationService without a check need DoInitialize to
    /// have received the service first.
    /// </summary>
    public class PreparationFreePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Not built in the constructor: it is assigned from the PreparationServiceKey navigation
        /// parameter. The same reference is passed on to every page this one opens, so those pages
        /// work on the same preparation state.
        /// </summary>
        protected IPreparationService _PreparationService;
        protected IPalletService _PalletService;
        protected IStockConsultationService _StockConsultationService;
        /// <summary>
        /// Decides whether a scanned code needs a second scan and whether a first and second code
        /// form a complete pair.
        /// </summary>
        protected IDoubleScanService _DoubleScanService;

        #region Properties
        /// <summary>
        /// Holds the scanned destination code. Its only validation rule rejects null or empty
        /// values, so Validate fails right after ResetScan.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        public virtual ValidatableObject<string> Scan
        {
            get
            {
                return _Scan;
            }
            set
            {
                SetProperty(ref _Scan, value);
            }
        }

        /// <summary>
        /// Second code of a double scan, filled from the DoubleScanCode parameter when the double
        /// scan page returns. It is cleared together with Scan and passed alongside it to the stock
        /// line loads.
        /// </summary>
        protected string _Scan2;

        /// <summary>
        /// Filled from the PreparationScanOriginKey parameter during initialization.
        /// </summary>
        protected string _ScanOrigin;
        public virtual string ScanOrigin
        {
            get
            {
                return _ScanOrigin;
            }
            set
            {
                SetProperty(ref _ScanOrigin, value);
            }
        }

        protected PreparationSheet _PreparationSheet;
        public virtual PreparationSheet PreparationSheet
        {
            get
            {
                return _PreparationSheet;
            }
            set
            {
                SetProperty(ref _PreparationSheet, value);
            }
        }
        protected bool _IsNotFoundCommandEnabled;
        public virtual bool IsNotFoundCommandEnabled
        {
            get
            {
                return _IsNotFoundCommandEnabled;
            }
            set
            {
                SetProperty(ref _IsNotFoundCommandEnabled, value);
            }
        }
        protected bool _IsStockCommandEnabled;
        public virtual bool IsStockCommandEnabled
        {
            get
            {
                return _IsStockCommandEnabled;
            }
            set
            {
                SetProperty(ref _IsStockCommandEnabled, value);
            }
        }
        protected bool _IsStartSsccCommandEnabled;
        public virtual bool IsStartSsccCommandEnabled
        {
            get
            {
                return _IsStartSsccCommandEnabled;
            }
            set
            {
                SetProperty(ref _IsStartSsccCommandEnabled, value);
            }
        }
        protected bool _IsEndSsccCommandEnabled;
        public virtual bool IsEndSsccCommandEnabled
        {
            get
            {
                return _IsEndSsccCommandEnabled;
            }
            set
            {
                SetProperty(ref _IsEndSsccCommandEnabled, value);
            }
        }
        protected bool _IsScanEnabled;
        public virtual bool IsScanEnabled
        {
            get
            {
                return _IsScanEnabled;
            }
            set
            {
                SetProperty(ref _IsScanEnabled, value);
            }
        }
        protected ObservableCollection<ElementTransactionRF> _Lines;
        public virtual ObservableCollection<ElementTransactionRF> Lines
        {
            get
            {
                return _Lines;
            }
            set
            {
                SetProperty(ref _Lines, value);
            }
        }
        protected ElementTransactionRF _SelectedLine;
        public virtual ElementTransactionRF SelectedLine
        {
            get
            {
                return _SelectedLine;
            }
            set
            {
                // SetProperty must run before the two access methods, because both read
                // SelectedLine to recompute the stock and not-found button states.
                SetProperty(ref _SelectedLine, value);
                SetStockCommandAccess();
                SetNotFoundCommandAccess();
            }
        }
        /// <summary>
        /// Falls back to the first line's sheet line when nothing is selected. A null Lines gives
        /// null, but an empty Lines makes First throw InvalidOperationException.
        /// </summary>
        protected virtual PreparationSheetLine PreparationSheetLine
        {
            get
            {
                return SelectedLine?.LigneBonPreparation ?? Lines?.First()?.LigneBonPreparation;
            }
        }
        protected ColumnConfig _ColumnConfig;
        public virtual ColumnConfig ColumnConfig
        {
            get
            {
                return _ColumnConfig;
            }
            set
            {
                SetProperty(ref _ColumnConfig, value);
            }
        }

        protected Columns _Columns;
        public virtual Columns Columns
        {
            get
            {
                return _Columns;
            }
            set
            {
                SetProperty(ref _Columns, value);
            }
        }
        /// <summary>
        /// Read through from the preparation service on every access, so it follows changes the
        /// service makes; it is null while no service has been received.
        /// </summary>
        protected virtual Pallet CurrentPallet
        {
            get
            {
                return _PreparationService?.CurrentPallet;
            }
        }
        /// <summary>
        /// Set by DoInitialize when the stock consultation page returns. It makes RouteOnInitialize
        /// start preparation directly if the scan passes validation.
        /// </summary>
        protected bool _IsNavigateBackFromStockSelection;
        /// <summary>
        /// Records whether the latest initialization came from a new or a back navigation.
        /// ControlSsccReuseByContextAsync uses it to choose between asking about the pallet in
        /// progress and silently recomputing the flags.
        /// </summary>
        protected NavigationMode _NavigationContext;
        #endregion

        #region Commands
        public virtual ICommand OkCommand
        {
            get;
            protected set;
        }
        public virtual ICommand StockCommand
        {
            get;
            protected set;
        }
        public virtual ICommand NotFoundCommand
        {
            get;
            protected set;
        }
        public virtual ICommand StartSsccCommand
        {
            get;
            protected set;
        }
        public virtual ICommand EndSsccCommand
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
            protected set;
        }
        public virtual ICommand ScanEntryCompletedCommand
        {
            get;
            protected set;
        }
        #endregion

        /// <summary>
        /// Creates the pallet, stock consultation and double scan services itself; the preparation
        /// service comes later through navigation. Scan must be created before ResetScan runs at
        /// the end, since ResetScan writes Scan.Value.
        /// </summary>
        public PreparationFreePageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _Columns = new Columns();

            _PalletService = PalletServiceFactory.New();
            _StockConsultationService = StockConsultationServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();

            // Both line-dependent buttons start disabled until a line is selected.
            IsNotFoundCommandEnabled = false;
            IsStockCommandEnabled = false;

            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> validationRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(validationRule);

            // Most commands depend only on CanNavigate. The two SSCC commands also depend on their
            // own enabled flag, so they observe both properties and re-evaluate when either one
            // changes.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            StockCommand = new DelegateCommand(DoStockCommand).ObservesCanExecute(() => CanNavigate);
            NotFoundCommand = new DelegateCommand(DoNotFoundCommand).ObservesCanExecute(() => CanNavigate);
            StartSsccCommand = new DelegateCommand<object>(DoStartSsccCommand, o => CanNavigate && IsStartSsccCommandEnabled).ObservesProperty(() => CanNavigate).ObservesProperty(() => IsStartSsccCommandEnabled);
            EndSsccCommand = new DelegateCommand<object>(DoEndSsccCommand, o => CanNavigate && IsEndSsccCommandEnabled).ObservesProperty(() => CanNavigate).ObservesProperty(() => IsEndSsccCommandEnabled);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            // The two entry commands have no can-execute condition and expect their command
            // parameter to be the Entry control.
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);

            ResetScan();
            ResetNavigationVariables();
        }

        /// <summary>
        /// The cast throws if the binding passes anything other than an Entry. After focusing, the
        /// first line is selected, which also recomputes the stock and not-found button states.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            ((Entry)obj).Focus();

            SelectLineByDefault();
        }
        #region Methods

        /// <summary>
        /// Same validation path as OkCommand, but it carries the Entry so that a failed preparation
        /// can clear the scan and put focus back on the field.
        /// </summary>
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }

        public virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToValidateScan);
        }
        
        public virtual async void DoStockCommand()
        {
            await ExecuteTask(TryToLoadStockAndNavigateToPreparationStock);
        }

        public virtual async void DoNotFoundCommand()
        {
            await ExecuteTask(TryToReallocateSelectedLine);
        }

        /// <summary>
        /// The entry is refocused once the awaited SSCC work is done, so the operator can scan the
        /// next code.
        /// </summary>
        protected virtual async void DoStartSsccCommand(object obj)
        {
            await ExecuteTask(TryToPrintAndGenerateNewSscc);
            DoScanEntryFocusedCommand(obj);
        }

        protected virtual async void DoEndSsccCommand(object obj)
        {
            await ExecuteTask(TryToSelectAndPrintSscc);
            DoScanEntryFocusedCommand(obj);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToUnlockAndNavigateBack);
        }

        /// <summary>
        /// First arrival on the page: the context is marked New, so the SSCC check may ask the user
        /// whether to reuse the pallet in progress.
        /// </summary>
        public async override Task InitializeAsync(INavigationParameters parameters)
        {
            _NavigationContext = NavigationMode.New;
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        /// <summary>
        /// Only back navigations re-run initialization here; forward arrivals go through
        /// InitializeAsync instead.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            if(parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                _NavigationContext = NavigationMode.Back;
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
        }
        #endregion

        #region Bll Methods
        /// <summary>
        /// Reads the parameters on a worker thread, then settles the SSCC button states and routes.
        /// Any exception along the way is logged and shown as a navigation error alert instead of
        /// being rethrown.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() => 
                {
                    // Cleared on every initialization so that an earlier return from stock
                    // selection does not trigger routing again.
                    ResetNavigationVariables();
                    if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                    {
                        _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);

                        // Runs only when a service arrives, and replaces sheet, column layout and
                        // lines with that service's current transaction.
                        SetPropertiesFromStockConsultationTransaction();
                    }
                    if (parameters.ContainsKey(StockConsultationService.StockConsultationReturnKey))
                    {
                        // Order matters here: the scan is cleared before the origin and stock line
                        // keys below may refill it. A returning stock selection therefore ends
                        // with whatever value those keys carry.
                        _IsNavigateBackFromStockSelection = true;
                        ResetScan();
                    }
                    if (parameters.ContainsKey(StockConsultationService.StockConsultationScanOriginKey))
                    {
                        Scan.Value = parameters.GetValue<string>(StockConsultationService.StockConsultationScanOriginKey);
                    }
                    // Dereferences _PreparationService, so a service must have been received in
                    // this initialization or an earlier one.
                    if (parameters.ContainsKey(PreparationService.PreparationSelectedOverpackingKey))
                    {
                        _PreparationService.CurrentOverPacking = parameters.GetValue<OverPacking>(PreparationService.PreparationSelectedOverpackingKey);
                    }
                    if (parameters.ContainsKey(PreparationService.PreparationScanOriginKey))
                    {
                        ScanOrigin = parameters.GetValue<string>(PreparationService.PreparationScanOriginKey);
                    }
                    // Read after the stock consultation origin key. When both keys are present,
                    // the selected stock line code is the value left in Scan.
                    if (parameters.ContainsKey(PreparationService.PreparationSelectedStockLineKey))
                    {
                        Scan.Value = parameters.GetValue<string>(PreparationService.PreparationSelectedStockLineKey);
                    }
                    // Present when the double scan page returns; RouteOnInitialize then checks the
                    // pair.
                    if(parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                    {
                        _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                    }
                });

                // Runs before routing. On a new navigation, the question about reusing the pallet
                // in progress therefore appears before any automatic preparation.
                await ControlSsccReuseByContextAsync();

                await RouteOnInitialize();
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Passes the shared preparation service, the selected sheet line, the freshly loaded stock
        /// consultation service and that line's item to the stock page. _SelectedLine must be
        /// non-null here.
        /// </summary>
        protected virtual async Task NavigateToPreparationStock(IStockConsultationService stockConsultationService)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            parameters.Add(PreparationService.PreparationLineKey, _SelectedLine.LigneBonPreparation);
            parameters.Add(StockConsultationService.StockConsultationServiceKey, stockConsultationService);
            parameters.Add(StockConsultationService.StockConsultationItemKey, _SelectedLine.LigneBonPreparation.Article);

            await NavigationService.NavigateAsync(NavigationUris.PreparationStockPage, parameters);
        }

        protected virtual async Task NavigateToPreparationPalletizationPage()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);

            await NavigationService.NavigateAsync(NavigationUris.PreparationPalletizationPage, parameters);
        }

        /// <summary>
        /// Sends the current Scan.Value as the scan origin, so it has to run before ResetScan
        /// clears the scan. TryToDoPreparation navigates first and resets afterwards.
        /// </summary>
        protected virtual async Task NavigateToPreparationDetailToPrepare()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            parameters.Add(PreparationService.PreparationLineKey, _SelectedLine.LigneBonPreparation);
            parameters.Add(PreparationService.PreparationScanOriginKey, Scan.Value);

            await NavigationService.NavigateAsync(NavigationUris.PreparationDetailPage, parameters);
        }

        /// <summary>
        /// Unlike the prepare variant, it takes the sheet line as an argument and sends no scan
        /// origin.
        /// </summary>
        protected virtual async Task NavigateToPreparationDetailToCancelPallet(PreparationSheetLine preparationSheetLine)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            parameters.Add(PreparationService.PreparationLineKey, preparationSheetLine);

            await NavigationService.NavigateAsync(NavigationUris.PreparationDetailPage, parameters);
        }

        /// <summary>
        /// Back navigation happens even when unlocking fails; the failure is only shown to the user
        /// first.
        /// </summary>
        protected virtual async Task TryToUnlockAndNavigateBack()
        {
            try
            {
                await UnlockPreparationSheet(this.PreparationSheet);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            await NavigateBack();
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Hands only the second code to the double scan page; its result comes back through the
        /// DoubleScanCode parameter on back navigation.
        /// </summary>
        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(DoubleScanService.DoubleScanCode, _Scan2);

            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, parameters);
        }
        /// <summary>
        /// Three outcomes. After stock selection, preparation starts only if the scan validates.
        /// Otherwise a complete double scan (Scan plus _Scan2) starts preparation. Otherwise the
        /// first line is selected and the page waits for a scan.
        /// </summary>
        protected virtual async Task RouteOnInitialize()
        {
            if(_IsNavigateBackFromStockSelection)
            {
                // TryToDoPreparation checks the scan again; this earlier check keeps an empty scan
                // from raising its missing-scan alert.
                if (await IsScanDestinationValid())
                {
                    await TryToDoPreparation();
                }
            }
            else if(IsDoubleScanValid())
            {
                await TryToDoPreparation();
            }
            else
            {
                SelectLineByDefault();
            }
        }

        protected virtual async Task UnlockPreparationSheet(PreparationSheet preparationSheet)
        {
            await Task.Run(() =>
            {
                _PreparationService.UnlockPreparationSheet(preparationSheet);
            });
        }

        protected virtual bool LineIsSelected()
        {
            return this._SelectedLine != null;
        }

        protected virtual string GetTransactionMessage()
        {
            return _PreparationService.GetTransactionMessage();
        }

        /// <summary>
        /// Finds the displayed line matching the transaction's eligible sheet line number, selects
        /// it, and reports whether one was found. A single match is selected directly. With several
        /// matches, only a detail-allocated first match is resolved further: picked stock lines are
        /// tried in order, and the first whose stock code equals a candidate's CodeLigneStock wins.
        /// For example, candidates with stock codes S1 and S2 and picked lines S9 then S2 select
        /// the S2 line.
        /// </summary>
        protected virtual bool LineContainsPreparationSheetLine()
        {
            List<ElementTransactionRF> foundLines = Lines.Where(l => l.LigneBonPreparation.NumeroLignePreparation == _PreparationService.PreparationTransaction.LigneBPEligible).ToList();
            if (foundLines.Count == 0)
                return false;

            if(foundLines.Count == 1)
            {
                SelectedLine = foundLines[0];
                return true;
            }

            ElementTransactionRF foundLine = null;
            if(foundLines[0].LigneBonPreparation.AllocationDetaillee)
            {
                foreach (PickedStockLine psl in _PreparationService.PreparationTransaction.PickedStockLines)
                {
                    // SingleOrDefault throws if two candidates carry the same stock code.
                    foundLine = foundLines.SingleOrDefault(l => l.LigneBonPreparation.CodeLigneStock == psl.StockLine.Code);
                    if (foundLine != null)
                        break;
                }
            }
            

            // Assigning here also clears any previous selection when nothing matched, and it
            // updates the button states.
            SelectedLine = foundLine;
            if (SelectedLine != null)
                return true;

            return false;
        }

        /// <summary>
        /// Needs _PreparationService with a loaded transaction. Columns are derived from the
        /// transaction's column config, and Lines becomes a new collection copied from the
        /// transaction lines.
        /// </summary>
        protected virtual void SetPropertiesFromStockConsultationTransaction()
        {
            PreparationSheet = _PreparationService.PreparationSheet;
            ColumnConfig = _PreparationService.PreparationTransaction.ColumnConfig;
            Columns = ColumnConfig.SetColumns();
            Lines = new ObservableCollection<ElementTransactionRF>(_PreparationService.PreparationTransaction.LinesTransaction);
        }

        /// <summary>
        /// Does nothing on an empty list, so SelectedLine keeps its previous value.
        /// </summary>
        protected virtual void SelectLineByDefault()
        {
            if(Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }

        /// <summary>
        /// Stock lookup is offered only for a selected line that is not detail-allocated. The
        /// &amp;&amp; stops before the allocation check when no line is selected, which would
        /// otherwise dereference null.
        /// </summary>
        protected virtual void SetStockCommandAccess()
        {
            IsStockCommandEnabled = IsSelectedLineValid() && !IsSelectedLineDetailledAllocated();
        }

        /// <summary>
        /// Not-found covers the opposite case: a selected, detail-allocated line, and only for
        /// users granted the NotFoundButton function.
        /// </summary>
        protected virtual void SetNotFoundCommandAccess()
        {
            IsNotFoundCommandEnabled = IsSelectedLineValid() && IsSelectedLineDetailledAllocated() && User.Current.IsFunctionAuthorized(User.FunctionName.NotFoundButton);
        }

        /// <summary>
        /// The two branches are exclusive. New may show a dialog and close the current pallet; Back
        /// only recomputes the flags from the pallet in progress.
        /// </summary>
        protected virtual async Task ControlSsccReuseByContextAsync()
        {
            if (_NavigationContext.Equals(NavigationMode.New))
            {
                await ControlSsccReuseOpeningAsync();
            }
            if (_NavigationContext.Equals(NavigationMode.Back))
            {
                ControlSsccReuse();
            }
        }

        /// <summary>
        /// When a start SSCC is required and a pallet is in progress, the user is asked about
        /// reuse. Yes gives scan on, start off, end on. No closes the pallet and gives scan off,
        /// start on, end off. With no pallet in progress, the flags are the same as for No, without
        /// asking. When no start SSCC is required, all three are enabled.
        /// </summary>
        protected virtual async Task ControlSsccReuseOpeningAsync()
        {
            if (IsStartSsccRequired())
            {
                // The && skips the dialog when no pallet is in progress, which matters because
                // IsLastPalletReused reads CurrentPallet.Code.
                bool isScanEnabled = IsPalletInProgress() && await IsLastPalletReused();

                SetSsccCommandAccesses(isScanEnabled, !isScanEnabled, isScanEnabled);
            }
            else
            {
                SetSsccCommandAccesses(true, true, true);
            }
        }
        /// <summary>
        /// Same flag table as the opening check but without the dialog. It is used after back
        /// navigation and after each SSCC print.
        /// </summary>
        protected virtual void ControlSsccReuse()
        {
            if (IsStartSsccRequired())
            {
                bool isScanEnabled = IsPalletInProgress();

                SetSsccCommandAccesses(isScanEnabled, !isScanEnabled, isScanEnabled);
            }
            else
            {
                SetSsccCommandAccesses(true, true, true);
            }
        }
        /// <summary>
        /// The %P placeholder in the message is replaced by the current pallet code. Answering No
        /// ends that pallet's SSCC and clears pallet, location and overpacking from the service
        /// before returning false.
        /// </summary>
        protected virtual async Task<bool> IsLastPalletReused()
        {
            bool isLastPalletReused = await PageDialogService.DisplayAlertAsync(TranslateCommon("PalletRetrieving"), TranslateCommon("RetrieveTheLastPallet").Replace("%P", CurrentPallet.Code), TranslateCommon("Yes"), TranslateCommon("No"));
            if (!isLastPalletReused)
            {
                await EndCurrentSscc();
            }

            return isLastPalletReused;
        }

        /// <summary>
        /// The parameters map one to one onto the three bound flags. Setting the SSCC flags
        /// re-evaluates their commands through ObservesProperty.
        /// </summary>
        protected virtual void SetSsccCommandAccesses(bool isScanEnabled, bool isStartSsccEnabled, bool isEndSsccEnables)
        {
            IsScanEnabled = isScanEnabled;
            IsStartSsccCommandEnabled = isStartSsccEnabled;
            IsEndSsccCommandEnabled = isEndSsccEnables;
        }

        protected virtual bool IsStartSsccRequired()
        {
            return _PreparationService.PreparationTransaction.IsButtonStartSsccRequired;
        }

        /// <summary>
        /// A pallet counts as in progress whenever the service holds a current pallet.
        /// </summary>
        protected virtual bool IsPalletInProgress()
        {
            return CurrentPallet != null;
        }

        /// <summary>
        /// Closes the current pallet's SSCC on a worker thread, then clears the service's current
        /// pallet, location and overpacking.
        /// </summary>
        protected virtual async Task EndCurrentSscc()
        {
            await Task.Run(() =>
            {
                _PreparationService.EndPreparationSscc(this.PreparationSheet, CurrentPallet);
            });
            ResetCurrentLocationAndPalletsList();
        }

        /// <summary>
        /// Runs the service lookup on a worker thread and returns the pallet it yields.
        /// </summary>
        protected virtual async Task<Pallet> GetPalletInProgress(PreparationSheet preparationSheet)
        {
            Pallet palletInProgress = null;
            await Task.Run(() =>
            {
                palletInProgress = _PreparationService.GetPalletInProgress(preparationSheet);
            });

            return palletInProgress;
        }

        protected virtual bool IsSelectedLineValid()
        {
            return this.SelectedLine != null;
        }

        /// <summary>
        /// Assumes a selected line with a non-null LigneBonPreparation; callers check
        /// IsSelectedLineValid first.
        /// </summary>
        protected virtual bool IsSelectedLineDetailledAllocated()
        {
            return this.SelectedLine.LigneBonPreparation.AllocationDetaillee;
        }

        /// <summary>
        /// The item counts as defined only when the sheet line, its Article and a non-empty
        /// CodeArticle are all present.
        /// </summary>
        protected virtual bool IsSelectedLineItemValid()
        {
            return this.SelectedLine.LigneBonPreparation != null
                    && this.SelectedLine.LigneBonPreparation.Article != null
                    && !String.IsNullOrEmpty(this.SelectedLine.LigneBonPreparation.CodeArticle);
        }

        /// <summary>
        /// Runs Scan validation on a worker thread. An exception is stored in ErrorMessage and
        /// treated as an invalid scan instead of propagating.
        /// </summary>
        protected virtual async Task<bool> IsScanDestinationValid()
        {
            bool isScanDestinationControled = false;

            try
            {
                await Task.Run(() =>
                {
                    if (IsScanValid())
                        isScanDestinationControled = true;

                });
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;

                isScanDestinationControled = false;
            }

            return isScanDestinationControled;
        }

        /// <summary>
        /// Main preparation step. With a valid scan, an already prepared destination pallet leads
        /// to the cancel flow and any other pallet to the prepare flow; the scan is cleared
        /// afterwards in both cases. An invalid scan shows the missing-scan alert. Returns true
        /// only when the chosen flow reports success; errors become alerts and a false result.
        /// </summary>
        protected virtual async Task<bool> TryToDoPreparation()
        {
            bool isScanValidated = false;

            try
            {
                if (await IsScanDestinationValid())
                {
                    if (await IsPalletAlreadyPrepared())
                    {
                        isScanValidated = await TryToCancelPallet();
                    }
                    else
                    {
                        isScanValidated = await TryToLoadPreparationDetails();
                    }

                    // Cleared only after the detail page navigation has already read Scan.Value.
                    ResetScan();
                }
                else
                {
                    isScanValidated = false;
                    await PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("missingScan", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            catch (Exception ex)
            {
                isScanValidated = false;
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            return isScanValidated;
        }

        /// <summary>
        /// Entry-bound variant. It does nothing for an invalid scan. When preparation reports
        /// failure, it clears the scan and refocuses the entry for another attempt.
        /// </summary>
        protected virtual async Task TryToDoPreparation(object obj)
        {
            try
            {
                if (IsScanValid() && !await TryToDoPreparation())
                {
                    ResetScan();
                    SetFocusEntry((Entry)obj);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual void ResetNavigationVariables()
        {
            _IsNavigateBackFromStockSelection = false;
        }

        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }

        /// <summary>
        /// Side effect: builds the destination pallet from the scanned code and the user's site and
        /// stores it on the service. It then asks the pallet service, with the sheet and the
        /// transaction's Norme128 setting, whether that pallet was already prepared.
        /// </summary>
        protected virtual async Task<bool> IsPalletAlreadyPrepared()
        {
            bool isPalletAlreadyPrepared = false;

            await Task.Run(() =>
            {
                _PreparationService.DestinationPallet = PalletFactory.New(Scan.Value, User.Current.Site);

                isPalletAlreadyPrepared = _PalletService.IsAlreadyPrepared(
                _PreparationService.DestinationPallet,
                _PreparationSheet, _PreparationService.PreparationTransaction.Norme128);
            });

            return isPalletAlreadyPrepared;
        }

        /// <summary>
        /// Selects the first line whose internal line number equals the given value, skipping lines
        /// without a sheet line. The selection is unchanged when nothing matches.
        /// </summary>
        protected virtual void SetSelectedLine(int selectedIndex)
        {
            foreach(ElementTransactionRF l in Lines)
            {
                if (l.LigneBonPreparation != null)
                {
                    if (l.LigneBonPreparation.NumeroLigneInterne.Equals(selectedIndex))
                    {
                        SelectedLine = l;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// On confirmation, the service's current pallet is cleared before the stock lines to
        /// cancel are loaded and the detail page opens. Refusing returns false without changes;
        /// errors are logged and shown.
        /// </summary>
        protected virtual async Task<bool> TryToCancelPallet()
        {
            bool isCancelled = false;

            try
            {
                if (await ConfirmCancelPallet())
                {
                    _PreparationService.CurrentPallet = null;
                    await LoadAndNavigateToPreparationDetailToCancelPallet();
                    isCancelled = true;
                }
                else
                {
                    isCancelled = false;
                }
            }
            catch(Exception ex)
            {
                isCancelled = false;
                LogService.Error(ex, ex.Message);
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            return isCancelled;
        }

        /// <summary>
        /// Yes returns true. The title and the first paragraph of the body come from the same
        /// resource.
        /// </summary>
        protected virtual async Task<bool> ConfirmCancelPallet()
        {
            return await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("PalletAlreadyPrepared", Config.SelectedLanguage),
                                                        message.ResourceManager.GetString("PalletAlreadyPrepared", Config.SelectedLanguage)
                                                            + Environment.NewLine + Environment.NewLine
                                                            + message.ResourceManager.GetString("CancelThePalletModifications", Config.SelectedLanguage),
                                                        Common.ResourceManager.GetString("Yes", Config.SelectedLanguage),
                                                        Common.ResourceManager.GetString("No", Config.SelectedLanguage));
        }

        /// <summary>
        /// Uses the selected line, or the first line when none is selected, which needs Lines to be
        /// non-empty.
        /// </summary>
        protected virtual async Task LoadAndNavigateToPreparationDetailToCancelPallet()
        {
            await LoadStockLinesToCancel();
            await ShowTransactionMessage();

            PreparationSheetLine preparationSheetLine = null;
            if (SelectedLine != null)
            {
                preparationSheetLine = this.SelectedLine.LigneBonPreparation;
            }
            else
            {
                preparationSheetLine = Lines.First().LigneBonPreparation;
            }

            await NavigateToPreparationDetailToCancelPallet(preparationSheetLine);
        }

        /// <summary>
        /// Passes both scan codes and the current sheet to the service on a worker thread.
        /// </summary>
        protected virtual async Task LoadStockLinesToCancel()
        {
            await Task.Run(() =>
            {
                _PreparationService.LoadStockLinesToCancel(Scan.Value, _Scan2, this.PreparationSheet);
            });
        }

        /// <summary>
        /// A load that throws is tried once more; a second exception reaches
        /// TryToLoadPreparationDetails. The transaction message and the detail page appear only if
        /// the eligible sheet line is found among the lines. Otherwise a line-not-found alert is
        /// shown and the method still completes normally.
        /// </summary>
        protected virtual async Task LoadAndNavigateToPreparationDetailToPrepare()
        {
            try
            {
                await LoadStockLinesToPrepare();
            }
            catch(Exception)
            {
                await LoadStockLinesToPrepare();
            }

            if (LineContainsPreparationSheetLine())
            {
                await ShowTransactionMessage();

                await NavigateToPreparationDetailToPrepare();
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), message.ResourceManager.GetString("PTLineNotFound", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Shows the service's transaction message only when it is non-empty.
        /// </summary>
        protected virtual async Task ShowTransactionMessage()
        {
            string message = GetTransactionMessage();
            if (!String.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LoadStockLinesToPrepare()
        {
            await Task.Run(() =>
            {
                _PreparationService.LoadStockLinesToPrepare(Scan.Value, _Scan2, PreparationSheet);
            });
        }

        /// <summary>
        /// Returns true whenever loading and navigation finish without an exception.
        /// </summary>
        protected virtual async Task<bool> TryToLoadPreparationDetails()
        {
            bool isPrepared = false;

            try
            {
                await LoadAndNavigateToPreparationDetailToPrepare();
                isPrepared = true;
            }
            catch(Exception ex)
            {
                isPrepared = false;

                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            return isPrepared;
        }

        /// <summary>
        /// Not-found flow: after confirmation, the selected detail-allocated line is reallocated
        /// and the transaction reloaded. The first line is then selected again, because the line
        /// collection has been replaced.
        /// </summary>
        protected virtual async Task TryToReallocateSelectedLine()
        {
            try
            {
                if(await IsNotFoundActionConfirmed())
                {
                    await ReallocatePreparationSheetLine();
                    await RefreshLines();

                    SelectLineByDefault();
                }
            }
            catch(Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// The action sheet returns the label of the pressed button, so the choice counts as
        /// confirmed only when it equals the OK label.
        /// </summary>
        protected virtual async Task<bool> IsNotFoundActionConfirmed()
        {
            string confirmLabel = Common.ResourceManager.GetString("OK", Config.SelectedLanguage);
            string actionConfirmationResult = await PageDialogService.DisplayActionSheetAsync(message.ResourceManager.GetString("ConfirmStockNotFound", Config.SelectedLanguage),
                                                                                              Common.ResourceManager.GetString("Cancel", Config.SelectedLanguage),
                                                                                              confirmLabel);

            return actionConfirmationResult.Equals(confirmLabel);
        }

        /// <summary>
        /// Rechecks the selection inside the worker, so a line that is missing or not
        /// detail-allocated is skipped without error.
        /// </summary>
        protected virtual async Task ReallocatePreparationSheetLine()
        {
            await Task.Run(() =>
            {
                if (IsSelectedLineValid() && IsSelectedLineDetailledAllocated())
                {
                    _PreparationService.ReallocatePreparationSheetLine(SelectedLine.LigneBonPreparation);
                }
            });
        }

        /// <summary>
        /// Reloads the transaction by sheet number and replaces Lines with a new collection, so the
        /// old SelectedLine object is no longer in the list.
        /// </summary>
        protected virtual async Task RefreshLines()
        {
            await Task.Run(() =>
            {
                _PreparationService.LoadTransaction(_PreparationService.PreparationSheet.NumeroBonPreparation);
                Lines = new ObservableCollection<ElementTransactionRF>(_PreparationService.PreparationTransaction.LinesTransaction);
            });
        }

        /// <summary>
        /// A new stock consultation service is created for each request instead of reusing the
        /// field, and it is handed to the stock page after loading.
        /// </summary>
        protected virtual async Task TryToLoadStockAndNavigateToPreparationStock()
        {
            try
            {
                IStockConsultationService stockConsultationService = StockConsultationServiceFactory.New();

                await LoadStockLines(stockConsultationService);
                await NavigateToPreparationStock(stockConsultationService);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Loads only for a selected line with a defined item; otherwise an alert says whether no
        /// line is selected or the item is not defined.
        /// </summary>
        protected virtual async Task LoadStockLines(IStockConsultationService stockConsultationService)
        {
            if (IsSelectedLineValid())
            {
                if (IsSelectedLineItemValid())
                {
                    await LoadStockConsultationTransaction(stockConsultationService);
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("ItemNotDefined", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LoadStockConsultationTransaction(IStockConsultationService stockConsultationService)
        {
            await Task.Run(() =>
            {
                stockConsultationService.LoadTransactionFromDocument(SelectedLine.LigneBonPreparation);
            });
        }

        /// <summary>
        /// End-SSCC flow: print and close the pallet, clear the current pallet, location and
        /// overpacking, recompute the button states from that cleared state, then offer the
        /// palletization page. A failure at any step skips the remaining steps and is logged and
        /// shown.
        /// </summary>
        protected virtual async Task TryToSelectAndPrintSscc()
        {
            try
            {
                await PrintSsccEnd();
                ResetCurrentLocationAndPalletsList();
                ControlSsccReuse();
                await SelectOverpackingFromPalletization();
            }
            catch (Exception ex)
            {
                LogError(ex.Message, ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// The palletization page opens only when the transaction has a palletization option, no
        /// overpacking is current, a sheet line is available, and the loaded overpacking list is
        /// not empty.
        /// </summary>
        protected virtual async Task SelectOverpackingFromPalletization()
        {
            if (IsPalletizationManaging() && PreparationSheetLine != null)
            {
                await LoadOverPackingList(PreparationSheetLine);

                if (IsOverPackingListNotEmpty())
                {
                    await NavigateToPreparationPalletizationPage();
                }
            }
        }

        protected virtual bool IsPalletizationManaging()
        {
            return !String.IsNullOrEmpty(_PreparationService.PreparationTransaction.OptionPalettisation) && _PreparationService.CurrentOverPacking == null;
        }

        protected virtual bool IsOverPackingListNotEmpty()
        {
            // A count of zero means there is no overpacking to choose, so the palletization page
            // is skipped.
            return !_PreparationService.OverPackingsList.Count.Equals(0);
        }

        protected virtual async Task LoadOverPackingList(PreparationSheetLine preparationSheetLine)
        {
            await Task.Run(() =>
            {
                _PreparationService.LoadOverPackingList(preparationSheetLine);
            });
        }

        /// <summary>
        /// Start-SSCC flow: close the current SSCC, generate a new one, print it and record its
        /// start, then recompute the button states. An exception in any step skips the steps after
        /// it.
        /// </summary>
        protected virtual async Task TryToPrintAndGenerateNewSscc()
        {
            try
            {
                await PrintSsccEnd();
                await GenerateNewStartSscc();
                await PrintSsccStart();
                ControlSsccReuse();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Printing happens first; the start is then recorded against the sheet and whichever
        /// pallet is current at that moment.
        /// </summary>
        protected virtual async Task PrintSsccStart()
        {
            await Task.Run(() =>
            {
                _PreparationService.PrintSsccStart(_PalletService);
                _PreparationService.StartPreparationSscc(this.PreparationSheet, CurrentPallet);
            });
        }

        /// <summary>
        /// Prints the end label, then records the end of the SSCC for the sheet and the current
        /// pallet.
        /// </summary>
        protected virtual async Task PrintSsccEnd()
        {
            await Task.Run(() =>
            {
                _PreparationService.PrintSsccEnd(_PalletService);
                _PreparationService.EndPreparationSscc(this.PreparationSheet, CurrentPallet);
            });
        }

        protected virtual async Task GenerateNewStartSscc()
        {
            await Task.Run(() =>
            {
                _PreparationService.GenerateNewSsccStart();
            });
        }

        /// <summary>
        /// Clears both codes together, so a later IsDoubleScanValid never sees a second code left
        /// over from an earlier scan.
        /// </summary>
        protected virtual void ResetScan()
        {
            this.Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }

        /// <summary>
        /// Decided by the double scan service from both codes. RouteOnInitialize uses it to resume
        /// preparation after the double scan page returns.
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
        /// If the code needs a second scan, the double scan page opens and preparation waits for
        /// the back navigation; otherwise preparation runs now.
        /// </summary>
        protected virtual async Task TryToValidateScan()
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToDoPreparation();
                }
            }
            catch (Exception exc)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Same as the parameterless version, but after an exception's alert the entry is
        /// refocused.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToDoPreparation(obj);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// Returns false while a second scan is pending: a code the double scan service manages
        /// opens the double scan page instead. For example, such a code leads to DoubleScanPage;
        /// its return sets _Scan2 in DoInitialize, and RouteOnInitialize then prepares once
        /// IsDoubleScanValid holds.
        /// </summary>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            bool isCompleted = false;

            if (_DoubleScanService.IsDoubleScanManaged(scan))
            {
                await OpenDoubleScan();
            }
            else
            {
                isCompleted = true;
            }

            return isCompleted;
        }

        /// <summary>
        /// The null check lets this run before a preparation service has been received. Pallet,
        /// location and overpacking are always cleared together.
        /// </summary>
        protected virtual void ResetCurrentLocationAndPalletsList()
        {
            if (_PreparationService != null)
            {
                _PreparationService.ClearCurrentPallet();
                _PreparationService.ClearCurrentLocation();
                _PreparationService.ClearCurrentOverPacking();
            }
        }

        #endregion
    }
}
