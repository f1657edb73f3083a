/*
 * Shows the lines of a palletization preparation and lets the user either start scanning or end
 * the preparation. A palletization service instance arrives in the navigation parameters. The
 * transaction for the service's current document code is loaded on a background thread. Its
 * labels, text values, line counter, column layout and lines are then copied into bindable
 * properties for a data grid. OK hands the same service instance on to the scan page, while End
 * unlocks the document and navigates back.
 */
namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;
    using services;
    using services.interfaces;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Syncfusion.SfDataGrid.XForms;
    using models;
    using viewmodels.navigation;
    using translations;

    public class PalletizationPreparationLinesPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until DoInitialize finds the service key in the navigation parameters; every later
        /// method dereferences it and so depends on that step having run first.
        /// </summary>
        protected IPalletizationService _PalletizationService;
        protected ObservableCollection<ElementTransactionRF> _Lines;
        protected ElementTransactionRF _SelectedLine;

        protected string _Label1;
        protected string _Label2;
        protected string _TextValue1;
        protected string _TextValue2;
        protected bool _IsPalletizationMode;
        /// <summary>
        /// Display text rather than a number, built as palletized count, a slash, then the count to
        /// palletize; for example 3 and 10 give "3 / 10".
        /// </summary>
        protected string _NumberOfLines;

        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;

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

        public bool IsPalletizationMode
        {
            get => _IsPalletizationMode;
            set => SetProperty(ref _IsPalletizationMode, value);
        }

        public string NumberOfLines
        {
            get => _NumberOfLines;
            set => SetProperty(ref _NumberOfLines, value);
        }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }

        public PalletizationPreparationLinesPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = Menu.Palettization;

            _Columns = new Columns();
            _Lines = new ObservableCollection<ElementTransactionRF>();

            // Both commands observe the base class's CanNavigate, so their enabled state follows
            // it and is re-evaluated when it changes.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        /// <summary>
        /// Declared async void so it fits the Action that DelegateCommand wraps; the TryTo...
        /// method it runs catches its own exceptions and reports them as an alert.
        /// </summary>
        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToNavigateToPalletization);
        }
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToClosePalletization);
        }
        /// <summary>
        /// Runs the same initialization that OnNavigatedTo performs on New navigation, so the
        /// service may be picked up from the parameters twice; any error is logged and shown as an
        /// alert instead of being rethrown.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception exception)
            {
                LogException(Common.NavigationError, exception);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only a New navigation loads data; when the user comes back to this page, for
                // example from the scan page, the current properties are kept and nothing is
                // reloaded.
                if (parameters.GetNavigationMode().Equals(NavigationMode.New))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                    // Must follow DoInitialize because the load reads the document code from the
                    // service. The properties are then set again so they reflect the freshly
                    // loaded transaction rather than whatever it held before.
                    await LoadPalletizationPreparationTransaction();
                    SetPropertiesFromStockPalletizationTransaction();
                }
            }
            catch (Exception exception)
            {
                LogException(Common.NavigationError, exception);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                // Only the lookup of the service runs on the thread pool; the property updates
                // wait until after the await.
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(PalletizationService.PalletizationServiceKey))
                    {
                        _PalletizationService = parameters.GetValue<IPalletizationService>(PalletizationService.PalletizationServiceKey);
                    }
                });
                // Runs after the await, back on the calling thread, so the property setters here
                // fire change notifications there.
                if (parameters.ContainsKey(PalletizationService.PalletizationServiceKey))
                {
                    SetPropertiesFromStockPalletizationTransaction();
                }
            }
            catch (Exception exception)
            {
                // Errors are shown but not rethrown, so a caller such as OnNavigatedTo carries on
                // to its next step afterwards.
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        protected virtual async Task NavigateToPalletizationScan()
        {
            // Passes the same service instance forward, so the scan page works on the document and
            // transaction already loaded here.
            var navigationParameters = new NavigationParameters
            {
                { PalletizationService.PalletizationServiceKey, _PalletizationService }
            };

            await NavigationService.NavigateAsync(NavigationUris.PalletizationScanPage, navigationParameters);
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual void SetPropertiesFromStockPalletizationTransaction()
        {
            Label1 = _PalletizationService.PalletizationPreparationTransaction.Label1;
            Label2 = _PalletizationService.PalletizationPreparationTransaction.Label2;
            TextValue1 = _PalletizationService.PalletizationPreparationTransaction.TextValue1;
            TextValue2 = _PalletizationService.PalletizationPreparationTransaction.TextValue2;
            NumberOfLines = _PalletizationService.PalletizationPreparationTransaction.NumberOfLinesPalletized + " / " + _PalletizationService.PalletizationPreparationTransaction.NumberOfLinesToPalletize;
            ColumnConfig = _PalletizationService.PalletizationPreparationTransaction.ColumnConfig;
            // SetTableLines builds the grid columns from ColumnConfig, so it must run after
            // ColumnConfig is assigned. The default selection must run after Lines has been
            // replaced.
            SetTableLines();
            SetSelectedLineByDefault();
        }

        protected virtual void SetSelectedLineByDefault()
        {
            // Picks the first line; when the transaction has no lines the selection becomes null.
            SelectedLine = Lines.FirstOrDefault();
        }

        protected virtual async Task ValidatePalletization()
        {
            await Task.Run(() =>
            {
                _PalletizationService.ValidatePalletization();
            });
        }

        protected virtual async Task LoadPalletizationPreparationTransaction()
        {
            await Task.Run(() =>
            {
                // Loads by the code of the service's current Document; afterwards
                // SetPropertiesFromStockPalletizationTransaction reads the result from
                // PalletizationPreparationTransaction.
                _PalletizationService.LoadPalletizationPreparationTransaction(_PalletizationService.Document.Code);
            });
        }

        protected virtual void SetTableLines()
        {
            Columns = ColumnConfig.SetColumns();
            // Builds a new collection from the transaction's lines and assigns it whole, so the
            // grid gets one property change for Lines rather than one notification per added item.
            Lines = new ObservableCollection<ElementTransactionRF>(_PalletizationService.PalletizationPreparationTransaction.LinesTransaction);
        }

        protected virtual async Task TryToNavigateToPalletization()
        {
            try
            {
                await NavigateToPalletizationScan();
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        protected virtual async Task TryToClosePalletization()
        {
            try
            {
                // The unlock is awaited before navigating back. If it throws, the back navigation
                // is skipped, the page stays open and the error is shown.
                await UnlockPreparation();
                await NavigateBack();
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        protected virtual async Task UnlockPreparation()
        {
            await Task.Run(() =>
            {
                // Runs on a thread-pool thread so the unlock call does not block the thread that
                // awaited it.
                _PalletizationService.UnlockDocument();
            });
        }
    }
}
