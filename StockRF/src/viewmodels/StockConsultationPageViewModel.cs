/*
 * Drives a stock consultation screen. On navigation it receives a stock consultation service,
 * copies that transaction's labels, texts and column layout into bindable properties, numbers the
 * transaction's lines into a dictionary, and shows them as a list with the first line selected.
 * Each change of selection decides again whether over-packing printing is allowed, and that
 * decision enables or disables the over-packing print command. The print commands call the pallet
 * or over-packing service on a background task and report the result in an alert. The other
 * commands go back one page or back to the menu, and every command except entry focusing depends
 * on CanNavigate.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.exceptions;
using com.jallarel.dotnet.stocksrf.messages;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class StockConsultationPageViewModel : ViewModelBase
    {
        #region Fields
        protected String m_Scan;
        protected IStockConsultationService _StockConsultationService;
        protected IPalletService _PalletService;
        protected IOverPackingService _OverPackingService;
        /// <summary>
        /// Keys are 1-based positions of the lines in the transaction's line list, filled by
        /// GenerateLinesDictionary.
        /// </summary>
        protected Dictionary<Int32, ElementTransactionRF> _LinesDictionary;
        protected List<ElementTransactionRF> _Lines;
        protected Int32 _SelectedLineIndex;
        protected ElementTransactionRF _SelectedLine;
        protected String _Label1;
        protected String _Label2;
        protected String _TextValue1;
        protected String _TextValue2;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
        protected Boolean _IsPrintSuccess;
        /// <summary>
        /// True only when the selected line has a pallet code and the transaction's
        /// EtatSsccConditionnement is non-empty. CanPrintOverPacking reads it.
        /// </summary>
        protected Boolean _IsStockLineWithOverpacking;

        #endregion

        #region Properties
        public String Label1 { get => _Label1; set => SetProperty(ref _Label1, value); }
        public String Label2 { get => _Label2; set => SetProperty(ref _Label2, value); }
        public String TextValue1 { get => _TextValue1; set => SetProperty(ref _TextValue1, value); }
        public String TextValue2 { get => _TextValue2; set => SetProperty(ref _TextValue2, value); }
        public ColumnConfig ColumnConfig { get => _ColumnConfig; set => SetProperty(ref _ColumnConfig, value); }
        /// <summary>
        /// The setter recalculates IsStockLineWithOverpacking after every assignment, null
        /// included, so the over-packing command follows the current selection.
        /// </summary>
        public ElementTransactionRF SelectedLine { get => _SelectedLine; set { SetProperty(ref _SelectedLine, value); SetIsStockLineWithOverpacking(); } }
        public List<ElementTransactionRF> Lines { get => _Lines; set => SetProperty(ref _Lines, value); }
        public Dictionary<Int32, ElementTransactionRF> LinesDictionary { get => _LinesDictionary; set => SetProperty(ref _LinesDictionary, value); }
        public Columns Columns { get => _Columns; set => SetProperty(ref _Columns, value); }
        public Boolean IsPrintSuccess { get => _IsPrintSuccess; set => SetProperty(ref _IsPrintSuccess, value); }
        public Boolean IsStockLineWithOverpacking { get => _IsStockLineWithOverpacking; set => SetProperty(ref _IsStockLineWithOverpacking, value); }
        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand PrintPalletCommand { get; private set; }
        public virtual ICommand PrintOverPackingCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand EntryFocusedCommand { get; private set; }
        #endregion

        #region Constructor
        public StockConsultationPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // The title comes from the menu option that is current when the view model is built.
            Title = NavigationManager.CurrentOption.Libelle;
            _Columns = new Columns();
            _LinesDictionary = new Dictionary<Int32, ElementTransactionRF>();
            _PalletService = PalletServiceFactory.New();
            _OverPackingService = OverPackingServiceFactory.New();
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            PrintPalletCommand = new DelegateCommand(DoPrintPalletCommand).ObservesCanExecute(() => CanNavigate);
            // Unlike the other commands, this one has its own predicate and observes two
            // properties, so its enabled state is checked again when CanNavigate or
            // IsStockLineWithOverpacking changes.
            PrintOverPackingCommand = new DelegateCommand(DoPrintOverPackingCommand, CanPrintOverPacking).ObservesProperty(() => CanNavigate).ObservesProperty(() => IsStockLineWithOverpacking);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            EntryFocusedCommand = new DelegateCommand<Object>(DoEntryFocusedCommand);
            // F2, F3 and F4 map to pallet print, over-packing print and end. OkCommand has no
            // function key here.
            SetFunctionKeyCommand(FunctionKeys.F2, PrintPalletCommand);
            SetFunctionKeyCommand(FunctionKeys.F3, PrintOverPackingCommand);
            SetFunctionKeyCommand(FunctionKeys.F4, EndCommand);
        }

        /// <summary>
        /// Requires both navigation to be allowed and the selected line to qualify for
        /// over-packing.
        /// </summary>
        protected Boolean CanPrintOverPacking()
        {
            return CanNavigate && IsStockLineWithOverpacking;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The parameter is cast to Entry, so any other type throws InvalidCastException, and null
        /// throws NullReferenceException when Focus is called.
        /// </summary>
        protected virtual void DoEntryFocusedCommand(Object obj)
        {
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Hands NavigateBack to the base class's ExecuteTask, in the same way that each other Do
        /// handler hands over its own task.
        /// </summary>
        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        protected virtual async void DoPrintPalletCommand()
        {
            await ExecuteTask(TryToPrintPallet);
        }

        protected virtual async void DoPrintOverPackingCommand()
        {
            await ExecuteTask(TryToPrintOverPacking);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBackToMenu);
        }
        #endregion

        #region view model implementation
        /// <summary>
        /// Loading runs on a thread-pool task. If the service key is absent, nothing is set and
        /// _StockConsultationService stays null. An exception thrown inside the task comes back
        /// through the await and is logged, then shown under the NavigationError title.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(StockConsultationService.StockConsultationServiceKey))
                    {
                        _StockConsultationService = parameters.GetValue<IStockConsultationService>(StockConsultationService.StockConsultationServiceKey);
                        SetPropertiesFromStockConsultationTransaction();
                    }
                });
            }
            catch (Exception exc)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateBackToMenu()
        {
            // Uses the GoBack2Pages navigation URI to return to the menu.
            await NavigationService.NavigateAsync(NavigationUris.GoBack2Pages);
        }

        /// <summary>
        /// Checks run in this order: selection, then pallet code, then printing. Each outcome,
        /// including the message of any print exception, becomes the text of a single alert with an
        /// empty title.
        /// </summary>
        protected virtual async Task TryToPrintPallet()
        {
            String Message;
            if (LineIsSelected())
            {
                if (LineHasPallet())
                {
                    try
                    {
                        await PrintPallet();
                        Message = Common.ResourceManager.GetString("PrintOK", Config.SelectedLanguage);
                    }
                    catch (Exception exc)
                    {
                        Message = exc.Message;
                    }
                }
                else
                {
                    Message = message.ResourceManager.GetString("MissingPallet", Config.SelectedLanguage);
                }
            }
            else
            {
                Message = message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage);
            }
            await PageDialogService.DisplayAlertAsync("", Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
        }

        /// <summary>
        /// Unlike pallet printing there is no pallet-code check here. When the command is invoked,
        /// its predicate has already required IsStockLineWithOverpacking, which in turn requires a
        /// pallet code.
        /// </summary>
        protected virtual async Task TryToPrintOverPacking()
        {
            String Message;
            if (LineIsSelected())
            {
                try
                {
                    await PrintOverPacking();
                    Message = Common.ResourceManager.GetString("PrintOK", Config.SelectedLanguage);
                }
                catch (Exception exc)
                {
                    Message = exc.Message;
                }
            }
            else
            {
                Message = message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage);
            }
            await PageDialogService.DisplayAlertAsync("", Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
        }

        protected virtual async Task PrintPallet()
        {
            await Task.Run(() =>
            {
                // Prints the SSCC of the selected line's pallet, using the transaction's default
                // edition number, on a background thread.
                _PalletService.PrintSscc(SelectedLine.LigneStock.Palette, _StockConsultationService.StockConsultationTransaction.DefaultEditionNumber, _StockConsultationService.StockConsultationTransaction);
            });

        }

        protected virtual async Task PrintOverPacking()
        {
            await Task.Run(() =>
                {
                    // Builds the over-packing from the selected line's pallet code, with false and
                    // null as the other two factory arguments.
                    OverPacking overPacking = models.factories.OverPackingFactory.New(_SelectedLine.LigneStock.Palette.Code, false, null);
                    _OverPackingService.Print(overPacking, _StockConsultationService.StockConsultationTransaction.DefaultEditionNumber, _StockConsultationService.StockConsultationTransaction);
                });
        }

        protected virtual Boolean LineIsSelected()
        {
            return _SelectedLine != null;
        }

        protected virtual Boolean LineHasPallet()
        {
            // Tests the line's CodePalette string, while PrintPallet uses the Palette object
            // itself.
            return !String.IsNullOrEmpty(_SelectedLine.LigneStock.CodePalette);
        }

        protected virtual void SetPropertiesFromStockConsultationTransaction()
        {
            Label1 = _StockConsultationService.StockConsultationTransaction.Label1;
            Label2 = _StockConsultationService.StockConsultationTransaction.Label2;
            TextValue1 = _StockConsultationService.StockConsultationTransaction.TextValue1;
            TextValue2 = _StockConsultationService.StockConsultationTransaction.TextValue2;
            ColumnConfig = _StockConsultationService.StockConsultationTransaction.ColumnConfig;
            // The first transaction line is the sample used to set up the picked-quantity column.
            // First() throws on an empty line list, and InitializeAsync catches that and reports
            // it as a navigation error.
            ColumnConfig.SetColumnParameter(_StockConsultationService.StockConsultationTransaction.LinesTransaction.First(), ColumnConfig.PickedQuantityColumn, PickedStockLine.PickedQuantityAndUnitColumn);
            // Columns must be built after the picked-quantity parameter is applied, or the grid
            // would miss that setting.
            Columns = ColumnConfig.SetColumns();
            GenerateLinesDictionary(_StockConsultationService.StockConsultationTransaction.LinesTransaction);
            GenerateLinesList();
            // Selecting the first line, or null when there are none, also runs
            // SetIsStockLineWithOverpacking through the SelectedLine setter.
            SelectedLine = Lines.FirstOrDefault();
        }

        /// <summary>
        /// The counter increases for every item, so three lines get keys 1, 2 and 3. The
        /// ContainsKey guard skips keys that already exist, so a second call on a filled dictionary
        /// adds only the lines past the existing count.
        /// </summary>
        protected virtual void GenerateLinesDictionary(List<ElementTransactionRF> linesTransaction)
        {
            Int32 counter = 0;
            foreach (var item in linesTransaction)
            {
                counter++;
                if (!LinesDictionary.ContainsKey(counter))
                {
                    LinesDictionary.Add(counter, item);
                }
            }
        }

        protected virtual void GenerateLinesList()
        {
            // Assigns a new list instead of changing the old one, so SetProperty raises a change
            // and the bound grid refreshes.
            Lines = LinesDictionary.Values.ToList();
        }

        protected virtual void SetIsStockLineWithOverpacking()
        {
            // For example, a line with a pallet code and a non-empty EtatSsccConditionnement gives
            // true. An empty pallet code, an empty state or no selection gives false. When a line
            // is selected, this line reads _StockConsultationService, so the service must already
            // be set.
            if (SelectedLine != null && !String.IsNullOrEmpty(SelectedLine.LigneStock.CodePalette) && !String.IsNullOrEmpty(_StockConsultationService.StockConsultationTransaction.EtatSsccConditionnement))
            {
                IsStockLineWithOverpacking = true;
            }
            else
            {
                IsStockLineWithOverpacking = false;           
            }
        }
        #endregion

    }
}
