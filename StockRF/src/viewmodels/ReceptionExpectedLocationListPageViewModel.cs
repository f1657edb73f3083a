/*
 * Shows the locations offered by a reception-expected service, received through navigation
 * parameters, and lets the user pick one. Validate requires a selected line, stores it as the
 * service's Location and goes back with the same service in the navigation parameters. If nothing
 * is selected, an alert is shown instead. End goes back without parameters. Both commands are
 * enabled according to the inherited CanNavigate flag.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels {
    public class ReceptionExpectedLocationListPageViewModel : ViewModelBase {

        #region -- Private properties --

        /// <summary>
        /// Stays null until InitializeAsync finds the service key; LoadLines and
        /// SetReceptionLocation dereference it.
        /// </summary>
        protected IReceptionExpectedService _ReceptionExpectedService;
        protected ObservableCollection<Location> _Lines;
        protected Location _SelectedLine;

        #endregion

        #region -- Public properties --

        public Location SelectedLine {
            get { return _SelectedLine; }
            set { SetProperty(ref _SelectedLine, value); }
        }

        /// <summary>
        /// LoadLines assigns a new collection instead of filling this one, so SetProperty raises
        /// the change notification for the whole list.
        /// </summary>
        public ObservableCollection<Location> Lines {
            get { return _Lines; }
            set { SetProperty(ref _Lines, value); }
        }

        #endregion

        #region -- Commands --

        public virtual System.Windows.Input.ICommand ValidateCommand { get; private set; }
        public virtual System.Windows.Input.ICommand EndCommand { get; private set; }
        public virtual System.Windows.Input.ICommand EntryFocusedCommand { get; private set; }

        #endregion

        #region -- Constructor --

        public ReceptionExpectedLocationListPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService) {
            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);
            // ObservesCanExecute re-queries CanExecute whenever CanNavigate raises a property
            // change, which enables or disables the bound control.
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        #endregion

        #region - - Command implementation -- 

        /// <summary>
        /// The command parameter must be an Entry; any other object makes the cast throw.
        /// </summary>
        protected virtual void DoEntryFocusedCommand(object obj) {
            ((Entry)obj).Focus();
        }

        protected virtual async void DoValidateCommand() {
            await ExecuteTask(ControlSelectionAndNavigateToReception);
        }

        protected virtual async void DoEndCommand() {
            await ExecuteTask(NavigateBack);
        }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Errors during initialisation are logged and shown in an alert rather than thrown to the
        /// navigation caller.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters) {
            try {
                await ExecuteTaskWithParameters(InitialiseLocationChangeDetail, parameters);
            } catch (Exception e) {
                LogException(Common.NavigationError, e);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, e.Message, Common.OK);
            }
        }

        #endregion

        #region -- Private helpers --

        protected virtual async Task InitialiseLocationChangeDetail(INavigationParameters parameters) {
            await Task.Run(() => {
                // Without the key nothing is assigned, so Lines keeps its previous value, which is
                // null on first load.
                if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedServiceKey)) {
                    _ReceptionExpectedService = parameters.GetValue<IReceptionExpectedService>(ReceptionExpectedService.ReceptionExpectedServiceKey);
                    LoadLines();
                }
            });
        }

        /// <summary>
        /// The same service instance goes back, now carrying the chosen Location for the previous
        /// page to read.
        /// </summary>
        protected virtual async Task NavigateBackWithSelectedLocation() {
            var parameters = new NavigationParameters {
                { ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionExpectedService },
            };
            await NavigationService.GoBackAsync(parameters);
        }

        protected virtual async Task NavigateBack() {
            await NavigationService.GoBackAsync();
        }

        protected virtual void LoadLines() {
            // The list's items are copied into a new collection, so later changes to LocationsList
            // do not appear until this runs again.
            Lines = new ObservableCollection<Location>(_ReceptionExpectedService.LocationsList);
        }

        protected virtual async Task ControlSelectionAndNavigateToReception() {
            // Set inside the background task and read after the await, which decides between
            // navigating and alerting.
            var isLocationValid = false;
            await Task.Run(() => {
                try {
                    if (IsSelectedLineValid()) {
                        isLocationValid = true;
                    }
                } catch (Exception ex) {
                    // After an exception, ErrorMessage is set and the flow still ends in the
                    // no-selection alert below.
                    isLocationValid = false;
                    ErrorMessage = ex.Message;
                }
            });

            if (isLocationValid) {
                SetReceptionLocation();
                await NavigateBackWithSelectedLocation();
            } else {
                // The alert has an empty title.
                await PageDialogService.DisplayAlertAsync("", message.NoSelectedLocation, Common.OK);
            }
        }

        protected virtual bool IsSelectedLineValid() {
            // Only null is rejected; any selected Location counts as valid.
            return null != SelectedLine;
        }

        protected virtual void SetReceptionLocation() {
            // Changes the shared service object itself, which is what
            // NavigateBackWithSelectedLocation passes back.
            _ReceptionExpectedService.Location = SelectedLine;
        }

        #endregion
    }
}
