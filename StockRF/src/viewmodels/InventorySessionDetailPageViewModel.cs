/*
 * Shows the lines of the current inventory counting transaction and lets the user count them one
 * by one. Everything comes from the IInventorySessionService received at initialization:
 * SetProperties copies the transaction's header, columns and lines into bindable properties, and
 * runs again after each return from a line page or a new proposal. Counting writes through the
 * service and moves the selection down; OK saves all lines with DoUpdateInventory, then loads the
 * next proposal or navigates back. The same service instance is passed to every page opened from
 * here and back to the previous one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Lines to count for the scan or the proposal. The quantity entry counts the selected line;
    /// Detail and Add open the line pages; OK saves the counts (XVALINVEN). In proposal context OK
    /// and Next load the following proposal (XTRANSACRF with XNUMLIGNE = last line number),
    /// otherwise the counting page comes back.
    /// </summary>
    public class InventorySessionDetailPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Grid columns holding one of these formulas show the session line property beside it.
        /// </summary>
        protected static readonly string[,] FormulaColumns =
        {
            { InventorySessionLine.ItmrefFormulaColumn, InventorySessionLine.ItmrefVariableColumn },
            { InventorySessionLine.ItmdesFormulaColumn, InventorySessionLine.ItmdesVariableColumn },
            { InventorySessionLine.LotFormulaColumn, InventorySessionLine.LotVariableColumn },
            { InventorySessionLine.SloFormulaColumn, InventorySessionLine.SloVariableColumn },
            { InventorySessionLine.LocFormulaColumn, InventorySessionLine.LocVariableColumn },
            { InventorySessionLine.StofcyFormulaColumn, InventorySessionLine.StofcyVariableColumn },
            { InventorySessionLine.StatusFormulaColumn, InventorySessionLine.StatusVariableColumn },
            { InventorySessionLine.StocouFormulaColumn, InventorySessionLine.StocouVariableColumn },
            { InventorySessionLine.SernumFormulaColumn, InventorySessionLine.SernumVariableColumn },
            { InventorySessionLine.PalnumFormulaColumn, InventorySessionLine.PalnumVariableColumn },
            { InventorySessionLine.CtrnumFormulaColumn, InventorySessionLine.CtrnumVariableColumn },
            { InventorySessionLine.RefsrfFormulaColumn, InventorySessionLine.RefsrfVariableColumn },
            { InventorySessionLine.StuFormulaColumn, InventorySessionLine.StuVariableColumn },
            { InventorySessionLine.QtypcuFormulaColumn, InventorySessionLine.QtypcuVariableColumn },
            { InventorySessionLine.QtystuFormulaColumn, InventorySessionLine.QtystuVariableColumn },
            { InventorySessionLine.PcustucoeFormulaColumn, InventorySessionLine.PcustucoeVariableColumn },
            { InventorySessionLine.PcuFormulaColumn, InventorySessionLine.PcuVariableColumn },
            { InventorySessionLine.QtePrevFormulaColumn, InventorySessionLine.QtePrevVariableColumn }
        };

        /// <summary>
        /// Set once in DoInitialize from the navigation parameters; every other method reads the
        /// current transaction through it, so nothing here works before initialization.
        /// </summary>
        protected IInventorySessionService _InventorySessionService;
        /// <summary>
        /// Handed in by the view through InventoryQuantityEntrySetReferenceCommand; it may stay
        /// null, so focus calls go through ?.
        /// </summary>
        protected Entry _InventoryQuantityEntry;
        protected InventorySession _InventorySession;
        protected string _Scan;
        protected string _Libelle1;
        protected string _Value1;
        protected string _Libelle2;
        protected string _Value2;
        protected Columns _Columns = new Columns();
        protected ObservableCollection<InventorySessionLine> _Lines;
        protected InventorySessionLine _SelectedLine;
        protected int _SelectedLineIndex;
        /// <summary>
        /// Text being typed for the selected line; it only reaches the line when the entry is
        /// completed.
        /// </summary>
        protected string _SelectedLineQuantityText;
        protected Unit _SelectedLineUnit;
        protected bool _IsActionEnabled = true;
        protected bool _IsAddCommandEnabled;
        /// <summary>
        /// True when the session context is Proposition; OK then loads the next proposal instead of
        /// navigating back.
        /// </summary>
        protected bool _IsProposeContext;

        public virtual InventorySession InventorySession { get => _InventorySession; set => SetProperty(ref _InventorySession, value); }
        public virtual string Scan { get => _Scan; set => SetProperty(ref _Scan, value); }
        public virtual string Libelle1 { get => _Libelle1; set => SetProperty(ref _Libelle1, value); }
        public virtual string Value1 { get => _Value1; set => SetProperty(ref _Value1, value); }
        public virtual string Libelle2 { get => _Libelle2; set => SetProperty(ref _Libelle2, value); }
        public virtual string Value2 { get => _Value2; set => SetProperty(ref _Value2, value); }
        public virtual Columns Columns { get => _Columns; set => SetProperty(ref _Columns, value); }
        public virtual ObservableCollection<InventorySessionLine> Lines { get => _Lines; set => SetProperty(ref _Lines, value); }
        public virtual int SelectedLineIndex { get => _SelectedLineIndex; set => SetProperty(ref _SelectedLineIndex, value); }
        public virtual string SelectedLineQuantityText { get => _SelectedLineQuantityText; set => SetProperty(ref _SelectedLineQuantityText, value); }
        public virtual Unit SelectedLineUnit { get => _SelectedLineUnit; set => SetProperty(ref _SelectedLineUnit, value); }
        public virtual bool IsActionEnabled { get => _IsActionEnabled; set => SetProperty(ref _IsActionEnabled, value); }
        public virtual bool IsAddCommandEnabled { get => _IsAddCommandEnabled; set => SetProperty(ref _IsAddCommandEnabled, value); }
        public virtual bool IsProposeContext { get => _IsProposeContext; set => SetProperty(ref _IsProposeContext, value); }

        /// <summary>
        /// The quantity entry shows the counted quantity and unit of the selected line.
        /// </summary>
        public virtual InventorySessionLine SelectedLine
        {
            get => _SelectedLine;
            set
            {
                // Changing the selection replaces the entry text and unit with the new line's
                // values, discarding any text not yet completed; null clears both.
                SetProperty(ref _SelectedLine, value);
                SelectedLineQuantityText = value?.InventoryQuantityText;
                SelectedLineUnit = value?.InventoryUnit;
            }
        }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand DetailCommand { get; private set; }
        public virtual ICommand AddCommand { get; private set; }
        public virtual ICommand NextCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand InventoryQuantityEntryFocusedCommand { get; private set; }
        public virtual ICommand InventoryQuantityEntrySetReferenceCommand { get; private set; }
        public virtual ICommand InventoryQuantityEntryCompletedCommand { get; private set; }

        public InventorySessionDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            InventoryQuantityEntryFocusedCommand = new DelegateCommand<object>(obj => SetFocusEntry((Entry)obj));
            InventoryQuantityEntrySetReferenceCommand = new DelegateCommand<object>(obj => _InventoryQuantityEntry = (Entry)obj);
            InventoryQuantityEntryCompletedCommand = new DelegateCommand<object>(DoInventoryQuantityEntryCompletedCommand);
            // The five button commands share CanNavigate, so they are enabled or disabled together
            // whenever it changes.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            DetailCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);
            AddCommand = new DelegateCommand(DoAddCommand).ObservesCanExecute(() => CanNavigate);
            NextCommand = new DelegateCommand(DoNextCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual async void DoInventoryQuantityEntryCompletedCommand(object obj)
        {
            // The command parameter is not used; the stored entry reference is refocused instead.
            await ExecuteTask(TryToCountSelectedLine);
        }

        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(ValidateInventory);
        }

        protected virtual async void DoDetailCommand()
        {
            // With no selected line, NavigateToLine shows NoLineSelected and the page stays.
            await ExecuteTask(async () => await NavigateToLine(NavigationUris.InventorySessionDetailLinePage, SelectedLine));
        }

        /// <summary>
        /// The new line page starts from the selected line, or from an empty line.
        /// </summary>
        protected virtual async void DoAddCommand()
        {
            // The new line page starts with the selected line's location, or an empty string when
            // there is no line or no stock line.
            _InventorySessionService.Emplacement = SelectedLine?.StockLine?.CodeEmplacement ?? string.Empty;
            // A fresh New-status line is not in Lines, so NavigateToLine passes -1 as its index.
            await ExecuteTask(async () => await NavigateToLine(NavigationUris.InventorySessionDetailLineNewPage,
                SelectedLine ?? InventorySessionLineFactory.New(null, InventorySessionLine.ListInventoryStatus.New)));
        }

        protected virtual async void DoNextCommand()
        {
            await ExecuteTask(LoadNextProposal);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            // The service arrives under InventorySessionServiceKey and is kept for the life of the
            // page.
            _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);
            // No previous selection, so the first line gets selected.
            SetProperties(null);
        }

        /// <summary>
        /// Back from a line page, the lines are shown again with their new counts.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only a return from a line page refreshes; the previously selected line stays
            // selected if the rebuilt list still contains it.
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                SetProperties(SelectedLine);
            }
        }

        protected virtual void SetProperties(InventorySessionLine selectedLine)
        {
            // Read once so the header, columns and lines below all come from the same transaction.
            InventorySessionTransaction transaction = _InventorySessionService.InventorySessionTransaction;
            InventorySession = _InventorySessionService.InventorySession;
            Scan = _InventorySessionService.Scan;
            Libelle1 = transaction.Label1;
            Value1 = transaction.TextValue1;
            Libelle2 = transaction.Label2;
            Value2 = transaction.TextValue2;
            IsAddCommandEnabled = transaction.AddLineIsPossible;
            IsProposeContext = InventorySession.Contexte.Equals(InventorySession.ListContext.Proposition);

            ColumnConfig columnConfig = transaction.ColumnConfig;
            // Column parameters need a sample element, so they are set only when LinesTransaction
            // has entries, using its first one for every column.
            if (transaction.LinesTransaction.Count > 0)
            {
                // Walks the 18 rows of FormulaColumns; column 0 is the formula column and column 1
                // the line property shown beside it.
                for (int i = 0; i < FormulaColumns.GetLength(0); i++)
                {
                    columnConfig.SetColumnParameter(transaction.LinesTransaction.First(), FormulaColumns[i, 0], FormulaColumns[i, 1]);
                }
            }
            Columns = columnConfig.SetColumns(nameof(ElementTransactionRF));
            // A new collection is built on every call, so the grid is rebound to the transaction's
            // current lines.
            Lines = new ObservableCollection<InventorySessionLine>(transaction.InventorySessionLines);
            // Contains uses the lines' equality; when the old selection is missing or null the
            // first line is selected, and none when there are no lines.
            SelectedLine = Lines.Contains(selectedLine) ? selectedLine : Lines.FirstOrDefault();
        }

        /// <summary>
        /// An empty quantity puts the line back to uncounted. A refused quantity shows the
        /// service's control message; an accepted one selects the next line.
        /// </summary>
        protected virtual async Task TryToCountSelectedLine()
        {
            // Without a selection nothing happens, and focus is not restored either.
            if (SelectedLine == null)
            {
                return;
            }
            string quantityText = SelectedLineQuantityText;
            // Cleared first so the first message afterwards belongs to this check.
            _InventorySessionService.ControlMessages.Clear();
            // Only non-empty text is checked; text made of spaces is not empty and goes through
            // the check.
            if (!string.IsNullOrEmpty(quantityText) && !_InventorySessionService.IsValidInventoryQuantityDecimal(quantityText, SelectedLine))
            {
                // The service's first control message is shown, or IncorrectQuantity when the
                // check added none; the line keeps its old count.
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    _InventorySessionService.ControlMessages.FirstOrDefault() ?? Common.ResourceManager.GetString("IncorrectQuantity", Config.SelectedLanguage),
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            else
            {
                // Empty text reaches here too and is applied to the line like any accepted value.
                _InventorySessionService.ChangeInventoryLineQuantityAndStatus(SelectedLine, quantityText);
                int index = Lines.IndexOf(SelectedLine);
                // Setting the same item at its index raises a Replace change, so the grid redraws
                // the updated row.
                Lines[index] = SelectedLine;
                // Moves to the next row: counting row 2 of 5 selects row 3; on the last row
                // ElementAtOrDefault returns null and the selection stays, which also reloads the
                // entry text from the line.
                SelectedLine = Lines.ElementAtOrDefault(index + 1) ?? SelectedLine;
            }
            // Focus returns to the quantity entry after both a refused and an accepted quantity.
            _InventoryQuantityEntry?.Focus();
        }

        /// <summary>
        /// Shared by Detail and Add; only the target page differs.
        /// </summary>
        protected virtual async Task NavigateToLine(string page, InventorySessionLine line)
        {
            if (line == null)
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return;
            }
            // The line page reads the line from the service and gets its index in Lines, -1 for a
            // line not shown here.
            _InventorySessionService.InventoryLine = line;
            NavigationParameters parameters = new NavigationParameters
            {
                { InventorySessionService.InventorySessionServiceKey, _InventorySessionService },
                { InventorySessionService.InventorySessionSelectedLineKey, Lines.IndexOf(line) }
            };
            await NavigationService.NavigateAsync(page, parameters);
        }

        protected virtual async Task ValidateInventory()
        {
            // All lines of the transaction, counted or not, are copied to a list and saved on a
            // background thread before any navigation.
            await Task.Run(() => _InventorySessionService.DoUpdateInventory(_InventorySessionService.InventorySessionTransaction.InventorySessionLines.ToList()));
            // In a proposal the page stays and shows the next lines; otherwise it closes.
            if (IsProposeContext)
            {
                await LoadNextProposal();
            }
            else
            {
                await NavigateBack();
            }
        }

        /// <summary>
        /// When no line is proposed any more, NoLinesToBeTreated is shown and the counting page
        /// comes back.
        /// </summary>
        protected virtual async Task LoadNextProposal()
        {
            int lastLineNumber = Lines.Select(line => line.StockLine?.NumeroLigneInventaire ?? 0).DefaultIfEmpty(0).Max();
            // The service's transaction is replaced off the UI thread before SessionHasLine checks
            // it, so later pages see the new proposal.
            await Task.Run(() => _InventorySessionService.InventorySessionTransaction =
                InventorySessionTransactionFactory.GetInventorySessionTransaction(string.Empty, string.Empty, _InventorySessionService.InventorySession, lastLineNumber));
            if (!_InventorySessionService.SessionHasLine())
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message.ResourceManager.GetString("NoLinesToBeTreated", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                await NavigateBack();
                return;
            }
            // A non-empty message from the new transaction is shown before the lines are
            // refreshed.
            string transactionMessage = _InventorySessionService.GetTransactionMessage();
            if (!string.IsNullOrEmpty(transactionMessage))
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), transactionMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            // Selection restarts at the first line of the new proposal.
            SetProperties(null);
        }

        /// <summary>
        /// A recount goes back to the lines still to recount, loaded again.
        /// </summary>
        protected virtual async Task NavigateBack()
        {
            // For a recount the service gets a freshly built recounting transaction before the
            // page closes.
            if (InventorySession.TypeInventaire.Equals(InventorySession.ListInventoryType.Recomptage))
            {
                await Task.Run(() => _InventorySessionService.InventorySessionTransaction = InventorySessionTransactionFactory.GetInventorySessionRecountingTransaction(InventorySession));
            }
            // The same service instance goes back with the navigation so the previous page
            // continues with it.
            await NavigationService.NavigateAsync(NavigationUris.GoBack1Page, new NavigationParameters { { InventorySessionService.InventorySessionServiceKey, _InventorySessionService } });
        }
    }
}
