/*
 * Drives the page that receives an expected reception. It shows the reception's lines in a grid
 * configured from the service's transaction parameters. It then takes a scan or a selected line,
 * loads the matching stock lines through IReceptionExpectedService, and routes either to a single
 * stock-line detail page or to a stock-line list. The reception service starts from a factory, is
 * replaced by the instance carried in navigation parameters whenever one arrives, and is handed on
 * with every outgoing navigation. Commands run the Try methods through the base ExecuteTask
 * helpers; each Try method catches its own exceptions, mostly showing them in an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class ReceptionExpectedPageViewModel : ViewModelBase
    {
        #region -- Private properties --

        /// <summary>
        /// Source of the reception, its transaction parameters and the stock lines loaded for a
        /// line or a scan. DoInitialize replaces it with the instance found under
        /// ReceptionExpectedServiceKey.
        /// </summary>
        protected IReceptionExpectedService _ReceptionExpectedService;
        protected IDoubleScanService _DoubleScanService;
        protected IItemService _ItemService;

        /// <summary>
        /// Bound to the scan entry; its Value is the scan that TryToValidateScan sends to the
        /// service.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        protected string _Scan2;

        protected string _Label1;
        protected string _Label2;
        protected string _TextValue1;
        protected string _TextValue2;

        protected ReceptionExpected _ReceptionExpected;
        protected ReceptionExpectedStockLine _ReceptionExpectedStockLine;

        /// <summary>
        /// Set by DoInitialize when the incoming parameters hold
        /// ReceptionExpectedStockLineReturnKey, and reset to false at the start of every
        /// initialize.
        /// </summary>
        protected bool _IsNavigateBackFromStockSelection;

        /// <summary>
        /// Grid rows, rebuilt from the service's LinesTransaction each time
        /// SetPropertiesFromReceptionTransaction runs.
        /// </summary>
        protected ObservableCollection<ElementTransactionRF> _Lines;
        protected ElementTransactionRF _SelectedLine;

        /// <summary>
        /// Grid layout: ColumnConfig comes from the transaction parameters and Columns is produced
        /// from it by SetColumns.
        /// </summary>
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
        #endregion

        #region -- Public properties --

        public ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        public string Label1
        {
            get => _Label1;
            set => SetProperty(ref _Label1, value);
        }
        public string Label2
        {
            get => _Label2;
            set => SetProperty(ref _Label2, value);
        }
        public string TextValue1
        {
            get => _TextValue1;
            set => SetProperty(ref _TextValue1, value);
        }
        public string TextValue2
        {
            get => _TextValue2;
            set => SetProperty(ref _TextValue2, value);
        }


        public ColumnConfig ColumnConfig
        {
            get => _ColumnConfig;
            set => SetProperty(ref _ColumnConfig, value);
        }
        public ElementTransactionRF SelectedLine
        {
            get => _SelectedLine;
            set => SetProperty(ref _SelectedLine, value);
        }
        public ObservableCollection<ElementTransactionRF> Lines
        {
            get => _Lines;
            set => SetProperty(ref _Lines, value);
        }

        public Columns Columns
        {
            get => _Columns;
            set => SetProperty(ref _Columns, value);
        }
   
        public ReceptionExpected ReceptionExpected
        {
            get => _ReceptionExpected;
            set => SetProperty(ref _ReceptionExpected, value);
        }

        public ReceptionExpectedLine ReceptionExpectedLine
        {
            // Falls back from the selected row to the first row, so a line is available once Lines
            // is filled. If Lines is null the result is null; if Lines is empty, First throws
            // InvalidOperationException.
            get => SelectedLine?.ReceptionExpectedLine ?? Lines?.First()?.ReceptionExpectedLine ?? null;
        }

        #endregion
        #region --- Command ---
        /// <summary>
        /// Every command except the two scan-entry commands is enabled only while CanNavigate is
        /// true.
        /// </summary>
        public virtual ICommand OkCommand { get; protected set; }
        public virtual ICommand DetailCommand { get; protected set; }
        public virtual ICommand NewDetailCommand { get; protected set; }
        public virtual ICommand ConcludeCommand { get; protected set; }
        public virtual ICommand EndCommand { get; protected set; }
        public virtual ICommand ScanEntryFocusedCommand { get; protected set; }
        public virtual ICommand ScanEntryCompletedCommand { get; protected set; }
        #endregion

        #region -- Constructor --
        public ReceptionExpectedPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _Columns = new Columns();


            _ReceptionExpectedService = ReceptionExpectedServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();
            _ItemService = ItemServiceFactory.New();

            // Starts valid, so no error is shown before the first scan. With autoValidation the
            // not-empty rule runs on each change of the value, and when Validate is called.
            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> isNotNullOrEmptyRule = new IsNotNullOrEmptyRule<string>();

            Scan.Validations.Add(isNotNullOrEmptyRule);

            // ObservesCanExecute makes Prism re-query CanExecute whenever CanNavigate raises
            // PropertyChanged, so these five buttons follow it together.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            DetailCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);
            NewDetailCommand = new DelegateCommand(DoNewDetailCommand).ObservesCanExecute(() => CanNavigate);
            ConcludeCommand = new DelegateCommand(DoConcludeCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            // The scan-entry commands are not gated on CanNavigate and receive the Entry control
            // as their parameter.
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);

            // Clears the scan value and the secondary scan text before the page is shown.
            ResetScan();
        }
        #endregion

        #region --- Overrides ---
        /// <summary>
        /// The parameter must be a Xamarin.Forms Entry, otherwise the cast throws. Focusing also
        /// selects the first row, so the grid has a selection as soon as the user scans.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            ((Xamarin.Forms.Entry)obj).Focus();
            SelectLineByDefault();
        }
        /// <summary>
        /// Passes the Entry on, so that TryToValidateScan can put focus back on it after a failure.
        /// </summary>
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }
        /// <summary>
        /// Uses the same path as the scan entry, but with no Entry to refocus.
        /// </summary>
        public virtual async void DoOkCommand()
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, null);
        }
        public virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToLoadStocksAndRouteNavigation);
        }

        public virtual async void DoNewDetailCommand()
        {
            await ExecuteTask(TryToCreateNewStockLine);
        }
        public virtual async void DoConcludeCommand()
        {
            await ExecuteTask(TryToConcludeReceptionExpectedAndNavigateBack);
        }
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToNavigateBack);
        }
        /// <summary>
        /// Initial navigation: reads the service and the return marker from the parameters.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }
        /// <summary>
        /// Only a back navigation reloads. The reception is first refetched by code so changes made
        /// on the stock pages show up, then DoInitialize rebuilds labels, columns and lines from
        /// the service.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                await ExecuteTask(ReloadReceptionExpectedLines);
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
        }

        /// <summary>
        /// The body runs on a thread-pool thread through Task.Run. Any exception thrown inside is
        /// rethrown at the await, logged, and shown as a navigation error alert. When no service
        /// key is present, the current service and display are kept unchanged.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    ResetNavigationVariables();

                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedServiceKey))
                    {
                        _ReceptionExpectedService = parameters.GetValue<IReceptionExpectedService>(ReceptionExpectedService.ReceptionExpectedServiceKey);
                        SetPropertiesFromReceptionTransaction();
                    }

                    // Returning from stock selection keeps the scan text; any other arrival clears
                    // it.
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedStockLineReturnKey))
                    {
                        _IsNavigateBackFromStockSelection = true;
                    }
                    else
                    {
                        ResetScan();
                    }
                }
                );
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Skipped when the service, its reception or the reception code is null or empty.
        /// Otherwise the service reloads the transaction for that code in the background, and
        /// failures are reported like navigation errors.
        /// </summary>
        protected virtual async Task ReloadReceptionExpectedLines()
        {
            try
            {
                if (!string.IsNullOrEmpty(_ReceptionExpectedService?.ReceptionExpected?.Code))
                {
                    await Task.Run(() =>
                    {
                        _ReceptionExpectedService.LoadReceptionExpectedTransaction(_ReceptionExpectedService?.ReceptionExpected?.Code);
                    }
                    );
                }
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual void ResetNavigationVariables() => _IsNavigateBackFromStockSelection = false;

        /// <summary>
        /// Opens the stock-line list. The service is always passed. The selected line and the scan
        /// are added only when present: a line is passed when routing from the selected line, and a
        /// scan is passed when routing from a scan.
        /// </summary>
        protected virtual async Task NavigateToReceptionExpectedStockLines(ReceptionExpectedLine receptionExpectedSelectedLine, string scan)
        {
            var parameters = new NavigationParameters { { ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService } };

            if (receptionExpectedSelectedLine != null)
            {
                parameters.Add(ReceptionExpectedService.ReceptionExpectedSelectedLineKey, receptionExpectedSelectedLine);
            }

            if(!string.IsNullOrEmpty(scan))
            {
                parameters.Add(ReceptionExpectedService.ReceptionExpectedScanKey, scan);
            }

            await NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedStocksPage, parameters);
        }

        /// <summary>
        /// Opens the detail page for an existing stock line, passing the service with it.
        /// </summary>
        protected virtual async Task NavigateToReceptionExpectedStockLineDetail(ReceptionExpectedStockLine receptionExpectedStockLine)
        {
            var parameters = new NavigationParameters {
                { ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService },
                { ReceptionExpectedService.ReceptionExpectedStockLineSelectedKey, receptionExpectedStockLine }};

            await NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedStockDetailPage, parameters);
        }

        /// <summary>
        /// Same detail page as above, but ReceptionExpectedStockLineIsNewKey set to true marks the
        /// stock line as new.
        /// </summary>
        protected virtual async Task NavigateToReceptionExpectedStockLineDetailNew(ReceptionExpectedStockLine receptionExpectedStockLine)
        {
            var parameters = new NavigationParameters {
                { ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService },
                { ReceptionExpectedService.ReceptionExpectedStockLineSelectedKey, receptionExpectedStockLine },
                { ReceptionExpectedService.ReceptionExpectedStockLineIsNewKey, true }
            };

            await NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedStockDetailPage, parameters);
        }
        /// <summary>
        /// Hands the service back, so the previous page receives the state changed here.
        /// </summary>
        protected virtual async Task NavigateBack()
        {
            var parameters = new NavigationParameters { { ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService } };
            await NavigationService.GoBackAsync(parameters);
        }

        /// <summary>
        /// The service decides the route after stock lines were loaded. With a unique stock line it
        /// goes straight to that line's detail; with several it goes to the list. If neither flag
        /// is set, nothing happens.
        /// </summary>
        protected virtual async Task RouteNavigation(ReceptionExpectedLine receptionExpectedSelectedLine, string scan)
        {
            if (_ReceptionExpectedService.IsUniqueStockLine)
            {
                ReceptionExpectedStockLine receptionExpectedStockLine = await GetDefaultReceptionExpectedStockLine();
                await NavigateToReceptionExpectedStockLineDetail(receptionExpectedStockLine);
            }
            else if(_ReceptionExpectedService.IsMultipleStockLines)
            {
                await NavigateToReceptionExpectedStockLines(receptionExpectedSelectedLine, scan);
            }
        }
        /// <summary>
        /// Selects the first row, then runs the scan path with no Entry to refocus. A
        /// CodeRetourNonNullWebServiceException is logged and shown; any other exception is only
        /// logged.
        /// </summary>
        protected virtual async Task TryToRouteOnInitialize()
        {
            try
            {
                SelectLineByDefault();
                await TryToValidateScan(null);
            }
            catch(CodeRetourNonNullWebServiceException cre)
            {
                LogException(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), cre);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), cre.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
            }
        }
        protected virtual bool LineIsSelected() => _SelectedLine != null;
        protected virtual string GetTransactionMessage() => _ReceptionExpectedService.GetTransactionParametersMessage();
        /// <summary>
        /// Copies the labels, text values, reception and grid configuration from the service's
        /// transaction parameters. The processed-state column is bound to the first transaction
        /// line, using the path "ReceptionExpectedLine.IsProcessedLabel". LinesTransaction must
        /// hold at least one line, otherwise First throws.
        /// </summary>
        protected virtual void SetPropertiesFromReceptionTransaction()
        {
            Label1 = _ReceptionExpectedService.ReceptionExpectedParametersTransaction.Label1;
            Label2 = _ReceptionExpectedService.ReceptionExpectedParametersTransaction.Label2;
            TextValue1 = _ReceptionExpectedService.ReceptionExpectedParametersTransaction.TextValue1;
            TextValue2 = _ReceptionExpectedService.ReceptionExpectedParametersTransaction.TextValue2;

            ReceptionExpected = _ReceptionExpectedService.ReceptionExpected;

            ColumnConfig = _ReceptionExpectedService.ReceptionExpectedParametersTransaction.ColumnConfig;
            ColumnConfig.SetColumnParameter(_ReceptionExpectedService.ReceptionExpectedParametersTransaction.LinesTransaction.First(),
                                            ColumnConfig.ReceptionExpectedLineProcessed,
                                            nameof(ReceptionExpectedLine) + '.' + nameof(ReceptionExpectedLine.IsProcessedLabel));

            Columns = ColumnConfig.SetColumns();

            Lines = new ObservableCollection<ElementTransactionRF>(_ReceptionExpectedService.ReceptionExpectedParametersTransaction.LinesTransaction);
        }

        /// <summary>
        /// Leaves the selection unchanged when there are no lines.
        /// </summary>
        protected virtual void SelectLineByDefault()
        {
            if (Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }

        protected virtual bool IsSelectedLineValid()
        {
            return SelectedLine != null;
        }
        /// <summary>
        /// Reads AllocationDetaillee from the selected line's LigneBonPreparation, so it requires
        /// both the selected line and that object to be set.
        /// </summary>
        protected virtual bool IsSelectedLineDetailledAllocated()
        {
            return SelectedLine.LigneBonPreparation.AllocationDetaillee;
        }
        /// <summary>
        /// Valid only when the preparation line, its Article and a non-empty CodeArticle are all
        /// present.
        /// </summary>
        protected virtual bool IsSelectedLineItemValid()
        {
            return SelectedLine.LigneBonPreparation != null &&
                   SelectedLine.LigneBonPreparation.Article != null &&
                   !string.IsNullOrEmpty(SelectedLine.LigneBonPreparation.CodeArticle);
        }

        /// <summary>
        /// Runs the scan validation on a background task. Any exception is stored in ErrorMessage
        /// and turned into false, so callers only see a boolean.
        /// </summary>
        protected async virtual Task<bool> IsScanDestinationValid()
        {
            bool isScanDestinationControled = false;

            try
            {
                await Task.Run(() =>
                {
                    if (IsScanValid())
                    {
                        isScanDestinationControled = true;
                    }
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
        /// Runs the validation rules on Scan and returns the result; with the not-empty rule added
        /// in the constructor, an empty scan fails.
        /// </summary>
        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }
        /// <summary>
        /// Checks the selected line first, then its item, and shows a distinct alert for each
        /// failure. Only when both checks pass does the stock consultation service load.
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
                    await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("ItemNotDefined", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// The stock consultation service loads its transaction from the selected line's
        /// preparation line in the background.
        /// </summary>
        protected async virtual Task LoadStockConsultationTransaction(IStockConsultationService stockConsultationService)
        {
            await Task.Run(() =>
            {
                stockConsultationService.LoadTransactionFromDocument(SelectedLine.LigneBonPreparation);
            });
        }

        /// <summary>
        /// Clears the scan entry and the secondary scan text together.
        /// </summary>
        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }
        /// <summary>
        /// On success the scan is cleared after navigation has been started. On failure the scan is
        /// kept, an alert is shown and focus goes back to the Entry, if one was passed.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                await TryToLoadStocksAndRouteNavigation(Scan.Value);

                ResetScan();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));

                if (obj != null)
                {
                    SetFocusEntry((Entry)obj);
                }
            }
        }
        /// <summary>
        /// A scan counts as completed when it is not null or empty.
        /// </summary>
        protected virtual bool IsScanCompleted(string scan)
        {
            return !string.IsNullOrEmpty(scan);
        }

        /// <summary>
        /// Detail path: loads stocks for the selected row's reception line, then routes with that
        /// line and no scan. With no row selected it does nothing and shows no alert.
        /// </summary>
        protected virtual async Task TryToLoadStocksAndRouteNavigation()
        {
            try
            {
                if(IsSelectedLineValid())
                {
                    await LoadReceptionLineStocks(ReceptionExpectedLine);
                    await RouteNavigation(ReceptionExpectedLine, null);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Scan path: validates the bound Scan rather than the scan argument. It loads stocks for
        /// the whole reception filtered by the scan, then routes with no line, so the list page
        /// receives only the scan.
        /// </summary>
        protected virtual async Task TryToLoadStocksAndRouteNavigation(string scan)
        {
            try
            {
                if (IsScanValid())
                {
                    await LoadReceptionLineStocks(ReceptionExpected, scan);
                    await RouteNavigation(null, scan);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Builds a new stock line for the selected row and opens it on the detail page as new;
        /// without a selection an error alert says no line is selected.
        /// </summary>
        protected virtual async Task TryToCreateNewStockLine()
        {
            try
            {
                if(IsSelectedLineValid())
                {
                    ReceptionExpectedStockLine receptionExpectedStockLine = await GetNewReceptionExpectedStockLine();
                    await NavigateToReceptionExpectedStockLineDetailNew(receptionExpectedStockLine);
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.NoLineSelected, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Concluding comes first; if it throws, the alert is shown and the page does not navigate
        /// back.
        /// </summary>
        protected virtual async Task TryToConcludeReceptionExpectedAndNavigateBack()
        {
            try
            {
                await ConcludeReceptionExpected();
                await TryToNavigateBack();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Wraps NavigateBack so that navigation failures show an error alert.
        /// </summary>
        protected virtual async Task TryToNavigateBack()
        {
            try
            {
                await NavigateBack();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Loads the stock lines of one reception line into the service in the background;
        /// RouteNavigation then reads the service's IsUniqueStockLine and IsMultipleStockLines.
        /// </summary>
        protected virtual async Task LoadReceptionLineStocks(ReceptionExpectedLine receptionExpectedLine)
        {
            await Task.Run(() =>
            {
                _ReceptionExpectedService.LoadReceptionExpectedStockLinesTransaction(receptionExpectedLine);
            }
            );
        }

        /// <summary>
        /// Loads stock lines for the whole reception matching the scan, in the background.
        /// </summary>
        protected virtual async Task LoadReceptionLineStocks(ReceptionExpected receptionExpected, string scan)
        {
            await Task.Run(() =>
            {
                _ReceptionExpectedService.LoadReceptionExpectedStockLinesTransaction(receptionExpected, scan);
            }
            );
        }

        /// <summary>
        /// Takes the first line of the stocks transaction just loaded. On the same background task
        /// it calls the item service for that line's Item with true and calls
        /// StockStatusFactory.AllStatus, and then returns the line to RouteNavigation.
        /// </summary>
        protected virtual async Task<ReceptionExpectedStockLine> GetDefaultReceptionExpectedStockLine()
        {
            ReceptionExpectedStockLine receptionExpectedStockLine = null;

            await Task.Run(() =>
            {
                receptionExpectedStockLine = _ReceptionExpectedService.ReceptionExpectedStocksTransaction?.LinesTransaction?.First().ReceptionExpectedStockLine;
                _ItemService.GetDetailArticle(receptionExpectedStockLine.Item, true);
                StockStatusFactory.AllStatus();
            }
            );

            return receptionExpectedStockLine;
        }

        /// <summary>
        /// Creates the stock line through the factory from the selected reception line with 0. It
        /// then runs the same item and status calls as the default path before the detail page
        /// opens.
        /// </summary>
        protected virtual async Task<ReceptionExpectedStockLine> GetNewReceptionExpectedStockLine()
        {
            ReceptionExpectedStockLine receptionExpectedStockLine = null;

            await Task.Run(() =>
            {
                receptionExpectedStockLine = ReceptionExpectedStockLineFactory.New(SelectedLine?.ReceptionExpectedLine, 0);
 

                _ItemService.GetDetailArticle(receptionExpectedStockLine.Item, true);
                StockStatusFactory.AllStatus();
            }
            );

            return receptionExpectedStockLine;
        }

        /// <summary>
        /// Asks the service to conclude the displayed reception, in the background; exceptions
        /// reach the caller at the await.
        /// </summary>
        protected virtual async Task ConcludeReceptionExpected()
        {
            await Task.Run(() =>
            {
                _ReceptionExpectedService.ConcludeReceptionExpected(ReceptionExpected);
            }
            );
        }
        #endregion
    }
}
