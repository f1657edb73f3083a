/*
 * Presents one inventory session line so its counted quantity and unit can be entered. On
 * initialization, and again on back navigation, it takes an IInventorySessionService from the
 * navigation parameters, copies that service's session and current line into bindable properties,
 * builds the selectable units, and preselects a unit and a quantity. The OK command has the
 * service validate the picked quantity and unit, writes both onto the service's InventoryLine, and
 * navigates back one page with the service and the selected line index. The End command goes back
 * without writing them. The service instance is the state shared with the pages this one opens and
 * returns to. The SSCC helpers and MajLigneStock build replacement stock line objects from the
 * entered fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.lib.xamarin.barcode;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
	public class InventorySessionDetailLinePageViewModel : ViewModelBase
	{

		#region fields

		/// <summary>
		/// Shared with the surrounding pages through navigation parameters. It supplies the
		/// session, the current line, transaction settings and validation, and every write-back
		/// goes through it.
		/// </summary>
		protected IInventorySessionService _InventorySessionService;

		protected ItemService _ItemService;

		protected InventorySession _InventorySession;

		protected InventorySessionLine _InventorySessionLine;

		/// <summary>
		/// Built from the current line's stock line and status when the page loads. MajLigneStock
		/// fills it from the entered fields, and ValidateDetailLigne installs it as the service's
		/// InventoryLine.
		/// </summary>
		protected InventorySessionLine _InventorySessionLineNew;

		protected bool _IsQuantityValid;

		protected bool _IsUnitValid;

		/// <summary>
		/// Read from the navigation parameters and sent back when returning, so the previous page
		/// can reselect the same line.
		/// </summary>
		protected int _selectedLineIndex;

		protected string _InventoryList;

		protected Pallet _Pallet;

		protected Item _Item;

		protected Location _Location;

		protected StockStatus _Status;

		protected Batch _Batch;

		protected string _ItemText;

		protected string _BatchText;

		protected string _StatusText;

		protected string _LocationText;

		protected string _SubBatchText;

		protected string _SerialText;

		protected string _PalletText;

		protected string _SsccPackText;

		/// <summary>
		/// Holds the unit already recorded on the line, which may be null when the line has not
		/// been counted. MajLigneStock uses it as the unit of the rebuilt article.
		/// </summary>
		protected Unit _UnitUC;

		protected decimal _InventoryPickedQuantity;

		/// <summary>
		/// Mirrors the Coefficient of InventoryPickedUnit. It is refreshed every time that unit is
		/// set.
		/// </summary>
		protected decimal _InventoryUnitCoefficient;

		protected Unit _InventoryPickedUnit;

		/// <summary>
		/// Each unit code appears only once; SetUnitList builds the list from the stock unit and
		/// the packaging units.
		/// </summary>
		protected IList<Unit> _UnitList;

        #endregion

        #region labels

        protected string _InventoryLabel;

		protected string _PalletLabel;

		protected string _ItemLabel;

		protected string _LocationLabel;

		protected string _StatusLabel;

		protected string _BatchLabel;

		protected string _SubBatchLabel;

        protected string _SerialLabel;

		protected string _SsccPackLabel;

		protected string _UnitUCLabel;

		protected string _CoeffLabel;

        #endregion

        #region FormObjects

        public InventorySession InventorySession
		{
			get => _InventorySession; 
            set => SetProperty(ref _InventorySession, value);
        }

		public InventorySessionLine InventorySessionLine
		{
			get => _InventorySessionLine;
            set => SetProperty(ref _InventorySessionLine, value);
        }

		public InventorySessionLine InventorySessionLineNew
		{
			get => _InventorySessionLineNew;
            set => SetProperty(ref _InventorySessionLineNew, value);
        }

        #endregion

        #region Labels
        public string InventoryLabel
		{
			get => _InventoryLabel; 
            set => SetProperty(ref _InventoryLabel, value);
        }

		public string PalletLabel
		{
			get => _PalletLabel;
            set => SetProperty(ref _PalletLabel, value);
        }

		public string ItemLabel
		{
			get => _ItemLabel;
            set => SetProperty(ref _ItemLabel, value);
        }

		public string LocationLabel
		{
			get => _LocationLabel;
            set => SetProperty(ref _LocationLabel, value);
        }

		public string StatusLabel
		{
			get => _StatusLabel; 
            set => SetProperty(ref _StatusLabel, value);
        }

		public string BatchLabel
		{
			get => _BatchLabel; 
            set => SetProperty(ref _BatchLabel, value);
        }

		public string SubBatchLabel
		{
			get => _SubBatchLabel;
            set => SetProperty(ref _SubBatchLabel, value);
        }

		public string SerialLabel
		{
			get => _SerialLabel;
            set => SetProperty(ref _SerialLabel, value);
        }

		public string SsccPackLabel
		{
			get => _SsccPackLabel; 
            set => SetProperty(ref _SsccPackLabel, value);
        }

		public string UnitUCLabel
		{
			get => _UnitUCLabel; 
            set => SetProperty(ref _UnitUCLabel, value);
        }

		public string CoeffLabel
		{
			get => _CoeffLabel; 
            set => SetProperty(ref _CoeffLabel, value);
        }

        #endregion

        #region TextFields

        public string InventoryList
		{
			get => _InventoryList; 
            set => SetProperty(ref _InventoryList, value);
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

		public string ItemText
		{
			get => _ItemText;
            set => SetProperty(ref _ItemText, value);
        }

		public string BatchText
		{
			get => _BatchText; 
            set => SetProperty(ref _BatchText, value);
        }

		public string StatusText
		{
			get => _StatusText;
            set => SetProperty(ref _StatusText, value);
        }

		public string LocationText
		{
			get => _LocationText; 
            set => SetProperty(ref _LocationText, value);
        }

		public string SubBatchText
		{
			get => _SubBatchText; 
            set => SetProperty(ref _SubBatchText, value);
        }

		public string SerialText
		{
			get => _SerialText;
            set => SetProperty(ref _SerialText, value);
        }

		public Unit UnitUC
		{
			get => _UnitUC; 
            set => SetProperty(ref _UnitUC, value);
        }

		public decimal InventoryPickedQuantity
		{
			get => _InventoryPickedQuantity; 
            set => SetProperty(ref _InventoryPickedQuantity, value);
        }

		public decimal InventoryUnitCoefficient
		{
			get => _InventoryUnitCoefficient;
            set => SetProperty(ref _InventoryUnitCoefficient, value);
        }

		/// <summary>
		/// The value must not be null, because RefreshInventoryCoefficient reads its Coefficient
		/// right after storing it.
		/// </summary>
		public virtual Unit InventoryPickedUnit
		{
			get => _InventoryPickedUnit; 
            set
            {
                SetProperty(ref _InventoryPickedUnit, value);
                RefreshInventoryCoefficient();
            }
        }

		public IList<Unit> UnitList
		{
			get => _UnitList;
            set => SetProperty(ref _UnitList, value);
        }

		public string PalletText
		{
			get => _PalletText;
            set => SetProperty(ref _PalletText, value);
        }

		public string SsccPackText
		{
			get => _SsccPackText;
            set => SetProperty(ref _SsccPackText, value);
        }

		public virtual bool IsQuantityValid 
		{
			get => _IsQuantityValid;
            set => SetProperty(ref _IsQuantityValid, value);
        }

		public virtual bool IsUnitValid
		{
			get => _IsUnitValid;
            set => SetProperty(ref _IsUnitValid, value);
        }

		/// <summary>
		/// True only when both the quantity and the unit are flagged valid.
		/// </summary>
		public virtual bool IsPickedUnitAndPickedQuantityValid => IsQuantityValid && IsUnitValid;
        #endregion

        public ICommand BatchSelectionCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
		public ICommand EndCommand { get; private set; }
		// ======================================================================
		public bool IsVisibleBatch
		{
			// All four visibility flags start true. ShowItemDetails then sets each one from
			// whether its matching text field is empty.
			get => _IsVisibleBatch;
            set => SetProperty(ref _IsVisibleBatch, value);
        }
		public bool IsVisibleSubBatch
		{
			get => _IsVisibleSubBatch;
            set => SetProperty(ref _IsVisibleSubBatch, value);
        }

		public bool IsVisibleSerial
		{
			get => _IsVisibleSerial;
            set => SetProperty(ref _IsVisibleSerial, value);
        }

		public bool IsVisibleSsccPack
		{
			get => _IsVisibleSsccPack;
            set => SetProperty(ref _IsVisibleSsccPack, value);
        }

		public ICommand PalletEntryFocusedCommand { get; private set; }
		public ICommand PalletEntryUnfocusedCommand { get; private set; }
		public ICommand SsccPackEntryFocusedCommand { get; private set; }
		public ICommand SsccPackEntryUnfocusedCommand { get; private set; }
		public ICommand InventoryPickedQuantityEntryFocusedCommand { get; private set; }

		// ======================================================================

		protected bool _IsVisibleBatch = true;
		protected bool _IsVisibleSubBatch = true;
		protected bool _IsVisibleSerial = true;
		protected bool _IsVisibleSsccPack = true;

		#region ctor 
		/// <summary>
		/// The batch-selection, OK and End commands run only while CanNavigate is true, and
		/// ObservesCanExecute re-evaluates them when CanNavigate changes. The quantity focus
		/// command has no such condition.
		/// </summary>
		public InventorySessionDetailLinePageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
		{
			Title = NavigationManager.CurrentOption.Libelle;
			BatchSelectionCommand = new DelegateCommand(DoBatchSelectionCommand).ObservesCanExecute(() => CanNavigate);
			OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
			EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
			InventoryPickedQuantityEntryFocusedCommand = new DelegateCommand<object>( DoInventoryPickedQuantityEntryFocusedCommand);
		}
		/// <summary>
		/// The command parameter must be an Entry; any other type makes the cast throw
		/// InvalidCastException.
		/// </summary>
		protected virtual void DoInventoryPickedQuantityEntryFocusedCommand(object obj)
		{
			SetFocusEntry((Entry)obj);
		}

		protected async void DoBatchSelectionCommand()
		{
			// Runs the work through the base class's ExecuteTask. Because the handler is async
			// void, the command call returns before navigation ends.
			await ExecuteTask(NavigateToBatchSelectionWithParameters);
		}

		protected async void DoOkCommand()
		{
			await ExecuteTask(TryToCheckInventoryLineAndValidate);
		}

		protected async void DoEndCommand()
		{
			await ExecuteTask(EraseModificationsAndGoBack);
		}

        /// <summary>
        /// Affichage de la page selection des lots / emplacement
        /// </summary>
        /// <returns></returns>
        protected async Task NavigateToBatchSelectionWithParameters()
		{
			// Only the service is passed, not the line index. Any change the batch page makes to
			// the shared service is therefore picked up when OnNavigatedTo reinitializes this page
			// on return.
			INavigationParameters param = new NavigationParameters();
			param.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
			await NavigationService.NavigateAsync(NavigationUris.InventorySessionBatchSelectPage, param);
		}

		/// <summary>
		/// Every exit path goes through this method. It returns one page with the same service
		/// instance and the index of the line being edited.
		/// </summary>
		protected async Task NavigateBackToDetailWithParameters()
		{
			INavigationParameters param = new NavigationParameters();
			param.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
			param.Add(InventorySessionService.InventorySessionSelectedLineKey, _selectedLineIndex);
			await NavigationService.NavigateAsync(NavigationUris.GoBack1Page, param);
		}

		protected async Task TryToGenerateNewSscc()
		{
			try
			{
				// The second-identifier flag is set unless the current user's ForbiddenFunctions
				// contains "003".
				bool idSscc2 = false;
				if (!User.Current.ForbiddenFunctions.Contains("003"))
				{
					idSscc2 = true;
				}
				// The new pallet uses the user's site, that flag, the transaction's EtatDebutSSCC
				// and a count of 1.
				Pallet = PalletFactory.New(User.Current.Site, idSscc2, _InventorySessionService.InventorySessionTransaction.EtatDebutSSCC, 1);
				// ControleSSCC returns true when it rejects the code. In that case Pallet has
				// already been replaced by a pallet with an empty code, and PalletText keeps its
				// previous value.
				if(!ControleSSCC())
				{
					PalletText = Pallet.Code;
				}
			}
			catch (Exception exc)
			{
				await PageDialogService.DisplayAlertAsync("", exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}

		}

		/// <summary>
		/// Uses the same flag and factory call as TryToGenerateNewSscc, but only the generated code
		/// is kept, in SsccPackText. Pallet is left untouched and ControleSSCC is not run.
		/// </summary>
		protected async Task TryToGenerateNewSsccPack()
		{
			try
			{
				bool idSscc2 = false;
				if (!User.Current.ForbiddenFunctions.Contains("003"))
				{
					idSscc2 = true;
				}
				Pallet pack = PalletFactory.New(User.Current.Site, idSscc2, _InventorySessionService.InventorySessionTransaction.EtatDebutSSCC, 1);
				SsccPackText = pack.Code;
			}
			catch (Exception exc)
			{
				await PageDialogService.DisplayAlertAsync("", exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}
        
        protected async Task NavigateBackToScan()
        {
			await ValidateDetailLigne();
        }

        #endregion

        #region page lifecycle events

        /// <summary>
        /// Errors thrown by DoInitialize are logged and shown in an alert under the
        /// navigation-error title, so they are not passed on to the navigation call.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception exc)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Reinitializes only for Back navigation, so the fields are reloaded from the shared
        /// service when a page opened from here closes. Forward arrival is handled by
        /// InitializeAsync. As an async void override, it must catch its own exceptions.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
				if (parameters.GetNavigationMode().Equals(Prism.Navigation.NavigationMode.Back))
				{
					await ExecuteTaskWithParameters(DoInitialize, parameters);
				}
			}
			catch (Exception exc)
			{
				LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc);
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		public virtual async Task DoInitialize(INavigationParameters parameters)
		{
            try
            {

				// The work runs inside Task.Run, so the property setters run off the calling
				// thread. An exception inside it resurfaces at the await and is caught below.
				await Task.Run(() =>
				{
					// If the service key is missing, the field keeps its earlier value. On a first
					// load that value is null, so SetPropertiesFromInventorySessionService throws
					// and the error alert is shown.
					if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
					{
						_InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);
					}
					if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
					{
						_selectedLineIndex = parameters.GetValue<int>(InventorySessionService.InventorySessionSelectedLineKey);
					}
					SetPropertiesFromInventorySessionService();
				});

            }
            catch (Exception exc)
            {
				LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc);
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		#endregion

		#region methods 
		/// <summary>
		/// Nothing is written unless validation passes. When it fails, IsDetailLineQuantityValid
		/// has already shown the reason and the page stays open with its values.
		/// </summary>
		protected virtual async Task TryToCheckInventoryLineAndValidate()
		{
			try
			{
				if (await IsDetailLineQuantityValid())
				{
					_InventorySessionService.InventoryLine.InventoryQuantity = InventoryPickedQuantity;
					_InventorySessionService.InventoryLine.InventoryUnit = InventoryPickedUnit;
					// A line with status New keeps it. A line with any other status is marked
					// Modified, so a line already counted once becomes Modified after the edit.
					if (_InventorySessionService.InventoryLine.InventoryStatus != InventorySessionLine.ListInventoryStatus.New)
					{
						_InventorySessionService.InventoryLine.InventoryStatus = InventorySessionLine.ListInventoryStatus.Modified;
					}
					await NavigateBackToDetailWithParameters();
				}
			}
			catch (Exception exc)
			{
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		protected virtual async Task EraseModificationsAndGoBack()
		{
			await NavigateBackToDetailWithParameters();
		}

		protected virtual async Task<bool> IsDetailLineQuantityValid()
		{
			bool isDetailLineQuantityValid = false;

			// The service checks the current line against the picked quantity and unit. When the
			// check fails, its FirstControlMessage is the text shown to the user.
			await Task.Run(() => isDetailLineQuantityValid = _InventorySessionService.IsDetailLineQuantityValid(_InventorySessionService.InventoryLine, InventoryPickedQuantity, InventoryPickedUnit));

			if (!isDetailLineQuantityValid)
			{
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), _InventorySessionService.FirstControlMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
			return isDetailLineQuantityValid;
		}

		/// <summary>
		/// GetUnits(true) is called on the article before its UniteStock and UnitesConditionnement
		/// are read.
		/// </summary>
		public virtual void SetUnitList()
		{
			// Keyed by unit Code. The stock unit is added first, so when a packaging unit has the
			// same code, the stock unit's instance is kept and the duplicate is skipped. For
			// example, stock unit PC with packaging units PC and CT gives two entries.
			Dictionary<string, Unit> keyValuePairs = new Dictionary<string, Unit>();
			InventorySessionLine.StockLine.Article.GetUnits(true);
			keyValuePairs.Add(InventorySessionLine.StockLine.Article.UniteStock.Code, InventorySessionLine.StockLine.Article.UniteStock);
			foreach (Unit value in InventorySessionLine.StockLine.Article.UnitesConditionnement.Values)
			{
				if (!keyValuePairs.ContainsKey(value.Code))
				{
					keyValuePairs.Add(value.Code, value);
				}
			}
			UnitList = keyValuePairs.Values.ToList();
		}

		/// <summary>
		/// A unit already counted on the line takes precedence over the stock line's packaging
		/// unit. The match is made by Code against UnitList, so the picker receives the same
		/// instance it lists. If no unit with that code is in the list, the default unit itself
		/// is kept.
		/// </summary>
		public void SetDefaultPickedUnit()
		{
			Unit unitPickedByDefault = null;
			if (InventorySessionLine.InventoryUnit == null)
			{
				unitPickedByDefault = InventorySessionLine.StockLine.UniteConditionnement;
			}
			else
			{
				unitPickedByDefault = InventorySessionLine.InventoryUnit;
			}
			// unitPickedByDefault must not be null. When the line has no InventoryUnit, the stock
			// line's UniteConditionnement must therefore be set, or reading Code throws.
			InventoryPickedUnit = UnitList.FirstOrDefault<Unit>((Unit u) => u.Code.Equals(unitPickedByDefault.Code)) ?? unitPickedByDefault;
		}

		/// <summary>
		/// The service's UnchangedQuantity value marks a line that has not been counted yet. Such a
		/// line shows 0 in the quantity field, while a line already counted as 12 shows 12.
		/// </summary>
		public void SetDefaultPickedQuantity()
		{
			if (InventorySessionLine.InventoryQuantity.Equals(InventorySessionService.UnchangedQuantity))
			{
				InventoryPickedQuantity = decimal.Zero;
				return;
			}
			InventoryPickedQuantity = InventorySessionLine.InventoryQuantity;
		}

		/// <summary>
		/// The order of these calls matters. UnitList must exist before SetDefaultPickedUnit
		/// searches it, and the picked unit must be set before SetPageFields, because
		/// AfficheLigneInventaire reads its Coefficient.
		/// </summary>
		protected void SetPropertiesFromInventorySessionService()
		{
			InventorySession = _InventorySessionService.InventorySession;
			InventorySessionLine = _InventorySessionService.InventoryLine;
			InventorySessionLineNew = InventorySessionLineFactory.New(InventorySessionLine.StockLine, InventorySessionLine.InventoryStatus);
			SetUnitList();
			SetDefaultPickedUnit();
			SetDefaultPickedQuantity();
			SetPageLabels();
			SetPageFields();
		}

		/// <summary>
		/// The session label comes from the Functions resources and all other labels from Common,
		/// each in Config.SelectedLanguage.
		/// </summary>
		public void SetPageLabels()
		{
			InventoryLabel = Functions.ResourceManager.GetString("inventorysessions", Config.SelectedLanguage);
			PalletLabel = Common.ResourceManager.GetString("SSCC", Config.SelectedLanguage);
			ItemLabel = Common.ResourceManager.GetString("product", Config.SelectedLanguage);
			LocationLabel = Common.ResourceManager.GetString("location", Config.SelectedLanguage);
			StatusLabel = Common.ResourceManager.GetString("status", Config.SelectedLanguage);
			BatchLabel = Common.ResourceManager.GetString("Lot", Config.SelectedLanguage);
			SubBatchLabel = Common.ResourceManager.GetString("SubLot", Config.SelectedLanguage);
			SerialLabel = Common.ResourceManager.GetString("serial", Config.SelectedLanguage);
			SsccPackLabel = Common.ResourceManager.GetString("SSCCPck", Config.SelectedLanguage);
			CoeffLabel = Common.ResourceManager.GetString("Coefficient", Config.SelectedLanguage);
			UnitUCLabel = Common.ResourceManager.GetString("Unit", Config.SelectedLanguage);
		}

		protected void SetPageFields()
		{
			// The text fields are filled before ShowItemDetails, which decides visibility from
			// them.
			AfficheLigneInventaire();
			ShowItemDetails();
		}

		/// <summary>
		/// Palette and Lot may be null and give empty texts. Article, Emplacement and Statut are
		/// dereferenced directly, so the stock line must have them.
		/// </summary>
		protected virtual void AfficheLigneInventaire()
		{
			InventoryList = InventorySession.NumeroListe;
			PalletText = ((InventorySessionLine.StockLine.Palette != null) ? InventorySessionLine.StockLine.Palette.Code : string.Empty);
			Item = InventorySessionLine.StockLine.Article;
			Location = InventorySessionLine.StockLine.Emplacement;
			Status = InventorySessionLine.StockLine.Statut;
			Batch = InventorySessionLine.StockLine.Lot;
			SubBatchText = ((InventorySessionLine.StockLine.Lot != null) ? InventorySessionLine.StockLine.Lot.SousLot : string.Empty);
			SerialText = InventorySessionLine.StockLine.NumeroSerie;
			SsccPackText = InventorySessionLine.StockLine.Identifiant2;
			// UnitUC shows the unit stored on the line, which can differ from InventoryPickedUnit.
			// The picked unit falls back to the packaging unit when the line has none.
			UnitUC = InventorySessionLine.InventoryUnit;
			ItemText = InventorySessionLine.StockLine.Article.Code;
			InventoryUnitCoefficient = InventoryPickedUnit.Coefficient;
			BatchText = ((InventorySessionLine.StockLine.Lot != null) ? InventorySessionLine.StockLine.Lot.Numero : string.Empty);
			StatusText = InventorySessionLine.StockLine.Statut.Code;
			LocationText = InventorySessionLine.StockLine.Emplacement.Code;
		}

		protected virtual void SaisieLigneInventaire()
		{
		}
		/// <summary>
		/// Returns true when the pallet code was rejected and false otherwise.
		/// </summary>
		protected virtual bool ControleSSCC()
		{

			//Controle si reference est Ean 128 valide si norme 128
			if (!String.IsNullOrEmpty(Pallet.Code))
			{
				// The check applies only when the code starts with "00" and the transaction's
				// Norme128 flag is set. Codes that do not start this way pass through unchanged.
				if (Pallet.Code.Substring(0, 2) == "00" && _InventorySessionService.InventorySessionTransaction.Norme128)
				{
					// An invalid code shows an alert, replaces Pallet with an empty-code pallet
					// for the user's site, and stops here.
					if (!EANBarCode.Controle(EANBarCode.Norme.NONE, Pallet.Code))
					{
						PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("NotEAN128", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
						Pallet = PalletFactory.New("", User.Current.Site); ;
						return true;
					}
					else
					{
						// A valid code is kept without its first two characters. A 20-character
						// code therefore leaves an 18-character pallet code.
						Pallet = PalletFactory.New(Pallet.Code.Substring(2), User.Current.Site);
					}

				}
			}
			// get ctrnum on webservice for SSCCPAlet if webservice if available
			if (!String.IsNullOrEmpty(SsccPackText))
			{
				string ctrnum = _InventorySessionService.GetCtrnum(Pallet.Code);
				if (!String.IsNullOrEmpty(ctrnum))
				{
					SsccPackText = ctrnum;
				}
				else
				{
					SsccPackText = "";
				}

			}

			return false;
		}

		/// <summary>
		/// An empty item code means there is nothing to save, so the page just goes back.
		/// </summary>
		protected async Task ValidateDetailLigne()
		{
			if (!String.IsNullOrEmpty(Item.Code))
			{
				try
				{
					
					// The stock line is rebuilt before it is handed to the service. If it throws,
					// the alert is shown, the service line is not replaced, and the page stays
					// open.
					MajLigneStock();
					_InventorySessionService.InventoryLine = InventorySessionLineNew;
					await NavigateBackToDetailWithParameters();
				}
				catch (Exception exc)
				{
					await PageDialogService.DisplayAlertAsync("", exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
				}
			}
			else
			{
				await NavigateBackToDetailWithParameters();
			}
		}


		/// <summary>
		/// Builds new pallet, location, article and status objects from the fields. Each optional
		/// one is created only when its code is present, and the location code is uppercased.
		/// Values are then copied onto InventorySessionLineNew.StockLine.
		/// </summary>
		protected virtual void MajLigneStock()
		{
			Pallet pallet = null;
			Location location = null;
			Batch batch = null;
			StockStatus status = null;
			string identifiant2 = null;
			String libsousLot = string.Empty;
			String libNumSerie = string.Empty;
			Unit unit = null;

			if (!String.IsNullOrEmpty(Pallet?.Code))
			{
				pallet = PalletFactory.New(Pallet.Code, User.Current.Site);
			}
			if (!String.IsNullOrEmpty(Location.Code))
			{
				location = LocationFactory.New(Location.Code.ToUpper());
			}
			// The rebuilt article carries UnitUC, the unit stored on the line, not the picked
			// unit.
			Item article = ItemFactory.New(Item.Code, Item.Designation, UnitUC, true);

			status = StockStatusFactory.New(Status.Code, string.Empty);

			if (InventorySessionLineNew==null)
			{
				InventorySessionLineNew.StockLine = StockLineFactory.New(User.Current.Site, 0, article, batch, libsousLot, pallet, identifiant2, libNumSerie, status, location, unit, decimal.One, decimal.Zero, decimal.Zero, decimal.Zero);
				InventorySessionLineNew.StockLine.Site = User.Current.Site;
			}
			// These comparisons use != on reference types, so a field is replaced whenever the
			// object differs.
			if (Batch != InventorySessionLineNew.StockLine.Lot)
			{
				InventorySessionLineNew.StockLine.Lot = Batch;
			}
			if (pallet != null && pallet != InventorySessionLineNew.StockLine.Palette)
			{
				InventorySessionLineNew.StockLine.Palette = pallet;
			}
			if (identifiant2 != null && identifiant2 != InventorySessionLineNew.StockLine.Identifiant2)
			{
				InventorySessionLineNew.StockLine.Identifiant2 = identifiant2;
			}
			if (article != InventorySessionLineNew.StockLine.Article)
			{
				InventorySessionLineNew.StockLine.Article = article;
			}
			if (location != null && location != InventorySessionLineNew.StockLine.Emplacement)
			{
				InventorySessionLineNew.StockLine.Emplacement = location;
			}
			// Once Lot has been set from Batch, this writes SousLot onto that same Batch object.
			if (InventorySessionLineNew.StockLine.Lot != null)
			{
				InventorySessionLineNew.StockLine.Lot.SousLot = SubBatchText;
			}
			// The serial number and status are always overwritten, even when they are empty.
			InventorySessionLineNew.StockLine.NumeroSerie = SerialText;

			InventorySessionLineNew.StockLine.Statut = status;
		}

        /// <summary>
        /// For example, an item without a batch has an empty BatchText, so its batch row is hidden.
        /// Each other optional row follows its own text field the same way.
        /// </summary>
        protected virtual void ShowItemDetails()
		{
			IsVisibleBatch = !String.IsNullOrEmpty(BatchText);
			IsVisibleSubBatch = !String.IsNullOrEmpty(SubBatchText);
			IsVisibleSsccPack = !String.IsNullOrEmpty(SsccPackText);
			IsVisibleSerial = !String.IsNullOrEmpty(SerialText);
		}

		/// <summary>
		/// Called from the InventoryPickedUnit setter. Choosing a unit whose Coefficient is 12
		/// makes the coefficient field show 12.
		/// </summary>
		protected virtual void RefreshInventoryCoefficient()
		{
			InventoryUnitCoefficient = InventoryPickedUnit.Coefficient;
		}
		#endregion
	}
}
