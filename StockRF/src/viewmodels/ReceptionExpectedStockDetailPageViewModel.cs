/*
 * Drives the detail page where one stock line of an expected reception is edited before it is
 * saved. On initialization, the service and the selected line are taken from the navigation
 * parameters. The line's values are copied into bindable properties, and display flags are derived
 * from the item settings and the line's origin type. Completing a scan, or pressing OK, sends the
 * scan text to the service for GS1 decoding; the decoded values overwrite only the fields that are
 * currently enabled. Save runs four checks in a fixed order, builds a fresh stock line from the
 * properties, hands it to the service and navigates back with that same service. New SSCC creates
 * a pallet through the factory and puts its code in PalletCode.
 */
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.utils;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Holds the editable copy of one ReceptionExpectedStockLine; the edited values live in the
    /// properties, not in the line, until they are saved.
    /// </summary>
    public class ReceptionExpectedStockDetailPageViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Created by the factory in the constructor, then replaced by the instance passed in the
        /// navigation parameters when one is present. It is handed back on every navigation back,
        /// so the previous page works with the same service state.
        /// </summary>
        protected IReceptionExpectedService _ReceptionExpectedService;
        /// <summary>
        /// The line as received from navigation; it is never modified here, because saving builds a
        /// new line from the properties.
        /// </summary>
        protected ReceptionExpectedStockLine _ReceptionExpectedStockLine;
        protected IPalletService _PalletService;
        protected string _LocationCode;
        protected ObservableCollection<StockStatus> _StockStatusList;
        protected StockStatus _PickedStockStatus;
        protected string _SupplierLotCode;
        protected string _LotCode;
        protected string _SublotCode;
        /// <summary>
        /// Non-nullable; when the line has no date it is filled with ExpirationDefaultDate during
        /// initialization.
        /// </summary>
        protected DateTime _ExpirationDate;
        protected string _PalletCode;
        protected string _PalletOriginCode;
        protected string _CtrnumCode;
        protected string _SerialCode;
        protected decimal _Quantity;
        protected ObservableCollection<Unit> _Units;
        protected Unit _PickedUnit;
        protected int _PickedUnitIndex;
        /// <summary>
        /// The Is*Managed flags mirror item settings, while IsLotReadOnly and the Is*Enabled flags
        /// depend on the origin type and gate what a GS1 scan may overwrite.
        /// </summary>
        protected bool _IsSupplierGS1;
        protected string _Scan;
        protected bool _IsLocationManaged;
        protected bool _IsUnitModifiable;
        protected bool _IsLotManaged;
        protected bool _IsSublotManaged;        
        protected bool _IsPalletManaged;
        protected bool _IsSerialManaged;
        protected bool _IsLotReadOnly;
        protected bool _IsExpirationDateEnabled;
        protected bool _IsSerialEnabled;
        protected bool _IsPalletEnabled;
        #endregion

        #region Properties
        public virtual ReceptionExpectedStockLine ReceptionExpectedStockLine 
        {
            get { return _ReceptionExpectedStockLine; }
            set { SetProperty(ref _ReceptionExpectedStockLine, value); }
        }
        public virtual string LocationCode
        {
            get { return _LocationCode; }
            set { SetProperty(ref _LocationCode, value); }
        }
        public virtual ObservableCollection<StockStatus> StockStatusList
        {
            get { return _StockStatusList; }
            set { SetProperty(ref _StockStatusList, value); }
        }
        public virtual StockStatus PickedStockStatus
        {
            get { return _PickedStockStatus; }
            set { SetProperty(ref _PickedStockStatus, value); }
        }
        public virtual string SupplierLotCode
        {
            get { return _SupplierLotCode; }
            set { SetProperty(ref _SupplierLotCode, value); }
        }
        public virtual string LotCode
        {
            get { return _LotCode; }
            set { SetProperty(ref _LotCode, value); }
        }
        public virtual string SublotCode
        {
            get { return _SublotCode; }
            set { SetProperty(ref _SublotCode, value); }
        }
        public virtual DateTime ExpirationDate
        {
            get { return _ExpirationDate; }
            set { SetProperty(ref _ExpirationDate, value); }
        }
        /// <summary>
        /// These two bounds put no practical limit on the date picker.
        /// </summary>
        public virtual DateTime ExpirationMinimumDate { get { return DateTime.MinValue; } }        
        public virtual DateTime ExpirationMaximumDate { get { return DateTime.MaxValue; } }        
        /// <summary>
        /// One year from now, moved to the last day of that month at midnight. For example, any day
        /// of a February gives the 28th or 29th of February of the following year, depending on
        /// that year.
        /// </summary>
        public virtual DateTime ExpirationDefaultDate
        {
            get
            {
                DateTime expirationDate = DateTime.Now.AddYears(1);
                return new DateTime(expirationDate.Year, expirationDate.Month, DateTime.DaysInMonth(expirationDate.Year, expirationDate.Month));
            }
        }
        public virtual string PalletCode
        {
            get { return _PalletCode; }
            set { SetProperty(ref _PalletCode, value); }
        }
        public virtual string PalletOriginCode
        {
            get { return _PalletOriginCode; }
            set { SetProperty(ref _PalletOriginCode, value); }
        }
        public virtual string CtrnumCode
        {
            get { return _CtrnumCode; }
            set { SetProperty(ref _CtrnumCode, value); }
        }
        public virtual string SerialCode
        {
            get { return _SerialCode; }
            set { SetProperty(ref _SerialCode, value); }
        }
        public virtual decimal Quantity
        {
            get { return _Quantity; }
            set { SetProperty(ref _Quantity, value); }
        }
        public virtual ObservableCollection<Unit> Units
        {
            get { return _Units; }
            set { SetProperty(ref _Units, value); }
        }
        public virtual Unit PickedUnit
        {
            get { return _PickedUnit; }
            set { SetProperty(ref _PickedUnit, value); }
        }
        public virtual bool IsLocationManaged
        {
            get { return _IsLocationManaged; }
            set { SetProperty(ref _IsLocationManaged, value); }
        }
        public virtual bool IsLotManaged
        {
            get { return _IsLotManaged; }
            set { SetProperty(ref _IsLotManaged, value); }
        }
        public virtual bool IsUnitModifiable
        {
            get { return _IsUnitModifiable; }
            set { SetProperty(ref _IsUnitModifiable, value); }
        }
        public virtual bool IsSublotManaged
        {
            get { return _IsSublotManaged; }
            set { SetProperty(ref _IsSublotManaged, value); }
        }
        public virtual bool IsPalletManaged
        {
            get { return _IsPalletManaged; }
            set { SetProperty(ref _IsPalletManaged, value); }
        }
        public virtual bool IsSerialManaged
        {
            get { return _IsSerialManaged; }
            set { SetProperty(ref _IsSerialManaged, value); }
        }
        public virtual bool IsSupplierGS1
        {
            get { return _IsSupplierGS1; }
            set { SetProperty(ref _IsSupplierGS1, value); }
        }
        public virtual string Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }
        /// <summary>
        /// A plain auto-property without change notification; it is set to true only when the "is
        /// new" key is present and is otherwise left as it was.
        /// </summary>
        public virtual bool IsNewStockLine { get; set; }
        public virtual bool IsLotReadOnly
        {
            get { return _IsLotReadOnly; }
            set { SetProperty(ref _IsLotReadOnly, value); }
        }
        public virtual bool IsExpirationDateEnabled
        {
            get { return _IsExpirationDateEnabled; }
            set { SetProperty(ref _IsExpirationDateEnabled, value); }
        }
        public virtual bool IsPalletEnabled
        {
            get { return _IsPalletEnabled; }
            set { SetProperty(ref _IsPalletEnabled, value); }
        }
        public virtual bool IsSerialEnabled
        {
            get { return _IsSerialEnabled; }
            set { SetProperty(ref _IsSerialEnabled, value); }
        }
        #endregion

        #region Commands
        public virtual ICommand OkCommand { get; protected set; }
        public virtual ICommand SaveCommand { get; protected set; }
        public virtual ICommand EndCommand { get; protected set; }
        public virtual ICommand NewSSCCCommand { get; protected set; }
        public virtual ICommand ScanEntryFocusedCommand { get; protected set; }
        public virtual ICommand ScanEntryCompletedCommand { get; protected set; }
        #endregion

        #region Constructor
        public ReceptionExpectedStockDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _ReceptionExpectedService = ReceptionExpectedServiceFactory.New();
            _PalletService = PalletServiceFactory.New();

            // These four commands are enabled only while the base CanNavigate is true; that state
            // is watched through ObservesCanExecute, so the buttons refresh when CanNavigate
            // raises a change.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            SaveCommand = new DelegateCommand(DoSaveCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            NewSSCCCommand = new DelegateCommand(DoNewSSCCCommand).ObservesCanExecute(() => CanNavigate);
            // The scan-completion command has no can-execute guard, so it always runs.
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
        }
        #endregion

        #region Methods

        #region OnCommand methods
        protected virtual void DoQuantityEntryFocusedCommand(object obj)
        {
            SetFocusEntry((Entry)obj);
        }
        /// <summary>
        /// OK and scan completion both run the same GS1 lookup through the base ExecuteTask.
        /// </summary>
        public virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToGetGS1Informations);
        }
        public virtual async void DoSaveCommand()
        {
            await ExecuteTask(TryToSaveReceptionExpectedStockLineAndNavigateBack);
        }
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToUnlockAndNavigateBack);
        }
        protected virtual async void DoNewSSCCCommand()
        {
            await ExecuteTask(TryToGenerateSSCC);
        }
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTask(TryToGetGS1Informations);
        }
        #endregion

        #region OnNavigation methods
        /// <summary>
        /// First-time initialization from the parameters passed on forward navigation.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }
        /// <summary>
        /// Initialization is repeated only when the page is reached by going back, so values sent
        /// back by a later page are applied. A forward arrival is handled by InitializeAsync alone.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (NavigationParametersExtensions.GetNavigationMode(parameters).Equals(NavigationMode.Back))
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
        }
        /// <summary>
        /// The work runs inside Task.Run; any exception thrown there, for example from a null Item
        /// on the line, surfaces at the await. It is then logged and shown as a navigation error,
        /// and the page stays as it was.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Each key is optional: without the service key, the factory-created service
                    // is kept.
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedServiceKey))
                    {
                        _ReceptionExpectedService = parameters.GetValue<IReceptionExpectedService>(ReceptionExpectedService.ReceptionExpectedServiceKey);
                    }
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedStockLineSelectedKey))
                    {
                        ReceptionExpectedStockLine = parameters.GetValue<ReceptionExpectedStockLine>(ReceptionExpectedService.ReceptionExpectedStockLineSelectedKey);
                    }
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedStockLineIsNewKey))
                    {
                        IsNewStockLine = true;
                    }

                    // Runs even when no line key was passed; it then does nothing, because
                    // ReceptionExpectedStockLine stays null.
                    SetPropertiesFromReceptionExpectedTransaction();
                });
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }
        /// <summary>
        /// Passes the service back so the previous page can reuse its loaded transaction.
        /// </summary>
        protected virtual async Task NavigateBackWithParameters()
        {
            var parameters = new NavigationParameters();
            parameters.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService);
            await NavigationService.GoBackAsync(parameters);
        }
        /// <summary>
        /// Same as NavigateBackWithParameters, but goes back two pages through
        /// NavigationUris.GoBack2Pages.
        /// </summary>
        protected virtual async Task NavigateBackToOrigin()
        {
            var parameters = new NavigationParameters();
            parameters.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService);
            await NavigationService.NavigateAsync(NavigationUris.GoBack2Pages, parameters);
        }
        /// <summary>
        /// The order matters. The list setters must run before their pick setters, because
        /// SetPickedStockStatus and SetPickedUnit search StockStatusList and Units; reversing them
        /// would leave the picks unset. The four flag getters run last and read only the line. This
        /// method assumes Item and ReceptionExpectedLine are non-null.
        /// </summary>
        protected virtual void SetPropertiesFromReceptionExpectedTransaction()
        {
            if (ReceptionExpectedStockLine != null)
            {
                // The location comes from the service's current location, not from the line.
                LocationCode = _ReceptionExpectedService.Location.Code;
                SupplierLotCode = ReceptionExpectedStockLine.SupplierBatch;
                LotCode = ReceptionExpectedStockLine.Batch?.Numero;
                SublotCode = ReceptionExpectedStockLine.Batch?.SousLot;
                // For example, a line without an expiration date shows the last day of the current
                // month one year ahead.
                ExpirationDate = ReceptionExpectedStockLine.ExpirationDate ?? ExpirationDefaultDate;
                PalletOriginCode = ReceptionExpectedStockLine.PalletOriginCode;
                PalletCode = ReceptionExpectedStockLine.Pallet?.Code;
                CtrnumCode = ReceptionExpectedStockLine.Ctrnum;
                SerialCode = ReceptionExpectedStockLine.Serial;
                Quantity = ReceptionExpectedStockLine.Quantity;
                SetStockStatusList(ReceptionExpectedStockLine);
                SetPickedStockStatus(ReceptionExpectedStockLine.StockStatus);
                SetUnits(ReceptionExpectedStockLine);
                SetPickedUnit(ReceptionExpectedStockLine.Unit);
                IsUnitModifiable = ReceptionExpectedStockLine.Item.UsesPackagingUnit;
                IsLocationManaged = ReceptionExpectedStockLine.Item.UsesLocation;
                IsLotManaged = ReceptionExpectedStockLine.Item.UsesLot;
                IsSublotManaged = ReceptionExpectedStockLine.Item.UsesSublot;
                IsPalletManaged = ReceptionExpectedStockLine.Item.UsesPallet;
                IsSerialManaged = ReceptionExpectedStockLine.Item.UsesSerialNumber;
                IsSupplierGS1 = ReceptionExpectedStockLine.ReceptionExpectedLine.IsSupplierGS1;
                IsLotReadOnly = GetIsLotReadOnly();
                IsExpirationDateEnabled = GetIsExpirationDateEnabled();
                IsSerialEnabled = GetIsSerialEnabled();
                IsPalletEnabled = GetIsPalletEnabled();
            }
        }
        #endregion

        #region OnButton methods
        /// <summary>
        /// Does nothing when Scan is null or empty. A failure inside the service happens before
        /// SetPropertiesValues, so the fields stay unchanged and only the error is logged and
        /// shown.
        /// </summary>
        protected virtual async Task TryToGetGS1Informations()
        {
            try
            {
                if (IsScanCompleted())
                {
                    SetPropertiesValues(await GetGS1Informations(ReceptionExpectedStockLine.ReceptionExpectedLine, Scan));
                }
            }
            catch (Exception ex)
            {
                LogError(nameof(GetGS1Informations), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        protected virtual bool IsScanCompleted()
        {
            return !string.IsNullOrEmpty(Scan);
        }
        /// <summary>
        /// The checks stop at the first failure, which shows its own alert, and nothing is saved.
        /// If saving throws, the message is shown and the page stays open; navigation back happens
        /// only after a successful save.
        /// </summary>
        protected virtual async Task TryToSaveReceptionExpectedStockLineAndNavigateBack()
        {
            try
            {
                if (await ControlReceptionExpectedStockLineData())
                {
                    await SaveReceptionExpectedStockLine(ReceptionExpectedStockLine, IsNewStockLine);
                    await NavigateBackWithParameters();
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// A reload failure is shown, but the page still navigates back with the service.
        /// </summary>
        protected virtual async Task TryToReloadReceptionExpectedAndNavigateBack()
        {
            try
            {
                await ReloadReceptionExpectedAndNavigateBack();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                await NavigateBackWithParameters();
            }
        }
        /// <summary>
        /// Reloads the transaction of the line's reception by its code, then returns the refreshed
        /// service to the previous page.
        /// </summary>
        protected virtual async Task ReloadReceptionExpectedAndNavigateBack()
        {
            await ReloadReceptionExpectedLines(ReceptionExpectedStockLine);
            await NavigateBackWithParameters();
        }
        /// <summary>
        /// Navigation back is tried once; on failure the error is shown and navigation is tried
        /// again outside the try, so a second failure reaches the caller.
        /// </summary>
        protected virtual async Task TryToUnlockAndNavigateBack()
        {
            try
            {
                await NavigateBack();
                return;
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            await NavigateBack();
        }
        protected virtual async Task UnlockPreparationSheet(PreparationSheet preparationSheet)
        {
            await Task.Run(() =>
            {
            });
        }
        /// <summary>
        /// The pallet is created for the current user's site. The print flag comes from the pallet
        /// service, the start state string from EtatDebutSSCC in the reception parameters, and the
        /// edition count is one. The result goes through SetPalletCode.
        /// </summary>
        protected virtual async Task TryToGenerateSSCC()
        {
            try
            {
                SetPalletCode(await GeneratePallet(User.Current.Site, _PalletService.IsSSCCPrintedOnGeneration(), _ReceptionExpectedService.ReceptionExpectedParametersTransaction.EtatDebutSSCC, 1));
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// The factory call runs off the calling thread; the result is whatever the factory
        /// returns, including null.
        /// </summary>
        protected virtual async Task<Pallet> GeneratePallet(Site site, bool imprime, string etatImpression, int nombreEditions) 
        {
            Pallet newPallet = null;
            await Task.Run(() =>
            {
                newPallet = PalletFactory.New(site, imprime, etatImpression, nombreEditions);
            });
            return newPallet;
        }
        /// <summary>
        /// The service receives a new line built from the view by
        /// GetReceptionExpectedStockLineFromView, not the object passed in. isNewStockLine tells
        /// the service whether the line is an addition.
        /// </summary>
        protected virtual async Task SaveReceptionExpectedStockLine(ReceptionExpectedStockLine receptionExpectedStockLine, bool isNewStockLine = false)
        {
            await Task.Run(() =>
            {
                _ReceptionExpectedService.SaveReceptionExpectedStockLine(GetReceptionExpectedStockLineFromView(receptionExpectedStockLine), isNewStockLine);
            });
        }
        /// <summary>
        /// Returns true only when the service holds a non-empty LastMessage, after showing it as
        /// information; otherwise it returns false with no dialog.
        /// </summary>
        protected virtual async Task<bool> IsReceptionExpectedFinished()
        {
            if (string.IsNullOrEmpty(_ReceptionExpectedService.LastMessage))
            {
                return false;
            }
            await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Information", Config.SelectedLanguage), _ReceptionExpectedService.LastMessage, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            return true;
        }
        #endregion

        #region Control methods
        protected virtual async Task<bool> ControlReceptionExpectedStockLineData()
        {
            // The checks run in a fixed order (status, location, unit, quantity) and are joined by
            // &&. The first check that fails shows the only alert and the later checks are
            // skipped. For example, an empty location with a zero quantity reports only the
            // location.
            if (await ControlStatus(PickedStockStatus?.Code) && await ControlLocation(LocationCode) && await ControlUnit(PickedUnit?.Code) && await ControlQuantity(Quantity))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each Control* method wraps its IsValid* check and shows a translated error alert when
        /// the check fails.
        /// </summary>
        protected virtual async Task<bool> ControlStatus(string statusCode)
        {
            if (IsValidStatus(statusCode))
            {
                return true;
            }
            await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("IncorrectStatus", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            return false;
        }
        protected virtual async Task<bool> ControlLocation(string locationCode)
        {
            if (IsValidLocation(locationCode))
            {
                return true;
            }
            await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("IncorrectLocation", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            return false;
        }
        protected virtual async Task<bool> ControlUnit(string unitCode)
        {
            if (IsValidUnit(unitCode))
            {
                return true;
            }
            await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("IncorrectUnit", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            return false;
        }
        protected virtual async Task<bool> ControlQuantity(decimal quantity)
        {
            if (IsValidQuantity(quantity))
            {
                return true;
            }
            await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("IncorrectQuantity", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            return false;
        }
        #endregion

        #region Set methods
        protected virtual void SetPalletCode(Pallet pallet)
        {
            // A null pallet clears the code. CtrnumCode is emptied in every case, so a value from
            // an earlier scan does not stay with the new pallet code.
            PalletCode = pallet != null ? pallet.Code : null;
            CtrnumCode = string.Empty;
        }
        /// <summary>
        /// Units is replaced only when the item has at least one packaging unit. With none, the
        /// previous collection is kept, which is null on the first load. The order follows the
        /// enumeration of UnitesConditionnement.Values.
        /// </summary>
        protected virtual void SetUnits(ReceptionExpectedStockLine receptionExpectedStockLine)
        {
            if (receptionExpectedStockLine != null)
            {
                if (!receptionExpectedStockLine.Item.UnitesConditionnement.Count.Equals(0))
                {
                    Units = new ObservableCollection<Unit>(receptionExpectedStockLine.Item.UnitesConditionnement.Values);
                }
            }
        }
        /// <summary>
        /// Matches by Code, so the picked unit is the instance held in Units. No match sets
        /// PickedUnit to null, while a null unit or an empty list leaves it unchanged. Each listed
        /// unit needs a non-null Code.
        /// </summary>
        protected virtual void SetPickedUnit(Unit unit)
        {
            if (unit != null && Units != null && Units.Any())
            {
                PickedUnit = Units.FirstOrDefault(u => u.Code.Equals(unit.Code));
            }
        }
        /// <summary>
        /// The parameter is not read; the full status list always comes from
        /// StockStatusFactory.AllStatus().
        /// </summary>
        protected virtual void SetStockStatusList(ReceptionExpectedStockLine receptionExpectedStockLine)
        {
            StockStatusList = new ObservableCollection<StockStatus>(StockStatusFactory.AllStatus());
        }
        protected virtual void SetPickedStockStatus(StockStatus stockStatus)
        {
            if (stockStatus != null && StockStatusList != null && StockStatusList.Any())
            {
                // Matches through StockStatus.Equals, so the picked value is an element of
                // StockStatusList rather than the line's own object; no match yields null.
                PickedStockStatus = StockStatusList.FirstOrDefault(s => s.Equals(stockStatus));
            }
        }
        protected virtual bool GetIsLotReadOnly()
        {
            // True only when the origin type equals Delivery; a null anywhere in the chain gives
            // false, so the lot stays editable.
            return ReceptionExpectedStockLine?.ReceptionExpectedLine?.OriginType?.Equals(ReceptionExpectedOriginType.Delivery) ?? false;
        }
        protected virtual bool GetIsExpirationDateEnabled()
        {
            // The ! applies to the nullable result, so a null chain stays null and ?? turns it
            // into true. For example, Delivery gives Equals true, then !true, which is false; any
            // other origin gives true. The serial and pallet getters below follow the same rule.
            return !ReceptionExpectedStockLine?.ReceptionExpectedLine?.OriginType?.Equals(ReceptionExpectedOriginType.Delivery) ?? true;
        }
        protected virtual bool GetIsSerialEnabled()
        {
            return !ReceptionExpectedStockLine?.ReceptionExpectedLine?.OriginType?.Equals(ReceptionExpectedOriginType.Delivery) ?? true;
        }
        protected virtual bool GetIsPalletEnabled()
        {
            return !ReceptionExpectedStockLine?.ReceptionExpectedLine?.OriginType?.Equals(ReceptionExpectedOriginType.Delivery) ?? true;
        }
        #endregion

        #region Get methods
        /// <summary>
        /// Keeps the ReceptionExpectedLine and Sequence of the base line; every other value comes
        /// from the view. PickedUnit.Coefficient needs a picked unit. On the save path that is
        /// ensured by ControlUnit, which rejects a null PickedUnit through PickedUnit?.Code.
        /// </summary>
        protected virtual ReceptionExpectedStockLine GetReceptionExpectedStockLineFromView(ReceptionExpectedStockLine baseReceptionExpectedStockLine)
        {
            var receptionExpectedStockLine = ReceptionExpectedStockLineFactory.New(baseReceptionExpectedStockLine.ReceptionExpectedLine, baseReceptionExpectedStockLine.Sequence);
            receptionExpectedStockLine.Location = LocationFactory.New(LocationCode);
            receptionExpectedStockLine.ExpirationDate = ExpirationDate;
            receptionExpectedStockLine.SupplierBatch = SupplierLotCode;
            // The batch is rebuilt from LotCode, SublotCode, the expiration date and the base
            // line's item.
            receptionExpectedStockLine.Batch = BatchFactory.New(LotCode, SublotCode, ExpirationDate, baseReceptionExpectedStockLine.Item);
            // The pallet is rebuilt from PalletCode and the current user's site, even when
            // PalletCode is empty.
            receptionExpectedStockLine.Pallet = PalletFactory.New(PalletCode, User.Current.Site);
            receptionExpectedStockLine.StockStatus = PickedStockStatus;
            receptionExpectedStockLine.Quantity = Quantity;
            receptionExpectedStockLine.Unit = PickedUnit;
            receptionExpectedStockLine.UnitCoefficient = PickedUnit.Coefficient;
            receptionExpectedStockLine.Ctrnum = CtrnumCode;
            receptionExpectedStockLine.Serial = SerialCode;
            return receptionExpectedStockLine;
        }
        #endregion

        #region Valid methodsd
        /// <summary>
        /// Only null or empty fails; a whitespace-only code passes. The location and unit checks
        /// below work the same way.
        /// </summary>
        protected virtual bool IsValidStatus(string statusCode)
        {
            return !string.IsNullOrEmpty(statusCode);
        }
        protected virtual bool IsValidLocation(string locationCode)
        {
            return !string.IsNullOrEmpty(locationCode);
        }
        protected virtual bool IsValidUnit(string unitCode)
        {
            return !string.IsNullOrEmpty(unitCode);
        }
        /// <summary>
        /// Zero and negative values are rejected; for example 0.5 passes and 0 fails.
        /// </summary>
        protected virtual bool IsValidQuantity(decimal quantity)
        {
            return quantity > decimal.Zero;
        }
        #endregion

        #region Load methods
        protected virtual async Task ReloadReceptionExpectedLines(ReceptionExpectedStockLine receptionExpectedStockLine)
        {
            await Task.Run(() =>
            {
                _ReceptionExpectedService.LoadReceptionExpectedTransaction(receptionExpectedStockLine.ReceptionExpected.Code);
            });
        }
        #endregion

        #region GS1 Methods
        /// <summary>
        /// Sends the raw scan text with the reception line to the service off the calling thread;
        /// the decoded data may be null.
        /// </summary>
        protected virtual async Task<GS1StockData> GetGS1Informations(ReceptionExpectedLine receptionExpectedLine, string scan)
        {
            GS1StockData getGS1StockData = null;
            await Task.Run(() =>
            {
                getGS1StockData = _ReceptionExpectedService.GetGS1Informations(receptionExpectedLine, scan);
            });
            return getGS1StockData;
        }
        /// <summary>
        /// Each decoded value replaces a field only when it is non-null (through ??), and only when
        /// that field is editable. For a Delivery origin, for example, just the unit and CtrnumCode
        /// can change. The GS1 batch number goes into SupplierLotCode, not LotCode.
        /// </summary>
        protected virtual void SetPropertiesValues(GS1StockData dataGS1)
        {
            if (dataGS1 != null)
            {
                // The unit is applied whatever the flags are, but only if it matches an entry in
                // Units.
                SetPickedUnit(dataGS1.Unit);

                if (!IsLotReadOnly)
                {
                    SupplierLotCode = dataGS1.Batch?.Numero ?? SupplierLotCode;
                }
                if (IsExpirationDateEnabled)
                {
                    ExpirationDate = dataGS1.ExpirationDate ?? ExpirationDate;
                }
                if (IsSerialEnabled)
                {
                    SerialCode = dataGS1.Serial ?? SerialCode;
                }
                if (IsPalletEnabled)
                {
                    PalletCode = dataGS1.Pallet?.Code ?? PalletCode;
                }
                // Identifiant2 updates CtrnumCode regardless of the origin flags.
                CtrnumCode = dataGS1.Identifiant2 ?? CtrnumCode;
            }
        }
        #endregion

        #endregion
    }
}
