/*
 * Page model that lists the expected stock lines of a reception and narrows them with barcode
 * scans. A reception service arrives through navigation parameters in DoInitialize, together with
 * either a line chosen on a previous page or a first scan. Scans are kept in a stack of at most
 * five entries. The stack, the chosen line and the service are shared state: every change to the
 * stack rebuilds the Criteria header, and every reload asks the service for lines filtered by all
 * of them. When the service reports a single remaining stock line, the model moves to its detail
 * page without waiting for the user to pick it.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Syncfusion.SfDataGrid.XForms;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stockrf.webservices;
using Translations = com.jallarel.dotnet.stocksrf.translations;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class ReceptionExpectedStocksPageViewModel : ViewModelBase
    {

        #region local properties

        /// <summary>
        /// Never created here; it is only assigned from navigation parameters in DoInitialize, so
        /// every method that dereferences it depends on that call having run first.
        /// </summary>
        protected IReceptionExpectedService _ReceptionExpectedService;
        protected IItemService _ItemService;

        /// <summary>
        /// Cap on remembered scans. When the stack is full, AddNewScan pops the newest entry, not
        /// the oldest: with A,B,C,D,E stored, adding F leaves A,B,C,D,F.
        /// </summary>
        protected const int NB_MAX_SCAN = 5;

        /// <summary>
        /// The top of the stack is the newest scan. ReversedScans turns it into oldest-first order
        /// for the service and for the header text.
        /// </summary>
        protected Stack<String> Scans { get; set; }
        /// <summary>
        /// The line chosen on a previous page. It is null when the page was opened by a scan,
        /// because the scan parameter resets it.
        /// </summary>
        protected ReceptionExpectedLine ReceptionExpectedLine { get; set; }

        #endregion

        #region commands

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand DetailCommand { get; private set; }
        public virtual ICommand ProcessLinesCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        #endregion

        #region Validations

        protected ValidatableObject<string> _Scan;
        public ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set => SetProperty(ref _Scan, value);
        }

        /// <summary>
        /// Replaced as a whole from the service's transaction in RefreshLines, never edited item by
        /// item.
        /// </summary>
        protected List<ElementTransactionRF> _Lines;
        protected ElementTransactionRF _SelectedLine;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
        /// <summary>
        /// Header text made of the reception code, the selected line and the scans, rebuilt by
        /// SetCriteria.
        /// </summary>
        protected String _Criteria;

        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set => SetProperty(ref _ColumnConfig, value);
        }

        public ElementTransactionRF SelectedLine
        {
            get { return _SelectedLine; }
            set => SetProperty(ref _SelectedLine, value);
        }

        public List<ElementTransactionRF> Lines
        {
            get { return _Lines; }
            set => SetProperty(ref _Lines, value);
        }

        public Columns Columns
        {
            get { return _Columns; }
            set => SetProperty(ref _Columns, value);
        }

        public String Criteria
        {
            get { return _Criteria; }
            set => SetProperty(ref _Criteria, value);
        }

        #endregion

        #region constructors

        public ReceptionExpectedStocksPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {

            Scan = new ValidatableObject<String>(true);

            IValidationRule<String> scanRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(scanRule);

            _Columns = new Columns();
            _ItemService = ItemServiceFactory.New();

            Scans = new Stack<string>();

            // ObservesCanExecute re-evaluates these four commands whenever the base CanNavigate
            // property raises a change notification.
            ValidateCommand = new DelegateCommand(DoValidateCommand)
                .ObservesCanExecute(() => CanNavigate);

            DetailCommand = new DelegateCommand(DoDetailCommand)
                .ObservesCanExecute(() => CanNavigate);

            ProcessLinesCommand = new DelegateCommand(DoProcessLinesCommand)
                .ObservesCanExecute(() => CanNavigate);

            EndCommand = new DelegateCommand(DoEndCommand)
                .ObservesCanExecute(() => CanNavigate);

            // These take the Entry control as the command parameter, unlike the navigation-gated
            // commands above.
            ScanEntryFocusedCommand = new DelegateCommand<Object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<Object>(DoScanEntryCompletedCommand);

        }

        #endregion

        #region ui input commands

        /// <summary>
        /// Throws InvalidCastException if the bound parameter is not a Xamarin.Forms Entry.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(Object obj)
        {
            ((Xamarin.Forms.Entry)obj).Focus();
        }

        protected virtual void DoScanEntryCompletedCommand(Object obj)
        {
            // Pressing completion on an empty entry does nothing, so no validation or reload runs.
            if (!String.IsNullOrEmpty(Scan.Value))
            {
                DoValidateCommand();
            }
        }

        /// <summary>
        /// These handlers are async void so they match the Action signature DelegateCommand needs;
        /// the work goes through the base ExecuteTask wrapper.
        /// </summary>
        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToFilterReceptionExpectedStockLines);
        }

        protected virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToNavigateToSelectedLineStockDetails);
        }

        protected virtual async void DoProcessLinesCommand()
        {
            await ExecuteTask(TryToProcessReceptionExpectedStockLine);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        #endregion

        #region page navigation

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            // On return from the detail page, lines are first reloaded with the current scans and
            // line. DoInitialize then applies any parameters passed back.
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                await ExecuteTask(LoadReceptionLineStocks);
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }

        }

        /// <summary>
        /// Parameters are read in a fixed order: service, then selected line, then scan. If both a
        /// line and a scan are present, the scan wins, because its block clears the scans and nulls
        /// the line after the line was set.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {

            try
            {

                // receptionExpectedService object
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedServiceKey))
                        _ReceptionExpectedService = parameters.GetValue<IReceptionExpectedService>(ReceptionExpectedService.ReceptionExpectedServiceKey);

                    // set parameters
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedSelectedLineKey))
                    {
                        // clear the scans, directly select a line by a scan
                        ClearScans();

                        // go back to fill lines of the current object ReceptionExpectedService
                        ReceptionExpectedLine = parameters
                            .GetValue<ReceptionExpectedLine>(ReceptionExpectedService.ReceptionExpectedSelectedLineKey);
                    }
                    // For example, a scan "X" in the parameters leaves Scans = [X] and
                    // ReceptionExpectedLine = null, so the next reload filters by the scan alone.
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedScanKey))
                    {
                        // clear the scans, the new will start a new list
                        ClearScans();
                        ReceptionExpectedLine = null;
                        AddNewScan(
                            parameters.GetValue<String>(ReceptionExpectedService.ReceptionExpectedScanKey));
                    }

                    // set the page'properties
                    SetPropertiesFromTransaction();

                });

            }
            catch (Exception ex)
            {
                // Failures are both logged and shown to the user under the navigation error title.
                LogException(Translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(
                    Translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    ex.Message,
                    Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

        }

        protected virtual async Task NavigateBack()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            // The flag tells the previous page it is being returned to from this one.
            navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedStockLineReturnKey, true);
            await NavigationService.GoBackAsync(navigationParameters);
        }

        protected virtual async Task NavigateToReceptionExpectedStockLineDetail(ReceptionExpectedStockLine receptionExpectedStockLine)
        {

            // A null line makes this a no-op: nothing is loaded and no navigation happens.
            if (receptionExpectedStockLine != null)
            {

                // load details of the line (scan)
                await LoadReceptionExpectedStockLineDetails(receptionExpectedStockLine);

                // prepare parameters for the next page
                NavigationParameters navigationParameters = new NavigationParameters();
                // The same service instance is handed on, so the detail page works on the same
                // transaction as this page.
                navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService);
                navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedStockLineSelectedKey, receptionExpectedStockLine);

                await NavigationService.NavigateAsync(
                    NavigationUris.ReceptionExpectedStockDetailPage,
                    navigationParameters);

            }

        }

        #endregion

        #region load data

        protected virtual async Task LoadReceptionExpectedStockLineDetails(ReceptionExpectedStockLine receptionExpectedStockLine)
        {
            await Task.Run(() =>
            {
                // Both calls run on a worker thread before navigating; their return values are not
                // used here.
                _ItemService.GetDetailArticle(receptionExpectedStockLine.Item, true);
                StockStatusFactory.AllStatus();
            });
        }

        #endregion

        #region user interface

        protected virtual async Task RouteNavigation()
        {
            // route when only line to process
            if (_ReceptionExpectedService.IsUniqueStockLine)
            {
                // get line only, navigate to process
                ReceptionExpectedStockLine receptionExpectedStockLine =
                        await GetDefaultReceptionExpectedStockLine();
                await NavigateToReceptionExpectedStockLineDetail(receptionExpectedStockLine);
                // Removing the scan that led to the single line puts the header and the stack back
                // to their earlier filter. Since Scans changes, the next reload on return uses one
                // scan fewer.
                ClearLastScan();
            }
        }

        protected virtual void SetPropertiesFromTransaction()
        {
            ColumnConfig = _ReceptionExpectedService.ReceptionExpectedStocksTransaction.ColumnConfig;
            // Columns are rebuilt from the transaction's column configuration every time, before
            // the lines are bound.
            Columns = ColumnConfig.SetColumns();
            SetCriteria();
            RefreshLines();
        }

        protected virtual void SetCriteria()
        {
            Criteria = String.Format("{0} {1}",
                _ReceptionExpectedService?.ReceptionExpected?.Code, ReceptionExpectedLine?.Line);

            if (Scans != null && Scans.Any())
            {
                Criteria = Criteria + " " + ReversedScansLib();
            }
        }

        protected virtual async Task<ReceptionExpectedStockLine> GetDefaultReceptionExpectedStockLine()
        {
            ReceptionExpectedStockLine receptionExpectedStockLine = null;
            await Task.Run(() =>
            {
                // A null transaction or null line list short-circuits the whole chain to null. An
                // empty list makes First throw InvalidOperationException.
                receptionExpectedStockLine = _ReceptionExpectedService.ReceptionExpectedStocksTransaction?.LinesTransaction?
                    .First().ReceptionExpectedStockLine;
            });
            return receptionExpectedStockLine;
        }

        /// <summary>
        ///     Apply filter to stock line according to the list of good from expected line
        ///     When only one left, try to navigate to this line
        /// </summary>
        protected virtual async Task TryToFilterReceptionExpectedStockLines()
        {

            try
            {

                // An invalid scan adds nothing and triggers no reload, but the finally block still
                // clears the entry.
                if (IsScanValid())
                {

                    // The scan must be pushed before the reload, because LoadReceptionLineStocks
                    // reads Scans to build the filter.
                    AddNewScan(Scan.Value);

                    // DoRefreshList catches its own exceptions, so RouteNavigation still runs
                    // after a failed reload.
                    await DoRefreshList();
                    await RouteNavigation();

                }

            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(
                    Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    ex.Message,
                    Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            finally
            {
                // The entry is cleared on every path, so the scanner starts the next read empty.
                Scan.Value = String.Empty;
            }

        }

        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }

        protected virtual bool IsSelectedLine()
        {
            return SelectedLine != null;
        }

        protected virtual async Task TryToNavigateToSelectedLineStockDetails()
        {

            try
            {

                if (IsSelectedLine())
                {
                    await NavigateToReceptionExpectedStockLineDetail(GetSelectedReceptionExpectedStockLine());
                }
                else
                {
                    // Without a selected row, the user gets a "no line selected" alert instead of
                    // navigation.
                    await PageDialogService.DisplayAlertAsync(
                        Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                        Translations.message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage),
                        Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }

            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(
                    Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    ex.Message,
                    Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            finally
            {
                Scan.Value = String.Empty;
            }

        }

        protected virtual ReceptionExpectedStockLine GetSelectedReceptionExpectedStockLine()
        {
            // Callers must check IsSelectedLine first; a null SelectedLine throws
            // NullReferenceException here.
            return SelectedLine.ReceptionExpectedStockLine;
        }
        #endregion

        #region local list usage

        /// <summary>
        ///     Clear Recall History
        /// </summary>
        protected virtual void ClearScans()
        {
            Scans.Clear();
            // The header is refreshed immediately, so it never shows scans that were cleared.
            SetCriteria();
        }

        /// <summary>
        ///     Add the searched scan
        /// </summary>
        /// <param name="scan"></param>
        protected virtual void AddNewScan(String scan)
        {
            if (!String.IsNullOrEmpty(scan))
            {
                // Count uses the LINQ extension, which resolves to the stack's own count; it is
                // not an enumeration.
                if (Scans.Count() >= NB_MAX_SCAN)
                {
                    Scans.Pop();
                }
                Scans.Push(scan);
                SetCriteria();
            }
        }

        /// <summary>
        ///     Clear the last recall, fail to filter list because no match found
        /// </summary>
        protected virtual void ClearLastScan()
        {
            // An empty stack makes this a no-op, so calling it twice after one scan is harmless.
            if (Scans.Any())
            {
                Scans.Pop();
                SetCriteria();
            }
        }

        protected virtual void RefreshLines()
        {
            // Whatever list the service's transaction holds is bound directly as Lines.
            Lines = _ReceptionExpectedService.ReceptionExpectedStocksTransaction.LinesTransaction;
        }

        protected virtual bool IsLastScanIncorrect()
        {
            return _ReceptionExpectedService.ReceptionExpectedStocksTransaction.IsLastScanIncorrect;
        }

        /// <summary>
        /// After the service loads, if it flags the last scan as matching nothing, that scan is
        /// dropped and an alert is shown. Lines are still refreshed with the service's current
        /// result.
        /// </summary>
        protected virtual async Task DoRefreshList()
        {
            try
            {
                await LoadReceptionLineStocks();

                if (IsLastScanIncorrect())
                {
                    ClearLastScan();
                    await PageDialogService.DisplayAlertAsync(
                        Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                        Translations.Common.ResourceManager.GetString("NoMatchesFound", Config.SelectedLanguage),
                        Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
                RefreshLines();
            }
            catch (Exception ex)
            {
                // On an exception, the newest scan is dropped and Lines are not refreshed, so the
                // grid keeps its previous content.
                ClearLastScan();
                LogException(Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(
                    Translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    ex.Message,
                    Translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LoadReceptionLineStocks()
        {
            await Task.Run(() =>
            {
                // The service receives the reception, the selected line (possibly null) and the
                // scans oldest first. Its transaction holds the result read by RefreshLines and
                // IsLastScanIncorrect.
                _ReceptionExpectedService.LoadReceptionExpectedStockLinesTransaction(
                    _ReceptionExpectedService.ReceptionExpected,
                    ReceptionExpectedLine,
                     ReversedScans()
                );
            });

        }

        protected virtual IEnumerable<string> ReversedScans()
        {
            // ToArray on a Stack yields newest first, so reversing gives push order: pushing A
            // then B returns A,B.
            return Scans.ToArray().Reverse();
        }

        protected virtual String ReversedScansLib()
        {
            return String.Join(" ", ReversedScans());
        }

        /// <summary>
        /// True when the current filter comes from at least one scan.
        /// </summary>
        protected virtual bool IsOriginScan()
        {
            return Scans != null && Scans.Any();
        }

        /// <summary>
        /// True when the current filter includes a line chosen on a previous page.
        /// </summary>
        protected virtual bool IsOriginLineSelection()
        {
            return ReceptionExpectedLine != null;
        }
        #endregion

        #region functionnal controls
        protected virtual async Task TryToProcessReceptionExpectedStockLine()
        {

        }

        protected virtual async Task<ReceptionExpectedStockLine> ProcessLines()
        {
            ReceptionExpectedStockLine receptionExpectedStockLineNotProcessed = null;
            await Task.Run(() =>
            {
                // Runs the service's processing on a worker thread over every displayed stock line
                // and returns whatever line the service gives back.
                receptionExpectedStockLineNotProcessed = _ReceptionExpectedService.ProcessReceptionExpectedStockLines(GetReceptionExpectedStockLines());
            });
            return receptionExpectedStockLineNotProcessed;
        }

        protected virtual IEnumerable<ReceptionExpectedStockLine> GetReceptionExpectedStockLines()
        {
            // The projection is lazy: it is only evaluated when the service enumerates it, so it
            // reads Lines as they are at that moment. A null Lines throws ArgumentNullException
            // immediately.
            return Lines.Select(
                (elementTransactionRF) => { return elementTransactionRF.ReceptionExpectedStockLine; }
                );
        }
        #endregion

    }

}
