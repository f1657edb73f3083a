/*
 * Drives the page where one stock line of a preparation is picked: it shows the line's sheet,
 * pallet, item, location, status, batch, sub-batch, serial and unit, lets the user choose a unit
 * and a quantity, and on validation writes both back to the line it received. InitializeAsync
 * reads the preparation service, the sheet line and the origin picked line from the navigation
 * parameters, builds the unit list and a separate working line, and fills the displayed fields.
 * The checks and navigation read the service and lines it sets, so it has to run first. Quantity
 * checks go through ControlQuantity, which combines the service's validations with the
 * transaction's over-quantity option and dialogs. The origin line is changed only in
 * NavigateBackToPreparationDetail.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Logging;
using Prism.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.models.factories;
using System.Collections.Generic;
using System.Linq;
using com.jallarel.dotnet.stocksrf.translations;
using static StockRF.models.OptionRF;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// ViewModel of the picking page which manage the picking of products
    /// </summary>
    public class PreparationPickingPageViewModel : ViewModelBase
    {

        #region "Fields"

        /// <summary>
        /// Line received from the previous page; nothing here changes it until validation, when
        /// NavigateBackToPreparationDetail writes the picked quantity and unit into it.
        /// </summary>
        protected PickedStockLine _PickedStockLineOrigin;

        /// <summary>
        /// Working line built in InitializeAsync from the origin's stock line; the quantity checks
        /// and the unit picker act on it, so going back through EndCommand leaves the origin as it
        /// was.
        /// </summary>
        protected PickedStockLine _PickedStockLine;
        /// <summary>
        /// Both start false in the constructor; TryToNavigateBackToPreparationDetail skips
        /// ControlQuantity only when both are true.
        /// </summary>
        protected bool _IsPickedQuantityValid;
        protected bool _IsPickedUnitValid;

        protected IPreparationService _PreparationService;

        protected PreparationSheet _PreparationSheet;
        protected PreparationSheetLine _PreparationSheetLine;
        protected Pallet _Pallet;
        protected Item _Item;
        protected Location _Location;
        protected StockStatus _Status;
        protected Batch _Batch;
        protected string _SubBatch;
        protected string _Serial;
        protected decimal _AvailableQuantity;
        protected Unit _Unit;

        protected decimal _PickedQuantity;
        protected Unit _PickedUnit;

        /// <summary>
        /// Units offered by the picker, one per unit code, filled by SetUnitList; SelectedIndex is
        /// the picker position in this list, -1 when no unit matches.
        /// </summary>
        protected IList<Unit> _UnitList;
        protected int _SelectedIndex;
        /// <summary>
        /// Unit chosen in the picker; its setter mirrors it into the working line, and it is the
        /// unit written back to the origin on validation.
        /// </summary>
        protected Unit _PickedStockLineUnit;

        /// <summary>
        /// Caption texts, returned by the label properties only while the object they describe is
        /// non-null.
        /// </summary>
        protected string _PreparationSheetLabel;
        protected string _PalletLabel;
        protected string _ItemLabel;
        protected string _LocationLabel;
        protected string _StatusLabel;
        protected string _BatchLabel;
        protected string _SubBatchLabel;
        protected string _SerialLabel;
        protected string _UnitLabel;

        /// <summary>
        /// Set by SetLabelVisibility from the batch number, sub-batch and serial.
        /// </summary>
        protected bool _IsBatchVisible;
        protected bool _IsSubBatchVisible;
        protected bool _IsSerialVisible;

        /// <summary>
        /// Copied from the transaction's authorisation flag by SetIsUnitModifiable.
        /// </summary>
        protected bool _IsUnitModifiable;

        #endregion

        #region "Properties"

        /// <summary>
        /// Like every label property here, the getter returns the caption only when the matching
        /// object is set; assigning the object alone raises no change for the label, which is why
        /// SetLabelsAndFields assigns the objects first and the captions after.
        /// </summary>
        public string PreparationSheetLabel
        {
            get { return GetLabelOrEmpty(PreparationSheet, _PreparationSheetLabel); }
            set { SetProperty(ref _PreparationSheetLabel, value); }
        }

        public string PalletLabel
        {
            get { return GetLabelOrEmpty(Pallet, _PalletLabel); }
            set { SetProperty(ref _PalletLabel, value); }
        }

        public string ItemLabel
        {
            get { return GetLabelOrEmpty(Item, _ItemLabel); }
            set { SetProperty(ref _ItemLabel, value); }
        }

        public string LocationLabel
        {
            get { return GetLabelOrEmpty(Location, _LocationLabel); }
            set { SetProperty(ref _LocationLabel, value); }
        }

        public string StatusLabel
        {
            get { return GetLabelOrEmpty(Status, _StatusLabel); }
            set { SetProperty(ref _StatusLabel, value); }
        }

        public string BatchLabel
        {
            get { return GetLabelOrEmpty(Batch, _BatchLabel); }
            set { SetProperty(ref _BatchLabel, value); }
        }

        public string SubBatchLabel
        {
            get { return GetLabelOrEmpty(SubBatch, _SubBatchLabel); }
            set { SetProperty(ref _SubBatchLabel, value); }
        }

        public string SerialLabel
        {
            get { return GetLabelOrEmpty(Serial, _SerialLabel); }
            set { SetProperty(ref _SerialLabel, value); }
        }

        public string UnitLabel
        {
            get { return GetLabelOrEmpty(Unit, _UnitLabel); }
            set { SetProperty(ref _UnitLabel, value); }
        }

        public PreparationSheet PreparationSheet
        {
            get { return _PreparationSheet; }
            set { SetProperty(ref _PreparationSheet, value); }
        }
        
        public Pallet Pallet
        {
            get { return _Pallet; }
            set { SetProperty(ref _Pallet, value); }
        }

        public Item Item
        {
            get { return _Item; }
            set { SetProperty(ref _Item, value); }
        }

        public Location Location
        {
            get { return _Location; }
            set { SetProperty(ref _Location, value); }
        }

        public StockStatus Status
        {
            get { return _Status; }
            set { SetProperty(ref _Status, value); }
        }
        
        public Batch Batch
        {
            get { return _Batch; }
            set { SetProperty(ref _Batch, value); }
        }

        public string SubBatch
        {
            get { return _SubBatch; }
            set { SetProperty(ref _SubBatch, value); }
        }

        public string Serial
        {
            get { return _Serial; }
            set { SetProperty(ref _Serial, value); }
        }

        public Unit Unit
        {
            get { return _Unit; }
            set { SetProperty(ref _Unit, value); }
        }

        public IList<Unit> UnitList
        {
            get { return _UnitList; }
            set { SetProperty(ref _UnitList, value); }
        }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set { SetProperty(ref _SelectedIndex, value); }
        }

        public PickedStockLine PickedStockLineOrigin
        {
            get { return _PickedStockLineOrigin; }
            set { SetProperty(ref _PickedStockLineOrigin, value); }
        }

        public PickedStockLine PickedStockLine
        {
            get { return _PickedStockLine; }
            set { SetProperty(ref _PickedStockLine, value); }
        }

        public virtual bool IsPickedQuantityValid
        {
            get { return _IsPickedQuantityValid; }
            set { SetProperty(ref _IsPickedQuantityValid, value); }
        }

        public virtual bool IsPickedUnitValid
        {
            get { return _IsPickedUnitValid; }
            set { SetProperty(ref _IsPickedUnitValid, value); }
        }

        /// <summary>
        /// Computed from the two flags with no change notification of its own; used on validation
        /// to decide whether the quantity check must run again.
        /// </summary>
        public virtual bool IsPickedUnitAndPickedQuantityValid
        {
            get { return IsPickedQuantityValid && IsPickedUnitValid; }
        }

        /// <summary>
        /// Before InitializeAsync builds the working line only the field changes; afterwards the
        /// working line's PickedUnit follows each assignment.
        /// </summary>
        public virtual Unit PickedStockLineUnit
        {
            get { return _PickedStockLineUnit; }
            set
            {
                SetProperty(ref _PickedStockLineUnit, value);
                if (PickedStockLine != null) PickedStockLine.PickedUnit = PickedStockLineUnit;
            }
        }

        public virtual bool IsBatchVisible
        {
            get { return _IsBatchVisible; }
            set { SetProperty(ref _IsBatchVisible, value); }
        }

        public virtual bool IsSubBatchVisible
        {
            get { return _IsSubBatchVisible; }
            set { SetProperty(ref _IsSubBatchVisible, value); }
        }

        public virtual bool IsSerialVisible
        {
            get { return _IsSerialVisible; }
            set { SetProperty(ref _IsSerialVisible, value); }
        }

        public virtual PreparationSheetLine PreparationSheetLine
        {
            get { return _PreparationSheetLine; }
            set { SetProperty(ref _PreparationSheetLine, value); }
        }

        public virtual bool IsUnitModifiable
        {
            get { return _IsUnitModifiable; }
            set { SetProperty(ref _IsUnitModifiable, value); }
        }

        #endregion

        #region "Commands"

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ChangeQuantityCommand { get; private set; }
        public virtual ICommand ChangeUnitCommand { get; private set; }
        public virtual ICommand EntryFocusedCommand { get; private set; }

        #endregion

        #region "Constructors"

        public PreparationPickingPageViewModel(INavigationService navigationService, IPageDialogService dialogService) :
            base(navigationService, dialogService)
        {
            Title = translations.Menu.Preparation + " : " + Common.detail;

            // These four commands can run only while the inherited CanNavigate is true, and
            // re-evaluate whenever it changes.
            ValidateCommand = (new DelegateCommand(DoValidateCommand)).ObservesCanExecute(() => CanNavigate);
            EndCommand = (new DelegateCommand(DoEndCommand)).ObservesCanExecute(() => CanNavigate);
            ChangeQuantityCommand = (new DelegateCommand(DoChangeQuantityCommand)).ObservesCanExecute(() => CanNavigate);
            ChangeUnitCommand = (new DelegateCommand(DoChangeUnitCommand)).ObservesCanExecute(() => CanNavigate);
            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);

            _IsPickedQuantityValid = false;
            _IsPickedUnitValid = false;
        }

        #endregion

        #region "Command Execution"
        /// <summary>
        /// The command parameter must be an Entry; any other object makes the cast throw.
        /// </summary>
        protected virtual void DoEntryFocusedCommand(Object obj)
        {
            SetFocusEntry((Entry)obj);
        }

        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToNavigateBackToPreparationDetail);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        protected virtual async void DoChangeQuantityCommand()
        {
            await ExecuteTask(TryToChangeQuantity);
        }

        protected virtual async void DoChangeUnitCommand()
        {
            await ExecuteTask(TryToChangeUnit);
        }
        #endregion

        #region "Inherited Methods"
        /// <summary>
        /// The steps run on a thread-pool task; an exception from a missing or mistyped parameter
        /// or from any step is logged and shown in an alert, leaving the page filled only up to the
        /// failing step.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    _PreparationService = parameters.GetValue<PreparationService>(PreparationService.PreparationServiceKey);
                    PreparationSheetLine = parameters.GetValue<PreparationSheetLine>(PreparationService.PreparationLineKey);
                    PickedStockLineOrigin = parameters.GetValue<PickedStockLine>(PreparationService.PreparationSelectedStockLineKey);

                    // The unit list has to exist before SetDefaultPickedUnit, which looks units up
                    // in it by code.
                    SetUnitList();

                    // The working line is created from the origin's stock line and then given the
                    // origin's quantity and unit, so it starts with what was already picked.
                    var pickedStockLine = PickedStockLineFactory.New(PickedStockLineOrigin.StockLine);
                    pickedStockLine.PickedQuantity = PickedStockLineOrigin.PickedQuantity;
                    pickedStockLine.PickedUnit = PickedStockLineOrigin.PickedUnit;
                    PickedStockLine = pickedStockLine;
                    // With null, the default is the origin's picked unit, or the stock line's
                    // packaging unit when none was picked; SetPickedUnit then swaps it for the
                    // matching list instance.
                    SetDefaultPickedUnit(null);

                    // Needs the working line assigned just above, since the displayed fields come
                    // from its stock line.
                    SetLabelsAndFields();
                    SetIsUnitModifiable();

                });

            }
            catch (Exception e)
            {
                LogException(Common.NavigationError, e);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, e.Message, Common.OK);
            }
        }

        /// <summary>
        /// The quantity comes from the working line but the unit from the picker property, then the
        /// service is passed back under its key.
        /// </summary>
        protected virtual async Task NavigateBackToPreparationDetail()
        {
            PickedStockLineOrigin.PickedQuantity = PickedStockLine.PickedQuantity;
            PickedStockLineOrigin.PickedUnit = PickedStockLineUnit;

            var parameters = new NavigationParameters();
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.GoBackAsync(parameters);
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Stores the ControlQuantity result in the quantity flag.
        /// </summary>
        protected virtual async Task TryToChangeQuantity()
        {
            _IsPickedQuantityValid = await ControlQuantity();
        }

        /// <summary>
        /// Runs the same quantity check as a quantity change and stores its result in the same
        /// flag.
        /// </summary>
        protected virtual async Task TryToChangeUnit()
        {
            _IsPickedQuantityValid = await ControlQuantity();
        }

        /// <summary>
        /// The unpacking and decimal checks come first; if either fails, the service's
        /// FirstControlMessage is shown and the result is false. If both pass, a failed maximum
        /// check defers to ControlIfSuperiorPickedQuantityIsAllowed. Any exception, from the
        /// service or from a dialog, yields false with no message.
        /// </summary>
        public virtual async Task<bool> ControlQuantity()
        {
            bool isPickingQuantityOk = false;

            try
            {
                if (_PreparationService.IsValidPickedQuantityUnpacking(PickedStockLine) &&
                    _PreparationService.IsValidPickedQuantityDecimal(PickedStockLine))
                {
                    isPickingQuantityOk = _PreparationService.IsValidPickedQuantityMaximum(PickedStockLine);
                    if (!isPickingQuantityOk)
                        isPickingQuantityOk = await ControlIfSuperiorPickedQuantityIsAllowed();
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync("", _PreparationService.FirstControlMessage, Common.OK);
                }

            }
            catch(Exception)
            {
                isPickingQuantityOk = false;
            }

            return isPickingQuantityOk;
        }

        /// <summary>
        /// Applies the transaction option for quantities over the maximum: Blocage shows the
        /// message and refuses, Avertissement asks Yes or No and accepts only on Yes, Libre accepts
        /// without a dialog, and any other value is handled like Blocage.
        /// </summary>
        protected virtual async Task<bool> ControlIfSuperiorPickedQuantityIsAllowed()
        {
            bool isPickingQtyOk = false;

            switch (_PreparationService.PreparationTransaction.Option.StatutBlocageMouvementQuantitySuperieure)
            {
                case StatutBlocage.Blocage:
                    await PageDialogService.DisplayAlertAsync("", message.SampleSuperiorToTheAvailableQuantity, Common.OK);
                    isPickingQtyOk = false;
                    break;

                case StatutBlocage.Avertissement:
                    // With accept and cancel buttons, DisplayAlertAsync returns true for the
                    // accept button, here Yes.
                    isPickingQtyOk = await PageDialogService.DisplayAlertAsync("",
                        message.SampleSuperiorToTheAvailableQuantity + "\n\n" + message.AreYouSure, Common.Yes, Common.No);
                    break;

                case StatutBlocage.Libre:
                    isPickingQtyOk = true;
                    break;

                default:
                    await PageDialogService.DisplayAlertAsync("", message.SampleSuperiorToTheAvailableQuantity, Common.OK);
                    isPickingQtyOk = false;
                    break;
            }
                
            return isPickingQtyOk;
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Example: with Batch null, BatchLabel reads as an empty string even after
        /// SetLabelsAndFields stored the batch caption.
        /// </summary>
        protected String GetLabelOrEmpty(Object obj, String label)
        {
            return (obj == null ? string.Empty : label);
        }

        /// <summary>
        /// Reads each displayed value from the working line's stock line and the sheet from the
        /// service; SubBatch uses a null-conditional, so a line without batch gives a null
        /// sub-batch instead of throwing.
        /// </summary>
        public void SetLabelsAndFields()
        {
            PreparationSheet = _PreparationService.PreparationSheet;
            Pallet = _PickedStockLine.StockLine.Palette;
            Item = _PickedStockLine.StockLine.Article;
            Location = _PickedStockLine.StockLine.Emplacement;
            Status = _PickedStockLine.StockLine.Statut;
            Batch = _PickedStockLine.StockLine.Lot;
            SubBatch = _PickedStockLine.StockLine.Lot?.SousLot;
            Serial = _PickedStockLine.StockLine.NumeroSerie;
            Unit = _PickedStockLine.StockLine.UniteConditionnement;
            PreparationSheetLabel = Common.ShortPickingList;
            PalletLabel = Common.Pallet;
            ItemLabel = Common.product;
            LocationLabel = Common.location;
            StatusLabel = Common.status;
            BatchLabel = Common.Lot;
            SubBatchLabel = Common.SubLot;
            SerialLabel = Common.serial;
            UnitLabel = Common.Unit;

            // Visibility depends on Batch, SubBatch and Serial, so it is computed after they are
            // assigned.
            SetLabelVisibility();
        }

        public void SetLabelVisibility()
        {
            // A batch object whose number is null or empty stays hidden; for example, Batch set
            // with Numero "" gives IsBatchVisible false.
            IsBatchVisible = Batch != null && !(String.IsNullOrEmpty(Batch.Numero));
            IsSubBatchVisible = SubBatch != null && !String.IsNullOrEmpty(SubBatch);
            IsSerialVisible = Serial != null && !String.IsNullOrEmpty(Serial);
        }

        /// <summary>
        /// Keys by unit code so each code appears once; the stock unit is added before the
        /// packaging units, so a packaging unit sharing its code is dropped. Example: stock unit
        /// PCE with packaging units PCE and CAR gives two units.
        /// </summary>
        public void SetUnitList()
        {
            var list = new Dictionary<string, Unit>();

            // Called before the article's unit collections are read; its return value is not used
            // here.
            PickedStockLineOrigin.StockLine.Article.GetUnits(true);

            list.Add(PickedStockLineOrigin.StockLine.Article.UniteStock.Code, PickedStockLineOrigin.StockLine.Article.UniteStock);
            foreach (Unit unit in PickedStockLineOrigin.StockLine.Article.UnitesConditionnement.Values)
            {
                if (!list.ContainsKey(unit.Code))
                    list.Add(unit.Code, unit);
            }
            UnitList = list.Values.ToList();

        }

        public virtual void SetDefaultPickedUnit(Unit defaultUnit)
        {
            Unit unit;

            if (defaultUnit == null)
            {
                unit = (PickedStockLineOrigin.PickedUnit == null ? PickedStockLineOrigin.StockLine.UniteConditionnement : PickedStockLineOrigin.PickedUnit);
            }
            else
            {
                unit = defaultUnit;
            }         

            SetPickedUnit(unit);
        }

        /// <summary>
        /// Swaps the given unit for the list instance with the same code so the picker can match
        /// it; a code missing from the list leaves PickedUnit null and SelectedIndex -1, and a null
        /// unit changes nothing.
        /// </summary>
        protected virtual void SetPickedUnit(Unit pickedUnit)
        {
            if(pickedUnit != null)
            {
                PickedStockLine.PickedUnit = UnitList.FirstOrDefault(u => u.Code.Equals(pickedUnit.Code));

                // Resetting to -1 first makes the next assignment raise a change even when the
                // index equals the previous one, so the picker refreshes. Example: list PCE, CAR,
                // PAL with unit CAR gives -1, then 1.
                SelectedIndex = -1;
                SelectedIndex = UnitList.ToList<Unit>().FindIndex(u => u.Code.Equals(pickedUnit.Code));
            }          

        }

        public void SetIsUnitModifiable()
        {
            IsUnitModifiable = _PreparationService.PreparationTransaction.AutorisationChangementUnit;
        }

        /// <summary>
        /// Navigation happens only when both stored flags are true or a fresh ControlQuantity
        /// succeeds; otherwise the page stays open and the flags are left unchanged.
        /// </summary>
        protected virtual async Task TryToNavigateBackToPreparationDetail()
        {
            var ok = IsPickedUnitAndPickedQuantityValid;
            if (!ok)
            {
                ok = await ControlQuantity();
            }

            if (ok)
            {
                await NavigateBackToPreparationDetail();
            }
        }
        #endregion
    }
}
