/*
 * Drives a palletization screen: it receives a shared IPalletizationService through navigation
 * parameters, copies the service's transaction into bindable labels, columns and grid lines, and
 * turns each scan into a service call. In overpacking mode a scan, optionally completed by a
 * second scan, is resolved to a subpacking key and added to the pallet. If packaging is managed,
 * the scan is first held while the user picks a packaging on another page. In destination mode the
 * scan is a destination code that cancels the pallet. DoInitialize runs on first load and on every
 * back navigation, and resumes a pending double scan or packaging choice from _Scan2,
 * _LastScanValue and _IsPackagingFromSelection.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stocksrf.views.converters;
using Prism.Services;
using Syncfusion.SfDataGrid;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Translations = com.jallarel.dotnet.stocksrf.translations;

namespace com.jallarel.dotnet.stocksrf.viewmodels 

{
    /// <summary>
    /// Viewmodel linked to the PalletizationPage
    /// </summary>
    public class PalletizationPageViewModel : ViewModelBase
    {
        #region Protected fields

        /// <summary>
        /// Assigned only in DoInitialize from the navigation parameters, and null until then. The
        /// same instance is handed on by the Navigate methods, so the pages reached from here work
        /// on the same transaction.
        /// </summary>
        protected IPalletizationService _PalletizationService;

        protected IDoubleScanService _DoubleScanService;

        /// <summary>
        /// Replaced as a whole by SetTableLines with a new collection copied from the transaction
        /// lines, rather than edited in place.
        /// </summary>
        protected ObservableCollection<ElementTransactionRF> _Lines;
        protected ElementTransactionRF _SelectedLine;
        protected string _Label1;
        protected string _Label2;
        protected string _TextValue1;
        protected string _TextValue2;
        protected bool _IsPalletizationMode;
        protected string _ScanLabel;
        /// <summary>
        /// Holds the first scan: an SSCC in overpacking mode, otherwise a destination code. Its
        /// validation rule makes IsScanValid reject null or empty input.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second half of a double scan. It is read from the DoubleScanCode navigation parameter,
        /// sent to the double-scan page and cleared by ResetScan.
        /// </summary>
        protected string _Scan2;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;

        protected IDocumentX3 _Document;
        protected bool _IsDocumentVisible;
        /// <summary>
        /// The service's current packaging, shown on the page. It is separate from PackagingLine,
        /// which only holds the packaging picked for the next line to add.
        /// </summary>
        protected Packaging _Packaging;
        protected bool _IsPackagingVisible;
        /// <summary>
        /// True only during the DoInitialize call that follows a return carrying a selected
        /// packaging, and it makes that call add the pending line.
        /// </summary>
        protected bool _IsPackagingFromSelection;
        /// <summary>
        /// Keeps the first scan across the trip to the packaging selection page, because
        /// OnNavigatedTo clears Scan once the page returns.
        /// </summary>
        protected string _LastScanValue;
        protected Packaging _PackagingLine;
  
        #endregion

        #region Public properties

        /// <summary>
        /// Label1 of the Palletization object
        /// </summary>
        public string Label1
        {
            get { return _Label1; }
            set { SetProperty(ref _Label1, value); }
        }

        /// <summary>
        /// Label2 of the Palletization object
        /// </summary>
        public string Label2
        {
            get { return _Label2; }
            set { SetProperty(ref _Label2, value); }
        }

        /// <summary>
        /// TextValue1 of the Palletization object
        /// </summary>
        public string TextValue1
        {
            get { return _TextValue1; }
            set { SetProperty(ref _TextValue1, value); }
        }

        /// <summary>
        /// TextValue2 of the Palletization object
        /// </summary>
        public string TextValue2
        {
            get { return _TextValue2; }
            set { SetProperty(ref _TextValue2, value); }
        }

        /// <summary>
        /// ColumnConfig of the PalletizationTransaction
        /// </summary>
        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set { SetProperty(ref _ColumnConfig, value); }
        }

        /// <summary>
        /// Selected line from the syncfusion table
        /// </summary>
        public ElementTransactionRF SelectedLine
        {
            get { return _SelectedLine; }
            set { SetProperty(ref _SelectedLine, value); }
        }

        /// <summary>
        /// All lines from the syncfusion table
        /// </summary>
        public ObservableCollection<ElementTransactionRF> Lines
        {
            get { return _Lines; }
            set { SetProperty(ref _Lines, value); }
        }

        /// <summary>
        /// List of syncfusion table's columns
        /// </summary>
        public Columns Columns
        {
            get { return _Columns; }
            set { SetProperty(ref _Columns, value); }
        }

        /// <summary>
        /// Object for managing table rows's style
        /// </summary>
        public virtual StyleSetter StyleSetter { get; set; }

        /// <summary>
        /// Scan's value 
        /// </summary>
        public ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set
            {
                // The setter runs only when the whole ValidatableObject is replaced, as in the
                // constructor, not when Scan.Value changes. So SetExitStatus sees only the value
                // of the new object.
                SetProperty(ref _Scan, value);
                SetExitStatus(Scan.Value);
            }
        }

        /// <summary>
        /// Boolean saying that palleatization mode is activated
        /// </summary>
        public bool IsPalletizationMode
        {
            get { return _IsPalletizationMode; }
            set { SetProperty(ref _IsPalletizationMode, value); }
        }

        /// <summary>
        /// Scan's label value for palletization
        /// </summary>
        public string ScanLabel
        {
            get { return _ScanLabel; }
            set { SetProperty(ref _ScanLabel, value); }
        }

        /// <summary>
        /// Scan entry reference
        /// </summary>
        public virtual Entry ScanEntryReference { get; private set; }

        /// <summary>
        /// Document of the current destination item
        /// </summary>
        public IDocumentX3 Document
        {
            get { return _Document; }
            set { SetProperty(ref _Document, value); }
        }

        /// <summary>
        /// Boolean true when the document must be displayed
        /// </summary>
        public bool IsDocumentVisible
        {
            get { return _IsDocumentVisible; }
            set { SetProperty(ref _IsDocumentVisible, value); }
        }

        /// <summary>
        /// Packaging of the current destination item
        /// </summary>
        public Packaging Packaging
        {
            get { return _Packaging; }
            set { SetProperty(ref _Packaging, value); }
        }

        /// <summary>
        /// Boolean true when the packaging must be displayed
        /// </summary>
        public bool IsPackagingVisible
        {
            get { return _IsPackagingVisible; }
            set { SetProperty(ref _IsPackagingVisible, value); }
        }

        /// <summary>
        /// Packaging selected for the line to add
        /// </summary>
        public Packaging PackagingLine
        {
            get { return _PackagingLine; }
            set { SetProperty(ref _PackagingLine, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command used to save the palletization
        /// </summary>
        public virtual ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Command used to print the palletization
        /// </summary>
        public virtual ICommand PrintCommand { get; private set; }

        /// <summary>
        /// Command used to validate the palletization
        /// </summary>
        public virtual ICommand ValidateCommand { get; private set; }

        /// <summary>
        /// Command used to end the palletization
        /// </summary>
        public virtual ICommand EndCommand { get; private set; }

        /// <summary>
        /// Command used when a lign has been double tapped
        /// </summary>
        public virtual ICommand DoubleTappedCommand { get; private set; }

        /// <summary>
        /// Command used when an entry has been focused by tap
        /// </summary>
        public virtual ICommand EntryFocusedCommand { get; private set; }

        /// <summary>
        /// Command used when the scan entry reference is assignated
        /// </summary>
        public virtual ICommand ScanEntrySetReferenceCommand { get; private set; }

        /// <summary>
        /// Command used when the scan entry reference is completed
        /// </summary>
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the scan validator, the commands and the row style, and leaves the page empty
        /// until InitializeAsync supplies the service.
        /// </summary>
        public PalletizationPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // Initialize Title
            Title = Translations.Menu.Palettization;

            // Initialize services
            _DoubleScanService = DoubleScanServiceFactory.New();

            // Initialize scan
            Scan = new ValidatableObject<string>(true);
            // Makes Scan.Validate fail on null or empty text, so TryToControlScan ignores an empty
            // Completed event.
            IValidationRule<string> isNotNullOrEmptyRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(isNotNullOrEmptyRule);

            // Starts empty, so IsDoubleScanValid stays false until a double-scan page returns a
            // second code.
            _Scan2 = string.Empty;

            // Initialize commands
            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);
            // The view passes its scan Entry through this command. DoInitialize needs that Entry
            // to refocus it when a double scan resumes after navigation.
            ScanEntrySetReferenceCommand = new DelegateCommand<object>(DoScanEntrySetReferenceCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);

            // ObservesCanExecute ties the command's enabled state to CanNavigate and re-queries it
            // whenever CanNavigate raises a change. Save, print, validate and double tap follow
            // this pattern.
            SaveCommand = new DelegateCommand(DoSaveCommand).ObservesCanExecute(() => CanNavigate);
            PrintCommand = new DelegateCommand(DoPrintCommand).ObservesCanExecute(() => CanNavigate);
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            // End needs both CanNavigate and IsExitPossible through IsExitAuthorized, and
            // ObservesProperty re-evaluates it when either property changes.
            EndCommand = new DelegateCommand(DoEndCommand, IsExitAuthorized).ObservesProperty(() => CanNavigate).ObservesProperty(() => IsExitPossible);
            DoubleTappedCommand = new DelegateCommand(DoDoubleTappedCommand).ObservesCanExecute(() => CanNavigate);

            _Columns = new Columns();
            _Lines = new ObservableCollection<ElementTransactionRF>();
            _IsPackagingFromSelection = false;

            // Must run before any SetTableLines call, because ColumnConfig.SetColumns receives
            // StyleSetter when the columns are built.
            SetRowStyles();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Predicate for EndCommand. Exit is allowed only when navigation is allowed and the base
        /// state reports exit as possible.
        /// </summary>
        protected virtual bool IsExitAuthorized()
        {
            return CanNavigate && IsExitPossible;
        }

        /// <summary>
        /// Binds each row's background colour to its SousConditionnement through
        /// BackgroundColorSubPackingConverter, so a row's colour follows its own subpacking object.
        /// </summary>
        protected virtual void SetRowStyles()
        {
            // Instanciate StyleSetter
            StyleSetter = new StyleSetter();

            // Instanciate Converter
            BackgroundColorSubPackingConverter backgroundColorSubPackingConverter = new BackgroundColorSubPackingConverter();

            // Set row style
            StyleSetter.RowStyleSetters.Add(
                new Setter
                {
                    // Set BackgroundColor as property
                    Property = VisualElement.BackgroundColorProperty,
                    // Define binding with SousConditionnement and Converter
                    Value = new Binding(nameof(ElementTransactionRF.SousConditionnement), BindingMode.TwoWay, backgroundColorSubPackingConverter)
                });

        }

        /// <summary>
        /// Method called to focus the given entry
        /// </summary>
        /// <param name="obj">Objet being an entry</param>
        protected virtual void DoEntryFocusedCommand(object obj)
        {
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Stores the scan Entry for later focus calls. It stays null until the view invokes the
        /// command.
        /// </summary>
        protected virtual void DoScanEntrySetReferenceCommand(object obj)
        {
            ScanEntryReference = (Entry)obj;
        }

        /// <summary>
        /// Hands the Entry to TryToValidateScan through the base helper
        /// ExecuteTaskWithObjectParameters.
        /// </summary>
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }

        /// <summary>
        /// Method called to save overpacking
        /// </summary>
        public virtual async void DoSaveCommand()
        {
            // Despite the name, TryToSaveOrCancelPalletization saves in overpacking mode and
            // cancels the pallet with the scanned destination otherwise.
            await ExecuteTask(TryToSaveOrCancelPalletization);
        }

        /// <summary>
        /// Method called to print overpacking
        /// </summary>
        public virtual async void DoPrintCommand()
        {
            await ExecuteTask(TryToPrintPalletization);
        }

        /// <summary>
        ///Method called to validate overpacking
        /// </summary>
        public virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToValidatePalletization);
        }

        /// <summary>
        /// Method called to end the current palletization
        /// </summary>
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToClosePalletization);
        }

        /// <summary>
        /// Method called when a line is double tapped, shows the error of the selected line
        /// </summary>
        protected virtual async void DoDoubleTappedCommand()
        {
            await ExecuteTask(TryToOpenLineDetails);
        }

        /// <summary>
        /// Method used to retrieve parameters when the page is loading
        /// </summary>
        /// <param name="parameters">Current parameters</param>
        /// <returns>Task</returns>
        public async override Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // First load of the page. A failure is logged under NavigationError and shown to
                // the user instead of being propagated.
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Translations.Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(Translations.Common.NavigationError, ex.Message, Translations.Common.OK);
            }
        }

        /// <summary>
        /// Method used to retrieve parameters when navigating back to the page
        /// </summary>
        /// <param name="parameters">Current parameters</param>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only back navigation re-runs DoInitialize. This is how values that DoInitialize
                // reads on return, such as the second scan or a selected packaging, reach this
                // page.
                if(parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                    // Cleared after DoInitialize, because DoInitialize still reads Scan.Value
                    // through IsDoubleScanValid and TryToControlScan.
                    Scan.Value = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogException(Translations.Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(Translations.Common.NavigationError, ex.Message, Translations.Common.OK);
            }

        }

        /// <summary>
        /// Re-reads the service and page state, then picks one of three follow-ups: add the line
        /// for a chosen packaging, finish a pending double scan, or just select the first line.
        /// </summary>
        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Get palletization service from parameters
                    if (parameters.ContainsKey(PalletizationService.PalletizationServiceKey))
                    {
                        // On a back navigation without this key the field keeps the instance from
                        // the earlier call, so the lines below still have a service to read.
                        _PalletizationService = parameters.GetValue<IPalletizationService>(PalletizationService.PalletizationServiceKey);

                        // Order matters: the stock transaction comes first because it builds the
                        // columns and lines, and it prefills the destination scan in destination
                        // mode. Document and packaging are read after it.
                        SetPropertiesFromStockPalletizationTransaction();
                        SetPropertiesFromPalletizationTransaction();
                        SetPropertiesFromPalletizationPackagingTransaction();
                    }

                    IsPalletizationMode = _PalletizationService.IsOverpackingMode();

                    if(IsPalletizationMode)
                    {
                        // The scan label names what the user is expected to scan: an SSCC when
                        // overpacking, a destination otherwise.
                        ScanLabel = Common.SSCC;
                    }
                    else
                    {
                        ScanLabel = Translations.Common.Destination;
                    }
                    
                    // The packaging selection page returns its choice under this key. The flag
                    // records that the pending scan in _LastScanValue must now be added with that
                    // packaging.
                    if (parameters.ContainsKey(PalletizationService.PalletizationSelectedPackagingKey))
                    {
                        PackagingLine = parameters.GetValue<Packaging>(PalletizationService.PalletizationSelectedPackagingKey);
                        _IsPackagingFromSelection = true;
                    }
                    else
                    {
                        _IsPackagingFromSelection = false;
                    }

                    if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                    {
                        _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                    }

                    IsPalletizationMode = _PalletizationService.IsOverpackingMode();
                });

                // Example: the user scanned A, packaging selection returned P and _Scan2 is B.
                // GetScanValue combines A and B and resolves them to a key K, K is added with
                // packaging P, the pallet is reloaded and both scan halves are cleared.
                if(_IsPackagingFromSelection)
                {
                    string scanValue = await GetScanValue(_LastScanValue, _Scan2);

                    await AddNewSubpackingLine(scanValue, PackagingLine);

                    await ReloadPalletization();
                    ResetScan();
                }
                else if(IsDoubleScanValid())
                {
                    // A double scan has returned its second half. The stored scan Entry stands in
                    // for the Entry that normally arrives with the Completed command, so focus
                    // returns to the scan field.
                    await TryToControlScan(ScanEntryReference);
                }
                else
                {
                    SetSelectedLineByDefault();
                }
            }
            catch (Exception ex)
            {
                // Any failure during initialization is shown, then the grid is rebuilt from the
                // in-memory transaction and the scan is cleared, so the user can scan again.
                await PageDialogService.DisplayAlertAsync(string.Empty, ex.Message, Translations.Common.OK);
                await RefreshLines();
                Scan.Value = string.Empty;
            }
        }

        /// <summary>
        /// Method called to navigate to the current overpacking
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task NavigateToPalletization()
        {
            // Passes the current service so the reopened palletization page works on the same
            // transaction object.
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PalletizationService.PalletizationServiceKey, _PalletizationService);
            await NavigationService.NavigateAsync(NavigationUris.PalletizationPage, parameters);
        }

        /// <summary>
        /// Method called to navigate to the palletization selection page
        /// </summary>
        /// <returns></returns>
        protected virtual async Task NavigateToPalletizationSelect()
        {
            // The selection page receives the same service instance under PalletizationServiceKey.
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PalletizationService.PalletizationServiceKey, _PalletizationService);
            await NavigationService.NavigateAsync(NavigationUris.PalletizationSelectPage, parameters);
        }

        /// <summary>
        /// Method called to return back to options page
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task NavigateBackToOptions()
        {
            // Used after a successful validate, cancel, delete or close, so leaving the page skips
            // the intermediate page.
            await NavigationService.NavigateAsync(NavigationUris.GoBack2Pages);
        }

        /// <summary>
        /// Method called to navigate to the packaging selection page
        /// </summary>
        /// <returns></returns>
        protected virtual async Task NavigateToPackagingSelection()
        {
            // Called after LoadPackagingList, so the selection page can read the loaded list from
            // the shared service.
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PalletizationService.PalletizationServiceKey, _PalletizationService);
            await NavigationService.NavigateAsync(NavigationUris.PalletizationSelectPackingPage, parameters);
        }

        /// <summary>
        /// Method called to navigate to the double scan page
        /// </summary>
        /// <returns></returns>
        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters parameters = new NavigationParameters();
            // Sends the current second half so the double-scan page receives the existing value.
            // DoInitialize reads the DoubleScanCode parameter when this page is navigated back to.
            parameters.Add(DoubleScanService.DoubleScanCode, _Scan2);
            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, parameters);
        }

        /// <summary>
        /// Copies labels, texts and column configuration from the service's transaction, prefills
        /// the destination in destination mode, rebuilds the table and selects the first row.
        /// </summary>
        protected virtual void SetPropertiesFromStockPalletizationTransaction()
        {
            Label1 = _PalletizationService.PalletizationTransaction.Label1;
            Label2 = _PalletizationService.PalletizationTransaction.Label2;
            TextValue1 = _PalletizationService.PalletizationTransaction.TextValue1;
            TextValue2 = _PalletizationService.PalletizationTransaction.TextValue2;

            ColumnConfig = _PalletizationService.PalletizationTransaction.ColumnConfig;

            // The first line serves as a sample for the SSCC and line-packaging column parameters.
            // The check avoids First(), which throws on an empty sequence, so an empty pallet
            // keeps its columns as configured.
            if (!_PalletizationService.PalletizationTransaction.LinesTransaction.Count.Equals(0))
            {
                ColumnConfig.SetColumnParameter(_PalletizationService.PalletizationTransaction.LinesTransaction.First(), ColumnConfig.PalletizationSSCCColumn, PalletizationTransaction.TableSubpackingCode);
                ColumnConfig.SetColumnParameter(_PalletizationService.PalletizationTransaction.LinesTransaction.First(), ColumnConfig.PalletizationLinePackagingColumn, PalletizationTransaction.TableSubpackingPackagingCode);
            }

            // Only destination mode prefills the scan field, with the known destination code when
            // there is one. In overpacking mode the field is left as it is.
            if (!_PalletizationService.IsOverpackingMode())
            {
                if(_PalletizationService.DestinationLocation != null)
                {
                    Scan.Value = _PalletizationService.DestinationLocation.Code;
                }
            }
            

            SetTableLines();

            // Runs after SetTableLines so the default selection comes from the freshly built
            // collection.
            SetSelectedLineByDefault();
        }

        protected virtual void SetPropertiesFromPalletizationTransaction()
        {
            Document = _PalletizationService.Document;
            // The document block is shown only when the service has a document.
            IsDocumentVisible = SetDocumentVisibility();
        }

        protected virtual void SetPropertiesFromPalletizationPackagingTransaction()
        {
            Packaging = _PalletizationService.CurrentPackaging;
            IsPackagingVisible = SetPackagingVisibility();
        }

        /// <summary>
        /// Stores the result in IsDocumentVisible and also returns it, so the caller assigns the
        /// same value again.
        /// </summary>
        protected virtual bool SetDocumentVisibility()
        {
            return IsDocumentVisible = Document != null;
        }

        /// <summary>
        /// True when Packaging is non-null, stored in IsPackagingVisible and returned in the same
        /// way.
        /// </summary>
        protected virtual bool SetPackagingVisibility()
        {
            return IsPackagingVisible = Packaging != null;
        }

        /// <summary>
        /// Selects the first row, or null when the table is empty.
        /// </summary>
        protected virtual void SetSelectedLineByDefault()
        {
            SelectedLine = Lines.FirstOrDefault();
        }

        /// <summary>
        /// Method called to display the error of the selected line when it was refused
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task TryToOpenLineDetails()
        {
            // Only rows refused by X3 have something to show. The alert uses the subpacking code
            // as title and its MessageErreur as body, and other rows do nothing.
            if (SelectedLine.SousConditionnement.RefuseParX3)
            {
                await PageDialogService.DisplayAlertAsync(SelectedLine.SousConditionnement.Code,
                                                          SelectedLine.SousConditionnement.MessageErreur,
                                                          Common.OK);
            }
        }

        /// <summary>
        /// Any exception raised by the save or cancel path is shown, and the grid is redrawn from
        /// memory.
        /// </summary>
        protected virtual async Task TryToSaveOrCancelPalletization()
        {
            try
            {
                if (_PalletizationService.IsOverpackingMode())
                {
                    await TryToSavePalletization();
                }
                else
                {
                    await TryToCancelPalletization();
                }
            }
            catch(Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, ex.Message, Translations.Common.OK);
                await RefreshLines();
            }
        }

        /// <summary>
        /// With global control the whole pallet is saved at once, then reloaded with force, because
        /// an unforced ReloadPalletization under global control would only redraw the local lines.
        /// Otherwise each change is already sent, and the page reloads only if AreAllUpdateSaved
        /// confirms it.
        /// </summary>
        protected virtual async Task TryToSavePalletization()
        {
            if (_PalletizationService.IsControlGlobal())
            {
                try
                {
                    await SavePalletization();
                    await ReloadPalletization(true);
                }
                catch (Exception)
                {
                    // The exception's own message is dropped, and the user sees the generic save
                    // error.
                    await PageDialogService.DisplayAlertAsync(Translations.Common.Error, 
                                                              Translations.message.SavePalletisationError,
                                                              Translations.Common.OK);
                    await RefreshLines();
                }
            }
            else if (await AreAllUpdateSaved())
            {
                await ReloadPalletization();
            }
        }

        protected virtual async Task TryToCancelPalletization()
        {
            try
            {
                // The pallet is cancelled only when the destination control succeeded; a destination
                // it does not recognise is told to the user. Either call throwing skips the messages
                // and the navigation.
                bool isDestinationOk = await ControlDestination();
                // The && short-circuits, so CancelPalletization is never called for a destination
                // that failed the check.
                bool isCanceled = isDestinationOk && await CancelPalletization();

                if(isDestinationOk && isCanceled)
                {
                    await PageDialogService.DisplayAlertAsync(string.Empty,
                                                          Translations.message.CanceledSSCC
                                                          + Environment.NewLine
                                                          + Translations.Common.Number
                                                          + " : "
                                                          + _PalletizationService.OverPacking.Code,
                                                          Translations.Common.OK);

                    // The success message ends with the overpacking code, and the page then
                    // returns two pages back.
                    await NavigateBackToOptions();
                }
                else if (!isDestinationOk)
                {
                    await PageDialogService.DisplayAlertAsync(string.Empty, Translations.message.IncorrectDestination, Translations.Common.OK);
                }
            }
            catch(Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, ex.Message, Translations.Common.OK);
                await RefreshLines();
            }
        }

        /// <summary>
        /// Method called to save the current palletization
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task SavePalletization()
        {
            await Task.Run(() =>
            {
                _PalletizationService.SavePalletization();
            });
        }

        /// <summary>
        /// The flag is set only after the service call returns. If that call throws, the exception
        /// surfaces at the await and the caller gets it instead of false.
        /// </summary>
        protected virtual async Task<bool> CancelPalletization()
        {
            bool IsPalettizationCanceled = false;

            await Task.Run(() =>
            {
                _PalletizationService.CancelPalletization(Scan.Value);
                IsPalettizationCanceled = true;
            });

            return IsPalettizationCanceled;
        }

        /// <summary>
        /// Passes the raw scan text to the service's destination check and returns its verdict from
        /// the background task.
        /// </summary>
        protected virtual async Task<bool> ControlDestination()
        {
            bool IsDestinationCorrect = false;

            await Task.Run(() =>
            {
                IsDestinationCorrect = _PalletizationService.DestinationControl(Scan.Value);
            });

            return IsDestinationCorrect;
        }

        /// <summary>
        /// Used when control is not global. If some updates failed, it warns that those errors
        /// won't be saved and returns false, which stops the reload.
        /// </summary>
        protected virtual async Task<bool> AreAllUpdateSaved()
        {
            if (_PalletizationService.AreAllUpdateSaved())
            {
                return true;
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(string.Empty,
                                                          Translations.message.SavePalletisationError
                                                          + Environment.NewLine
                                                          + Translations.message.ErrorsWontBeSaved,
                                                          Translations.Common.OK);
                return false;
            }
        }

        /// <summary>
        /// Printing reports success or the exception's message. Unlike save and validate, it does
        /// not refresh the lines afterwards.
        /// </summary>
        protected virtual async Task TryToPrintPalletization()
        {
            try
            {
                await PrintPalletization();
                await PageDialogService.DisplayAlertAsync(string.Empty, Common.PrintOK, Common.OK);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.Error, ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// Method called to print the current palletization
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task PrintPalletization()
        {
            await Task.Run(() =>
            {
                _PalletizationService.PrintOverpacking();
            });
        }

        /// <summary>
        /// Method called to ask confirmation, then validate the current palletization
        /// and go back to the options page
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task TryToValidatePalletization()
        {
            try
            {
                // Validation happens only after a Yes answer. A No leaves the page unchanged.
                if(await IsConfirmedValidation())
                {
                    // Navigation back runs only after validation returns without throwing. A
                    // failure keeps the user here with the lines redrawn.
                    await ValidatePalletization();
                    await NavigateBackToOptions();
                }
            }
            catch(Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Translations.message.ValidPalletisationError, ex.Message, Translations.Common.OK);
                await RefreshLines();
            }
        }

        protected virtual async Task<bool> IsConfirmedValidation()
        {
            // DisplayAlertAsync with two buttons returns true for the accept button, Yes here.
            return await PageDialogService.DisplayAlertAsync(string.Empty,
                                                        message.DoYouWantToValidatePalletization,
                                                        Translations.Common.Yes, Translations.Common.No);
        }

        /// <summary>
        /// Method called to validate the current palletization
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task ValidatePalletization()
        {
            await Task.Run(() =>
            {
                _PalletizationService.ValidatePalletization();
            });
        }

        /// <summary>
        /// Processes a completed scan. Example: scan X with no second half resolves to key K, K is
        /// not on the pallet and packaging is not managed, so K is added, the pallet reloaded, both
        /// scans cleared and focus put back on the Entry. In destination mode the scan instead
        /// cancels the pallet.
        /// </summary>
        protected virtual async Task TryToControlScan(object obj)
        {
            try
            {
                if (IsScanValid())
                {
                    if(_PalletizationService.IsOverpackingMode())
                    {
                        string scanValue = await GetScanValue(Scan.Value, _Scan2);

                        bool isPackagingManaged = false;

                        // An empty key means GetScanValue already reported a resolution error. A
                        // subpacking already on the pallet is handled by ControlDoubleScanIsValid.
                        // In both cases nothing is added, but the reload and reset below still
                        // run.
                        if (!string.IsNullOrEmpty(scanValue) && await ControlDoubleScanIsValid(scanValue))
                        {
                            isPackagingManaged = await IsPackagingManaged();

                            if (isPackagingManaged)
                            {
                                // Leaves the page for packaging selection without resetting the
                                // scan. The line is added later by DoInitialize once the chosen
                                // packaging comes back.
                                await SelectPackaging();
                            }
                            else
                            {
                                await AddNewSubpackingLine(scanValue);
                            }
                        }

                        // Skipped when packaging selection was opened, so the pending scan
                        // survives until the page returns.
                        if(!isPackagingManaged)
                        {
                            await ReloadPalletization();

                            ResetScan();
                            SetFocusEntry((Entry)obj);
                            return;
                        }

                    }
                    else
                    {
                        await TryToCancelPalletization();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure rebuilds the grid from memory, restores focus to the Entry and shows
                // the message.
                await RefreshLines();
                SetFocusEntry((Entry)obj);
                await PageDialogService.DisplayAlertAsync(Translations.Common.Error, ex.Message, Translations.Common.OK);
            }
        }

        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }

        /// <summary>
        /// Builds a SubPacking from the scanned key alone. It returns true only when that
        /// subpacking is not yet on the pallet. For a duplicate the user may delete it, but the
        /// scan is cleared and false returned either way, so it is never added twice.
        /// </summary>
        protected virtual async Task<bool> ControlDoubleScanIsValid(string scan)
        {
            SubPacking subpacking = null;
            await Task.Run(() =>
            {
                subpacking = SubPackingFactory.New(null, scan);
            });

            if (await IsSubpackingExistsInOverpacking(subpacking))
            {
                if(await PageDialogService.DisplayAlertAsync(message.UnvalidatedOverPackaging,
                                                              message.PackAlreadyInPallet + Environment.NewLine + message.DoYouWantToDeleteIt,
                                                              Common.OK,
                                                              Common.Cancel))
                {
                    await TryToDeleteSubpackingLine(subpacking);
                }

                Scan.Value = string.Empty;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the service lookup on a background task and returns its result.
        /// </summary>
        protected virtual async Task<bool> IsSubpackingExistsInOverpacking(SubPacking subpacking)
        {
            bool isSubpackingExistsInOverpacking = false;

            await Task.Run(() =>
            {
                isSubpackingExistsInOverpacking = _PalletizationService.IsSubpackingExistsInOverpacking(subpacking);
            });

            return isSubpackingExistsInOverpacking;
        }

        /// <summary>
        /// A failed delete is shown but swallowed, so TryToControlScan still reloads and resets the
        /// scan.
        /// </summary>
        protected virtual async Task TryToDeleteSubpackingLine(SubPacking subpacking)
        {
            try
            {
                await DeleteSubpackingLine(subpacking.Code);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, ex.Message, Common.OK);
            }
        }

        protected virtual async Task DeleteSubpackingLine(string subpackingCodeToDelete)
        {
            await Task.Run(() =>
            {
                _PalletizationService.DeleteSubpackingLine(subpackingCodeToDelete);
            });
        }


        /// <summary>
        /// Overload for the normal scan path. It passes a null packaging because no packaging was
        /// chosen.
        /// </summary>
        protected virtual async Task AddNewSubpackingLine(string scan)
        {
            await Task.Run(() =>
            {
                _PalletizationService.AddSubpackingLine(scan, null);
            });
        }

        /// <summary>
        /// Overload used after packaging selection, carrying the packaging chosen by the user.
        /// </summary>
        protected virtual async Task AddNewSubpackingLine(string subpackingCode, Packaging linePackaging)
        {
            await Task.Run(() =>
            {
                _PalletizationService.AddSubpackingLine(subpackingCode, linePackaging);
            });
        }

        /// <summary>
        /// Rebuilds the grid from the transaction lines already held by the service, without asking
        /// the service to reload them.
        /// </summary>
        protected virtual async Task RefreshLines()
        {
            await Task.Run(() =>
            {
                SetTableLines();
            });
        }

        /// <summary>
        /// ColumnConfig must already be set, which SetPropertiesFromStockPalletizationTransaction
        /// does first. Copying the lines into a new ObservableCollection makes the Lines setter
        /// raise a change for the grid.
        /// </summary>
        protected virtual void SetTableLines()
        {
            // Set columns
            Columns = ColumnConfig.SetColumns(StyleSetter);

            // Set lines
            Lines = new ObservableCollection<ElementTransactionRF>(_PalletizationService.PalletizationTransaction.LinesTransaction);
        }

        /// <summary>
        /// Deletes the pallet, then leaves two pages back. A failure shows the message and keeps
        /// the user on this page.
        /// </summary>
        protected virtual async Task TryToDeletePalletization()
        {
            try
            {
                await DeletePalletization();
                await NavigateBackToOptions();
            }
            catch(Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, ex.Message, Common.OK);
            }
        }


        protected virtual async Task DeletePalletization()
        {
            await Task.Run(() =>
            {
                _PalletizationService.DeletePalletization();
            });
        }

        /// <summary>
        /// Example: in overpacking mode with global control and unsaved changes, the user must
        /// confirm dropping them. Otherwise the user is asked only if some rows were refused by X3.
        /// With no refused rows the page closes at once.
        /// </summary>
        protected virtual async Task TryToClosePalletization()
        {
            try
            {
                if (await IsModifiedOnGlobalControl())
                {
                    if (await IsClosedWithModifications())
                    {
                        await NavigateBackToOptions();
                    }
                }
                else
                {
                    if (await IsClosedWithErrors())
                    {
                        await NavigateBackToOptions();
                    }
                }
            }
            catch(Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.Error, ex.Message, Translations.Common.OK);
            }
        }

        /// <summary>
        /// True only when all three hold: overpacking mode, global control and pending
        /// modifications on the pallet.
        /// </summary>
        protected virtual async Task<bool> IsModifiedOnGlobalControl()
        {
            bool isModifiedOnGlobalControl = false;
            await Task.Run(() =>
            {
                isModifiedOnGlobalControl = _PalletizationService.IsOverpackingMode() && _PalletizationService.IsControlGlobal() && _PalletizationService.IsPalletizationModified;   
            });

            return isModifiedOnGlobalControl;
        }

        protected virtual async Task<bool> IsClosedWithModifications()
        {
            return await PageDialogService.DisplayAlertAsync(string.Empty,
                                                             message.CancelThePalletModifications,
                                                             Translations.Common.Yes, Translations.Common.No);
        }

        protected virtual async Task<bool> IsClosedWithErrors()
        {
            // Defaults to true so that a table without refused rows closes without a prompt.
            bool isConfirmedCancelPalletization = true;
            // Check if is there lines in error
            if (TableContainsLinesInError())
            {
                // Ask user if he confirm to cancel all modifications
                isConfirmedCancelPalletization = await PageDialogService.DisplayAlertAsync(message.CancelThePalletModifications,
                                                                                           message.SavePalletisationError
                                                                                           + Environment.NewLine
                                                                                           + message.ErrorsWontBeSaved,
                                                                                           Translations.Common.Yes, Translations.Common.No);
            }

            return isConfirmedCancelPalletization;
        }

        /// <summary>
        /// Method used to control that table contain lines with refuse X3
        /// </summary>
        /// <returns>True when there are lines which were not updated by X3</returns>
        public virtual bool TableContainsLinesInError()
        {
            // An empty table returns false straight away. Otherwise the result is true when any
            // row's subpacking has RefuseParX3 set.
            if (Lines.Count > 0)
            {
                return Lines.Select(l => l.SousConditionnement).ToList().Exists(s => s.RefuseParX3.Equals(true));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the service on a background task whether packaging must be chosen for each scanned
        /// subpacking.
        /// </summary>
        protected virtual async Task<bool> IsPackagingManaged()
        {
            bool isPackagingManaged = false;
            await Task.Run(() =>
            {
                isPackagingManaged = _PalletizationService.IsPackagingManaged();
            });

            return isPackagingManaged;
        }

        /// <summary>
        /// Order matters: the scan is stored before leaving because the page clears Scan on return,
        /// and the list is loaded before navigating so the selection page can read it from the
        /// shared service.
        /// </summary>
        protected virtual async Task SelectPackaging()
        {
            MemorizeLastScanValue();
            await LoadPackagingList();
            await NavigateToPackagingSelection();
        }



        /// <summary>
        /// Loads only packagings of type PackagingType.Packing into the shared service.
        /// </summary>
        protected virtual async Task LoadPackagingList()
        {
            await Task.Run(() =>
            {
                _PalletizationService.LoadPackagingList(PackagingType.Packing);
            });
        }

        protected virtual void MemorizeLastScanValue()
        {
            _LastScanValue = Scan.Value;
        }

        /// <summary>
        /// Clears both halves together, so a leftover _Scan2 cannot make IsDoubleScanValid true on
        /// the next initialization.
        /// </summary>
        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }

        protected virtual bool IsDoubleScanValid()
        {
            // Example: first scan A, double scan managed, and the returning page supplied B in
            // _Scan2, so the result is true and DoInitialize controls A with B. If any of the
            // three is missing, the result is false.
            return !string.IsNullOrEmpty(Scan.Value) && _PalletizationService.IsDoubleScanManaged && !string.IsNullOrEmpty(_Scan2);
        }

        protected virtual async Task OpenDoubleScan()
        {
            await NavigateToDoubleScan();
        }

        /// <summary>
        /// When double scan is managed, IsScanCompleted opens the double-scan page and returns
        /// false. The control then happens in DoInitialize once that page navigates back.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToControlScan(obj);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.Error, ex.Message, Translations.Common.OK);
                SetFocusEntry((Entry)obj);
            }
        }


        /// <summary>
        /// Returns true only when no second scan is needed. Otherwise it navigates to the
        /// double-scan page first and returns false.
        /// </summary>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            bool isScanCompleted = false;
            if(_PalletizationService.IsDoubleScanManaged)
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
        /// Combines both halves through DoubleScanService.GetScanConcatenated, then lets the
        /// service turn the result into a subpacking key. On failure it shows the error and returns
        /// an empty string, which TryToControlScan treats as nothing to add.
        /// </summary>
        protected virtual async Task<string> GetScanValue(string scan, string scan2)
        {
            string scanValue = DoubleScanService.GetScanConcatenated(scan, scan2);
           
            try
            {
                await Task.Run(() =>
                {
                    scanValue = _PalletizationService.GetKeyFromDoubleScan(scanValue); ;
                });
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Translations.Common.Error, ex.Message, Translations.Common.OK);
                scanValue = string.Empty;
            }
         
           return scanValue;
        }

        protected virtual async Task ReloadPalletization(bool forceRefreshTransaction = false)
        {
            // A forced reload, or per-line control, fetches the transaction again and re-applies
            // all transaction-driven properties, table included. With global control and no force,
            // only the local lines are redrawn.
            if(forceRefreshTransaction ||  !_PalletizationService.IsControlGlobal())
            {
                await LoadPalletizationTransaction();

                await Task.Run(() =>
                {
                    SetPropertiesFromStockPalletizationTransaction();
                });
            }
            else
            {
                await RefreshLines();
            }
        }

        /// <summary>
        /// Asks the service to reload its transaction on a background task. Callers then rebuild
        /// the page from it.
        /// </summary>
        protected virtual async Task LoadPalletizationTransaction()
        {
            await Task.Run(() =>
            {
                _PalletizationService.LoadPalletizationTransaction();
            });
        }
        #endregion
    }
}
