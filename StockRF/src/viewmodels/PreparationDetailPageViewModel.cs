/*
 * Runs the detail screen for one preparation sheet line. It takes a preparation service, a sheet
 * line and optional pallet, over-packing and scan-origin values from Prism navigation parameters,
 * and fills the header, the grid columns and the picked stock lines from them. It then proposes a
 * picked quantity for each stock line that has none. A scanned destination is validated and
 * checked against the service, after which the lines are either prepared or the pallet is
 * cancelled. The service's transaction is then reloaded, the sheet may be unlocked, and the view
 * model navigates back. _PreparationService is the state shared with the other pages: it is passed
 * forward or back on every navigation, and DoInitialize must set it before the sheet-line values
 * are applied.
 */
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// The command execute methods forward their async work through ExecuteTask or
    /// ExecuteTaskWithObjectParameters, while InitializeAsync and OnNavigatedTo use
    /// ExecuteTaskWithParameters. Most Try methods catch their own exceptions and show them in a
    /// dialog, so a failure leaves the user on this page unless the method navigates explicitly.
    /// </summary>
    public class PreparationDetailPageViewModel : ViewModelBase
    {
        public PreparationDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // Gives the grid a non-null column set until SetPropertiesFromPreparationTransaction
            // replaces it with the configured columns.
            _Columns = new Columns();

            // The pallet service is created here for each view model. The preparation service only
            // arrives through navigation parameters, so _PreparationService stays null until
            // DoInitialize receives it.
            _PalletService = PalletServiceFactory.New();
            ScanDestination = new ValidatableObject<string>(true);
            // A blank scan fails ScanDestination.Validate(), so IsScanValid returns false and
            // neither scan path goes on to routing.
            IValidationRule<string> valRule = new IsNotNullOrEmptyRule<string>();
            ScanDestination.Validations.Add(valRule);

            // Both scan commands receive the Entry control itself as their parameter, which is
            // cast without a check.
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            // ObservesCanExecute makes Prism re-query CanExecute whenever CanNavigate raises
            // PropertyChanged, so OK, picking, pallet selection and end are disabled while
            // CanNavigate is false.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            PickingCommand = new DelegateCommand(DoPickingCommand).ObservesCanExecute(() => CanNavigate);
            SelectPalletCommand = new DelegateCommand(DoSelectPalletCommand).ObservesCanExecute(() => CanNavigate);
            // Recovery needs both conditions. Each ObservesProperty re-queries CanExecute when
            // that property raises a change notification, because CanAccessRecovery is computed
            // and has no backing field.
            RecoveryCommand = new DelegateCommand(DoRecoveryCommand, () => CanNavigate && CanAccessRecovery).ObservesProperty(() => CanNavigate).ObservesProperty(() => CanAccessRecovery);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);

            // Must run before SetPropertiesFromPreparationTransaction, which passes StyleSetter to
            // ColumnConfig.SetColumns.
            SetRowStyles();
        }

        /// <summary>
        /// Binds each grid row's cell foreground one way to the row's IsExcluded value through
        /// ForegroundColorStockLineConverter, so the colour changes as a line's exclusion changes.
        /// </summary>
        protected virtual void SetRowStyles()
        {
            StyleSetter = new StyleSetter();
            StyleSetter.RowStyleSetters.Add(new Setter() { Property = GridCell.ForegroundProperty, Value = new Binding(nameof(PickedStockLine.IsExcluded), BindingMode.OneWay, new views.converters.ForegroundColorStockLineConverter()) });
        }

        #region Properties
        protected string _Label1;
        public string Label1
        {
            get { return _Label1; }
            set { SetProperty(ref _Label1, value); }
        }

        protected string _Label2;
        public string Label2
        {
            get { return _Label2; }
            set { SetProperty(ref _Label2, value); }
        }

        protected string _TextValue1;
        public string TextValue1
        {
            get { return _TextValue1; }
            set { SetProperty(ref _TextValue1, value); }
        }

        protected string _TextValue2;
        public string TextValue2
        {
            get { return _TextValue2; }
            set { SetProperty(ref _TextValue2, value); }
        }

        protected ValidatableObject<string> _ScanDestination;
        public ValidatableObject<string> ScanDestination
        {
            get { return _ScanDestination; }
            set { SetProperty(ref _ScanDestination, value); }
        }

        protected string _ScanOrigin;
        public string ScanOrigin
        {
            get { return _ScanOrigin; }
            set { SetProperty(ref _ScanOrigin, value); }
        }

        protected PreparationSheet _PreparationSheet;
        public PreparationSheet PreparationSheet
        {
            get { return _PreparationSheet; }
            set { SetProperty(ref _PreparationSheet, value); }
        }

        protected PreparationSheetLine _PreparationSheetLine;
        public PreparationSheetLine PreparationSheetLine
        {
            get { return _PreparationSheetLine; }
            set { SetProperty(ref _PreparationSheetLine, value); }
        }

        protected ColumnConfig _ColumnConfig;
        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set { SetProperty(ref _ColumnConfig, value); }
        }

        /// <summary>
        /// Shown in the header. It is copied from the sheet line and replaced by the first stock
        /// line's QuantiteSSCC on a fully allocated heterogeneous pallet.
        /// </summary>
        protected decimal _QuantiteConditionnement;
        public decimal QuantiteConditionnement
        {
            get { return _QuantiteConditionnement; }
            set { SetProperty(ref _QuantiteConditionnement, value); }
        }

        protected Unit _UniteConditionnement;
        public Unit UniteConditionnement
        {
            get { return _UniteConditionnement; }
            set { SetProperty(ref _UniteConditionnement, value); }
        }

        /// <summary>
        /// Set to the first line by SelectLineByDefault. The picking detail and the navigations
        /// that read ElementTransactionRF.LigneBonPreparation depend on it.
        /// </summary>
        protected PickedStockLine _SelectedLine;
        public PickedStockLine SelectedLine
        {
            get { return _SelectedLine; }
            set { SetProperty(ref _SelectedLine, value); }
        }

        /// <summary>
        /// Rebuilt from the transaction's PickedStockLines on every initialization.
        /// SetPickedQuantities then writes quantities into these same line objects.
        /// </summary>
        protected ObservableCollection<PickedStockLine> _Lines;
        public ObservableCollection<PickedStockLine> Lines
        {
            get { return _Lines; }
            set { SetProperty(ref _Lines, value); }
        }

        protected Columns _Columns;
        public Columns Columns
        {
            get { return _Columns; }
            set { SetProperty(ref _Columns, value); }
        }

        public virtual StyleSetter StyleSetter { get; set; }

        protected bool PreparationIsControled;

        protected bool _IsPalletisationOptionEnabled;
        public virtual bool IsPalletisationOptionEnabled
        {
            get { return _IsPalletisationOptionEnabled; }
            set { SetProperty(ref _IsPalletisationOptionEnabled, value); }
        }

        /// <summary>
        /// Both flags are computed on each read. They return true while no preparation service has
        /// been received yet.
        /// </summary>
        public virtual bool CanAccessDetail { get { return IsDetailAccessible(); } }
        public virtual bool CanAccessRecovery { get { return IsRecoveryAccessible(); } }
        #endregion

        #region Services
        /// <summary>
        /// Received through navigation and passed on in every NavigationParameters this class
        /// builds, so the other pages work on the same service instance and its transaction.
        /// </summary>
        protected IPreparationService _PreparationService;
        protected IPalletService _PalletService;
        #endregion

        #region Commands
        public virtual ICommand OkCommand { get; private set; }

        public virtual ICommand PickingCommand { get; private set; }

        public virtual ICommand SelectPalletCommand { get; private set; }

        public virtual ICommand RecoveryCommand { get; private set; }

        public virtual ICommand EndCommand { get; private set; }

        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        #endregion

        #region CommandsMethods
        /// <summary>
        /// Throws InvalidCastException if the command parameter is not an Entry.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            ((Entry)obj).Focus();
        }

        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToControlScanAndRouteToPreparationFromUnfocus, obj);
        }

        /// <summary>
        /// This path has no Entry. A failed control therefore shows its dialog but does not clear
        /// or refocus the scan field, unlike the Entry-completed path.
        /// </summary>
        public virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToControlScanAndRouteToPreparation);
        }

        public virtual async void DoPickingCommand()
        {
            await ExecuteTask(TryToNavigateToPickingDetails);
        }

        protected virtual async void DoSelectPalletCommand()
        {
            await ExecuteTask(TryToLoadAndNavigateToPreparationPalletSelection);
        }

        protected virtual async void DoRecoveryCommand()
        {
            await ExecuteTask(TryToLoadAndNavigateToPreparationInProgressList);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToUnlockAndNavigateBack);
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Handles the first arrival on the page. Errors are logged and shown in a dialog instead
        /// of being rethrown, so the page stays open with whatever DoInitialize had set before the
        /// failure.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, ex.Message, Common.OK);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Forward arrivals are already handled by InitializeAsync. Only returning to this
                // page reloads it, using the parameters the popped page sent back, for example an
                // updated service or a selected pallet.
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {
                LogException(Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// The body runs on a thread-pool thread, so the bound properties are assigned off the UI
        /// thread. The order of the key checks matters, because each later step reads state set by
        /// an earlier one.
        /// </summary>
        public virtual Task DoInitialize(INavigationParameters parameters)
        {
            return Task.Run(() =>
            {
                if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                {
                    _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);
                    // The selected pallet is stored on the service before
                    // SetPropertiesFromPreparationTransaction runs, so SetPreparationDestination
                    // puts that pallet's code into the scan field.
                    if (parameters.ContainsKey(PreparationService.PreparationSelectedPalletKey)) _PreparationService.CurrentPallet = parameters.GetValue<Pallet>(PreparationService.PreparationSelectedPalletKey);
                    SetPropertiesFromPreparationTransaction();
                }
                // This sits outside the service block, so it uses the service from this call or
                // from an earlier initialization.
                if (parameters.ContainsKey(PreparationService.PreparationSelectedOverpackingKey)) _PreparationService.CurrentOverPacking = parameters.GetValue<OverPacking>(PreparationService.PreparationSelectedOverpackingKey);
                // Applied after the transaction block because SetHeaderUnitAndQuantity and
                // SetPickedQuantities read Lines, which that block rebuilds.
                if (parameters.ContainsKey(PreparationService.PreparationLineKey))
                {
                    PreparationSheetLine = parameters.GetValue<PreparationSheetLine>(PreparationService.PreparationLineKey);
                    SetPropertiesFromPreparationSheetLine();
                }
                if (parameters.ContainsKey(PreparationService.PreparationScanOriginKey)) ScanOrigin = parameters.GetValue<string>(PreparationService.PreparationScanOriginKey);
            });
        }
        #endregion Initialization

        #region Navigation
        /// <summary>
        /// This and the next two navigations send the selected line's
        /// ElementTransactionRF.LigneBonPreparation rather than PreparationSheetLine, so
        /// SelectedLine must not be null.
        /// </summary>
        protected virtual async Task NavigateToPreparationStock(IStockConsultationService stockConsultationService)
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationLineKey, _SelectedLine.ElementTransactionRF.LigneBonPreparation);
            navigationParameters.Add(StockConsultationService.StockConsultationServiceKey, stockConsultationService);

            await NavigationService.NavigateAsync(NavigationUris.PreparationStockPage, navigationParameters);
        }

        protected virtual async Task NavigateToPreparationPalletization()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationLineKey, _SelectedLine.ElementTransactionRF.LigneBonPreparation);

            await NavigationService.NavigateAsync(NavigationUris.PreparationPalletizationPage, navigationParameters);
        }

        /// <summary>
        /// Sends both the sheet line and the selected stock line, so the picking page edits the
        /// same PickedStockLine object held in Lines.
        /// </summary>
        protected virtual async Task NavigateToPickingDetail()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationLineKey, PreparationSheetLine);
            navigationParameters.Add(PreparationService.PreparationSelectedStockLineKey, SelectedLine);

            await NavigationService.NavigateAsync(NavigationUris.PreparationPickingPage, navigationParameters);
        }

        protected virtual async Task NavigateToPreparationDetailToCancelPallet()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationLineKey, _SelectedLine.ElementTransactionRF.LigneBonPreparation);
            await NavigationService.NavigateAsync(NavigationUris.PreparationDetailPage, navigationParameters);
        }

        /// <summary>
        /// Sends the service back so that the previous page's back-navigation handling can pick it
        /// up.
        /// </summary>
        protected virtual async Task NavigateBack()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.GoBackAsync(navigationParameters);
        }

        protected virtual async Task NavigateBackToPreparationList()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.GoBack2Pages, navigationParameters);
        }

        /// <summary>
        /// This is the only navigation that also passes _PalletService.
        /// </summary>
        protected virtual async Task NavigateToInProgressListPage()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PalletService.PalletServiceKey, _PalletService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationInProgressListPage, navigationParameters);
        }

        protected virtual async Task NavigateToPreparationPalletizationPage()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationPalletizationPage, navigationParameters);
        }
        #endregion

        #region InitializationMethods
        /// <summary>
        /// Fills the header from the transaction first, then the destination, then the columns,
        /// then the lines. Default selection comes last because it needs Lines to be assigned.
        /// </summary>
        protected virtual void SetPropertiesFromPreparationTransaction()
        {
            Label1 = _PreparationService.PreparationTransaction.Label1;
            Label2 = _PreparationService.PreparationTransaction.Label2;
            TextValue1 = _PreparationService.PreparationTransaction.TextValue1;
            TextValue2 = _PreparationService.PreparationTransaction.TextValue2;

            PreparationSheet = _PreparationService.PreparationSheet;
            SetPreparationDestination();

            ColumnConfig = _PreparationService.PreparationTransaction.ColumnConfig;
            // First() throws InvalidOperationException when the transaction has no lines.
            // InitializeAsync or OnNavigatedTo then catches that and shows it.
            ColumnConfig.SetColumnParameter(_PreparationService.PreparationTransaction.LinesTransaction.First(), ColumnConfig.PickedQuantityColumn, PickedStockLine.PickedQuantityAndUnitColumn);
            Columns = ColumnConfig.SetColumns(nameof(ElementTransactionRF), StyleSetter);

            // Wraps the transaction's PickedStockLines in a new ObservableCollection, so the grid
            // receives a new instance on each reload.
            Lines = new ObservableCollection<PickedStockLine>(_PreparationService.PreparationTransaction.PickedStockLines);
            IsPalletisationOptionEnabled = _PreparationService.IsPalletisationOptionEnabled();
            SelectLineByDefault();
        }

        /// <summary>
        /// The later assignment wins. With a preparation location coded L1 and a current pallet
        /// coded P7, ScanDestination ends up as P7; with no pallet it stays L1.
        /// </summary>
        protected virtual void SetPreparationDestination()
        {
            // A missing preparation location is filled with the first location line. If there are
            // no location lines it stays null.
            if (PreparationSheet.EmplacementPreparation == null && _PreparationService.LocationLines.Count > 0) PreparationSheet.EmplacementPreparation = _PreparationService.LocationLines.First();
            if (_PreparationService.PreparationLocation != null) ScanDestination.Value = _PreparationService.PreparationLocation.Code;
            if (_PreparationService.CurrentPallet != null) ScanDestination.Value = _PreparationService.CurrentPallet.Code;
        }

        /// <summary>
        /// An empty list leaves SelectedLine as it was, which may be a line from an earlier
        /// initialization.
        /// </summary>
        protected virtual void SelectLineByDefault()
        {
            if (!Lines.Count.Equals(0))
            {
                SelectedLine = Lines.First();
            }
        }

        protected virtual void SetPropertiesFromPreparationSheetLine()
        {
            SetHeaderUnitAndQuantity();
            SetPickedQuantities();
        }

        /// <summary>
        /// The sheet line's own quantity and unit are used unless the service reports a fully
        /// allocated heterogeneous pallet. In that case the first stock line's QuantiteSSCC is
        /// written back into the sheet line, and its article's stock unit becomes the header unit.
        /// </summary>
        protected void SetHeaderUnitAndQuantity()
        {
            QuantiteConditionnement = PreparationSheetLine.QuantiteConditionnement;
            UniteConditionnement = PreparationSheetLine.UniteConditionnement;
            if (_PreparationService.IsFullAllocatedHeterogeneousPallet())
            {
                // Only the first line is consulted, and First() throws InvalidOperationException
                // if Lines is empty.
                PreparationSheetLine.QuantiteConditionnement = Lines.First().StockLine.QuantiteSSCC;
                QuantiteConditionnement = PreparationSheetLine.QuantiteConditionnement;
                UniteConditionnement = Lines.First().StockLine.Article.UniteStock;
            }
        }

        /// <summary>
        /// Walks Lines in order, keeping a running total so the lines together never exceed the
        /// order quantity. With an order of 30 and available stock of 20 on each of two lines, the
        /// first line gets 20, the running total becomes 20, and the second gets min(20, 30 − 20) =
        /// 10.
        /// </summary>
        protected virtual void SetPickedQuantities()
        {
            decimal PickedQuantityOnPreviousLines = 0;

            foreach (PickedStockLine stockLine in Lines)
            {
                if (stockLine == null) continue;
                // Lines that already have a quantity, for example after returning from the picking
                // page, keep it and are not added to the running total. Excluded lines receive no
                // quantity at all.
                if (stockLine.PickedQuantity != 0M || stockLine.IsExcluded) continue;
                if (_PreparationService.IsPreparationCancellation())
                {
                    // A cancellation gives every remaining line the sheet line's full
                    // QuantitePreparee in the sheet's unit, with no capping.
                    stockLine.PickedQuantity = PreparationSheetLine.QuantitePreparee;
                    stockLine.PickedUnit = PreparationSheetLine.UniteConditionnement;
                }
                else
                {
                    // The allocated and global helpers use the same formula here. They are kept
                    // separate and virtual so that each case can be overridden on its own.
                    if (PreparationSheetLine.AllocationDetaillee)
                    {
                        stockLine.PickedQuantity = GetPickedQuantityOnAllocatedLine(stockLine, PickedQuantityOnPreviousLines);
                        stockLine.PickedUnit = GetPickedUnitOnAllocatedLine(stockLine);
                        PickedQuantityOnPreviousLines += stockLine.PickedQuantity;
                    }
                    else
                    {
                        stockLine.PickedQuantity = GetPickedQuantityOnGlobalLine(stockLine, PickedQuantityOnPreviousLines);
                        stockLine.PickedUnit = GetPickedUnitOnGlobalLine(stockLine);
                        PickedQuantityOnPreviousLines += stockLine.PickedQuantity;
                    }
                }
            }
        }

        protected virtual Unit GetPickedUnitOnAllocatedLine(PickedStockLine pickedStockLineInit)
        {
            return pickedStockLineInit.StockLine.UniteConditionnement;
        }

        protected virtual Unit GetPickedUnitOnGlobalLine(PickedStockLine pickedStockLineInit)
        {
            return pickedStockLineInit.StockLine.UniteConditionnement;
        }

        /// <summary>
        /// Caps the proposal in turn by the sheet total, the order quantity, the line's
        /// QuantiteConditionnement, its available quantity and what is left of the order, then
        /// floors it at zero. For example, with total 10 and order 5 at sheet coefficient 6 and
        /// stock coefficient 1: 60 and 30 give 30, a line quantity of 24 gives 24, 20 available
        /// gives 20, 15 already picked gives 30 − 15 = 15, and rounding to 0 places gives 15.
        /// </summary>
        protected virtual decimal GetPickedQuantityOnAllocatedLine(PickedStockLine pickedStockLineInit, decimal pickedQuantityOnPreviousLines)
        {
            // Multiplying by the sheet coefficient and dividing by the stock line's coefficient
            // converts the quantities into the stock line's packaging. A stock line coefficient of
            // zero throws DivideByZeroException.
            decimal totalQuantity = PreparationSheetLine.QuantiteTotaleAPreparer * PreparationSheetLine.CoeffConditionnementStock / pickedStockLineInit.StockLine.CoeffConditionnementStock;
            decimal orderQuantity = PreparationSheetLine.QuantiteConditionnement * PreparationSheetLine.CoeffConditionnementStock / pickedStockLineInit.StockLine.CoeffConditionnementStock;

            decimal pickedQuantity = 0;
            Unit unit = GetPickedUnitOnAllocatedLine(pickedStockLineInit);

            pickedQuantity = Math.Min(totalQuantity, orderQuantity);
            pickedQuantity = Math.Min(pickedQuantity, pickedStockLineInit.StockLine.QuantiteConditionnement);
            pickedQuantity = Math.Min(pickedQuantity, pickedStockLineInit.StockLine.QuantiteDisponible);
            // Limits the line to what remains of the order after earlier lines. This can go
            // negative once earlier lines have covered the order, which the next step floors at
            // zero.
            pickedQuantity = Math.Min(pickedQuantity, orderQuantity - pickedQuantityOnPreviousLines);
            pickedQuantity = Math.Max(0, pickedQuantity);
            // Math.Round on decimal uses banker's rounding by default, so 2.5 with 0 places gives
            // 2. It throws ArgumentOutOfRangeException if DecimalPlaces is outside 0 to 28.
            pickedQuantity = Math.Round(pickedQuantity, unit.DecimalPlaces);

            return pickedQuantity;
        }

        /// <summary>
        /// Same capping sequence as GetPickedQuantityOnAllocatedLine. Only the unit lookup goes
        /// through the global-line helper.
        /// </summary>
        protected virtual decimal GetPickedQuantityOnGlobalLine(PickedStockLine pickedStockLineInit, decimal pickedQuantityOnPreviousLines)
        {
            decimal totalQuantity = PreparationSheetLine.QuantiteTotaleAPreparer * PreparationSheetLine.CoeffConditionnementStock / pickedStockLineInit.StockLine.CoeffConditionnementStock;
            decimal orderQuantity = PreparationSheetLine.QuantiteConditionnement * PreparationSheetLine.CoeffConditionnementStock / pickedStockLineInit.StockLine.CoeffConditionnementStock;

            decimal pickedQuantity = 0;
            Unit unit = GetPickedUnitOnGlobalLine(pickedStockLineInit);

            pickedQuantity = Math.Min(totalQuantity, orderQuantity);
            pickedQuantity = Math.Min(pickedQuantity, pickedStockLineInit.StockLine.QuantiteConditionnement);
            pickedQuantity = Math.Min(pickedQuantity, pickedStockLineInit.StockLine.QuantiteDisponible);
            pickedQuantity = Math.Min(pickedQuantity, orderQuantity - pickedQuantityOnPreviousLines);
            pickedQuantity = Math.Max(0, pickedQuantity);
            pickedQuantity = Math.Round(pickedQuantity, unit.DecimalPlaces);

            return pickedQuantity;
        }
        #endregion

        #region CommandsMethodsDetails
        protected virtual bool IsSelectedLineValid()
        {
            return SelectedLine != null;
        }

        /// <summary>
        /// Runs the validation on a thread-pool thread. Any exception is stored in ErrorMessage and
        /// reported as false instead of propagating.
        /// </summary>
        protected virtual async Task<bool> IsScanDestinationValid()
        {
            bool isScanDestinationControled = false;

            await Task.Run(() =>
            {
                try
                {
                    if (IsScanValid())
                    {
                        isScanDestinationControled = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    isScanDestinationControled = false;
                }
            });

            return isScanDestinationControled;
        }

        protected virtual bool IsScanValid()
        {
            return ScanDestination.Validate();
        }

        /// <summary>
        /// Validation is checked first, so completing an empty Entry neither routes nor shows an
        /// alert. The field is cleared and refocused only when
        /// TryToControlScanAndRouteToPreparation returns false, which happens only when it caught
        /// an exception.
        /// </summary>
        protected virtual async Task TryToControlScanAndRouteToPreparationFromUnfocus(object obj)
        {
            try
            {
                if (IsScanValid())
                {
                    bool controlScanSuccessfull = await TryToControlScanAndRouteToPreparation();
                    if (!controlScanSuccessfull)
                    {
                        ScanDestination.Value = string.Empty;
                        SetFocusEntry((Entry)obj);
                    }
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// Returns true when the scan is invalid as well as on success, and false only after
        /// catching an exception. RouteToPreparation handles its own errors, so a false result
        /// comes from clearing messages, the destination checks or the message dialog.
        /// </summary>
        protected virtual async Task<bool> TryToControlScanAndRouteToPreparation()
        {
            try
            {
                // Clears earlier control messages so that FirstControlMessage reflects only this
                // scan.
                ClearPreparationServiceMessages();

                if (await IsScanDestinationValid())
                {
                    // When the service accepts the scan as a new pallet destination, the current
                    // pallet and the preparation location become the destination directly.
                    // Otherwise ControlDestination checks the scanned value against the picked
                    // lines.
                    if (_PreparationService.IsNewPalletDestination(ScanDestination.Value))
                    {
                        _PreparationService.DestinationPallet = _PreparationService.CurrentPallet;
                        _PreparationService.DestinationLocation = _PreparationService.PreparationLocation;
                    }
                    else
                    {
                        await GenerateLocationChangeProposal();
                    }

                    // Any control message is shown before routing, but routing continues
                    // regardless of what the message says.
                    await ShowPreparationServiceMessage();

                    await RouteToPreparation();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, ex);
                await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
                return false;
            }
            return true;
        }

        protected virtual void ClearPreparationServiceMessages()
        {
            _PreparationService.ControlMessages.Clear();
        }

        protected virtual async Task ShowPreparationServiceMessage()
        {
            if (!string.IsNullOrEmpty(_PreparationService.FirstControlMessage))
            {
                await PageDialogService.DisplayAlertAsync(Common.Information, _PreparationService.FirstControlMessage, Common.OK);
            }
        }

        /// <summary>
        /// Only the item from IsMonoItem is used, and only the boolean from IsMonoPallet.
        /// ControlDestination receives true as its second argument when the picked lines span
        /// several pallet codes or no line is picked at all.
        /// </summary>
        protected virtual async Task GenerateLocationChangeProposal()
        {
            await Task.Run(() =>
            {
                Item item;
                IsMonoItem(out item);

                Pallet pallet;
                bool monoPallet = IsMonoPallet(out pallet);

                _PreparationService.ControlDestination(ScanDestination.Value, !monoPallet, item);

            });
        }

        /// <summary>
        /// Keeps only the lines that are not excluded and have a non-zero picked quantity. The mono
        /// checks below group these lines.
        /// </summary>
        protected virtual List<PickedStockLine> GetNotExcludedAndPickedStockLines()
        {
            List<PickedStockLine> stockLines = new List<PickedStockLine>();

            foreach (PickedStockLine stockLine in _Lines)
            {
                if (stockLine.IsExcluded) continue;
                if (stockLine.PickedQuantity.Equals(0M)) continue;
                stockLines.Add(stockLine);
            }
            return stockLines;
        }

        /// <summary>
        /// Lines with article codes A, A give one group, so the result is true with the first
        /// line's Article. Codes A and B give false and null. With no picked lines, First() throws,
        /// and the catch turns that into false and null.
        /// </summary>
        protected virtual bool IsMonoItem(out Item item)
        {
            try
            {
                var pickedStockLineGroupedByCodeArticle = GetNotExcludedAndPickedStockLines().GroupBy(l => l.StockLine.CodeArticle).ToList();
                if (pickedStockLineGroupedByCodeArticle.Count() > 1)
                {
                    item = null;
                    return false;
                }
                else
                {
                    item = pickedStockLineGroupedByCodeArticle.SelectMany(g => g).First().StockLine.Article;
                    return true;
                }
            }
            catch (Exception)
            {
                item = null;
                return false;
            }
        }

        /// <summary>
        /// Works like IsMonoItem but groups by CodePalette and returns the first line's Palette. It
        /// also gives false when no line is picked.
        /// </summary>
        protected virtual bool IsMonoPallet(out Pallet pallet)
        {
            try
            {
                var pickedStockLineGroupedByCodePalette = GetNotExcludedAndPickedStockLines().GroupBy(l => l.StockLine.CodePalette).ToList();
                if (pickedStockLineGroupedByCodePalette.Count() > 1)
                {
                    pallet = null;
                    return false;
                }
                else
                {
                    pallet = pickedStockLineGroupedByCodePalette.SelectMany(g => g).First().StockLine.Palette;
                    return true;
                }
            }
            catch (Exception)
            {
                pallet = null;
                return false;
            }
        }

        /// <summary>
        /// Code 1 only shows the error and stays on this page. Code 99 shows the message with an
        /// empty title, tries to print, then reloads and leaves. Any other code shows an error,
        /// then reloads and leaves.
        /// </summary>
        protected virtual async Task ManageWebserviceReturnNotNull(CodeRetourNonNullWebServiceException wse)
        {
            switch (wse.CodeRetour)
            {
                case 1:
                    await PageDialogService.DisplayAlertAsync(Common.Error, wse.Message, Common.OK);
                    break;
                case 99:
                    await PageDialogService.DisplayAlertAsync(string.Empty, wse.Message, Common.OK);
                    await TryToPrintPicking();
                    await TryToUnlockAndNavigateBack();
                    break;
                default:
                    await PageDialogService.DisplayAlertAsync(Common.Error, wse.Message, Common.OK);
                    await TryToUnlockAndNavigateBack();
                    break;
            }
        }

        /// <summary>
        /// A cancellation cancels the pallet and leaves the page. Otherwise the lines are prepared
        /// normally. CodeRetourNonNullWebServiceException gets code-specific handling; any other
        /// exception is only shown.
        /// </summary>
        protected virtual async Task RouteToPreparation()
        {
            try
            {
                if (_PreparationService.IsPreparationCancellation())
                {
                    await CancelPallet();
                    await TryToUnlockAndNavigateBack();
                    return;
                }
                await ClassicPreparation();
            }
            catch (CodeRetourNonNullWebServiceException wse)
            {
                await ManageWebserviceReturnNotNull(wse);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
            }
        }

        protected virtual async Task ClassicPreparation()
        {
            // Refuses to prepare when the service reports several SSCCs but the transaction does
            // not allow MultiSSCC.
            if (_PreparationService.IsMultiSSCC && !_PreparationService.PreparationTransaction.MultiSSCC)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, message.PreparationOfSeveralSSCCNotAllowed, Common.OK);
            }
            else
            {
                await PrepareLines();
            }
        }

        /// <summary>
        /// Passes every line, including excluded and zero-quantity ones, to the service together
        /// with the current sheet line. The service call runs on a thread-pool thread.
        /// </summary>
        protected virtual async Task PrepareLines()
        {
            ResultMessage resultMessage = null;
            await Task.Run(() =>
            {
                List<PickedStockLine> pickedStockLines = _Lines.ToList();
                resultMessage = _PreparationService.PrepareLines(pickedStockLines, _PreparationSheetLine);
            });

            await ShowResultMessage(resultMessage);

            // On success the page reloads and navigates back. On failure the error has already
            // been shown and the user stays here to correct the lines.
            if (resultMessage.Status.Equals(true))
            {
                await TryToUnlockAndNavigateBack();
            }

        }

        /// <summary>
        /// Only failures are displayed. A successful ResultMessage produces no dialog here.
        /// </summary>
        protected virtual async Task ShowResultMessage(ResultMessage resultMessage)
        {
            if (resultMessage != null)
            {
                if (resultMessage.Status.Equals(false))
                {
                    await ShowResultMessageError(resultMessage);
                }
            }
        }

        protected virtual async Task ShowResultMessageSuccess(ResultMessage resultMessage)
        {
            if (resultMessage != null) await PageDialogService.DisplayAlertAsync(string.Empty, resultMessage.Message, Common.OK);
        }

        protected virtual async Task ShowResultMessageError(ResultMessage resultMessage)
        {
            if (resultMessage != null)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, resultMessage.Message, Common.OK);
            }
        }

        /// <summary>
        /// Cancels the pallet of the first line only, to the destination location chosen during the
        /// scan control. An empty Lines throws InvalidOperationException, which RouteToPreparation
        /// shows.
        /// </summary>
        protected virtual async Task CancelPallet()
        {
            await Task.Run(() =>
            {
                Pallet pallet = _Lines.First().StockLine.Palette;
                _PalletService.Cancellation(pallet, _PreparationService.DestinationLocation, _PreparationService.PreparationTransaction.Norme128);
            });
        }

        /// <summary>
        /// Reloads the sheet's transaction and goes back one page. If the reload returns a non-null
        /// web service code, it instead loads the sheet list transaction, unlocks the sheet and
        /// navigates with GoBack2Pages. Any other reload error is shown and the method still goes
        /// back one page.
        /// </summary>
        protected virtual async Task TryToUnlockAndNavigateBack()
        {
            try
            {
                await LoadPreparationTransaction();
            }
            catch (CodeRetourNonNullWebServiceException)
            {
                try
                {
                    await LoadPreparationListTransaction();
                }
                catch (Exception ex)
                {
                    await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
                }
                // Runs whether or not loading the list succeeded, and is skipped when
                // Params.IsMultiPreparateur is true.
                if (!StockRF.models.Params.IsMultiPreparateur) await UnlockPreparationSheet();
                await NavigateBackToPreparationList();
                return;
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
            }
            await NavigateBack();
        }

        protected virtual async Task LoadPreparationTransaction()
        {
            // Reloads by the sheet's NumeroBonPreparation on a thread-pool thread, replacing the
            // data the previous page will show.
            await Task.Run(() =>
            {
                _PreparationService.LoadTransaction(PreparationSheet.NumeroBonPreparation);
            });
        }

        protected virtual async Task LoadPreparationListTransaction()
        {
            await Task.Run(() =>
            {
                // Replaces the service's transaction with the one built by the factory, so the
                // page reached with GoBack2Pages receives the sheet list transaction.
                _PreparationService.PreparationTransaction = models.factories.PreparationTransactionFactory.GetPreparationSheetsTransaction(true, false);
            });
        }

        protected virtual async Task UnlockPreparationSheet()
        {
            await Task.Run(() =>
            {
                _PreparationService.UnlockPreparationSheet(PreparationSheet);
            });
        }

        /// <summary>
        /// Does nothing when no stock line is selected or the selected line is excluded. When
        /// detail access is refused, it explains that lines on a fully allocated heterogeneous
        /// pallet cannot be modified.
        /// </summary>
        protected virtual async Task TryToNavigateToPickingDetails()
        {
            try
            {
                if (IsPickedLineStockNotExcluded())
                {
                    if (IsDetailAccessible())
                    {
                        await NavigateToPickingDetail();
                        return;
                    }
                    await PageDialogService.DisplayAlertAsync(string.Empty, message.UnableToModifyLinesOnFullyAllocatedHeterogeneousPallet, Common.OK);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, ex.Message, Common.OK);
            }
        }

        protected bool IsPickedLineStockLineNotEmpty()
        {
            return SelectedLine != null && SelectedLine.StockLine != null;
        }

        protected bool IsPickedLineStockNotExcluded()
        {
            return IsPickedLineStockLineNotEmpty() && !SelectedLine.IsExcluded;
        }

        /// <summary>
        /// Returns true while no service has been received, so CanAccessDetail does not block the
        /// UI before initialization.
        /// </summary>
        protected bool IsDetailAccessible()
        {
            return _PreparationService == null || _PreparationService.IsDetailAccessible();
        }

        /// <summary>
        /// Recovery is refused only during a preparation cancellation, and allowed while the
        /// service is still null.
        /// </summary>
        protected bool IsRecoveryAccessible()
        {
            return _PreparationService == null || !_PreparationService.IsPreparationCancellation();
        }

        /// <summary>
        /// Does nothing when no sheet line has been received. The over-packing list is loaded
        /// before navigating so the palletization page receives it through the service.
        /// </summary>
        protected virtual async Task TryToLoadAndNavigateToPreparationPalletSelection()
        {
            try
            {
                if (PreparationSheetLine != null)
                {
                    await LoadOverPackingList(PreparationSheetLine);
                    await NavigateToPreparationPalletizationPage();
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }
        }

        protected virtual async Task LoadOverPackingList(PreparationSheetLine preparationSheetLine)
        {
            await Task.Run(() =>
            {
                _PreparationService.LoadOverPackingList(preparationSheetLine);
            });
        }

        /// <summary>
        /// Navigates only when loading produced at least one pallet to resume. Otherwise it shows a
        /// message and stays on this page.
        /// </summary>
        protected virtual async Task TryToLoadAndNavigateToPreparationInProgressList()
        {
            try
            {
                await LoadInProgressPalletList();
                if (_PreparationService.PalletsList.Count() > 0) await NavigateToInProgressListPage();
                else await PageDialogService.DisplayAlertAsync(string.Empty, message.NoPalletToBeResumed, Common.OK);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
            }
        }

        protected virtual async Task LoadInProgressPalletList()
        {
            await Task.Run(() =>
            {
                _PreparationService.LoadInProgressPalletList(PreparationSheet);
            });
        }

        /// <summary>
        /// Shows the confirmation only when PrintSsccEnd returns true. Errors are shown but do not
        /// stop the caller, so the code 99 path still goes on to leave the page.
        /// </summary>
        protected virtual async Task TryToPrintPicking()
        {
            try
            {
                if (await PrintSsccEnd()) await PageDialogService.DisplayAlertAsync(string.Empty, message.PrintSSCC, Common.OK);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// Runs the service's print call on a thread-pool thread with this view model's pallet
        /// service, and returns its result.
        /// </summary>
        protected virtual async Task<bool> PrintSsccEnd()
        {
            bool isPrintConfirmed = false;

            await Task.Run(() =>
            {
                isPrintConfirmed = _PreparationService.PrintSsccEnd(_PalletService);
            });

            return isPrintConfirmed;
        }
        #endregion
    }
}
