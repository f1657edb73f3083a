/*
 * View model for a list of expected receptions shown in a grid. A reception service object holds
 * the shared state: the list transaction, the chosen reception and the selected location. The view
 * model builds columns and lines from that service and passes the same instance on to the detail
 * and location pages. Opening a line loads that reception's transaction, settles its receiving
 * location with the user, shows any transaction message, and then navigates. Returning to the page
 * reloads the list with the current filter and re-reads the service from the navigation
 * parameters.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;
using com.jallarel.dotnet.stocksrf.translations;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class ReceptionExpectedListPageViewModel : ViewModelBase
    {
        #region --- Attributes ---

        /// <summary>
        /// Starts as a factory instance and is replaced in DoInitialize when the navigation
        /// parameters carry one. The same instance is handed to the pages this one navigates to.
        /// </summary>
        protected IReceptionExpectedService _ReceptionService;

        protected ColumnConfig _ColumnConfig;

        protected Columns _Columns;

        /// <summary>
        /// Never changed item by item: LoadLines always assigns a new collection, so the grid sees
        /// a property change.
        /// </summary>
        protected ObservableCollection<ElementTransactionRF> _Lines;

        protected ElementTransactionRF _SelectedLine;

        #endregion //--- Attributes ---
        #region --- Properties ---

        public ElementTransactionRF SelectedLine { get { return _SelectedLine; } set { SetProperty(ref _SelectedLine, value); } }

        public ObservableCollection<ElementTransactionRF> Lines { get { return _Lines; } set { SetProperty(ref _Lines, value); } }

        public ColumnConfig ColumnConfig { get { return _ColumnConfig; } set { SetProperty(ref _ColumnConfig, value); } }

        public Columns Columns { get { return _Columns; } set { SetProperty(ref _Columns, value); } }

        /// <summary>
        /// Filter flag passed to the list transaction factory; OneAllCommand flips it before each
        /// reload. It raises no change notification.
        /// </summary>
        public Boolean IsFilteredOne { get; set; }

        #endregion //--- Properties ---

        #region  --- Commands ---

        public virtual ICommand DetailCommand { get; private set; }

        public virtual ICommand LocationCommand { get; private set; }

        public virtual ICommand OneAllCommand { get; private set; }

        public virtual ICommand EndCommand { get; private set; }

        public virtual ICommand DoubleTappedCommand { get; private set; }

        public virtual ICommand EntryFocusedCommand { get; private set; }

        #endregion //--- Commands ---

        #region --- Constructors ---

        public ReceptionExpectedListPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
                : base(navigationService, dialogService)
        {
            _ReceptionService = ReceptionExpectedServiceFactory.New();
            _Columns = new Columns();
            IsFilteredOne = false;

            #region --- Commands ---

            EntryFocusedCommand = new DelegateCommand<Object>(DoEntryFocusedCommand);
            // Prism re-evaluates CanExecute whenever CanNavigate changes, so these commands are
            // disabled while it is false.
            DetailCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);
            LocationCommand = new DelegateCommand(DoLocationCommand).ObservesCanExecute(() => CanNavigate);
            OneAllCommand = new DelegateCommand(DoOneAllCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            // A double tap on a row runs the same path as the detail command.
            DoubleTappedCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);

            #endregion //--- Commands ---
        }

        #endregion //--- Constructors ---

        #region --- Methods ---

        #region --- Commands ---

        /// <summary>
        /// The command parameter is cast to an Entry before focusing, so the binding must pass the
        /// entry control itself.
        /// </summary>
        protected virtual void DoEntryFocusedCommand(Object obj)
        {
            (obj as Entry).Focus();
        }

        protected virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToLoadReceptionAndNavigateToReceptionExpected);
        }

        protected virtual async void DoLocationCommand()
        {
            await ExecuteTask(TryToNavigateToLocationList);
        }

        protected virtual async void DoOneAllCommand()
        {
            await ExecuteTask(() => TryToFilterAndRefreshList());
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(() => NavigateBack());
        }

        #endregion //--- Commands ---

        #region --- Navigation ---

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // Failures while reading the parameters are logged and then shown in an alert
                // whose body is the exception message.
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception exc)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc);

                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only a back navigation triggers the reload; other navigation modes leave the
                // list as it is.
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back) == true)
                {
                    // The refresh runs first, so the current service gets a new list transaction.
                    // DoInitialize then replaces the service and rebuilds columns and lines only
                    // if the parameters carry one.
                    await ExecuteTask(DoRefreshList);
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception exc)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc);

                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), exc.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                // Without the service key, columns and lines are left untouched and only the
                // default selection runs.
                if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedServiceKey) == true)
                {
                    _ReceptionService = parameters.GetValue<IReceptionExpectedService>(ReceptionExpectedService.ReceptionExpectedServiceKey);
                    SetPropertiesFromReceptionTransaction();
                }
            });

            // Runs after the background work, so Lines is already loaded when the first line is
            // picked.
            SelectLineByDefault();
        }

        public virtual async Task DoRefreshList()
        {
            await Task.Run(() =>
            {
                // Replaces the service's list transaction using the current filter flag; LoadLines
                // then reads its lines.
                _ReceptionService.ReceptionExpectedListTransaction =
                    ReceptionExpectedTransactionFactory.GetReceptionExpectedListTransaction(true, IsFilteredOne);

                LoadLines();
            });
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateToReceptionExpected()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionService);
            // The detail page gets both the shared service and the reception of the selected line.
            // Callers check that SelectedLine is not null before reaching this point.
            navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedSelectedKey, SelectedLine.ReceptionExpected);

            await NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedPage, navigationParameters);
        }

        protected virtual async Task NavigateToLocationList()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionService);

            await NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedLocationListPage, navigationParameters);
        }

        #endregion //--- Navigation ---

        #region --- List ---

        protected virtual void SetPropertiesFromReceptionTransaction()
        {
            // ColumnConfig must be assigned first because the next line builds the grid columns
            // from it.
            ColumnConfig = _ReceptionService.ReceptionExpectedListTransaction.ColumnConfig;
            Columns = ColumnConfig.SetColumns();
            LoadLines();
        }

        protected virtual void LoadLines()
        {
            Lines = new ObservableCollection<ElementTransactionRF>(_ReceptionService.ReceptionExpectedListTransaction.LinesTransaction);
        }

        protected virtual void SelectLineByDefault()
        {
            // An existing selection is kept. For example, with three lines and nothing selected,
            // the first line becomes selected; with a line already selected, nothing changes.
            if (SelectedLine == null && Lines != null && Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }

        protected virtual async Task TryToLoadReceptionAndNavigateToReceptionExpected()
        {
            try
            {
                // Vérifier que la ligne sélectionnée et l'emplacement sont valides
                // puis appeler la méthode de service web pour obtenir la réception prévue à partir du code
                if (IsSelectedLineValid() == true && IsReceptionLocationValid() == true)
                {
                    // Each step below is awaited in turn, and any exception skips the rest.
                    // Navigation therefore happens only when loading, the location change and the
                    // message all succeed.
                    await LoadTransactionForSelectedReception(SelectedLine.ReceptionExpected.Code);

                    // Si l'emplacement de réception de la transaction est vide
                    // appeler la méthode de service web pour définir l'emplacement de réception à l'emplacement sélectionné
                    await ChangeReceivingLocation();

                    // Si la transaction contient un message de transaction ==> le montrer dans un popup
                    await ShowTransactionMessage();

                    // Naviguer vers la page de la réception prévue
                    await NavigateToReceptionExpected();
                }
            }
            catch (Exception exc)
            {
                // Afficher le message d'erreur retourné par la méthode de service web
                try
                {
                    // If showing this alert throws, the inner catch shows the new exception's
                    // message instead.
                    await PageDialogService.DisplayAlertAsync(string.Empty, exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
                catch (Exception exc2)
                {
                    await PageDialogService.DisplayAlertAsync(string.Empty, exc2.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
        }

        /// <summary>
        /// Runs the service load on a worker thread so the page stays responsive. The loaded
        /// reception is then read from the service by the location checks.
        /// </summary>
        protected virtual async Task LoadTransactionForSelectedReception(string receptionExpectedCode)
        {
            await Task.Run(() =>
            {
                _ReceptionService.LoadReceptionExpectedTransaction(receptionExpectedCode);
            });
        }

        protected virtual Boolean IsSelectedLineValid()
        {
            return (SelectedLine != null);
        }

        protected virtual Boolean IsReceptionLocationValid()
        {
            // Always true here, so the guard depends only on the selected line unless an override
            // changes it.
            return true;
        }

        protected virtual async Task LockReceptionExpected()
        {
            if (SelectedLine != null)
            {
                await Task.Run(() =>
                {
                });
            }
        }

        protected virtual async Task UnlockReceptionExpected()
        {
            if (SelectedLine != null)
            {
                await Task.Run(() =>
                {
                });
            }
        }

        /// <summary>
        /// Errors are shown under the localized Error title instead of the empty title used when
        /// opening a line.
        /// </summary>
        protected virtual async Task TryToNavigateToLocationList()
        {
            try
            {
                await NavigateToLocationList();
            }
            catch (Exception exc)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exc.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task TryToFilterAndRefreshList()
        {
            // Captured by the worker lambda so that the alert, which needs the awaiting context,
            // is shown only after the background work ends.
            Boolean isReceptionListLoaded = false;

            await Task.Run(() =>
            {
                try
                {
                    // The flag flips before the reload. For example, false becomes true, and the
                    // list transaction is requested with true.
                    IsFilteredOne = !IsFilteredOne;

                    _ReceptionService.ReceptionExpectedListTransaction =
                        ReceptionExpectedTransactionFactory.GetReceptionExpectedListTransaction(true, IsFilteredOne);

                    LoadLines();

                    isReceptionListLoaded = true;
                }
                catch (Exception exc)
                {
                    isReceptionListLoaded = false;
                    // The message is kept in ErrorMessage so it can be shown after the worker task
                    // returns.
                    ErrorMessage = exc.Message;
                }
            });

            if (isReceptionListLoaded == false)
            {
                await PageDialogService.DisplayAlertAsync(string.Empty, ErrorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task ShowTransactionMessage()
        {
            String transactionMessage = GetTransactionMessage();

            // Null and empty messages both skip the popup.
            if (string.IsNullOrEmpty(transactionMessage) == false)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), transactionMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual String GetTransactionMessage()
        {
            return _ReceptionService.GetTransactionListMessage();
        }

        /// <summary>
        /// Three cases follow. An empty receiving location is set to the selected location. A
        /// different one asks the user to choose. A matching one needs no action.
        /// </summary>
        protected virtual async Task ChangeReceivingLocation()
        {
            // This check must come first: when it is false, ReceivingLocation is not null, so the
            // Equals call below cannot fail on a null receiver.
            if (IsReceivingLocationEmpty() == true)
            {
                await SetReceptionExpectedReceivingLocation(_ReceptionService.Location);
            }
            else if (IsReceivingLocationDifferentOfSelectedLocation() == true)
            {
                if (await PageDialogService.DisplayAlertAsync(string.Empty,
                    Common.ResourceManager.GetString("TheExpectedReceivingLocationIsDifferentFromTheSelectedLocation", Config.SelectedLanguage)
                    + "\n"
                    + Common.ResourceManager.GetString("ChangeTheExpectedReceivingLocation", Config.SelectedLanguage),
                    Common.ResourceManager.GetString("Yes", Config.SelectedLanguage),
                    Common.ResourceManager.GetString("No", Config.SelectedLanguage)))
                {
                    //L'utilisateur à indiqué vouloir confirmer le changement de l'emplacement de réception
                    await SetReceptionExpectedReceivingLocation(_ReceptionService.Location);
                }
                else
                {
                    //L'utilisateur à indiqué vouloir rester avec l'emplacement de réception d'origine
                    _ReceptionService.Location = _ReceptionService.ReceptionExpected.ReceivingLocation;
                }
            }
        }

        protected virtual Boolean IsReceivingLocationEmpty()
        {
            // Null-conditional access treats a missing service, reception, location or code the
            // same as an empty code.
            return string.IsNullOrEmpty(_ReceptionService?.ReceptionExpected?.ReceivingLocation?.Code);
        }

        protected virtual Boolean IsReceivingLocationDifferentOfSelectedLocation()
        {
            // Equality follows the Location type's Equals, so what counts as different depends on
            // how that type compares.
            return (_ReceptionService.ReceptionExpected.ReceivingLocation.Equals(_ReceptionService.Location) == false);
        }

        protected virtual async Task SetReceptionExpectedReceivingLocation(Location location)
        {
            await Task.Run(() =>
            {
                // The service applies the change to its current reception; the call runs off the
                // UI thread.
                _ReceptionService.SetReceptionExpectedReceivingLocation(_ReceptionService.ReceptionExpected, location);
            });
        }

        #endregion //--- List ---

        #endregion //--- Methods ---
    }
}
