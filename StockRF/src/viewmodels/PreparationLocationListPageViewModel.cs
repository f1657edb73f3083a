/*
 * View model for a page that lists preparation locations. On initialization it reads a preparation
 * service from the navigation parameters and exposes that service's location lines for binding.
 * The validate command checks that a line is selected. If one is, it navigates back with both the
 * service and the chosen location; if not, it shows an alert. The end command navigates back with
 * no parameters. Both navigation commands are enabled through CanNavigate, and their work runs
 * through the ExecuteTask helper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class PreparationLocationListPageViewModel : ViewModelBase
    {
        #region data and properties
        /// <summary>
        /// Received from the calling page during initialization and handed back unchanged on
        /// validation. It stays null if the parameter key is absent.
        /// </summary>
        protected IPreparationService _PreparationService;
        protected List<models.Location> _Lines;
        protected models.Location _SelectedLine;

        public models.Location SelectedLine
        {
            get { return _SelectedLine; }
            set { SetProperty(ref _SelectedLine, value); }
        }

        public List<models.Location> Lines
        {
            get { return _Lines; }
            set { SetProperty(ref _Lines, value); }
        }

        public virtual System.Windows.Input.ICommand ValidateCommand { get; private set; }
        public virtual System.Windows.Input.ICommand EndCommand { get; private set; }
        public virtual System.Windows.Input.ICommand EntryFocusedCommand { get; private set; }
        #endregion

        #region constructor and overrides
        public PreparationLocationListPageViewModel(INavigationService navigationService,
                                                IPageDialogService dialogService) : base (navigationService, dialogService)
        {
            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);

            // ObservesCanExecute ties each command's enabled state to CanNavigate, so the command
            // is re-evaluated whenever that property raises change notification.
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        /// <summary>
        /// The command parameter must be an Entry; any other type makes the cast throw.
        /// </summary>
        protected virtual void DoEntryFocusedCommand(object obj) { ((Entry)obj).Focus(); }

        protected virtual async void DoValidateCommand() { await ExecuteTask(ControlSelectionAndNavigateToPreparation); }

        protected virtual async void DoEndCommand() { await ExecuteTask(NavigateBack); }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // Any exception from loading is logged and shown to the user as an alert with its
                // message, instead of being propagated to the navigation caller.
                await ExecuteTaskWithParameters(InitialiseLocationChangeDetail, parameters);
            }
            catch (Exception e)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public async override void OnNavigatedTo(INavigationParameters parameters) { }

        protected virtual async Task InitialiseLocationChangeDetail(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                // If the key is missing, neither the service nor Lines is assigned, so Lines keeps
                // its previous value.
                if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                {
                    _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);
                    // Lines is set to the list the service exposes, through the setter, so
                    // bindings see the change.
                    Lines = _PreparationService.LocationLines;
                }
            }
            );
        }

        protected virtual async Task NavigateBackWithSelectedLocation()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            // The chosen location travels under its own key beside the service, so the page being
            // returned to can read both.
            parameters.Add(PreparationService.PreparationSelectedLocationKey, _SelectedLine);
            await NavigationService.GoBackAsync(parameters);
        }

        protected virtual async Task NavigateBack() { await NavigationService.GoBackAsync(); }

        protected virtual async Task ControlSelectionAndNavigateToPreparation()
        {
            // Starts false so that an exception during the check falls through to the alert
            // branch.
            bool isPreparationAccessible = false;
            await Task.Run(() =>
            {
                try
                {
                    if (IsSelectedLineValid())
                        isPreparationAccessible = true;
                }
                catch (Exception e)
                {
                    isPreparationAccessible = false;
                    // The exception text is kept in ErrorMessage, while the user still sees the
                    // no-selection alert below.
                    ErrorMessage = e.Message;
                }
            }
         );

            if (isPreparationAccessible)
                await NavigateBackWithSelectedLocation();
            else
                await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoSelectedLocation", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
        }

        /// <summary>
        /// Only null counts as invalid; any selected location passes.
        /// </summary>
        protected virtual bool IsSelectedLineValid() { return SelectedLine != null; }
        #endregion
    }
}
