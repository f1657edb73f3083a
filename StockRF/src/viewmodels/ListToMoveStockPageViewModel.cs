/*
 * Shows the stock consultation lines for the article of one list-to-move line, and turns a scan
 * into a move to the location change page. InitializeAsync takes the list-to-move service, the
 * line and the stock consultation service from the navigation parameters. It then fills the
 * columns and lines from the consultation transaction and selects the first line. Completing the
 * scan entry or running the validate command checks the scan against the line, loads a new
 * location change transaction from it and navigates on. The end command goes back instead,
 * carrying the list-to-move transaction. Service failures are reported through ErrorMessage and
 * alert dialogs.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System;

using NLog;

using Prism.Navigation;
using Prism.Commands;
using Prism.Services;

using Syncfusion.SfDataGrid.XForms;

using Xamarin.Forms;

using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.translations;
using System.Threading.Tasks;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class ListToMoveStockPageViewModel : ViewModelBase
    {
        #region -- Public properties --
        public ValidatableObject<string> Scan { get => _Scan; set => SetProperty(ref _Scan, value); }
        public Item Item { get => _Item; set => SetProperty(ref _Item, value); }
        public ListToMoveLine ListToMoveLine { get => _ListToMoveLine; set => SetProperty(ref _ListToMoveLine, value); }
        public ColumnConfig ColumnConfig { get => _ColumnConfig; set => SetProperty(ref _ColumnConfig, value); }
        public ElementTransactionRF SelectedLine { get => _SelectedLine; set => SetProperty(ref _SelectedLine, value); }
        public List<ElementTransactionRF> Lines { get => _Lines; set => SetProperty(ref _Lines, value); }
        public Columns Columns { get => _Columns; set => SetProperty(ref _Columns, value); }
        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }



        #endregion

        #region -- Protected properties --
        protected IListToMoveService _ListToMoveService;
        protected IStockConsultationService _StockConsultationService;
        protected ValidatableObject<string> _Scan;
        protected string _Scan2;
        protected Item _Item;
        protected ListToMoveLine _ListToMoveLine;
        protected List<ElementTransactionRF> _Lines;
        protected int _SelectedLineIndex;
        protected ElementTransactionRF _SelectedLine;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
        #endregion

        #region -- Constructors --
        public ListToMoveStockPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // Scan carries one rule, not null or empty, so Scan.Validate fails on a blank scan
            // before any service is called.
            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> scanRule = new IsNotNullOrEmptyRule<string> { };
            Scan.Validations.Add(scanRule);

            _Columns = new Columns { };

            // Both navigation commands are enabled only while CanNavigate is true, and Prism
            // re-evaluates them when that property raises a change notification.
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand(DoScanEntryCompletedCommand);
        }
        #endregion

        #region -- Command Functions --
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            // The command parameter must be the Entry control itself; any other object makes this
            // cast throw.
            var scanAreaEntry = (Entry)obj;
            scanAreaEntry.Focus();
        }

        protected virtual async void DoScanEntryCompletedCommand()
        {
            // A blank scan is ignored here, whereas the validate command always runs the check and
            // so shows the incorrect scan alert for a blank value.
            if (!String.IsNullOrEmpty(Scan.Value))
            {
                await ExecuteTask(TryToReturnItemStockLine);
            }
        }



        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToReturnItemStockLine);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBackWithParameters);
        }
        #endregion

        #region -- Prism/Xamarin overrides --
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // The lookups run inside Task.Run, so any exception they throw is rethrown by the
                // await and reaches the catch below.
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(ListToMoveService.ListToMoveServiceKey))
                    {
                        _ListToMoveService = parameters.GetValue<IListToMoveService>(ListToMoveService.ListToMoveServiceKey);
                    }

                    if (parameters.ContainsKey(ListToMoveService.ListToMoveLineKey))
                    {
                        ListToMoveLine = parameters.GetValue<ListToMoveLine>(ListToMoveService.ListToMoveLineKey);
                        // The article shown on the page is taken from the incoming list line, and
                        // it is the same article later used to filter the location change lines.
                        Item = ListToMoveLine.Article;
                    }

                    if (parameters.ContainsKey(StockConsultationService.StockConsultationServiceKey))
                    {
                        _StockConsultationService = parameters.GetValue<IStockConsultationService>(StockConsultationService.StockConsultationServiceKey);
                    }

                    // This needs the stock consultation service to be among the parameters.
                    // Without it, the access to its transaction throws and the catch shows a
                    // navigation error alert.
                    SetPropertiesFromTransaction();
                });
            }
            catch (Exception exception)
            {
                LogException(Common.NavigationError, exception);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        #endregion

        #region -- Protected Method --
        protected virtual async Task NavigateToLocationChangeWithParameters(ILocationChangeService locationChangeService)
        {
            // The location change page receives the new location change service plus the current
            // list-to-move service and line, so it can carry on with the same list.
            NavigationParameters navigationParameters = new NavigationParameters()
            {
                { LocationChangeService.LocationChangeServiceKey, locationChangeService },
                { ListToMoveService.ListToMoveServiceKey, _ListToMoveService },
                { ListToMoveService.ListToMoveLineKey, _ListToMoveLine}
            };

            await NavigationService.NavigateAsync(NavigationUris.GoBack1Page + NavigationUris.LocationChangePage, navigationParameters);
        }

        protected virtual async Task NavigateBackWithParameters()
        {
            // The previous page gets the list-to-move transaction back, with true under the stock
            // consultation return key to mark where it is returning from.
            NavigationParameters navigationParameters = new NavigationParameters()
            {
                { ListToMoveService.ListToMoveTransactionKey, _ListToMoveService.ListToMoveTransaction },
                { ListToMoveService.StockConsultationReturnKey, true }
            };
            await NavigationService.GoBackAsync(navigationParameters);
        }

        protected virtual void SetPropertiesFromTransaction()
        {
            ColumnConfig = _StockConsultationService.StockConsultationTransaction.ColumnConfig;
            Columns = ColumnConfig.SetColumns();
            Lines = _StockConsultationService.StockConsultationTransaction.LinesTransaction;
            SetLineByDefault();
        }

        protected virtual void SetLineByDefault()
        {
            // An empty list leaves SelectedLine as it was; a null Lines list would throw here.
            if (Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }

        protected virtual async Task TryToReturnItemStockLine()
        {
            try
            {
                // The scan is checked against the list line first, and a location change
                // transaction is loaded only when that check succeeds.
                if (await IsScanValid())
                {
                    // A fresh location change service is created for each attempt, so a failed
                    // load leaves nothing behind for the next scan.
                    ILocationChangeService locationChangeService = LocationChangeServiceFactory.New();
                    if (await LoadLocationChangeTransaction(locationChangeService))
                    {
                        await NavigateToLocationChangeWithParameters(locationChangeService);
                    }
                    else
                    {
                        await PageDialogService.DisplayAlertAsync("Erreur en chargement du Changement de stock", ErrorMessage, Common.OK);
                    }
                }
                else
                {
                    // ErrorMessage is only refreshed when the service check throws. When
                    // Scan.Validate fails on a blank scan, the alert shows whatever ErrorMessage
                    // already held.
                    await PageDialogService.DisplayAlertAsync(message.IncorrectScan, ErrorMessage, Common.OK);
                }
            }
            catch (Exception exception)
            {
                // Exceptions not caught by the two helper methods, such as a failing dialog or
                // navigation, end up here as a generic error alert.
                await PageDialogService.DisplayAlertAsync(Common.Error, exception.Message, Common.OK);
            }
        }

        protected virtual async Task<bool> IsScanValid()
        {
            bool isScanDestinationControled = false;

            // Only when the not-empty rule passes does the line check run; otherwise the result
            // stays false.
            if (Scan.Validate())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // The returned line is discarded; only whether this call throws decides
                        // the result. For example, a scan the service rejects sets ErrorMessage to
                        // its message and makes the method return false.
                        _ListToMoveService.GetListToMoveLineFromControlScan(Scan.Value, ListToMoveLine);
                        isScanDestinationControled = true;
                    }
                    catch (Exception exception)
                    {
                        ErrorMessage = exception.Message;
                        isScanDestinationControled = false;
                    }
                });
            }

            return isScanDestinationControled;
        }

        protected virtual async Task<bool> LoadLocationChangeTransaction(ILocationChangeService locationChangeService)
        {
            bool isLocationChangeTransactionLoaded = false;

            await Task.Run(() =>
            {
                try
                {
                    locationChangeService.LoadTransaction(Scan.Value, _Scan2);
                    // Lines for any other article are dropped, so the location change page works
                    // only on the article of this list line.
                    locationChangeService.ExcludeTransactionLinesWithOtherArticle(ListToMoveLine.Article);
                    isLocationChangeTransactionLoaded = true;
                }
                catch (Exception exception)
                {
                    ErrorMessage = exception.Message;
                    isLocationChangeTransactionLoaded = false;
                }
            });

            return isLocationChangeTransactionLoaded;
        }

        protected virtual void SetScanValue()
        {
            // Copies the selected line's stock code into the scan. A null LigneStock gives a null
            // value, which then fails the scan rule.
            Scan.Value = _SelectedLine.LigneStock?.CodePalette;
        }
        #endregion
    }
}
