/*
 * Backs a page that moves picked stock lines to a destination location, optionally as one step of
 * a list-to-move flow. InitializeAsync reads the shared ILocationChangeService from the navigation
 * parameters, along with the list-to-move service and line when they are supplied. It then fills
 * the labels, grid columns, picked lines and a proposed destination from that service's
 * transaction. Validation first runs a local non-empty check on Destination and a service-side
 * destination control, then multi-SSCC, quantity and line controls, and finally generates the
 * moves in one of three modes. On success it navigates back, handing a refreshed list-to-move
 * service to the previous page when that flow is active. Service work mostly runs inside Task.Run,
 * and failures are reported through ErrorMessage and dialogs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using StockRF.models;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.translations;
using System.Collections.Generic;
using System.Linq;
using com.jallarel.dotnet.stocksrf.services.factories;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class LocationChangePageViewModel : ViewModelBase
    {
        #region -- Public Properties --

        protected string _ScanOrigin;
        /// <summary>
        /// Set only from the LocationChangeScanOriginKey parameter during initialisation; nothing
        /// else in this class reads it.
        /// </summary>
        public string ScanOrigin
        {
            get { return _ScanOrigin; }
            set { SetProperty(ref _ScanOrigin, value); }
        }

        protected string _ScanOrigin2;

        /// <summary>
        /// The list-to-move line received at initialisation. NavigateBack reloads details for its
        /// ListeADeplacer, and the quantity check compares against its QuantitePrevue and unit
        /// coefficient.
        /// </summary>
        protected ListToMoveLine _ListToMoveLineOrigin;
        public ListToMoveLine ListToMoveLineOrigin
        {
            get { return _ListToMoveLineOrigin; }
            set { SetProperty(ref _ListToMoveLineOrigin, value); }
        }

        protected string _Label1;
        public string Label1
        {
            get { return _Label1; }
            set { SetProperty(ref _Label1, value); }
        }

        protected string _Label2;
        public string Label2
        {
            get { return _Label2; }
            set { SetProperty(ref _Label2, value); }
        }

        protected string _TextValue1;
        public string TextValue1
        {
            get { return _TextValue1; }
            set { SetProperty(ref _TextValue1, value); }
        }

        protected string _TextValue2;
        public string TextValue2
        {
            get { return _TextValue2; }
            set { SetProperty(ref _TextValue2, value); }
        }


        protected ColumnConfig _ColumnConfig;
        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set { SetProperty(ref _ColumnConfig, value); }
        }

        protected Columns _Columns;
        public Columns Columns
        {
            get { return _Columns; }
            set { SetProperty(ref _Columns, value); }
        }

        protected PickedStockLine _PickedLine;
        public PickedStockLine PickedLine
        {
            get { return _PickedLine; }
            // Every assignment, even with an unchanged value, recomputes Rack through
            // SetLocationProposal. Reassigning PickedLine is therefore how SetLinesProperties and
            // SetPropertiesFromListToMoveLine refresh the proposed rack.
            set
            {
                SetProperty(ref _PickedLine, value);
                SetLocationProposal();
            }
        }

        protected int _PickedLineIndex;
        /// <summary>
        /// This class never assigns it; NavigateToDetail forwards its current value together with
        /// PickedLine.
        /// </summary>
        public int PickedLineIndex
        {
            get { return _PickedLineIndex; }
            set { SetProperty(ref _PickedLineIndex, value); }
        }

        protected Dictionary<int, PickedStockLine> _PickedLinesDictionary;
        public Dictionary<int, PickedStockLine> PickedLinesDictionary
        {
            get { return _PickedLinesDictionary; }
            set { SetProperty(ref _PickedLinesDictionary, value); }
        }

        protected List<PickedStockLine> _PickedLines;
        /// <summary>
        /// Loaded from the transaction's PickedStockLines in SetLinesProperties; every validation
        /// and generation step derives its transferable lines from this list.
        /// </summary>
        public List<PickedStockLine> PickedLines
        {
            get { return _PickedLines; }
            set { SetProperty(ref _PickedLines, value); }
        }

        protected string _Rack;
        /// <summary>
        /// Proposed location code for the selected line; it is also used as the default Destination
        /// while that is still empty.
        /// </summary>
        public virtual string Rack
        {
            get { return _Rack; }
            set { SetProperty(ref _Rack, value); }
        }

        protected string _RackQuantity;
        public virtual string RackQuantity
        {
            get { return _RackQuantity; }
            set { SetProperty(ref _RackQuantity, value); }
        }

        protected bool _IsDestinationValid;

        
        protected ValidatableObject<string> _Destination;

        /// <summary>
        /// The bound destination entry. It carries a single IsNotNullOrEmpty rule, so Validate()
        /// fails on null or empty text before any service control runs.
        /// </summary>
        public virtual ValidatableObject<string> Destination
        {
            get { return _Destination; }
            set { SetProperty(ref _Destination, value); }
        }

        protected bool _IsVisibleListToMove;
        public bool IsVisibleListToMove
        {
            get { return _IsVisibleListToMove; }
            set { SetProperty(ref _IsVisibleListToMove, value); }
        }

        protected bool _IsNavigatedFromListToMove;
        public bool IsNavigatedFromListToMove
        {
            // Derived from the service rather than stored. It is true once a ListToMoveLine has
            // been copied into the service during initialisation, and that switches NavigateBack
            // to the list-to-move return path.
            get
            {
                return this._LocationChangeService != null && this._LocationChangeService.ListToMoveLine != null;
            }
        }
        #endregion

        #region -- Commands --

        public virtual ICommand ValidateCommand { get; private set; }

        public virtual ICommand DetailCommand { get; private set; }

        public virtual ICommand PrintCommand { get; private set; }

        public virtual ICommand EndCommand { get; private set; }

        public virtual ICommand DoubleTappedCommand { get; private set; }

        public virtual ICommand DestinationEntryFocusedCommand { get; private set; }

        public virtual ICommand DestinationEntryCompletedCommand { get; private set; }
        #endregion

        #region -- Services --

        protected ILocationChangeService _LocationChangeService;
        protected IListToMoveService _ListToMoveService;
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Columns and the lines dictionary start empty. The four button commands and double-tap
        /// observe CanNavigate, so Prism re-queries CanExecute whenever CanNavigate raises a
        /// change; the two entry commands have no such condition.
        /// </summary>
        public LocationChangePageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _Columns = new Columns();
            _PickedLinesDictionary = new Dictionary<int, PickedStockLine>();

            Destination = new ValidatableObject<string>(true);

            IValidationRule<string> destinationIsNotNullOrEmpty = new IsNotNullOrEmptyRule<string>();
            Destination.Validations.Add(destinationIsNotNullOrEmpty);

            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            DetailCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);
            PrintCommand = new DelegateCommand(DoPrintCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            DestinationEntryFocusedCommand = new DelegateCommand<object>(DoDestinationEntryFocusedCommand);
            DestinationEntryCompletedCommand = new DelegateCommand<object>(DoDestinationEntryCompletedCommand);
            DoubleTappedCommand = new DelegateCommand(DoDoubleTappedCommand).ObservesCanExecute(() => CanNavigate);
        }

        #endregion

        #region -- Methods --

        /// <summary>
        /// Focuses the Entry passed as the command parameter; the cast throws if the view passes
        /// anything else.
        /// </summary>
        protected virtual void DoDestinationEntryFocusedCommand(object obj)
        {
            SetFocusEntry((Entry)obj);
        }

        /// <summary>
        /// Validates as soon as the entry is completed, passing the Entry on so it can be cleared
        /// and refocused on failure.
        /// </summary>
        protected virtual async void DoDestinationEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateLocationChangeFromUnfocus, obj);
        }

        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToValidateLocationChange);
        }

        protected virtual async void DoEndCommand()
        {
            // The end button uses the same NavigateBack path as a successful validation, so the
            // list-to-move service is refreshed either way.
            await ExecuteTask(NavigateBack);
        }

        protected virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToNavigateToDetail);
        }

        protected virtual async void DoPrintCommand()
        {
            await ExecuteTask(TryToPrintSscc);
        }

        protected virtual async void DoDoubleTappedCommand()
        {
            // Double-tap applies the same selected-line checks as the Detail button.
            await ExecuteTask(TryToNavigateToDetail);
        }

        #region -- Navigation --

        protected virtual async Task NavigateToDetail()
        {
            // The detail page receives the same service instance plus the selected line and its
            // index; when that page is popped, OnNavigatedTo reloads the lines from the service.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                { LocationChangeService.LocationChangeServiceKey, _LocationChangeService },
                { LocationChangeService.LocationChangePickedLineIndiceKey, PickedLineIndex },
                { LocationChangeService.LocationChangeDetailKey, PickedLine }
            };

            await NavigationService.NavigateAsync(NavigationUris.LocationChangeDetailPage, navigationParameters);
        }

        protected virtual async Task NavigateBack()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            // Only the list-to-move flow passes anything back; otherwise the previous page gets an
            // empty parameter set.
            if (IsNavigatedFromListToMove)
            {
                try
                {
                    // Reloads the details of the list the line came from before returning the
                    // service, so the previous page can show the updated list.
                    await RefreshListToMoveDetails();
                    navigationParameters.Add(ListToMoveService.ListToMoveServiceKey, _ListToMoveService);
                    await NavigationService.GoBackAsync(navigationParameters);
                }
                catch (Exception exception)
                {
                    // A failure in the reload or in the first go-back shows its message and falls
                    // back to reloading the list selection. It then returns the service with
                    // ListToMoveCompleted set to true.
                    await PageDialogService.DisplayAlertAsync(string.Empty, exception.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    await RefreshListToMoveList();
                    navigationParameters.Add(ListToMoveService.ListToMoveServiceKey, _ListToMoveService);
                    navigationParameters.Add(ListToMoveService.ListToMoveCompleted, true);
                    await NavigationService.GoBackAsync(navigationParameters);
                }
            }
            else
            {
                await NavigationService.GoBackAsync(navigationParameters);
            }

        }

        protected virtual async Task RefreshListToMoveDetails()
        {
            await Task.Run(() =>
            {
                // Builds the details transaction for ListeADeplacer off the UI thread; any
                // exception propagates through the await into NavigateBack's catch.
                _ListToMoveService.ListToMoveTransaction = ListToMoveTransactionFactory.GetListToMoveLinesTransaction(ListToMoveLineOrigin.ListeADeplacer);
            });
        }

        protected virtual async Task RefreshListToMoveList()
        {
            await Task.Run(() =>
            {
                // Reloads the list selection transaction; it is called only as the fallback when
                // the details reload fails.
                _ListToMoveService.ListToMoveSelectTransaction = ListToMoveTransactionFactory.GetListToMoveSelectTransaction(false);
            });
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only a back navigation, from a page pushed above this one, reloads the lines;
            // forward arrivals are handled by InitializeAsync.
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                IsBusy = true;
                await Refresh();
                IsBusy = false;
            }
        }

        protected virtual async Task Refresh()
        {
            await Task.Run(() =>
            {
                // Rebuilds columns and lines from the service transaction and reselects the first
                // line, so the selection and Rack reset after each return.
                SetLinesProperties();
            });
        }

        #endregion

        #region -- InitializeActivity --
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // Errors while reading parameters or building the UI are logged and shown under
                // the NavigationError title; properties assigned before the failure stay as they
                // are.
                await ExecuteTaskWithParameters(InitialiseLocationChange, parameters);
            }
            catch (Exception exception)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exception);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exception.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task InitialiseLocationChange(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                // The location-change service must be supplied: the list-to-move branch below
                // writes into _LocationChangeService and reads PickedLines, which only this branch
                // loads.
                if (parameters.ContainsKey(LocationChangeService.LocationChangeServiceKey))
                {
                    _LocationChangeService = parameters.GetValue<ILocationChangeService>(LocationChangeService.LocationChangeServiceKey);
                    SetPropertiesFromLocationTransaction();
                    // The destination defaults are applied before the list-to-move branch, which
                    // overwrites Destination.Value when that branch runs.
                    SetDestinationProperties();
                }

                if (parameters.ContainsKey(LocationChangeService.LocationChangeScanOriginKey))
                {
                    ScanOrigin = parameters.GetValue<string>(LocationChangeService.LocationChangeScanOriginKey);
                }

                // Must be supplied whenever ListToMoveLineKey is, since
                // SetPropertiesFromListToMoveLine reads _ListToMoveService.ListToMoveTransaction.
                if (parameters.ContainsKey(ListToMoveService.ListToMoveServiceKey))
                {
                    _ListToMoveService = parameters.GetValue<IListToMoveService>(ListToMoveService.ListToMoveServiceKey);
                }

                if (parameters.ContainsKey(ListToMoveService.ListToMoveLineKey))
                {
                    // Storing the line on the service as well is what makes
                    // IsNavigatedFromListToMove true.
                    _LocationChangeService.ListToMoveLine = parameters.GetValue<ListToMoveLine>(ListToMoveService.ListToMoveLineKey);
                    ListToMoveLineOrigin = parameters.GetValue<ListToMoveLine>(ListToMoveService.ListToMoveLineKey);
                    SetPropertiesFromListToMoveLine();
                }
            });
        }

        /// <summary>
        /// Background wrapper around SetLinesProperties, with the same body as Refresh.
        /// </summary>
        protected virtual async Task SetLinesPropertiesAsync()
        {
            await Task.Run(() =>
            {
                SetLinesProperties();
            });
        }
        #endregion

        #region -- Validation --

        protected bool IsPickedLineStockLineNotEmpty()
        {
            // Base check reused by the excluded and pallet checks below: both the line and its
            // StockLine must exist.
            return PickedLine != null && PickedLine.StockLine != null;
        }

        protected bool IsPickedLineStockNotExcluded()
        {
            return IsPickedLineStockLineNotEmpty() && !PickedLine.IsExcluded;
        }

        protected bool IsPickedLinePalletNotEmpty()
        {
            return IsPickedLineStockLineNotEmpty() && !String.IsNullOrEmpty(PickedLine.StockLine.CodePalette);
        }

        protected bool IsDestinationNotEmpty()
        {
            return !String.IsNullOrEmpty(Destination.Value);
        }

        protected virtual async Task<bool> IsDestinationEntryValid()
        {
            // Short-circuits: the service control in IsDestinationEntryExists runs only when the
            // local non-empty rule passes.
            var isDestinationEntryValid = Destination.Validate();

            if (isDestinationEntryValid == true)
            {
                isDestinationEntryValid = await IsDestinationEntryExists();
            }

            return isDestinationEntryValid;
        }

        protected virtual async Task<bool> IsDestinationEntryExists()
        {
            var isDestinationEntryExists = await ControlDestination(Destination.Value);
            // The service's first control message is shown after the check whatever the result, so
            // informational messages also appear for an accepted destination.
            await ShowLocationChangeServiceMessage();
            return isDestinationEntryExists;
        }

        /// <summary>
        /// Works out whether the transferable lines share one article and one pallet, then asks the
        /// service to control Destination.Value. The second argument is true when the lines span
        /// several pallets, and the item is null when they span several articles. Any exception
        /// makes the method return false, with ErrorMessage holding the reason that
        /// TryToValidateLocationChange shows.
        /// </summary>
        protected async Task<bool> ControlDestination(string destination)
        {
            var destinationValid = true;

            await Task.Run(() =>
            {
                try
                {
                    Item item;
                    IsMonoItem(out item);
                    bool isMonoPallet = IsMonoPallet(out Pallet pallet);
                    _LocationChangeService.ControlDestination(Destination.Value, !isMonoPallet, item); ;

                }
                catch (Exception controlException)
                {
                    destinationValid = false;
                    ErrorMessage = controlException.Message;
                }
            });

            return destinationValid;
        }

        /// <summary>
        /// Groups the transferable lines by CodeArticle, and one group or fewer counts as a single
        /// item. For example, articles A, A give one group and the first line's Article; A, A, B
        /// give two groups, so false and null. An empty list yields zero groups, First() throws and
        /// the catch returns false with a null item.
        /// </summary>
        protected virtual bool IsMonoItem(out Item item)
        {
            try
            {
                var queryLinesbyItem = _LocationChangeService
                            .GetTransferableLines(PickedLines)
                            .GroupBy(l => l.StockLine.CodeArticle);

                var queryIsMonoItem = queryLinesbyItem.Count() > 1 ? false : true;

                item = queryIsMonoItem ? queryLinesbyItem.SelectMany(g => g).First().StockLine.Article : null;

                return queryIsMonoItem;

            }
            catch (Exception)
            {
                item = null;
                return false;
            }
        }

        /// <summary>
        /// Same grouping as IsMonoItem but on CodePalette. Pallets P1, P1 return true with the
        /// first line's Palette; P1, P2 return false and null; an empty list throws in First() and
        /// is caught as false.
        /// </summary>
        protected virtual bool IsMonoPallet(out Pallet pallet)
        {
            try
            {
                var allPalettes = _LocationChangeService.GetTransferableLines(PickedLines).GroupBy(l => l.StockLine.CodePalette);
                var isMonoPallet = allPalettes.Count() > 1 ? false : true;
                pallet = isMonoPallet ? allPalettes.SelectMany(g => g).First().StockLine.Palette : null;
                return isMonoPallet;
            }
            catch (Exception)
            {
                pallet = null;
                return false;
            }
        }

        /// <summary>
        /// Throws when PickedLines is empty.
        /// </summary>
        protected virtual Item FirstItem()
        {
            return PickedLines.First().StockLine.Article;
        }

        protected virtual async Task ShowLocationChangeServiceMessage()
        {
            // A null or empty message shows no dialog.
            if (string.IsNullOrEmpty(_LocationChangeService.FirstControlMessage) == false)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), _LocationChangeService.FirstControlMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task TryToNavigateToDetail()
        {
            // An excluded line is ignored without any dialog; only a missing line or StockLine
            // gets the NoLineSelected alert.
            if (IsPickedLineStockLineNotEmpty() == true)
            {
                if (IsPickedLineStockNotExcluded() == true)
                {
                    await NavigateToDetail();
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task TryToPrintSscc()
        {
            var isPrintSuccess = false;

            // A pallet code is required; without one the NoPallet alert is shown and nothing is
            // printed.
            if (IsPickedLinePalletNotEmpty() == true)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Printing runs off the UI thread using the transaction's default edition
                        // number. Success or failure leaves the lambda through isPrintSuccess and
                        // ErrorMessage and is shown once the task completes.
                        var palletService = (IPalletService)PalletServiceFactory.New();
                        palletService.PrintSscc(PickedLine.StockLine.Palette, _LocationChangeService.LocationChangeTransaction.DefaultEditionNumber, _LocationChangeService.LocationChangeTransaction);
                        isPrintSuccess = true;
                    }
                    catch (Exception printPalletException)
                    {
                        isPrintSuccess = false;
                        ErrorMessage = printPalletException.Message;
                    }
                });

                if (isPrintSuccess)
                {
                    await PageDialogService.DisplayAlertAsync(string.Empty, Common.ResourceManager.GetString("PrintOK", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(string.Empty, ErrorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, message.ResourceManager.GetString("NoPallet", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Returns true only when the destination passes both checks, PickedLines is non-empty and
        /// generation succeeds. Each failure shows a dialog, and
        /// TryToValidateLocationChangeFromUnfocus uses the result to decide whether to clear the
        /// entry.
        /// </summary>
        protected virtual async Task<bool> TryToValidateLocationChange()
        {
            try
            {
                var isDestinationEntryValid = await IsDestinationEntryValid();

                // An empty PickedLines list gets the same IncorrectDestination alert as a rejected
                // destination; a null list throws and lands in the catch below.
                if (isDestinationEntryValid == true && PickedLines.Count.Equals(0) == false)
                {
                    isDestinationEntryValid = await ValidateLocationChangeAsync();

                    if (isDestinationEntryValid == true)
                    {
                        // The hook runs after generation succeeds and before NavigateBack.
                        await ActionWhenLocationChangeSuccess();
                        await NavigateBack();
                    }
                    else
                    {
                        await PageDialogService.DisplayAlertAsync("", ErrorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    }
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectDestination", Config.SelectedLanguage), ErrorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }

                return isDestinationEntryValid;
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exception.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return false;
            }
        }

        /// <summary>
        /// False in exactly one case: the service reports several SSCCs while the transaction's
        /// MultiSSCC setting is off. For example, IsMultiSSCC true with MultiSSCC false gives
        /// false, and any other pair gives true.
        /// </summary>
        protected virtual bool IsNotMultiSsccOrMultiSsccAllowed()
        {
            return !(_LocationChangeService.IsMultiSSCC && !_LocationChangeService.LocationChangeTransaction.MultiSSCC);
        }

        protected virtual async Task<bool> ValidateLocationChangeAsync()
        {
            var isValidateLocationChangeAsync = false;

            await Task.Run(() =>
            {
                isValidateLocationChangeAsync = ValidateLocationChange();
            });

            return isValidateLocationChangeAsync;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure sets ErrorMessage: multi-SSCC
        /// permission, list-to-move quantity, service line controls (message taken from
        /// FirstControlMessage), then generation, whose exception text becomes the message.
        /// Transferable lines and pallets are computed once, before any check.
        /// </summary>
        protected virtual bool ValidateLocationChange()
        {
            var transferableLines = _LocationChangeService.GetTransferableLines(PickedLines);
            var transferablePallets = _LocationChangeService.GetTransferablePallets(transferableLines);
            var validationSuccess = false;

            if (IsNotMultiSsccOrMultiSsccAllowed())
            {
                if (IsListToMoveQuantityValid(transferableLines))
                {
                    if (AreControledLines(transferableLines))
                    {
                        try
                        {
                            LocationChangeGeneration(transferableLines, transferablePallets);
                            validationSuccess = true;
                        }
                        catch (Exception validationException)
                        {
                            validationSuccess = false;
                            ErrorMessage = validationException.Message;
                        }
                    }
                    else
                    {
                        validationSuccess = false;
                        ErrorMessage = _LocationChangeService.FirstControlMessage;
                    }
                }
                else
                {
                    validationSuccess = false;
                    ErrorMessage = message.ResourceManager.GetString("QtyLisDep", Config.SelectedLanguage);
                }
            }
            else
            {
                validationSuccess = false;
                ErrorMessage = message.ResourceManager.GetString("TransferOfSeveralSSCCUnauthorized", Config.SelectedLanguage);
            }

            return validationSuccess;
        }

        /// <summary>
        /// Empty hook for subclasses; awaited after a successful generation and before navigating
        /// back.
        /// </summary>
        protected virtual async Task ActionWhenLocationChangeSuccess()
        {
        }
        #endregion

        #region -- LocationChangeGeneration methods --
        /// <summary>
        /// Picking combined with the transaction's CreationSSCCDeconditionnement option selects
        /// per-line generation with the unpacking rules.
        /// </summary>
        protected bool IsMultipleSsccWhenUnpacking()
        {
            return _LocationChangeService.IsPicking && _LocationChangeService.LocationChangeTransaction.CreationSSCCDeconditionnement;
        }

        protected void GenerateLocationChangeByPicking(List<PickedStockLine> transferableLines)
        {
            // Each line goes through the picking rules separately, in list order.
            foreach (var line in transferableLines)
            {
                LocationChangeBypicking(line);
            }
        }

        /// <summary>
        /// One LocationChangeExecute call per transferable line, in list order.
        /// </summary>
        protected void GenerateLocationChangeForEachSscc(List<PickedStockLine> transferableLines, Dictionary<string, decimal> transferablePallets)
        {
            foreach (var line in transferableLines)
            {
                _LocationChangeService.LocationChangeExecute(line);

            }

        }

        protected void GenerateLocationChangeForLineList(List<PickedStockLine> transferableLines)
        {
            // An empty list throws, and ValidateLocationChange turns the exception text into
            // ErrorMessage.
            if (transferableLines.Count > 0)
            {
                _LocationChangeService.LocationChangeExecute(transferableLines);
            }
            else
            {
                throw new Exception("Aucune ligne à transférer");
            }
        }

        /// <summary>
        /// Mode priority: picking with SSCC creation on unpacking wins over multi-SSCC, and all
        /// lines go in a single call only when neither applies.
        /// </summary>
        protected virtual void LocationChangeGeneration(List<PickedStockLine> transferableLines, Dictionary<string, decimal> transferablePallets)
        {
            if (IsMultipleSsccWhenUnpacking())
            {
                GenerateLocationChangeByPicking(transferableLines);
            }
            else if (_LocationChangeService.IsMultiSSCC)
            {
                GenerateLocationChangeForEachSscc(transferableLines, transferablePallets);
            }
            else
            {
                GenerateLocationChangeForLineList(transferableLines);
            }
        }
        #endregion

        #region -- Init UI Methods --
        protected virtual void SetPropertiesFromLocationTransaction()
        {
            // Labels and text values are copied only at initialisation; back navigation refreshes
            // just the lines.
            Label1 = _LocationChangeService.LocationChangeTransaction.Label1;
            Label2 = _LocationChangeService.LocationChangeTransaction.Label2;
            TextValue1 = _LocationChangeService.LocationChangeTransaction.TextValue1;
            TextValue2 = _LocationChangeService.LocationChangeTransaction.TextValue2;
            SetLinesProperties();
        }

        protected virtual void SetLinesProperties()
        {
            // Throws if the transaction has no lines, because the picked-quantity column is
            // configured from LinesTransaction.First().
            ColumnConfig = _LocationChangeService.LocationChangeTransaction.ColumnConfig;
            ColumnConfig.SetColumnParameter(_LocationChangeService.LocationChangeTransaction.LinesTransaction.First(), ColumnConfig.PickedQuantityColumn, PickedStockLine.PickedQuantityAndUnitColumn);
            Columns = ColumnConfig.SetColumns(typeof(ElementTransactionRF).Name);
            PickedLines = _LocationChangeService.LocationChangeTransaction.PickedStockLines;
            // Setting PickedLine last triggers SetLocationProposal, so Rack follows the first
            // line, or becomes empty when there is none.
            PickedLine = PickedLines.FirstOrDefault();
        }

        protected virtual void SetDestinationProperties()
        {
            // Rack is taken from the first line only when the service judges all lines to share
            // one article; otherwise Rack keeps the value SetLocationProposal gave it.
            if (_LocationChangeService.AreLinesMonoItem(PickedLines))
            {
                Rack = PickedLines.First().ProposedLocation.Code;
            }

            // Destination is filled from Rack only when it is still empty and Rack has a value.
            if (string.IsNullOrEmpty(Destination.Value) && !string.IsNullOrEmpty(Rack))
            {
                Destination.Value = Rack;
            }
        }

        protected virtual void SetPropertiesFromListToMoveLine()
        {
            // Shows the list-to-move section with its QuantitePrevueUC.
            IsVisibleListToMove = true;
            RackQuantity = ListToMoveLineOrigin.QuantitePrevueUC;

            if (_LocationChangeService.AreLinesMonoItem(PickedLines))
            {
                Rack = PickedLines.First().ProposedLocation.Code;
            }

            if (string.IsNullOrEmpty(Destination.Value) && !string.IsNullOrEmpty(Rack))
            {
                Destination.Value = Rack;
            }

            // This branch always overwrites Destination.Value, replacing the Rack default set just
            // above. EmplacementOriDest is used when Transfert1VersN is false and
            // IsEmplacementOriDestValid holds; otherwise Emplacement is used.
            if (_ListToMoveService.ListToMoveTransaction.Transfert1VersN.Equals(false) && _ListToMoveLineOrigin.IsEmplacementOriDestValid)
            {
                Destination.Value = ListToMoveLineOrigin.EmplacementOriDest.Code;
            }
            else
            {
                Destination.Value = ListToMoveLineOrigin.Emplacement.Code;
            }

            // Reselecting the first line recomputes Rack through the PickedLine setter.
            PickedLine = PickedLines.FirstOrDefault();
        }
        #endregion

        #region -- Validation UI Methods --
        /// <summary>
        /// Only the ListToMove role is checked; for any other role the method returns true.
        /// </summary>
        protected virtual bool IsListToMoveQuantityValid(List<PickedStockLine> transferableLines)
        {
            if (_LocationChangeService.LocationChangeTransaction.Role.Type.Equals(RoleRF.Roles.ListToMove))
            {
                var quantity = default(decimal);
                var stockLineQuantity = default(decimal);
                var stockLinesQuantity = default(decimal);

                foreach (var line in transferableLines)
                {
                    var stockLine = line.StockLine;
                    quantity = _LocationChangeService.IsPicking ? line.PickedQuantity : stockLine.QuantiteConditionnement;
                    // Each line is converted with its unit's coefficient: the picked quantity and
                    // picked unit when picking, otherwise the stock line's QuantiteConditionnement
                    // and UniteConditionnement.
                    stockLineQuantity = _LocationChangeService.IsPicking ? quantity * line.PickedUnit.Coefficient : quantity * stockLine.UniteConditionnement.Coefficient;
                    stockLinesQuantity += stockLineQuantity;
                }

                // For example, two picked lines of 3 at coefficient 6 sum to 36, while a planned 5
                // at coefficient 6 allows 30. 36 exceeds 30, which fails only when the
                // over-quantity option is Blocage.
                if (stockLinesQuantity > ListToMoveLineOrigin.QuantitePrevue * ListToMoveLineOrigin.UniteConditionnement.Coefficient)
                {
                    if (_LocationChangeService.LocationChangeTransaction.Option.StatutBlocageMouvementQuantitySuperieure.Equals(OptionRF.StatutBlocage.Blocage))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected virtual bool AreControledLines(List<PickedStockLine> lines)
        {
            return _LocationChangeService.ControlLines(lines);
        }

        protected virtual void LocationChangeByPickingSetUnpacking(bool unpacked, PickedStockLine pickedLine)
        {
            // The unpacking flag is set on the shared service before each call and is not reset
            // afterwards, so it keeps the last value used.
            _LocationChangeService.IsUnpacking = unpacked;
            _LocationChangeService.LocationChangeExecute(pickedLine);
        }

        protected virtual void LocationChangeByPickingUnitByUnit(PickedStockLine pickedLine)
        {
            // Si les quantités ne correspondent pas => on découpe sous les conditionnements

            var quantity = pickedLine.PickedQuantity;
            // Splits the picked quantity into executions of at most 1 each. For 3, i = 0, 1, 2
            // each execute 1, and at i = 3 the remainder is 0 and is skipped; for 2.5 the
            // executions are 1, 1 and 0.5. The line's PickedQuantity is overwritten on each pass
            // and left at the last assigned value.
            for (int i = 0; i <= (quantity - i >= 1 ? quantity - 1 : quantity); i++)
            {
                pickedLine.PickedQuantity = quantity - i >= 1 ? 1 : quantity - i;
                if (pickedLine.PickedQuantity > 0)
                {
                    LocationChangeByPickingSetUnpacking(true, pickedLine);
                }
            }
        }

        protected virtual void LocationChangeBypicking(PickedStockLine pickedLine)
        {
            // In MemeSiContenantEgalUS mode, a quantity equal to the line's QuantiteSSCC moves in
            // one call without unpacking, and any other quantity goes unit by unit.
            if (_LocationChangeService.LocationChangeTransaction.ModeNvSSCCDeconditionnement.Equals(TransactionRfBase.ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS))
            {
                if (pickedLine.PickedQuantity.Equals(pickedLine.StockLine.QuantiteSSCC))
                {
                    LocationChangeByPickingSetUnpacking(false, pickedLine);
                }
                else
                {
                    LocationChangeByPickingUnitByUnit(pickedLine);
                }
            }
            else
            {
                // In other modes, only a partial quantity picked in a unit different from the
                // article's UniteStock is split unit by unit. A partial quantity in that stock
                // unit is one unpacking call, and a full QuantiteSSCC is one call without
                // unpacking.
                if (!pickedLine.PickedQuantity.Equals(pickedLine.StockLine.QuantiteSSCC) &&
                    !pickedLine.PickedUnit.Code.Equals(pickedLine.StockLine.Article.UniteStock.Code))
                {
                    LocationChangeByPickingUnitByUnit(pickedLine);
                }
                else
                {
                    if (!pickedLine.PickedQuantity.Equals(pickedLine.StockLine.QuantiteSSCC))
                    {
                        LocationChangeByPickingSetUnpacking(true, pickedLine);
                    }
                    else
                    {
                        LocationChangeByPickingSetUnpacking(false, pickedLine);
                    }
                }
            }
        }

        /// <summary>
        /// Called from the PickedLine setter. A null or excluded line clears Rack; any exception,
        /// such as a line without ProposedLocation, is swallowed and leaves Rack unchanged.
        /// </summary>
        protected virtual void SetLocationProposal()
        {
            try
            {
                if (PickedLine != null && !PickedLine.IsExcluded)
                {
                    Rack = PickedLine.ProposedLocation.Code;
                }
                else
                {
                    Rack = string.Empty;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Validation runs only for a non-empty destination on a transaction marked
        /// IsValidatableByScan. On failure the entry is cleared and refocused.
        /// TryToValidateLocationChange catches its own errors, so this catch covers failures
        /// outside it, such as the Entry cast.
        /// </summary>
        protected virtual async Task TryToValidateLocationChangeFromUnfocus(object obj)
        {
            try
            {
                if (IsDestinationNotEmpty() && _LocationChangeService.LocationChangeTransaction.IsValidatableByScan)
                {
                    var isDestinationEntryValid = await TryToValidateLocationChange();

                    if (isDestinationEntryValid == false)
                    {
                        Destination.Value = string.Empty;
                        SetFocusEntry((Entry)obj);
                    }
                }
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exception.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        #endregion
        #endregion
    }
}
