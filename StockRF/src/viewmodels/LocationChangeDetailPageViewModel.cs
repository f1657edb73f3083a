/*
 * Backs a detail page for editing one picked stock line of a location change. InitializeAsync
 * reads the location change service, the caller's picked line and its index from the navigation
 * parameters, builds the list of units, then makes a working copy of the line, which is the one
 * the page edits. Quantity and unit edits are checked through the service's quantity rules and the
 * option's blocking status for quantities above the maximum. Validating copies the working
 * quantity and unit back into the caller's line and goes back, passing the service along. Ending
 * goes back without copying, so edits are dropped.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
   public class LocationChangeDetailPageViewModel : ViewModelBase
   {
      #region Attributes & Properties
      /// <summary>
      /// Line received from the caller; only NavigateBackToLocationChange writes to it, copying the
      /// working line's quantity and unit into it.
      /// </summary>
      protected PickedStockLine _PickedStockLineOrigin;
      /// <summary>
      /// Working copy edited by the page, made from the same StockLine as the origin so that
      /// leaving with EndCommand leaves the origin untouched.
      /// </summary>
      protected PickedStockLine _PickedStockLine;
      protected int _PickedStockLineIndex;

      /// <summary>
      /// Result of the last quantity control; set to false in the constructor and by the change
      /// handlers through the field, so no change notification is raised.
      /// </summary>
      protected bool _IsPickedQuantityValid;
      protected bool _IsPickedUnitValid;
      protected bool _IsUnitModifiable;

      protected ILocationChangeService _LocationChangeService;

      protected Pallet _Pallet;
      protected Item _Item;
      protected Location _Location;
      protected StockStatus _Status;
      protected Batch _Batch;
      protected string _SubBatch;
      protected string _Serial;
      protected Unit _Unit;
      protected decimal _PickedQuantity;
      protected Unit _PickedUnit;
      protected IList<Unit> _UnitList;
      /// <summary>
      /// Index into UnitList for the unit picker; -1 when no unit matches.
      /// </summary>
      protected int _SelectedIndex;

      protected string _PalletLabel;
      protected string _ItemLabel;
      protected string _LocationLabel;
      protected string _StatusLabel;
      protected string _BatchLabel;
      protected string _SubBatchLabel;
      protected string _SerialLabel;
      protected string _UnitLabel;
      protected string _QuantityLabel;
      protected string _UnitDetailLabel;

      /// <summary>
      /// Each label getter below returns an empty string while its value property is null, so the
      /// caption of an absent field is blank.
      /// </summary>
      public string PalletLabel
      {
         get => GetLabelOrEmpty(Pallet, _PalletLabel);
         set => SetProperty(ref _PalletLabel, value);
      }
      public string ItemLabel
      {
         get => GetLabelOrEmpty(Item, _ItemLabel);
         set => SetProperty(ref _ItemLabel, value);
      }
      public string LocationLabel
      {
         get => GetLabelOrEmpty(Location, _LocationLabel);
         set => SetProperty(ref _LocationLabel, value);
      }
      public string StatusLabel
      {
         get => GetLabelOrEmpty(Status, _StatusLabel);
         set => SetProperty(ref _StatusLabel, value);
      }
      public string BatchLabel
      {
         get => GetLabelOrEmpty(Batch, _BatchLabel);
         set => SetProperty(ref _BatchLabel, value);
      }
      public string SubBatchLabel
      {
         get => GetLabelOrEmpty(SubBatch, _SubBatchLabel);
         set => SetProperty(ref _SubBatchLabel, value);
      }
      public string SerialLabel
      {
         get => GetLabelOrEmpty(Serial, _SerialLabel);
         set => SetProperty(ref _SerialLabel, value);
      }
      public string UnitLabel
      {
         get => GetLabelOrEmpty(Unit, _UnitLabel);
         set => SetProperty(ref _UnitLabel, value);
      }
      /// <summary>
      /// Unlike the other labels, returned as set, with no null check on a value.
      /// </summary>
      public string QuantityLabel
      {
         get => _QuantityLabel;
         set => SetProperty(ref _QuantityLabel, value);
      }

      public Pallet Pallet
      {
         get => _Pallet;
         set => SetProperty(ref _Pallet, value);
      }
      public Item Item
      {
         get => _Item;
         set => SetProperty(ref _Item, value);
      }
      public Location Location
      {
         get => _Location;
         set => SetProperty(ref _Location, value);
      }
      public StockStatus Status
      {
         get => _Status;
         set => SetProperty(ref _Status, value);
      }
      public Batch Batch
      {
         get => _Batch;
         set => SetProperty(ref _Batch, value);
      }
      public string SubBatch
      {
         get => _SubBatch;
         set => SetProperty(ref _SubBatch, value);
      }
      public string Serial
      {
         get => _Serial;
         set => SetProperty(ref _Serial, value);
      }
      public Unit Unit
      {
         get => _Unit;
         set => SetProperty(ref _Unit, value);
      }
      public IList<Unit> UnitList
      {
         get => _UnitList;
         set => SetProperty(ref _UnitList, value);
      }
      public int SelectedIndex
      {
         get => _SelectedIndex;
         set => SetProperty(ref _SelectedIndex, value);
      }
      public PickedStockLine PickedStockLineOrigin
      {
         get => _PickedStockLineOrigin;
         set => SetProperty(ref _PickedStockLineOrigin, value);
      }
      public PickedStockLine PickedStockLine
      {
         get => _PickedStockLine;
         set => SetProperty(ref _PickedStockLine, value);
      }
      public int PickedStockLineIndex
      {
         get => _PickedStockLineIndex;
         set => SetProperty(ref _PickedStockLineIndex, value);
      }



      public virtual bool IsPickedQuantityValid
      {
         get => _IsPickedQuantityValid;
         set => SetProperty(ref _IsPickedQuantityValid, value);
      }
      public virtual bool IsPickedUnitValid
      {
         get => _IsPickedUnitValid;
         set => SetProperty(ref _IsPickedUnitValid, value);
      }
      public virtual bool IsPickedUnitAndPickedQuantityValid
      {
         // Both flags must be true; TryToNavigateBackToLocationChange re-runs ControlQuantity
         // whenever this is false.
         get => IsPickedQuantityValid && IsPickedUnitValid;
      }
      public virtual bool IsUnitModifiable
      {
         get => _IsUnitModifiable;
         set => SetProperty(ref _IsUnitModifiable, value);
      }

      public string UnitDetailLabel
      {
         get => _UnitDetailLabel;
         set => SetProperty(ref _UnitDetailLabel, value);
      }
      #endregion

      #region Commands
      public virtual ICommand ValidateCommand { get; private set; }

      public virtual ICommand EndCommand { get; private set; }

      public virtual ICommand ChangeQuantityCommand { get; private set; }

      public virtual ICommand ChangeUnitCommand { get; private set; }

      public virtual ICommand QuantityEntryFocusedCommand { get; private set; }
      #endregion

      #region Constructor & Command methods
      public LocationChangeDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
         : base(navigationService, dialogService)
      {
         Title = NavigationManager.CurrentOption.Libelle;
         // The four commands observe CanNavigate from the base class, so they are disabled while
         // it is false; the focus command below does not.
         ValidateCommand = new DelegateCommand(() => DoValidateCommand()).ObservesCanExecute(() => CanNavigate);
         EndCommand = new DelegateCommand(() => DoEndCommand()).ObservesCanExecute(() => CanNavigate);
         ChangeQuantityCommand = new DelegateCommand(() => DoChangeQuantityCommand()).ObservesCanExecute(() => CanNavigate);
         ChangeUnitCommand = new DelegateCommand(() => DoChangeUnitCommand()).ObservesCanExecute(() => CanNavigate);
         QuantityEntryFocusedCommand = new DelegateCommand<object>(DoQuantityEntryFocusedCommand);
         _IsPickedQuantityValid = false;
         _IsPickedUnitValid = false;
      }

      protected virtual void DoQuantityEntryFocusedCommand(object obj)
      {
         // The command parameter must be an Entry or null; any other object makes the cast throw.
         SetFocusEntry((Entry)obj);
      }

      protected virtual async void DoValidateCommand()
      {
         // Validation and quantity checks run through ExecuteTask from the base class.
         await ExecuteTask(() => TryToNavigateBackToLocationChange());
      }

      protected virtual async void DoEndCommand()
      {
         await ExecuteTask(() => NavigateBack());
      }

      protected virtual async void DoChangeQuantityCommand()
      {
         await ExecuteTask(() => TryToChangeQuantity());
      }

      protected virtual async void DoChangeUnitCommand()
      {
         await ExecuteTask(() => TryToChangeUnit());
      }
      #endregion

      #region Navigation methods
      public override async Task InitializeAsync(INavigationParameters parameters)
      {
         try
         {
            // Any exception while loading the line is logged and shown in an alert with its
            // message, and the page stays open.
            await ExecuteTaskWithParameters(InitialiseLocationChangeDetail, parameters);
         }
         catch (Exception e)
         {
            LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
            await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
         }
      }
      public override void OnNavigatedTo(INavigationParameters parameters)
      {
      }
      #endregion

      #region Initialization methods
      protected virtual async Task InitialiseLocationChangeDetail(INavigationParameters parameters)
      {
         // The whole set-up runs on a pool thread, so the property changes it raises are raised
         // from there.
         await Task.Run(() =>
         {
            // The service is read as the concrete LocationChangeService type; a parameter of
            // another type would not be found under this key.
            _LocationChangeService = parameters.GetValue<LocationChangeService>(LocationChangeService.LocationChangeServiceKey);
            PickedStockLineOrigin = parameters.GetValue<PickedStockLine>(LocationChangeService.LocationChangeDetailKey);
            // Must run before SetDefaultPickedUnit, which looks the unit up in UnitList.
            SetUnitList();
            // A new line over the same StockLine, with the origin's quantity and unit, so edits
            // land here and not on the origin.
            PickedStockLine pickedStockLine = PickedStockLineFactory.New(PickedStockLineOrigin.StockLine);
            pickedStockLine.PickedQuantity = PickedStockLineOrigin.PickedQuantity;
            pickedStockLine.PickedUnit = PickedStockLineOrigin.PickedUnit;
            PickedStockLine = pickedStockLine;
            PickedStockLineIndex = parameters.GetValue<int>(LocationChangeService.LocationChangePickedLineIndiceKey);
            // Null means the origin's picked unit is used, or, if it has none, the stock line's
            // packaging unit.
            SetDefaultPickedUnit(null);
            SetLabelsAndFields();
            IsUnitModifiable = _LocationChangeService.LocationChangeTransaction.AutorisationChangementUnit;
            UnitDetailLabel = GetUnitDetailLabel();
         });
      }

      protected virtual async Task NavigateBackToLocationChange()
      {
         // Only quantity and unit are copied back; the caller sees the change through the same
         // object, and the service is passed back with the navigation.
         PickedStockLineOrigin.PickedQuantity = PickedStockLine.PickedQuantity;
         PickedStockLineOrigin.PickedUnit = PickedStockLine.PickedUnit;
         var parameters = new NavigationParameters();
         parameters.Add(LocationChangeService.LocationChangeServiceKey, _LocationChangeService);
         await NavigationService.GoBackAsync(parameters);
      }


      protected virtual async Task NavigateBack()
      {
         await NavigationService.GoBackAsync();
      }


      protected virtual async Task TryToChangeQuantity()
      {
         // Both handlers run the same quantity control and store its result in the field.
         _IsPickedQuantityValid = await ControlQuantity();
      }

      protected virtual async Task TryToChangeUnit()
      {
         _IsPickedQuantityValid = await ControlQuantity();
      }
      public virtual async Task<bool> ControlQuantity()
      {
         bool isPickingQuantityOk = false;
         try
         {
            // The unpacking and decimal checks must both pass; && skips the decimal check when
            // unpacking fails. If either fails, the service's first control message is shown and
            // the result stays false.
            if (_LocationChangeService.IsValidPickedQuantityUnpacking(PickedStockLine) && _LocationChangeService.IsValidPickedQuantityDecimal(PickedStockLine))
            {
               // Within the maximum the quantity is accepted at once; above it, the option's
               // blocking status decides.
               isPickingQuantityOk = _LocationChangeService.IsValidPickedQuantityMaximum(PickedStockLine);
               if (!isPickingQuantityOk)
               {
                  isPickingQuantityOk = await ControlIfSuperiorPickedQuantityIsAllowed();
               }
            }
            else
            {
               await PageDialogService.DisplayAlertAsync("", _LocationChangeService.FirstControlMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
         }
         catch (Exception)
         {
            // Any exception, including one from a dialog, is turned into a refusal.
            isPickingQuantityOk = false;
         }

         return isPickingQuantityOk;
      }
      protected virtual async Task<bool> ControlIfSuperiorPickedQuantityIsAllowed()
      {
         bool isPickingQuantityOk = false;
         // Example: Blocage shows an alert and returns false; Avertissement returns true only if
         // the user answers Yes; Libre accepts without a dialog; any other value is handled like
         // Blocage.
         switch (_LocationChangeService.LocationChangeTransaction.Option.StatutBlocageMouvementQuantitySuperieure)
         {
            case OptionRF.StatutBlocage.Blocage:
               await PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("SampleSuperiorToTheAvailableQuantity", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
               isPickingQuantityOk = false;
               break;
            case OptionRF.StatutBlocage.Avertissement:
               isPickingQuantityOk = await PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("SampleSuperiorToTheAvailableQuantity", Config.SelectedLanguage) + "\n\n" + message.ResourceManager.GetString("AreYouSure", Config.SelectedLanguage), Common.ResourceManager.GetString("Yes", Config.SelectedLanguage), Common.ResourceManager.GetString("No", Config.SelectedLanguage));
               break;
            case OptionRF.StatutBlocage.Libre:
               isPickingQuantityOk = true;
               break;
            default:
               await PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("SampleSuperiorToTheAvailableQuantity", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
               isPickingQuantityOk = false;
               break;
         }
         return isPickingQuantityOk;
      }

      protected virtual string GetLabelOrEmpty(object obj, string label)
      {
         if (obj == null)
         {
            return string.Empty;
         }
         return label;
      }

      public virtual void SetLabelsAndFields()
      {
         // Reads _PickedStockLine, so PickedStockLine must be set first; SubBatch stays null when
         // the line has no batch.
         Pallet = _PickedStockLine.StockLine.Palette;
         Item = _PickedStockLine.StockLine.Article;
         Location = _PickedStockLine.StockLine.Emplacement;
         Status = _PickedStockLine.StockLine.Statut;
         Batch = _PickedStockLine.StockLine.Lot;
         SubBatch = _PickedStockLine.StockLine.Lot?.SousLot;
         Serial = _PickedStockLine.StockLine.NumeroSerie;
         Unit = _PickedStockLine.StockLine.UniteConditionnement;
         PalletLabel = Common.ResourceManager.GetString("Pallet", Config.SelectedLanguage);
         ItemLabel = Common.ResourceManager.GetString("product", Config.SelectedLanguage);
         LocationLabel = Common.ResourceManager.GetString("location", Config.SelectedLanguage);
         StatusLabel = Common.ResourceManager.GetString("status", Config.SelectedLanguage);
         BatchLabel = Common.ResourceManager.GetString("Lot", Config.SelectedLanguage);
         SubBatchLabel = Common.ResourceManager.GetString("SubLot", Config.SelectedLanguage);
         SerialLabel = Common.ResourceManager.GetString("serial", Config.SelectedLanguage);
         UnitLabel = Common.ResourceManager.GetString("Unit", Config.SelectedLanguage);
         QuantityLabel = Common.ResourceManager.GetString("quantity", Config.SelectedLanguage);
      }

      public virtual void SetUnitList()
      {
         Dictionary<string, Unit> dictionary = new Dictionary<string, Unit>();
         // Called before reading the article's stock unit and packaging units.
         PickedStockLineOrigin.StockLine.Article.GetUnits(true);
         // The stock unit goes in first, so a packaging unit with the same code is skipped and the
         // stock unit instance is the one kept. Example: stock unit PCE and packaging units PCE
         // and CAR give the units PCE (the stock unit) and CAR. A null code would make Add throw.
         dictionary.Add(PickedStockLineOrigin.StockLine.Article.UniteStock.Code, PickedStockLineOrigin.StockLine.Article.UniteStock);
         foreach (Unit value in PickedStockLineOrigin.StockLine.Article.UnitesConditionnement.Values)
         {
            if (!dictionary.ContainsKey(value.Code))
            {
               dictionary.Add(value.Code, value);
            }
         }
         // Snapshot of the dictionary's values used as the picker's source.
         UnitList = dictionary.Values.ToList();
      }


      public virtual void SetDefaultPickedUnit(Unit defaultUnit)
      {
         // Order of choice: the given unit, then the origin's picked unit, then the stock line's
         // packaging unit.
         Unit unit;
         if (defaultUnit == null)
         {
            if (PickedStockLineOrigin.PickedUnit == null)
            {
               unit = PickedStockLineOrigin.StockLine.UniteConditionnement;
            }
            else
            {
               unit = PickedStockLineOrigin.PickedUnit;
            }
         }
         else
         {
            unit = defaultUnit;
         }
         SetPickedUnit(unit);
      }

      protected virtual void SetPickedUnit(Unit pickedUnit)
      {
         // A null unit leaves the picked unit and the selection as they were.
         if (pickedUnit != null)
         {
            // Matched by Code so the picked unit is the instance held in UnitList, which the
            // picker shows; with no match the picked unit becomes null.
            PickedStockLine.PickedUnit = UnitList.FirstOrDefault(u => u.Code.Equals(pickedUnit.Code));
            // Reset first so that SetProperty, which only notifies when the value differs, always
            // notifies for the index set next, even when it is the same as before.
            SelectedIndex = -1;
            // FindIndex gives -1 when no unit has this code, which clears the picker selection.
            SelectedIndex = UnitList.ToList().FindIndex(u => u.Code.Equals(pickedUnit.Code));
         }
      }

      protected virtual string GetUnitDetailLabel()
      {
         string label = string.Empty;
         // Empty when there is no working line.
         if (PickedStockLine != null)
         {
            label = PickedStockLine.StockLine.QuantiteUCString;
            // The coefficient part is added only when both the packaging unit and the article's
            // stock unit exist. Example: a quantity text of 12, a coefficient of 6 and stock unit
            // PCE give "12 (" + the CoefficientAbrev text + " : 6 PCE)"; the coefficient is
            // formatted with the current culture.
            if (PickedStockLine.StockLine.UniteConditionnement != null && PickedStockLine.StockLine.Article.UniteStock != null)
            {
               label = label + " (" + Common.ResourceManager.GetString("CoefficientAbrev", Config.SelectedLanguage) + " : " + PickedStockLine.StockLine.UniteConditionnement.Coefficient.ToString() + " " + PickedStockLine.StockLine.Article.UniteStock.Code + ")";
            }
         }
         return label;
      }
      #endregion

      #region Manage navigation from Present controller
      protected virtual async Task TryToNavigateBackToLocationChange()
      {
         // A cached positive result skips the checks; otherwise the quantity control runs again
         // and its dialogs may show.
         bool isOk = IsPickedUnitAndPickedQuantityValid;
         if (!isOk)
         {
            isOk = await ControlQuantity();
         }

         // On refusal the page stays open and the origin line is untouched.
         if (isOk)
         {
            await NavigateBackToLocationChange();
         }
      }
      #endregion
   }
}
