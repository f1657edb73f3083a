/*
 * Runs a mass location-change screen. Scanned pallets or locations are turned into stock lines,
 * grouped by pallet or location code, shown as a numbered list and then moved together to one
 * scanned destination. The location-change service arrives through navigation parameters in
 * DoInitialize, and it must be set before any scan, destination or move method runs, because they
 * all read its transaction. A scan goes through IsScanCompleted, which may detour to a double-scan
 * page whose second code comes back on back navigation. It then passes duplicate detection, a
 * background lookup and an origin check before its lines join GroupedLinesDictionary. The
 * destination is controlled against the mono-item and mono-pallet state of the lines,
 * LocationChangeMass moves each group and keeps the groups that failed, and EndMoveMessage reports
 * the result. Every change to GroupedLinesDictionary is followed by GenerateLinesList, which
 * rebuilds PickedLines and LineCounter.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using Syncfusion.SfDataGrid.XForms;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// ErrorMessage, CanNavigate, SetFocusEntry, LogException and the ExecuteTask helpers used
    /// below are inherited from ViewModelBase.
    /// </summary>
    public class LocationChangeMassPageViewModel : ViewModelBase
    {
        #region Attributes
        /// <summary>
        /// The constructor does not create this service. DoInitialize takes it from the navigation
        /// parameters, and every method that reads its transaction depends on that having happened
        /// first.
        /// </summary>
        protected ILocationChangeService _LocationChangeService;
        protected IDoubleScanService _DoubleScanService;
        protected IPalletService _PalletService;
        /// <summary>
        /// Holds the number of lines currently in PickedLines and is refreshed by
        /// GenerateLinesList.
        /// </summary>
        protected int _LineCounter;
        protected string _Label1;
        protected string _Label2;
        protected string _TextValue1;
        protected string _TextValue2;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
        /// <summary>
        /// Maps a grouping key (a pallet code or a location code, see GetGroupingKey) to the picked
        /// lines that share it. IsDoubleScan treats a scan whose value equals an existing key as a
        /// repeated entry.
        /// </summary>
        protected Dictionary<string, List<PickedStockLine>> _GroupedLinesDictionary;
        /// <summary>
        /// Flat list of the lines of every group in the dictionary, replaced by a new list each
        /// time the groups change.
        /// </summary>
        protected List<PickedStockLine> _PickedLines;
        protected PickedStockLine _PickedStockLine;
        protected int _PickedLineIndex;
        protected ValidatableObject<string> _Destination;
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second code of a double scan, read from the navigation parameters on return from the
        /// double-scan page. It is empty when there is none and is cleared together with Scan in
        /// ResetScan.
        /// </summary>
        protected string _Scan2;
        #endregion Attributes
        #region Properties
        public int LineCounter
        {
            get { return _LineCounter; }
            set { SetProperty(ref _LineCounter, value); }
        }
        public string Label1
        {
            get { return _Label1; }
            set { SetProperty(ref _Label1, value); }
        }
        public string Label2
        {
            get { return _Label2; }
            set { SetProperty(ref _Label2, value); }
        }
        public string TextValue1
        {
            get { return _TextValue1; }
            set { SetProperty(ref _TextValue1, value); }
        }
        public string TextValue2
        {
            get { return _TextValue2; }
            set { SetProperty(ref _TextValue2, value); }
        }
        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set { SetProperty(ref _ColumnConfig, value); }
        }
        //Current flow item
        public PickedStockLine PickedLine
        {
            get { return _PickedStockLine; }
            set { SetProperty(ref _PickedStockLine, value); }
        }
        public int PickedLineIndex
        {
            get { return _PickedLineIndex; }
            set { SetProperty(ref _PickedLineIndex, value); }
        }
        public Dictionary<string, List<PickedStockLine>> GroupedLinesDictionary
        {
            get { return _GroupedLinesDictionary; }
            set { SetProperty(ref _GroupedLinesDictionary, value); }
        }
        //ItemSource collection of the list
        public List<PickedStockLine> PickedLines
        {
            get { return _PickedLines; }
            set { SetProperty(ref _PickedLines, value); }
        }
        public Columns Columns
        {
            get { return _Columns; }
            set { SetProperty(ref _Columns, value); }
        }
        public virtual ValidatableObject<string> Destination
        {
            get { return _Destination; }
            set { SetProperty(ref _Destination, value); }
        }
        public virtual ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }
        /// <summary>
        /// Set through ScanEntrySetReferenceCommand, so that DoInitialize can hand the scan entry
        /// to TryToValidateScanEntry after returning from the double-scan page, where no command
        /// parameter is available.
        /// </summary>
        public virtual Entry ScanEntryReference { get; private set; }
        #endregion Properties
        #region Commands
        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntrySetReferenceCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        public virtual ICommand DestinationEntryCompletedCommand { get; private set; }
        #endregion Commands
        #region Constructor

        public LocationChangeMassPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService,dialogService)
        {
            this.Title = NavigationManager.CurrentOption.Libelle;

            this._DoubleScanService = DoubleScanServiceFactory.New();
            this._PalletService = PalletServiceFactory.New();

            this._Columns = new Columns();
            this._GroupedLinesDictionary = new Dictionary<string, List<PickedStockLine>>();

            #region Validations
            // Scan gets no validation rules, while Destination must be non-empty through
            // IsNotNullOrEmptyRule.
            Scan = new ValidatableObject<string>(true);
            Destination = new ValidatableObject<string>(true);

            IValidationRule<string> destinationNotNullOrEmpty = new IsNotNullOrEmptyRule<string>();
            Destination.Validations.Add(destinationNotNullOrEmpty);
            #endregion Validations

            this._Scan2 = string.Empty;

            #region Commands
            // Both buttons can execute only while the inherited CanNavigate is true, and
            // ObservesCanExecute re-evaluates them when that property changes.
            this.ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => this.CanNavigate);
            this.EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => this.CanNavigate);

            // The entry commands cast their parameter to Entry, so the view must pass the Entry
            // control itself and not its text.
            this.ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            this.ScanEntrySetReferenceCommand = new DelegateCommand<object>(DoScanEntrySetReferenceCommand);
            this.ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            this.DestinationEntryCompletedCommand = new DelegateCommand<object>(DoDestinationEntryCompletedCommand);
            #endregion Commands
        }
        #endregion Constructor
        #region Command Methods
        protected async virtual void DoValidateCommand() => await this.ExecuteTask(TryToExecuteLocationChangeMass);

        protected async virtual void DoEndCommand()
        {
            await this.ExecuteTask(NavigateBackToScan);
        }
        protected virtual void DoScanEntryFocusedCommand(object obj) => SetFocusEntry((Entry)obj);
        protected virtual void DoScanEntrySetReferenceCommand(object obj) => this.ScanEntryReference = (Entry)obj;
        /// <summary>
        /// Scan and destination completion hand the completed Entry to ExecuteTaskFocusCommand
        /// together with their validation step.
        /// </summary>
        protected async virtual void DoScanEntryCompletedCommand(object obj) => await ExecuteTaskFocusCommand(TryToValidateScan, (Entry)obj);
        public async virtual void DoDestinationEntryCompletedCommand(object obj) => await ExecuteTaskFocusCommand(TryToValidateDestination, (Entry)obj);
        #endregion Command Methods
        #region Treatment Methods
        /// <summary>
        /// Runs the whole move: the destination is controlled again, and the list must hold at
        /// least one line. If either condition fails, the IncorrectDestination message is shown,
        /// even when only the list is empty. Exceptions from the move or from the end message are
        /// shown as an alert instead of propagating.
        /// </summary>
        protected async virtual Task TryToExecuteLocationChangeMass()
        {
            if (await this.IsDestinationEntryValid() && this.PickedLines.Count.Equals(0).Equals(false))
            {
                try
                {
                    await LocationChangeMass();
                    await EndMoveMessage();
                }
                catch (Exception ex)
                {
                    await this.PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
                }
            }
            else
                await this.PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("IncorrectDestination", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
        }

        /// <summary>
        /// Validates a non-empty scan, then clears both scan codes and refocuses the entry whether
        /// or not the scan was accepted, ready for the next scan.
        /// </summary>
        protected async virtual Task TryToValidateScanEntry(Entry entry)
        {
            if (string.IsNullOrEmpty(Scan.Value) == false)
            {
                await IsScanEntryValid();
                ResetScan();
                SetFocusEntry(entry);
            }
        }

        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;

            this._Scan2 = string.Empty;
        }

        /// <summary>
        /// Runs when the destination entry is completed. On a valid destination, the move starts at
        /// once only when the transaction's ValidationMouvement is Scan; otherwise it starts
        /// through ValidateCommand. An invalid destination is cleared and the entry is refocused.
        /// </summary>
        protected async virtual Task TryToValidateDestination(Entry entry)
        {
            if (string.IsNullOrEmpty(Destination.Value) == false)
            {
                if (await IsDestinationEntryValid())
                {
                    if (_LocationChangeService.LocationChangeTransaction.ValidationMouvement.Equals(TransactionRfBase.MouvementValidationTypes.Scan))
                    {
                        await TryToExecuteLocationChangeMass();
                    }
                }
                else
                {
                    await this.PageDialogService.DisplayAlertAsync("", "Destination incorrecte", Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
                    this.Destination.Value = string.Empty;
                    SetFocusEntry(entry);
                }
            }
        }

        /// <summary>
        /// Returns true for an empty scan and for a value already in the table (after the delete
        /// prompt). Only a new value is looked up through IsScanEntryExists.
        /// </summary>
        protected async virtual Task<bool> IsScanEntryValid()
        {
            if (string.IsNullOrEmpty(Scan.Value) == false)
            {
                if ((await IsDoubleScan(Scan.Value)).Equals(false))
                {
                    return await IsScanEntryExists();
                }
            }
            return true;
        }

        /// <summary>
        /// A scan counts as a repeat when it equals a grouping key. The user may delete that group,
        /// and either way true is returned so the scan is not loaded again. Example: with origin
        /// SSCC and a group keyed by pallet code P1, scanning P1 again offers to remove all of P1's
        /// lines.
        /// </summary>
        protected async virtual Task<bool> IsDoubleScan(string scan)
        {
            if (string.IsNullOrEmpty(scan) == false &&  GroupedLinesDictionary.ContainsKey(scan))
            {
                string cancelConfirm = message.ResourceManager.GetString("ElementAlreadyInTable", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage) + Environment.NewLine + message.ResourceManager.GetString("DoYouWantToDeleteIt", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage);

                if (await this.PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("ElementAlreadyInTable", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), cancelConfirm, Common.ResourceManager.GetString("Yes", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), Common.ResourceManager.GetString("No", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage)))
                {
                    RemoveLinesFromGroupedDictionary(scan);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Loads the lines for the scan and accepts them only when their OrigineScan matches the
        /// current transaction's, so location scans and SSCC scans are never mixed in one table. A
        /// lookup exception counts as an unknown scan and shows "Scan incorrect". An origin
        /// mismatch, or an exception while grouping, shows the origin that is expected. The result
        /// is true only when both checks pass.
        /// </summary>
        protected async virtual Task<bool> IsScanEntryExists()
        {
            LocationChangeTransaction newTransactionRf = null;
            Boolean isScanExist = false;
            Boolean isScanOriginConsistent = false;
            try
            {
                newTransactionRf = await LoadMassTransfertLines();
                isScanExist = true;
            }
            catch (Exception)
            {
                isScanExist = false;
            }

            if (isScanExist && newTransactionRf != null)
            {
                // Grouping runs on a worker thread, and any exception there is treated as an
                // origin mismatch.
                await Task.Run(() => {
                    try
                    {
                        if (newTransactionRf.OrigineScan.Equals(_LocationChangeService.LocationChangeTransaction.OrigineScan))
                        {
                            GenerateGroupedLinesDictionary(newTransactionRf.LinesTransaction);
                            isScanOriginConsistent = true;
                        }
                    }
                    catch (Exception)
                    {
                        isScanOriginConsistent = false;
                    }
                });

                if (isScanOriginConsistent == false)
                {
                    await this.PageDialogService.DisplayAlertAsync("", message.ResourceManager.GetString("IncorrectScanOrigin", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage) + Environment.NewLine + string.Format(message.ScanOriginMustBe, _LocationChangeService.LocationChangeTransaction.OrigineScan), Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
                    return false;
                }
            }
            else
            {
                await this.PageDialogService.DisplayAlertAsync("", "Scan incorrect", Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
            }
            // This is the non-short-circuit &, but both flags are already computed, so the result
            // is the same as with &&.
            return isScanExist & isScanOriginConsistent;
        }

        /// <summary>
        /// The service call runs off the UI thread and also receives the second code, which is
        /// empty unless a double scan filled it.
        /// </summary>
        protected async virtual Task<LocationChangeTransaction> LoadMassTransfertLines()
        {
            LocationChangeTransaction newTransaction = null;
            await Task.Run(() => newTransaction = _LocationChangeService.GetMassTransfertLines(Scan.Value, _Scan2));
            return newTransaction;
        }

        /// <summary>
        /// An empty destination is invalid without calling the service; otherwise the result of
        /// ControlDestination decides.
        /// </summary>
        protected async virtual Task<bool> IsDestinationEntryValid() => string.IsNullOrEmpty(Destination.Value) == false && (await IsDestinationEntryExists());

        /// <summary>
        /// Shows any FirstControlMessage the service left after the control, whether the
        /// destination was valid or not, before returning the result.
        /// </summary>
        protected async virtual Task<bool> IsDestinationEntryExists()
        {
            var isDestinationEntryExists = await ControlDestination(Destination.Value);
            await ShowLocationChangeServiceMessage();
            return isDestinationEntryExists;
        }

        /// <summary>
        /// The service control receives the destination, a flag that is true when the lines do not
        /// share a single pallet, and the common article when all lines share one (otherwise null).
        /// Any exception marks the destination invalid and stores its message in ErrorMessage.
        /// Example: two lines on pallets P1 and P2 with the same article A make isMonoPallet false,
        /// so the service gets true and article A.
        /// </summary>
        protected async Task<bool> ControlDestination(string destination)
        {
            bool destinationValid = true;
            await Task.Run(() => 
            { 
                try
                {
                    Item item;
                    IsMonoItem(out item);
                    Pallet pallet;
                    var isMonoPallet = IsMonoPallet(out pallet);
                    _LocationChangeService.ControlDestination(Destination.Value, !isMonoPallet, item);
                } 
                catch (Exception ex) 
                { 
                    destinationValid = false;
                    ErrorMessage = ex.Message;
                }
            });
            return destinationValid;
        }

        /// <summary>
        /// Groups the transferable lines by article code. More than one group gives false and null;
        /// otherwise the result is the article of the first line. An empty line set makes First
        /// throw, which is caught and also gives false and null. Example: articles A, A, B form two
        /// groups, so the result is false.
        /// </summary>
        protected virtual bool IsMonoItem(out Item item)
        {
            try
            {
                var distinctCodeArt = from l in this._LocationChangeService.GetTransferableLines(this.PickedLines)
                                      group l by l.StockLine.CodeArticle;

                if(distinctCodeArt.Count() > 1)
                {
                    item = null;
                    return false;
                }

                item = distinctCodeArt.SelectMany(g => g).First().StockLine.Article;
                return true;
            }
            catch (Exception)
            {
                item = null;
                return false;
            }
        }

        /// <summary>
        /// Works like IsMonoItem but groups by pallet code and returns the first line's Palette.
        /// </summary>
        protected virtual bool IsMonoPallet(out Pallet pallet)
        {
            try
            {
                var distinctCodePal = from l in this._LocationChangeService.GetTransferableLines(this.PickedLines)
                                      group l by l.StockLine.CodePalette;

                if (distinctCodePal.Count() > 1)
                {
                    pallet = null;
                    return false;
                }

                pallet = distinctCodePal.SelectMany(g => g).First().StockLine.Palette;
                return true;
            }
            catch (Exception)
            {
                pallet = null;
                return false;
            }
        }

        /// <summary>
        /// Nothing is shown when FirstControlMessage is null or empty.
        /// </summary>
        protected async virtual Task ShowLocationChangeServiceMessage()
        {
            if (!String.IsNullOrEmpty(_LocationChangeService.FirstControlMessage))
            {
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), _LocationChangeService.FirstControlMessage, Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Builds a pallet for the current user's site, passing the transaction's EtatDebutSscc.
        /// </summary>
        protected virtual Pallet CreateNewSSCC()
        {
            return PalletFactory.New(User.Current.Site, true, _LocationChangeService.LocationChangeTransaction.EtatDebutSscc, 1);
        }

        /// <summary>
        /// Moves each group separately on a worker thread, so a failing group does not stop the
        /// others. Groups that moved are removed and the list is renumbered; groups that failed
        /// stay in the table, and the last exception text is kept in ErrorMessage. Example: with
        /// groups P1, P2 and P3 where P2 fails, only P2 remains and the result is false.
        /// </summary>
        protected async virtual Task<bool> LocationChangeMass()
        {
            bool isLocationChangeMassSuccess = false;
            await Task.Run(() =>
            {
                CreateNewPalletDestinationIfFusionOnLocation();

                List<string> removeKeysList = new List<string>();
                foreach (KeyValuePair<string, List<PickedStockLine>> entry in GroupedLinesDictionary)
                {
                    try
                    {
                        List<PickedStockLine> linesToMove = entry.Value;

                        // Cleared before every group, so each LocationChangeExecute call runs with
                        // IsPicking false.
                        _LocationChangeService.IsPicking = false;
                        _LocationChangeService.LocationChangeExecute(linesToMove);

                        //Cannot remove Dictionary key in Dictionary loop,so store keys to remove in a list and then remove theme.
                        removeKeysList.Add(entry.Key);
                    }
                    catch (Exception ex)
                    {
                        this.ErrorMessage = ex.Message;
                    }
                }
                foreach (var key in removeKeysList)
                {
                    // Each removal also rebuilds PickedLines and LineCounter.
                    RemoveLinesFromGroupedDictionary(key);
                }

                if (this.GroupedLinesDictionary.Count.Equals(0))
                {
                    isLocationChangeMassSuccess = true;
                }
            });

            return isLocationChangeMassSuccess;
        }

        /// <summary>
        /// Applies only in TransfertFusionPalette mode, when no destination pallet code is set but
        /// a destination location code is. A new SSCC pallet is then created and becomes the
        /// destination pallet. Creation errors are swallowed and leave the destination pallet
        /// unchanged.
        /// </summary>
        protected virtual void CreateNewPalletDestinationIfFusionOnLocation()
        {
            if (_LocationChangeService.LocationChangeTransaction.ModeDeSaisie.Equals(TransactionRfBase.ModesDeSaisie.TransfertFusionPalette))
            {
                if (_LocationChangeService.DestinationPallet == null || String.IsNullOrEmpty(_LocationChangeService.DestinationPallet.Code))
                {
                    if (_LocationChangeService.DestinationLocation != null && String.IsNullOrEmpty(_LocationChangeService.DestinationLocation.Code) == false)
                    {
                        try
                        {
                            var newSscc = CreateNewSSCC();
                            _LocationChangeService.DestinationPallet = newSscc;
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
        }

        protected async virtual Task EndMoveMessage()
        {
            string messageInformation = String.Empty;
            if (_LocationChangeService.LocationChangeTransaction.ModeDeSaisie.Equals(TransactionRfBase.ModesDeSaisie.TransfertMasse) && _LocationChangeService.DestinationLocation != null)
            {
                messageInformation = message.TransfertMassSuccessful;
            }
            if (_LocationChangeService.LocationChangeTransaction.ModeDeSaisie.Equals(TransactionRfBase.ModesDeSaisie.TransfertFusionPalette) && _LocationChangeService.DestinationLocation != null)
            {
                messageInformation = message.TransfertFusionSuccessful;
            }
            if (_LocationChangeService.DestinationPallet != null)
            {
                messageInformation = message.TransfertFusionSuccessful;
            }

            // An empty table means every group moved. The user then chooses between staying in the
            // transfer (going back to the scan page) and leaving through
            // NavigationUris.GoBack3Pages. Otherwise the generic transfer error and the last
            // ErrorMessage are shown, and the lines not moved stay listed.
            if (this.GroupedLinesDictionary.Count.Equals(0))
            {
                string transfertSuccessfulConfirm = message.TransfertMassSuccessful + Environment.NewLine + message.KeepTransfertOpened;
                if (await this.PageDialogService.DisplayAlertAsync("", transfertSuccessfulConfirm, Common.ResourceManager.GetString("Yes", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), Common.ResourceManager.GetString("No", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage)))
                {
                    await NavigateBackToScan();
                }
                else
                {
                    await NavigateBackToMenu();
                }
            }
            else
            {
                string transfertErrorResult = message.TransfertError + Environment.NewLine + this.ErrorMessage;
                await this.PageDialogService.DisplayAlertAsync("", transfertErrorResult, Common.ResourceManager.GetString("Yes", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
            }
        }
        #endregion Treatment Methods
        #region Instance Methods
        /// <summary>
        /// First load of the screen. An exception is logged and shown as a NavigationError alert
        /// instead of escaping the navigation call.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await this.ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                base.LogException(Common.ResourceManager.GetString("NavigationError", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), ex);
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Only back navigation, such as a return from the double-scan page, runs DoInitialize
        /// again, so that a returned DoubleScanCode is read.
        /// </summary>
        async public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await this.ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {
                base.LogException(Common.ResourceManager.GetString("NavigationError", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), ex);
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Takes the service and the second code from the parameters when they are present. If the
        /// double-scan service accepts Scan.Value together with that second code, validation
        /// resumes with the stored ScanEntryReference, completing a scan that IsScanCompleted
        /// paused.
        /// </summary>
        async public virtual Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                if (parameters.ContainsKey(LocationChangeService.LocationChangeServiceKey))
                {
                    _LocationChangeService = parameters.GetValue<LocationChangeService>(LocationChangeService.LocationChangeServiceKey);
                    // Runs only when the service is passed, so a returned second code on its own
                    // leaves the table unchanged.
                    SetPropertiesFromLocationTransaction();
                }
                if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                {
                    _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                }
            });

            if (IsDoubleScanValid())
            {
                await this.TryToValidateScanEntry(this.ScanEntryReference);
            }
        }

        async public Task NavigateBackToScan()
        {
            await this.NavigationService.GoBackAsync();
        }
        async public Task NavigateBackToMenu()
        {
            await this.NavigationService.NavigateAsync(NavigationUris.GoBack3Pages);
        }
        protected virtual async Task NavigateToDoubleScan()
        {
            // Passes the current second code under DoubleScanCode to the double-scan page.
            NavigationParameters navParams = new NavigationParameters();
            navParams.Add(DoubleScanService.DoubleScanCode, _Scan2);
            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, navParams);
        }

        /// <summary>
        /// Copies header texts and grid columns from the transaction. First() needs at least one
        /// transaction line and throws without one. The initial lines are then grouped into the
        /// table.
        /// </summary>
        protected void SetPropertiesFromLocationTransaction()
        {
            Label1 = _LocationChangeService.LocationChangeTransaction.Label1;
            Label2 = _LocationChangeService.LocationChangeTransaction.Label2;
            TextValue1 = _LocationChangeService.LocationChangeTransaction.TextValue1;
            TextValue2 = _LocationChangeService.LocationChangeTransaction.TextValue2;

            ColumnConfig = _LocationChangeService.LocationChangeTransaction.ColumnConfig;
            ColumnConfig.SetColumnParameter(_LocationChangeService.LocationChangeTransaction.LinesTransaction.First(), ColumnConfig.PickedQuantityColumn, PickedStockLine.PickedQuantityAndUnitColumn);
            Columns = ColumnConfig.SetColumns(nameof(ElementTransactionRF));
            GenerateGroupedLinesDictionary(_LocationChangeService.LocationChangeTransaction.LinesTransaction);
        }

        /// <summary>
        /// Wraps each transaction line in a new PickedStockLine that keeps a reference to its
        /// source element, then appends it to the group for its key, creating the group on first
        /// use. Groups already present are extended, not replaced. Example: with origin Location,
        /// lines on L1, L1 and L2 give group L1 with 2 lines and group L2 with 1.
        /// </summary>
        protected void GenerateGroupedLinesDictionary(List<ElementTransactionRF> linesTransaction)
        {
            foreach (var transactionLine in linesTransaction)
            {
                var newPickedLine = PickedStockLineFactory.New(transactionLine.LigneStock);
                newPickedLine.ElementTransactionRF = transactionLine;

                var groupingKey = GetGroupingKey(newPickedLine);

                if (GroupedLinesDictionary.ContainsKey(groupingKey) == false)
                {
                    GroupedLinesDictionary.Add(groupingKey, new List<PickedStockLine>());
                }

                GroupedLinesDictionary[groupingKey].Add(newPickedLine);
            }
            GenerateLinesList();
        }

        /// <summary>
        /// Joins the groups in the dictionary's enumeration order and writes LineNumber 1..n back
        /// into each source element. Example: P1 with 2 lines and P2 with 1 give numbers 1, 2 and
        /// 3, and LineCounter 3. A new list is assigned each time, so SetProperty always sees a
        /// different value.
        /// </summary>
        protected void GenerateLinesList()
        {
            List<PickedStockLine> linesList = new List<PickedStockLine>();
            foreach (var pickedLines in GroupedLinesDictionary.Values)
            {
                linesList.AddRange(pickedLines);
            }
            int lineNumber = 0;
            foreach (PickedStockLine pickedLine in linesList)
            {
                pickedLine.ElementTransactionRF.LineNumber = ++lineNumber;
            }
            PickedLines = linesList;

            LineCounter = PickedLines.Count();
        }

        /// <summary>
        /// Removing a missing key does nothing, but the list is rebuilt anyway.
        /// </summary>
        protected void RemoveLinesFromGroupedDictionary(string scan)
        {
            GroupedLinesDictionary.Remove(scan);
            GenerateLinesList();
        }

        protected virtual bool IsDoubleScanValid()
        {
            return _DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2);
        }

        protected async virtual Task OpenDoubleScan()
        {
            await this.NavigateToDoubleScan();
        }

        /// <summary>
        /// Exceptions from the completion check or from validation are shown as an Error alert, and
        /// the entry is refocused.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToValidateScanEntry((Entry)obj);
                }
            }
            catch (Exception ex)
            {
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// When the double-scan service manages this code, the double-scan page is opened and false
        /// stops validation for now; DoInitialize resumes it after the return. Any other code
        /// counts as complete at once.
        /// </summary>
        protected async virtual Task<Boolean> IsScanCompleted(string scan)
        {
            Boolean isScanCompleted = false;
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

        /// <summary>
        /// The key depends on the transaction's OrigineScan: the location code for Location, and
        /// the pallet code for SSCC and any other origin. Example: with origin Location, a line on
        /// location L1 with pallet P9 is grouped under L1.
        /// </summary>
        protected virtual string GetGroupingKey(PickedStockLine pickedLine)
        {
            switch (_LocationChangeService.LocationChangeTransaction.OrigineScan)
            {
                case TransactionRfBase.OriginesScan.SSCC:
                    return pickedLine.StockLine.CodePalette;
                case TransactionRfBase.OriginesScan.Location:
                    return pickedLine.StockLine.CodeEmplacement;
                default:
                    return pickedLine.StockLine.CodePalette;
            }
        }
        #endregion Instance Methods
    }
}
