/*
 * Drives the page where an operator adds a new line to an inventory session, reached from the
 * session detail page. The shared IInventorySessionService arrives through navigation parameters.
 * DoInitialize reads it, copies the session and current line, builds an empty new line and
 * pre-fills pallet or location from the scan that opened the page. Entry-completed handlers then
 * check item, pallet (SSCC), batch, sub-batch and quantity one field at a time, and the item check
 * decides which other fields are shown and therefore mandatory. The OK command re-checks those
 * fields, assembles the stock line, runs the service controls, appends the line to the transaction
 * and navigates back with the service and a selected-line index.
 */
using com.jallarel.dotnet.lib.xamarin.barcode;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Members used here but not declared, such as NavigationService, PageDialogService,
    /// CanNavigate, Title, LogException, SetFocusEntry and the ExecuteTask helpers, are reached
    /// through ViewModelBase, which also receives the two injected services.
    /// </summary>
    public class InventorySessionDetailLineNewPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned only in DoInitialize from the navigation parameters, then dereferenced by
        /// almost every control, so it must be set before any entry handler or command runs. The
        /// same instance is handed on to the batch selection page and back to the detail page.
        /// </summary>
        protected IInventorySessionService _InventorySessionService;
        protected InventorySession _InventorySession;

        protected ItemService _ItemService;
        protected IPalletService _PalletService;

        /// <summary>
        /// The line the page was opened from; its StockLine and InventoryStatus are the starting
        /// point for InventorySessionLineNew.
        /// </summary>
        protected InventorySessionLine _InventorySessionLine;
        /// <summary>
        /// Rebuilt on each DoInitialize run; GenerateNewInventoryLine fills it and
        /// CheckInventoryLineAndValidate appends it to the transaction lines.
        /// </summary>
        protected InventorySessionLine _InventorySessionLineNew;
        protected bool _IsQuantityValid;
        protected bool _IsUnitValid;

        /// <summary>
        /// Set to the transaction's line count right after the new line is added, e.g. 4 when three
        /// lines existed, and sent back under the selected-line key.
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
        protected string _CtrnumText;

        /// <summary>
        /// Only read by MajLigneStock, where it becomes the unit of the rebuilt item.
        /// </summary>
        protected Unit _UnitUC;
        protected decimal _InventoryPickedQuantity;
        /// <summary>
        /// Copied from the picked unit's Coefficient by ManageInventoryUnitCoefficient and stored
        /// on the stock line when the new line is generated.
        /// </summary>
        protected decimal _InventoryUnitCoefficient;
        protected Unit _InventoryPickedUnit;
        protected List<Unit> _UnitList;

        protected int _SelectedIndex;

        protected string _InventoryLabel;
        protected string _PalletLabel;
        protected string _ItemLabel;
        protected string _LocationLabel;
        protected string _StatusLabel;
        protected string _BatchLabel;
        protected string _SubBatchLabel;
        protected string _SerialLabel;
        protected string _CtrnumLabel;
        protected string _UnitUCLabel;
        protected string _CoeffLabel;

        protected bool _IsVisiblePallet;
        /// <summary>
        /// The item field starts visible while the other fields stay hidden until ShowItemDetails
        /// or SetPageFields turns them on.
        /// </summary>
        protected bool _IsVisibleItmref = true;
        protected bool _IsVisibleLocation;
        protected bool _IsVisibleStatus;
        protected bool _IsVisibleBatch;
        protected bool _IsVisibleSubBatch;
        protected bool _IsVisibleSerial;
        protected bool _IsVisibleCtrnum;
        protected bool _IsVisibleQuantity;
        protected bool _IsVisibleCoefficient;
        protected bool _IsReadOnlyPallet;
        protected bool _IsReadOnlyLocation;
        /// <summary>
        /// Read-only until a picked unit with AlterableCoefficient set is chosen.
        /// </summary>
        protected bool _IsReadOnlyCoefficient = true;
        protected bool _IsEnabledUnitUC;
        protected bool _IsSsccButtonEnabled = true;
        protected bool _IsCtrnumButtonEnabled = true;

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

        public string CtrnumLabel
        {
            get => _CtrnumLabel;
            set => SetProperty(ref _CtrnumLabel, value);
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
        /// The setter always recomputes the coefficient after storing the value, even when
        /// SetProperty saw no change; setting null leaves the previous coefficient and read-only
        /// flag as they were.
        /// </summary>
        public virtual Unit InventoryPickedUnit
        {
            get => _InventoryPickedUnit;
            set
            {
                SetProperty(ref _InventoryPickedUnit, value);
                ManageInventoryUnitCoefficient();
            }
        }

        public List<Unit> UnitList
        {
            get => _UnitList;
            set => SetProperty(ref _UnitList, value);
        }

        public string PalletText
        {
            get => _PalletText;
            set => SetProperty(ref _PalletText, value);
        }

        public string CtrnumText
        {
            get => _CtrnumText;
            set => SetProperty(ref _CtrnumText, value);
        }
        public int SelectedIndex
        {
            get => _SelectedIndex;
            set => SetProperty(ref _SelectedIndex, value);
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
        /// Derived on read from the two flags and true only when both are true.
        /// </summary>
        public virtual bool IsPickedUnitAndPickedQuantityValid => IsUnitValid && IsQuantityValid;

        public bool IsVisiblePallet
        {
            get => _IsVisiblePallet;
            set => SetProperty(ref _IsVisiblePallet, value);
        }

        public bool IsVisibleItmref
        {
            get => _IsVisibleItmref;
            set => SetProperty(ref _IsVisibleItmref, value);
        }

        public bool IsVisibleLocation
        {
            get => _IsVisibleLocation;
            set => SetProperty(ref _IsVisibleLocation, value);
        }

        public bool IsVisibleStatus
        {
            get => _IsVisibleStatus;
            set => SetProperty(ref _IsVisibleStatus, value);
        }

        public bool IsVisibleBatch
        {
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

        public bool IsVisibleCtrnum
        {
            get => _IsVisibleCtrnum;
            set => SetProperty(ref _IsVisibleCtrnum, value);
        }

        public bool IsVisibleQuantity
        {
            get => _IsVisibleQuantity;
            set => SetProperty(ref _IsVisibleQuantity, value);
        }
        public bool IsVisibleCoefficient
        {
            get => _IsVisibleCoefficient;
            set => SetProperty(ref _IsVisibleCoefficient, value);
        }

        public bool IsEnabledUnitUC
        {
            get => _IsEnabledUnitUC;
            set => SetProperty(ref _IsEnabledUnitUC, value);
        }
        public bool IsReadOnlyPallet
        {
            get => _IsReadOnlyPallet;
            set => SetProperty(ref _IsReadOnlyPallet, value);
        }

        public bool IsReadOnlyLocation
        {
            get => _IsReadOnlyLocation;
            set => SetProperty(ref _IsReadOnlyLocation, value);
        }

        public bool IsReadOnlyCoefficient
        {
            get => _IsReadOnlyCoefficient;
            set => SetProperty(ref _IsReadOnlyCoefficient, value);
        }

        public bool IsSsccButtonEnabled
        {
            get => _IsSsccButtonEnabled;
            set => SetProperty(ref _IsSsccButtonEnabled, value);
        }

        public bool IsCtrnumButtonEnabled
        {
            get => _IsCtrnumButtonEnabled;
            set => SetProperty(ref _IsCtrnumButtonEnabled, value);
        }

        public virtual System.Windows.Input.ICommand BatchSelectionCommand { get; private set; }
        public virtual System.Windows.Input.ICommand OkCommand { get; private set; }
        public virtual System.Windows.Input.ICommand SsccCommand { get; private set; }
        public virtual System.Windows.Input.ICommand CtrnumCommand { get; private set; }

        public virtual System.Windows.Input.ICommand EndCommand { get; private set; }

        public virtual System.Windows.Input.ICommand ItemEntryFocusedCommand { get; private set; }

        public virtual System.Windows.Input.ICommand ItemEntryCompletedCommand { get; private set; }

        public virtual System.Windows.Input.ICommand PalletEntryCompletedCommand { get; private set; }

        public virtual System.Windows.Input.ICommand BatchEntryCompletedCommand { get; private set; }

        public virtual System.Windows.Input.ICommand SubBatchEntryCompletedCommand { get; private set; }

        public virtual System.Windows.Input.ICommand InventoryPickedQuantityEntryCompletedCommand { get; private set; }

        /// <summary>
        /// Builds the item service locally rather than from navigation parameters, and takes the
        /// page title from the current menu option.
        /// </summary>
        public InventorySessionDetailLineNewPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {

            Title = NavigationManager.CurrentOption.Libelle;

            _ItemService = ItemServiceFactory.New();


            // The entry handlers receive the bound Entry as command parameter so they can move
            // focus back to it after a failed check.
            ItemEntryFocusedCommand = new DelegateCommand<Object>(DoItemEntryFocusedCommand);
            ItemEntryCompletedCommand = new DelegateCommand(DoItemEntryCompletedCommand);
            PalletEntryCompletedCommand = new DelegateCommand<Object>(DoPalletEntryCompletedCommand);
            BatchEntryCompletedCommand = new DelegateCommand<Object>(DoBatchEntryCompletedCommand);
            SubBatchEntryCompletedCommand = new DelegateCommand<Object>(DoSubBatchEntryCompletedCommand);

            InventoryPickedQuantityEntryCompletedCommand = new DelegateCommand<Object>(DoInventoryPickedQuantityEntryCompletedCommand);

            // The five button commands are enabled only while CanNavigate is true;
            // ObservesCanExecute re-evaluates them whenever CanNavigate raises a change
            // notification.
            BatchSelectionCommand = new DelegateCommand(DoBatchSelectionCommand).ObservesCanExecute(() => CanNavigate);
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            SsccCommand = new DelegateCommand(DoSsccCommand).ObservesCanExecute(() => CanNavigate);
            CtrnumCommand = new DelegateCommand(DoCtrnumCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        /// <summary>
        /// The parameter is cast to Entry, so any other parameter type throws InvalidCastException.
        /// </summary>
        protected virtual void DoItemEntryFocusedCommand(Object obj)
        {
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Each handler is async void so it fits a command delegate, and routes its work through
        /// the base ExecuteTask helpers.
        /// </summary>
        protected virtual async void DoItemEntryCompletedCommand()
        {
            await ExecuteTask(TryToControlItemAndShowDetails);
        }

        protected virtual async void DoPalletEntryCompletedCommand(Object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToControlPalletAndShowDetails, obj);
        }

        protected virtual async void DoBatchEntryCompletedCommand(Object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToControlBatchAndShowDetails, obj);
        }

        protected virtual async void DoSubBatchEntryCompletedCommand(Object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToControlSubBatchAndShowDetails, obj);
        }

        protected virtual async void DoInventoryPickedQuantityEntryCompletedCommand(Object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToControlQuantityAndShowDetails, obj);
        }

        protected async void DoBatchSelectionCommand()
        {
            await ExecuteTask(NavigateToBatchSelectionWithParameters);
        }

        protected async void DoOkCommand()
        {
            await ExecuteTask(CheckInventoryLineAndValidate);
        }

        protected async void DoSsccCommand()
        {
            await ExecuteTask(TryToGenerateNewSscc);
        }

        protected async void DoCtrnumCommand()
        {
            await ExecuteTask(TryToGenerateNewCtrnum);
        }

        protected async void DoEndCommand()
        {
            await ExecuteTask(GoBackToDetail);
        }

        /// <summary>
        /// Passes the same service instance so the batch page works on shared state; the chosen
        /// batch comes back through OnNavigatedTo's Back branch.
        /// </summary>
        protected async Task NavigateToBatchSelectionWithParameters()
        {
            INavigationParameters parameters = new NavigationParameters();
            parameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            await NavigationService.NavigateAsync(NavigationUris.InventorySessionBatchSelectPage, parameters);
        }

        /// <summary>
        /// Returns one page back with the service and the selected-line index, which the detail
        /// page can use to position its list.
        /// </summary>
        protected async Task NavigateBackToDetailWithParameters()
        {
            INavigationParameters parameters = new NavigationParameters();
            parameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            parameters.Add(InventorySessionService.InventorySessionSelectedLineKey, _selectedLineIndex);
            await NavigationService.NavigateAsync(NavigationUris.GoBack1Page, parameters);
        }

        /// <summary>
        /// Errors during setup are logged and shown with the localized NavigationError title and
        /// the exception message.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Any non-Back navigation runs DoInitialize, so it has to stay repeatable: each
                // run rebuilds InventorySessionLineNew and re-applies labels and scan fields.
                if (!parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
                else if (parameters.ContainsKey(InventorySessionService.InventorySessionSelectedBatchKey))
                {
                    // Back from the batch selection, only the chosen batch is taken.
                    Batch = parameters.GetValue<Batch>(InventorySessionService.InventorySessionSelectedBatchKey);
                    // A batch key holding null makes these lines throw, which the catch below
                    // reports as a navigation error.
                    BatchText = Batch.Numero;
                    SubBatchText = Batch.SousLot;
                }
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Runs on a thread-pool task. The service must be read before
        /// SetPropertiesFromInventorySessionService; without the service key on the first run that
        /// call meets a null service and the exception reaches the caller's catch.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
                {
                    _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);

                }

                // A batch passed on forward navigation is applied before the scan fields, so both
                // batch texts show it.
                if (parameters.ContainsKey(InventorySessionService.InventorySessionSelectedBatchKey))
                {
                    Batch = parameters.GetValue<Batch>(InventorySessionService.InventorySessionSelectedBatchKey);
                    BatchText = Batch.Numero;
                    SubBatchText = Batch.SousLot;
                }

                SetPropertiesFromInventorySessionService();
            });
        }

		/// <summary>
		/// Does nothing when the pallet already has a code. Otherwise it generates one pallet,
		/// printing unless function "003" is forbidden for the user, and passes it through
		/// ControleSSCC, which may strip a leading "00". Only on success is PalletText filled and
		/// the container number fetched. On failure ControleSSCC has already reset Pallet to an
		/// empty-code pallet and PalletText is left as it was.
		/// </summary>
		protected virtual async Task TryToGenerateNewSscc()
		{
			if (Pallet == null || string.IsNullOrEmpty(Pallet.Code))
			{
				try
				{
					bool printSscc = false;
					if (!User.Current.ForbiddenFunctions.Contains("003"))
					{
						printSscc = true;
					}
					Pallet = await GeneratePallet(User.Current.Site, printSscc, _InventorySessionService.InventorySessionTransaction.EtatDebutSSCC, 1);
					if (await ControleSSCC())
					{
						PalletText = Pallet.Code;
						await InitializeCtrnum(true);
                    }
				}
				catch (Exception ex)
				{
					await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
				}
			}
		}


		/// <summary>
		/// Uses the same generation and print rule as TryToGenerateNewSscc but always runs, skips
		/// the SSCC control and writes the new code into CtrnumText only.
		/// </summary>
		protected virtual async Task TryToGenerateNewCtrnum()
        {
            try
            {
                bool printSscc = false;
                if (!User.Current.ForbiddenFunctions.Contains("003"))
                {
                    printSscc = true;
                }
                SetCtrnum(await GeneratePallet(User.Current.Site, printSscc, _InventorySessionService.InventorySessionTransaction.EtatDebutSSCC, 1));
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Field and batch checks stop the flow with their own alert. After them the line is
        /// assembled first so the service controls see the final values, and it is appended only if
        /// all three service calls return without throwing; a thrown control shows its message and
        /// leaves the page open.
        /// </summary>
        protected virtual async Task CheckInventoryLineAndValidate()
        {
            try
            {
                // Verifie qu'on a rempli tous les champs obligatoires.
                bool ok = await ControleChamps();
                if (ok)
                {
                    // Contrôle du lot
                    ok = await ControlBatchBeforeValidation();
                }

                if (ok)
                {
                    GenerateNewInventoryLine();
                    await ControlInventoryLine();
                    await ControlInventoryLineLocation();
                    await SetInventoryElementTransactionRf();

                    // Appending before computing the index makes the index equal to the new count.
                    _InventorySessionService.InventorySessionTransaction.InventorySessionLines.Add(InventorySessionLineNew);
                    _selectedLineIndex = _InventorySessionService.InventorySessionTransaction.InventorySessionLines.Count();
                    await NavigateBackToDetailWithParameters();

                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Delegates the location check to the service on a pool thread; any exception it throws
        /// propagates through the await to CheckInventoryLineAndValidate.
        /// </summary>
        protected virtual async Task ControlInventoryLineLocation()
        {
            await Task.Run(() =>
            {
                _InventorySessionService.LocationControl(InventorySessionLineNew, false);
            });
        }

        /// <summary>
        /// Runs the service's information checks on the new line against the session; a failure
        /// surfaces as an exception.
        /// </summary>
        protected virtual async Task ControlInventoryLine()
        {
            await Task.Run(() =>
            {
                _InventorySessionService.ControleInformations(InventorySessionLineNew, InventorySession);
            });
        }
        /// <summary>
        /// Asks the service for the transaction columns of the new line and stores them on it.
        /// </summary>
        protected virtual async Task SetInventoryElementTransactionRf()
        {
            await Task.Run(() =>
            {
                InventorySessionLineNew.ElementTransactionRF = _InventorySessionService.GetColumnsForNewInventoryLine(InventorySessionLineNew);
            });
        }
        /// <summary>
        /// Builds status and location from the typed texts, not from the Status and Location
        /// objects, and uses the picked unit and coefficient on the stock line. The three trailing
        /// zeros are passed as-is to the factory. The counted quantity goes on the session line,
        /// the inventory line number is reset to 0 and the status is marked New.
        /// </summary>
        protected virtual void GenerateNewInventoryLine()
        {
            StockStatus status = StockStatusFactory.New(StatusText, string.Empty);
            Location location = LocationFactory.New(LocationText);

            StockLine stockLine = StockLineFactory.New(User.Current.Site, 0, Item, Batch, SerialText, Pallet, CtrnumText, string.Empty,
                status, location, InventoryPickedUnit, InventoryUnitCoefficient, decimal.Zero, decimal.Zero, decimal.Zero);

            InventorySessionLineNew.StockLine = stockLine;
            InventorySessionLineNew.InventoryQuantity = InventoryPickedQuantity;
            InventorySessionLineNew.InventoryUnit = InventoryPickedUnit;
            InventorySessionLineNew.StockLine.NumeroLigneInventaire = 0;
            InventorySessionLineNew.InventoryStatus = InventorySessionLine.ListInventoryStatus.New;

        }

        /// <summary>
        /// Only fields currently visible are mandatory, so the visibility set by ShowItemDetails or
        /// SetPageFields decides what is required. A quantity of exactly zero counts as missing
        /// while negative values pass. A visible text that was never set is null, and Equals on it
        /// throws; that exception ends up in CheckInventoryLineAndValidate's alert.
        /// </summary>
        protected virtual async Task<bool> ControleChamps()
        {

            if ((this.IsVisiblePallet && PalletText.Equals(string.Empty))
                ||
                (this.IsVisibleLocation && LocationText.Equals(string.Empty))
                ||
                (this.IsVisibleStatus && StatusText.Equals(string.Empty))
                ||
                (this.IsVisibleBatch && BatchText.Equals(string.Empty))
                ||
                (this.IsVisibleSubBatch && SubBatchText.Equals(string.Empty))
                ||
                (this.IsVisibleSerial && SerialText.Equals(string.Empty))
                ||
                (this.IsVisibleQuantity && this.InventoryPickedQuantity.Equals(Decimal.Zero))
                )
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("MandatoryFields", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Controle qu'un numéro de lot saisi existe.
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<bool> ControlBatchBeforeValidation()
        {
            // An empty batch text passes, because ControlBatch accepts an empty code.
            if (!ControlBatch(BatchText))
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("UnknownLot", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return false;
            }

            return true;
        }

        protected virtual async Task GoBackToDetail()
        {
            await NavigateBackToDetailWithParameters();
        }

        /// <summary>
        /// Changes nothing when the item has no packaging units, so UnitList and the picked unit
        /// keep their earlier values in that case.
        /// </summary>
        public virtual void SetUnitList()
        {
            if (Item != null && Item.UnitesConditionnement != null && Item.UnitesConditionnement.Count > 0)
            {
                UnitList = Item.UnitesConditionnement.Values.ToList();
                SetDefaultPickedUnit();
            }
        }

        public virtual void SetDefaultPickedUnit()
        {
            // Picks the packaging unit whose code matches the item's stock unit; with no match the
            // picked unit becomes null and the coefficient stays as it was, yet the coefficient
            // field is still shown.
            InventoryPickedUnit = UnitList.FirstOrDefault(u => u.Code.Equals(Item.UniteStock.Code));
            IsVisibleCoefficient = true;
        }

        /// <summary>
        /// Keeps coefficient and its editability tied to the picked unit; called from the
        /// InventoryPickedUnit setter.
        /// </summary>
        public virtual void ManageInventoryUnitCoefficient()
        {
            if (InventoryPickedUnit != null)
            {
                InventoryUnitCoefficient = InventoryPickedUnit.Coefficient;
                IsReadOnlyCoefficient = !InventoryPickedUnit.AlterableCoefficient;
            }
        }

        /// <summary>
        /// The service's UnchangedQuantity value marks a line never counted; it is shown as 0
        /// instead, any other quantity is copied as it stands.
        /// </summary>
        public virtual void SetDefaultPickedQuantity()
        {
            if (InventorySessionLine.InventoryQuantity.Equals(InventorySessionService.UnchangedQuantity))
            {
                InventoryPickedQuantity = decimal.Zero;
            }
            else
            {
                InventoryPickedQuantity = InventorySessionLine.InventoryQuantity;
            }
        }

        /// <summary>
        /// Order matters: the new line is created from InventorySessionLine, so the line must be
        /// read first, and SetPageFields relies on the service read here.
        /// </summary>
        protected virtual void SetPropertiesFromInventorySessionService()
        {
            InventorySession = _InventorySessionService.InventorySession;

            InventorySessionLine = _InventorySessionService.InventoryLine;

            // The new line starts with the current line's stock line and status;
            // GenerateNewInventoryLine later replaces the stock line.
            InventorySessionLineNew = InventorySessionLineFactory.New(InventorySessionLine.StockLine, InventorySessionLine.InventoryStatus);

            SetPageLabels();

            SetPageFields();
        }

        /// <summary>
        /// Labels come from the resource managers in the configured language each time setup runs.
        /// </summary>
        public virtual void SetPageLabels()
        {
            InventoryLabel = translations.Functions.ResourceManager.GetString("inventorysessions", Config.SelectedLanguage);
            PalletLabel = translations.Common.ResourceManager.GetString("SSCC", Config.SelectedLanguage);
            ItemLabel = translations.Common.ResourceManager.GetString("product", Config.SelectedLanguage);
            LocationLabel = translations.Common.ResourceManager.GetString("location", Config.SelectedLanguage);
            StatusLabel = translations.Common.ResourceManager.GetString("status", Config.SelectedLanguage);
            BatchLabel = translations.Common.ResourceManager.GetString("Lot", Config.SelectedLanguage);
            SubBatchLabel = translations.Common.ResourceManager.GetString("SubLot", Config.SelectedLanguage);
            SerialLabel = translations.Common.ResourceManager.GetString("serial", Config.SelectedLanguage);
            CtrnumLabel = translations.Common.ResourceManager.GetString("SSCCPck", Config.SelectedLanguage);
            CoeffLabel = translations.Common.ResourceManager.GetString("Coefficient", Config.SelectedLanguage);
            UnitUCLabel = translations.Common.ResourceManager.GetString("Unit", Config.SelectedLanguage);
        }

        public virtual void SetPageFields()
        {
            // The origin of the scan that opened the page decides which field is pre-filled and
            // locked; any other origin leaves every field editable and hidden except the item.
            switch (_InventorySessionService.InventorySessionTransaction.OrigineScan)
            {
                case TransactionRfBase.OriginesScan.SSCC:
                    {
                        PalletText = _InventorySessionService.Scan;

                        CreatePalletFromCode(PalletText);

                        // The location is filled and locked only when the service holds a
                        // non-empty location alongside the scanned SSCC.
                        if (!_InventorySessionService.Emplacement.Equals(string.Empty))
                        {
                            LocationText = _InventorySessionService.Emplacement;

                            Location = LocationFactory.New(_InventorySessionService.Emplacement);

                            IsVisibleLocation = true;
                            IsReadOnlyLocation = true;
                        }

                        IsVisiblePallet = true;
                        IsReadOnlyPallet = true;
                    }
                    break;
                case TransactionRfBase.OriginesScan.Location:
                    {
                        LocationText = _InventorySessionService.Scan;
                        Location = LocationFactory.New(LocationText);
                        IsVisibleLocation = true;
                        IsReadOnlyLocation = true;
                    }
                    break;
                // A scanned pack SSCC fills the pallet field like an SSCC scan but never touches
                // the location.
                case TransactionRfBase.OriginesScan.SsccPack:
                    {
                        PalletText = _InventorySessionService.Scan;
                        CreatePalletFromCode(PalletText);
                        IsVisiblePallet = true;
                        IsReadOnlyPallet = true;
                    }
                    break;


                default:
                    break;
            }
        }

        /// <summary>
        /// Checks only codes starting with "00" and only when the transaction uses the 128 norm;
        /// all other codes pass unchanged. A valid code is replaced by its part after "00", e.g.
        /// "0012345" becomes "12345", while an invalid one becomes an empty-code pallet and returns
        /// false. A one-character code makes Substring throw, which each caller's catch reports.
        /// </summary>
        protected virtual async Task<bool> ControleSSCC()
        {
            // Si le Sscc est Normalisé il y a des contrôles à faire
            if (Pallet != null && !string.IsNullOrEmpty(Pallet.Code) && Pallet.Code.Substring(0, 2) == "00" && _InventorySessionService.InventorySessionTransaction.Norme128)
            {
                //Controle EAN
                if (!await ControlEanCode(Pallet))
                {
                    await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("NotEAN128", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));

                    Pallet = PalletFactory.New(string.Empty, User.Current.Site);
                    return false;
                }
                else
                {
                    // Formatage pour le code palette selon EAN 128
                    Pallet = PalletFactory.New(Pallet.Code.Substring(2), User.Current.Site);
                }




            }
            return true;
        }

        /// <summary>
        /// With a changed pallet the container field is shown, cleared and refilled from the
        /// service when it returns a non-empty value. An unchanged pallet leaves the field alone,
        /// and a null pallet hides and clears it.
        /// </summary>
        protected virtual async Task InitializeCtrnum(bool isPalletChanged)
        {
            if (Pallet != null)
            {

                if ( isPalletChanged)
                {
                    IsVisibleCtrnum = true;
                    CtrnumText = string.Empty;
                    var ctrnum = await GetPalletCtrnum(Pallet);
                    if (!string.IsNullOrEmpty(ctrnum))
                    {
                        CtrnumText = ctrnum;
                    }
                }
            }
            else
            {
                IsVisibleCtrnum = false;
                CtrnumText = string.Empty;
            }
        }

        /// <summary>
        /// Controle la norme EAN du code palette.
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<bool> ControlEanCode(Pallet pallet)
        {
            bool EAN128Ok = true;
            await Task.Run(() =>
            {
                EAN128Ok = EANBarCode.Controle(EANBarCode.Norme.Gencode, pallet.Code);
            });

            return EAN128Ok;
        }

        /// <summary>
        /// Looks up the container number by pallet code on a pool thread; a null or empty result is
        /// treated the same by InitializeCtrnum.
        /// </summary>
        protected virtual async Task<string> GetPalletCtrnum(Pallet pallet)
        {
            string ctrnum = string.Empty;

            await Task.Run(() => {
                ctrnum = _InventorySessionService.GetCtrnum(pallet.Code);
            });

            return ctrnum;
        }

        /// <summary>
        /// Rebuilds pallet, location (upper-cased), item and status as new objects and writes them
        /// onto the new line's stock line, creating one with coefficient one when none exists.
        /// Pallet, Location, Item, Status and Batch must be non-null because each is dereferenced,
        /// and the sub-batch, serial and status are always overwritten.
        /// </summary>
        protected virtual void MajLigneStock()
        {

            Pallet palette = null;
            Location location = null;
            Item item = null;
            StockStatus status = null;
            string identifiant2 = null;

            if (!string.IsNullOrEmpty(Pallet.Code))
            {
                palette = PalletFactory.New(Pallet.Code, User.Current.Site);
            }
            if (!string.IsNullOrEmpty(Location.Code))
            {
                location = LocationFactory.New(Location.Code.ToUpper());
            }

            item = ItemFactory.New(Item.Code, Item.Designation, UnitUC, true);
            status = StockStatusFactory.New(Status.Code, "");

            // Création d'une nouvelle ligne de stock en cas d'ajout
            if (InventorySessionLineNew.StockLine == null)
            {
                InventorySessionLineNew.StockLine = StockLineFactory.New(User.Current.Site, 0, item, null, "", palette, identifiant2, "", null, location, null, Decimal.One, Decimal.Zero, Decimal.Zero, Decimal.Zero);

                InventorySessionLineNew.StockLine.Site = User.Current.Site;

            }

            // Le lot a changé
            if (Batch != InventorySessionLineNew.StockLine.Lot)
            {
                InventorySessionLineNew.StockLine.Lot = Batch;
            }


            // On a scanné une autre palette
            if (palette != null && palette != InventorySessionLineNew.StockLine.Palette)
            {
                InventorySessionLineNew.StockLine.Palette = palette;
            }

            // On a scanné autre chose que le N° de palette
            if (identifiant2 != null && identifiant2 != InventorySessionLineNew.StockLine.Identifiant2)
            {
                InventorySessionLineNew.StockLine.Identifiant2 = identifiant2;
            }

            // On a scanné un autre article
            if (item != InventorySessionLineNew.StockLine.Article)
            {
                InventorySessionLineNew.StockLine.Article = item;
            }

            // On a scanné un autre emplacement
            if (location != null && location != InventorySessionLineNew.StockLine.Emplacement)
            {
                InventorySessionLineNew.StockLine.Emplacement = location;
            }

            // Reset du lot, modification du sous lot possible
            InventorySessionLineNew.StockLine.Lot.SousLot = SubBatchText;

            // Reset du numéro de série
            InventorySessionLineNew.StockLine.NumeroSerie = SerialText;

            // On a scanné autre chose que le statut
            InventorySessionLineNew.StockLine.Statut = status;
        }

        /// <summary>
        /// An empty item text is ignored. Item lookup runs first because loading details, the
        /// visibility flags and the unit list all read the Item it sets; any failure stops the
        /// sequence and shows its message.
        /// </summary>
        protected virtual async Task TryToControlItemAndShowDetails()
        {
            if (!string.IsNullOrEmpty(ItemText))
            {
                try
                {
                    await ControlItem();
                    await LoadItemDetails();
                    ShowItemDetails();
                    SetUnitList();
                }
                catch (Exception ex)
                {
                    await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }

            }
        }

        /// <summary>
        /// Item is replaced only after the detail lookup returns without throwing, so a failed
        /// lookup keeps the previous item.
        /// </summary>
        protected virtual async Task ControlItem()
        {
            await Task.Run(() =>
            {
                Item item = ItemFactory.New(ItemText);
                _ItemService.GetDetailArticle(item, true);
                Item = item;
            });
        }

        protected virtual async Task LoadItemDetails()
        {
            await Task.Run(() =>
            {
                _InventorySessionService.LoadItemDetails(Item);
            });
        }

        /// <summary>
        /// These flags also set which fields ControleChamps treats as mandatory; the container
        /// field stays hidden until a pallet change shows it.
        /// </summary>
        protected virtual void ShowItemDetails()
        {
            IsVisiblePallet = Item.UsesPallet;
            IsVisibleLocation = Item.UsesLocation;
            IsVisibleStatus = true;
            IsVisibleBatch = Item.UsesLot;
            IsVisibleSubBatch = Item.UsesSublot;
            IsVisibleCtrnum = false;
            IsVisibleSerial = Item.UsesSerialNumber;
            IsVisibleQuantity = true;
        }

        protected virtual async Task TryToControlPalletAndShowDetails(Object obj)
        {
            try
            {
                // The change test must run before CreatePalletFromCode replaces Pallet, otherwise
                // it would always compare the text against itself.
                bool ischanged = IsPalletChanged(PalletText);
                CreatePalletFromCode(PalletText);


                // An empty pallet text yields a null pallet, which passes ControleSSCC and then
                // hides the container field in InitializeCtrnum.
                if (!await ControleSSCC())
                {
                    PalletText = string.Empty;
                    SetFocusEntry((Entry)obj);
                }
                else
                {
                    await InitializeCtrnum(ischanged);

                }

            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        protected virtual async Task TryToControlBatchAndShowDetails(Object obj)
        {
            try
            {
                // On an unknown batch ControlBatch has already cleared batch, batch text and
                // sub-batch before the alert is shown.
                if (!ControlBatch(BatchText))
                {
                    await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("UnknownLot", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    SetFocusEntry((Entry)obj);
                }

            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// Returns true without lookup when the text matches the current batch number and
        /// sub-batch. Otherwise it looks the code up, and a hit replaces SubBatchText with the
        /// found batch's sub-batch. Example: current batch "L1"/"A" with texts "L1"/"B" triggers a
        /// lookup of "L1" and SubBatchText becomes the sub-batch of the batch found.
        /// </summary>
        protected virtual bool ControlBatch(string batchCode)
        {
            if (!string.IsNullOrEmpty(batchCode))
            {
                if (Batch != null && batchCode.Equals(Batch.Numero) && string.Equals(Batch.SousLot, SubBatchText))
                {
                    return true;
                }

                if (BatchExists(batchCode))
                {
                    SubBatchText = Batch.SousLot;

                    return true;
                }

                Batch = null;
                BatchText = string.Empty;
                SubBatchText = string.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Has a side effect: Batch is replaced by the lookup result, null on a miss.
        /// </summary>
        protected virtual bool BatchExists(string batchCode)
        {
            Batch = GetInventoryBatchByCode(batchCode);

            // We do not modify SubBatchText here, (Batch.CodeSubBatch)
            // because it could erase SubBatchText.
            if (Batch != null)
            {
                return true;
            }
            return false;
        }

        protected virtual Batch GetInventoryBatchByCode(string batchCode)
        {
            return _InventorySessionService.GetInventoryBatchByCode(batchCode);
        }

        /// <summary>
        /// With a batch text the pair batch/sub-batch must exist in the item's batch list; a miss
        /// restores the sub-batch of the current Batch. With no batch text, a typed sub-batch alone
        /// is refused and all batch fields are cleared.
        /// </summary>
        protected virtual async Task TryToControlSubBatchAndShowDetails(Object obj)
        {
            try
            {
                if (!string.IsNullOrEmpty(BatchText))
                {
                    // Recherche du soulot que l'on vient de saisir dans les lots de l'article.

                    var batch = _InventorySessionService.ItemBatchList.Find(t => t.Numero.Equals(BatchText) && t.SousLot.Equals(SubBatchText));
                    if (batch != null)
                    {
                        Batch = batch;
                        SubBatchText = batch.SousLot;
                    }
                    else
                    {
                        await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("UnknownSubLot", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                        SubBatchText = Batch.SousLot;

                        SetFocusEntry((Entry)obj);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(SubBatchText))
                    {
                        await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("UnknownLot", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                        Batch = null;
                        BatchText = string.Empty;
                        SubBatchText = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// Serial-numbered items may only be counted one at a time: a quantity of 2 raises the
        /// alert, 1 or 0.5 passes. The entered quantity is kept; only focus returns to the entry.
        /// </summary>
        protected virtual async Task TryToControlQuantityAndShowDetails(Object obj)
        {
            try
            {
                if (Item.UsesSerialNumber && InventoryPickedQuantity > 1)
                {
                    await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("SerialQte", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    SetFocusEntry((Entry)obj);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// An empty or null code clears Pallet instead of creating an empty-code pallet.
        /// </summary>
        protected virtual void CreatePalletFromCode(string codePallet)
        {
            if (!string.IsNullOrEmpty(codePallet))
            {
                Pallet = PalletFactory.New(codePallet, User.Current.Site);
            }
            else
            {
                Pallet = null;
            }
        }

        /// <summary>
        /// Exact, case-sensitive code comparison; a null Pallet counts as changed. Because
        /// ControleSSCC strips "00", typing "0012345" again after it was stored as "12345" is seen
        /// as a change.
        /// </summary>
        protected virtual bool IsPalletChanged(string codePallet)
        {
            return (Pallet == null || !Pallet.Code.Equals(codePallet));
        }

        /// <summary>
        /// A null pallet clears the container text.
        /// </summary>
        protected virtual void SetCtrnum(Pallet pallet)
        {
            if (pallet != null)
            {
                CtrnumText = pallet.Code;
            }
            else
            {
                CtrnumText = string.Empty;
            }
        }

		/// <summary>
		/// Appel pour generer une etiquette.
		/// </summary>
		/// <param name="site"></param>
		/// <param name="imprime"></param>
		/// <param name="etatImpression"></param>
		/// <param name="nombreEditions"></param>
		/// <returns></returns>
		protected virtual async Task<Pallet> GeneratePallet(Site site, bool imprime, string etatImpression, int nombreEditions)
        {
            Pallet newPallet = null;
            await Task.Run(() =>
            {
                newPallet = PalletFactory.New(site, imprime, etatImpression, nombreEditions);
            });

            return newPallet;
        }
    }
}
