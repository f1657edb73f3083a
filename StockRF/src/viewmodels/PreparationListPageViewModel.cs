/*
 * Backs a page that lists preparation sheets as grid lines, lets the user pick one line, and
 * routes to a scan, free or push page for it, to a location list, or back. The preparation service
 * is the shared state: every loader reads from it or writes to it, and it is handed on to each
 * next page through navigation parameters. A page passing a service back replaces the current one.
 * Initialization reads the service's transaction into columns and lines, clears the current
 * pallet, location and overpacking, picks a location, loads location lines and selects a default
 * line, in that order. Opening a line validates the selection, loads that sheet's transaction,
 * shows any message, and then either goes to the scan page or locks the sheet and goes to the push
 * or free page.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using System.Windows.Input;
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class PreparationListPageViewModel : ViewModelBase
    {
        //----------------------------------------------------------------
        #region ATTRIBUTES ---------------------------------------------
        //----------------------------------------------------------------

        protected IPreparationService _PreparationService;

        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
        /// <summary>
        /// Backing list for Lines, which the code only ever replaces by assigning through the
        /// property. SetProperty compares a List by reference, so a change reaches the grid only
        /// when a different list instance is assigned.
        /// </summary>
        protected List<ElementTransactionRF> _Lines;
        /// <summary>
        /// Read directly by the loading, locking and navigation methods; null means no line is
        /// chosen, which IsSelectedLineValid rejects before any of them run.
        /// </summary>
        protected ElementTransactionRF _SelectedLine;

        #endregion
        //----------------------------------------------------------------
        #region PROPERTIES ---------------------------------------------
        //----------------------------------------------------------------

        //----------------------------------------------------------------
        //UI properties

        public ElementTransactionRF SelectedLine
        {
            get => _SelectedLine;
            set => SetProperty(ref _SelectedLine, value);
        }
        public List<ElementTransactionRF> Lines
        {
            get => _Lines;
            set => SetProperty(ref _Lines, value);
        }
        public ColumnConfig ColumnConfig
        {
            get => _ColumnConfig;
            set => SetProperty(ref _ColumnConfig, value);
        }
        public Columns Columns
        {
            get => _Columns;
            set => SetProperty(ref _Columns, value);
        }

        /// <summary>
        /// Plain auto-property without change notification; TryToFilterAndRefreshList flips it and
        /// passes it to the factory as the filter argument.
        /// </summary>
        public bool IsFilteredOne { get; set; }

        //----------------------------------------------------------------
        //Commands

        public virtual ICommand DetailCommand { get; private set; }
        public virtual ICommand LocationCommand { get; private set; }
        public virtual ICommand OneAllCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand DoubleTappedCommand { get; private set; }
        public virtual ICommand EntryFocusedCommand { get; private set; }

        #endregion
        //----------------------------------------------------------------
        #region CONSTRUCTORS/DESTRUCTORS -------------------------------
        //----------------------------------------------------------------

        public PreparationListPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _PreparationService = PreparationServiceFactory.New();

            //----------------------------------------------------------------
            //Grid Columns                
            _Columns = new Columns();

            // Starts false, so the first OneAll press switches the list to the filtered form, the
            // second back to the full one, and so on.
            IsFilteredOne = false;

            //Command initialisation

            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);
            // Each navigating command takes its CanExecute from the base CanNavigate property and
            // is re-evaluated when that property changes.
            DetailCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);
            LocationCommand = new DelegateCommand(DoLocationCommand).ObservesCanExecute(() => CanNavigate);
            OneAllCommand = new DelegateCommand(DoOneAllCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            // Double-tapping a row runs the same handler as the Detail command, so both follow the
            // same lock-and-route path.
            DoubleTappedCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);
        }

        #endregion
        //----------------------------------------------------------------
        #region COMMANDS METHODS ---------------------------------------

        protected virtual void DoEntryFocusedCommand(Object obj)
        {
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// The method is async void because DelegateCommand takes an Action; the actual work is the
        /// Task passed to ExecuteTask.
        /// </summary>
        protected virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToLockPreparationAndRouteNavigation);
        }

        protected virtual async void DoLocationCommand()
        {
            await ExecuteTask(TryToLoadLocationsAndNavigateToPreparationLocationList);
        }

        protected virtual async void DoOneAllCommand()
        {
            await ExecuteTask(TryToFilterAndRefreshList);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        #endregion
        //----------------------------------------------------------------
        #region DATA INITIALIZATION METHODS ----------------------------
        //----------------------------------------------------------------

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // Any exception from DoInitialize is logged and shown in a navigation-error dialog
                // instead of leaving this method.
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception exc)
            {
                LogException(Common.NavigationError, exc);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exc.Message, Common.OK);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only a back navigation rebuilds the sheets transaction and reinitializes;
                // InitializeAsync covers the first arrival.
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    // Rebuilds the transaction before DoInitialize re-reads columns and lines, so
                    // a page that changed a sheet finds it refreshed when the user returns.
                    await ExecuteTask(DoRefreshList);
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception exc)
            {
                LogException(Common.NavigationError, exc);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exc.Message, Common.OK);
            }
        }

        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                //Data passed to page
                if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                {
                    // A service passed by the calling page replaces the one created in the
                    // constructor, so pages share one service instance; columns and lines are
                    // re-read only in this case.
                    _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);
                    SetPropertiesFromPreparationTransaction();
                }
                // Runs on every initialization, whether or not a service was passed, so the
                // current pallet, location and overpacking never carry over into this list.
                ResetCurrentLocationAndPalletsList();
                if (parameters.ContainsKey(PreparationService.PreparationLocationsListKey))
                {
                    _PreparationService.PreparationLocationsList = parameters.GetValue<List<Location>>(PreparationService.PreparationLocationsListKey);
                }
                // Defaults the location to the first entry of the list; it has to run after the
                // list is taken from the parameters and before the explicit choice below. Example:
                // list [A, B] with B passed as selected gives B; with no selection passed it gives
                // A.
                SetPreparationLocation();
                if (parameters.ContainsKey(PreparationService.PreparationSelectedLocationKey))
                {
                    _PreparationService.PreparationLocation = parameters.GetValue<Location>(PreparationService.PreparationSelectedLocationKey);
                }
            });
            // The returned success flag is ignored here; a failure only leaves its text in
            // ErrorMessage.
            await LoadLocationsLines();
            // Runs after the lines are set and only selects the first line when nothing is
            // selected yet, so an existing selection survives a reinitialization.
            SelectLineByDefault();
        }
        public virtual async Task DoRefreshList()
        {
            await Task.Run(() =>
            {
                // Passes false as the filter argument, the position IsFilteredOne takes in
                // TryToFilterAndRefreshList; Lines itself is reassigned later by
                // SetPropertiesFromPreparationTransaction.
                _PreparationService.PreparationTransaction = PreparationTransactionFactory.GetPreparationSheetsTransaction(true, false);
            });
        }
        protected virtual async Task NavigateBackWithSelectedLocation()
        {
            NavigationParameters _NavigationParameters = new NavigationParameters();
            _NavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            _NavigationParameters.Add(PreparationService.PreparationSelectedLocationKey, _SelectedLine);
            await NavigationService.GoBackAsync(_NavigationParameters);
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateToPreparationScanPage()
        {
            NavigationParameters _NavigationParameters = new NavigationParameters();
            _NavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            _NavigationParameters.Add(PreparationService.PreparationSelectedKey, _SelectedLine.BonPreparation);
            // Only the scan page gets this flag telling it that it was opened from the list; the
            // free and push pages receive just the service and the selected sheet.
            _NavigationParameters.Add(PreparationService.PreparationNavigationFromList, true);
            await NavigationService.NavigateAsync(
                NavigationUris.PreparationScanPage,
                _NavigationParameters);
        }
        protected virtual async Task NavigateToPreparationFreePage()
        {
            NavigationParameters _NavigationParameters = new NavigationParameters();
            _NavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            _NavigationParameters.Add(PreparationService.PreparationSelectedKey, _SelectedLine.BonPreparation);
            await NavigationService.NavigateAsync(
                NavigationUris.PreparationFreePage, 
                _NavigationParameters);
        }

        protected virtual async Task NavigateToPreparationPushPage()
        {
            NavigationParameters _NavigationParameters = new NavigationParameters();
            _NavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            _NavigationParameters.Add(PreparationService.PreparationSelectedKey, _SelectedLine.BonPreparation);
            await NavigationService.NavigateAsync(
                NavigationUris.PreparationPushPage, 
                _NavigationParameters);
        }

        protected virtual async Task NavigateToPreparationLocationList()
        {
            NavigationParameters _NavigationParameters = new NavigationParameters();
            _NavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(
                NavigationUris.PreparationLocationListPage, 
                _NavigationParameters);
        }

        #endregion
        //----------------------------------------------------------------
        //Methods

        protected virtual void SetPropertiesFromPreparationTransaction()
        {
            // ColumnConfig builds the grid columns, which replace the empty Columns instance
            // created in the constructor.
            ColumnConfig = _PreparationService.PreparationTransaction.ColumnConfig;
            Columns = ColumnConfig.SetColumns();
            Lines = _PreparationService.PreparationTransaction.LinesTransaction;
        }

        protected void SelectLineByDefault()
        {
            if (SelectedLine == null && Lines != null && Lines.Count > 0)
                SelectedLine = Lines.First();
        }

        protected virtual async Task TryToLockPreparationAndRouteNavigation()
        {
            try
            {
                // Nothing runs without a selected line; the steps then run strictly in order, so
                // the message and the routing both see the transaction just loaded for that sheet.
                if (IsSelectedLineValid() && IsPreparationLocationValid())
                {
                    await LoadTransactionForSelectedPreparation();
                    await ShowTransactionMessage();
                    await RouteToPreparation();
                }
            }
            catch (Exception exc)
            {
                // If displaying the first alert throws, a second alert shows that exception; an
                // exception from the second alert leaves the method.
                try
                {
                    await PageDialogService.DisplayAlertAsync("", exc.Message, Common.OK);
                }
                catch (Exception exc2)
                {
                    await PageDialogService.DisplayAlertAsync("", exc2.Message, Common.OK);
                }
            }
        }
        protected virtual async Task LoadTransactionForSelectedPreparation()
        {
            await Task.Run(() => 
            {
                // Loads by the sheet number of the selected line, on a background thread.
                _PreparationService.LoadTransaction(_SelectedLine.BonPreparation.NumeroBonPreparation);
            });
        }
        protected virtual Boolean IsSelectedLineValid()
        {
            return _SelectedLine != null;
        }
        protected virtual Boolean IsPreparationLocationValid()
        {
            // Accepts every location here; it is a virtual hook checked together with the
            // selection before anything is loaded.
            return true;
        }

        protected virtual async Task RouteToPreparation()
        {
            // A sheet with a non-empty comment goes to the scan page without being locked; only
            // sheets without one are locked and routed by input mode.
            if (!String.IsNullOrEmpty(_SelectedLine.BonPreparation.Commentaire))
            {
                await NavigateToPreparationScanPage();
            }
            else
            {
                // Tracks whether the lock call returned, so a failure during routing unlocks only
                // a sheet this method actually locked; a failing LockPreparation leaves it false
                // and no unlock is tried.
                Boolean isLocked = false;
                try
                {
                    await LockPreparation();
                    isLocked = true;
                    await RouteToPreparationPushOrFree();
                }
                catch (Exception exc)
                {
                    if (isLocked)
                        await UnlockPreparation();
                    await PageDialogService.DisplayAlertAsync(Common.Error, exc.Message, Common.OK);
                }
            }
        }

        protected virtual async Task LockPreparation()
        {
            // Locking is skipped when no line is selected or Params.IsMultiPreparateur is set;
            // UnlockPreparation uses the same condition, so an unlock only follows a lock attempt
            // made under the same settings.
            if (_SelectedLine != null && !Params.IsMultiPreparateur)
            {
                await Task.Run(() =>
                {
                    _PreparationService.LockPreparationSheet(_SelectedLine.BonPreparation);
                });
            }
        }

        protected virtual async Task UnlockPreparation()
        {
            if (_SelectedLine != null && !Params.IsMultiPreparateur)
            {
                await Task.Run(() =>
                {
                    _PreparationService.UnlockPreparationSheet(_SelectedLine.BonPreparation);
                });
            }
        }

        protected virtual async Task RouteToPreparationPushOrFree()
        {
            // The input mode comes from NavigationManager.CurrentOption; any mode other than Free
            // or Push unlocks the sheet locked by RouteToPreparation and shows a message without
            // throwing, so its catch block does not run.
            switch (NavigationManager.CurrentOption.ModeSaisie)
            {
                case OptionRF.ModesSaisie.Free:
                    await NavigateToPreparationFreePage();
                    break;
                case OptionRF.ModesSaisie.Push:
                    await NavigateToPreparationPushPage();
                    break;
                default:
                    await UnlockPreparation();
                    await PageDialogService.DisplayAlertAsync("", translations.message.InvalidInputMode, Common.OK);
                    break;
            }
        }

        protected virtual async Task TryToLoadLocationsAndNavigateToPreparationLocationList()
        {
            try
            {
                // LoadLocationsLines reports failure by returning false rather than throwing, and
                // leaves the reason in ErrorMessage, which is shown here under the incorrect-scan
                // title.
                if (await LoadLocationsLines())
                {
                    await NavigateToPreparationLocationList();
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync(translations.message.IncorrectScan, ErrorMessage, Common.OK);
                }
            }
            catch (Exception exc)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, exc.Message, Common.OK);
            }
        }

        protected virtual async Task<Boolean> LoadLocationsLines()
        {
            // The flag is captured by the lambda, set inside Task.Run and read only after the
            // await, so its value here is the final outcome of the load.
            Boolean isPreparationAccessible = false;
            await Task.Run(() =>
            {
                try
                {
                    _PreparationService.LoadLocationLines();
                    isPreparationAccessible = true;
                }
                catch (Exception exc)
                {
                    isPreparationAccessible = false;
                    ErrorMessage = exc.Message;
                }
            });
            return isPreparationAccessible;
        }

        protected virtual async Task TryToFilterAndRefreshList()
        {
            Boolean isPreparationListLoaded = false;
            await Task.Run(() =>
            {
                try
                {
                    // The filter flips before the fetch, so the new value is the one requested.
                    // Example: false becomes true and the factory is called with (true, true).
                    IsFilteredOne = !IsFilteredOne;
                    _PreparationService.PreparationTransaction = PreparationTransactionFactory.GetPreparationSheetsTransaction(true, IsFilteredOne);
                    // Assigning a new list through the property is what makes the grid show the
                    // refreshed lines.
                    Lines = _PreparationService.PreparationTransaction.LinesTransaction;
                    isPreparationListLoaded = true;
                }
                catch (Exception exc)
                {
                    isPreparationListLoaded = false;
                    ErrorMessage = exc.Message;
                }
            });
            // On failure the exception text is shown with an empty title; a success shows nothing.
            if (!isPreparationListLoaded)
            {
                await PageDialogService.DisplayAlertAsync("", ErrorMessage, Common.OK);
            }
        }

        protected virtual void ResetCurrentLocationAndPalletsList()
        {
            // Clears the pallet, location and overpacking only when a service is present.
            if (_PreparationService != null)
            {
                _PreparationService.ClearCurrentPallet();
                _PreparationService.ClearCurrentLocation();
                _PreparationService.ClearCurrentOverPacking();
            }
        }

        protected virtual void SetPreparationLocation()
        {
            // An empty list leaves the current PreparationLocation as it was.
            if (!_PreparationService.PreparationLocationsList.Count.Equals(0))
                _PreparationService.PreparationLocation = _PreparationService.PreparationLocationsList[0];
        }

        protected virtual async Task ShowTransactionMessage()
        {
            String message = GetTransactionMessage();
            // A null or empty message from the service skips the dialog, so routing goes on
            // without a pause.
            if (!String.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(Common.Information, message, Common.OK);
            }
        }

        protected virtual String GetTransactionMessage()
        {
            return _PreparationService.GetTransactionMessage();
        }
    }
}
