/*
 * Backs a configuration editing page. It receives a configuration service and a Configuration
 * through navigation parameters and copies the configuration's values into bindable properties.
 * Before it opens the access or language list pages, or saves, it builds a new Configuration from
 * those properties. Saving runs the service's SaveConfiguration on a background task and then
 * navigates back with both the service and the updated configuration, while the end command
 * navigates back with the service only. When the page is returned to by back navigation,
 * initialization runs again so that values edited on a sub-page are reloaded.
 */
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using ConfigurationFactory = com.jallarel.dotnet.stocksrf.config.factories.ConfigurationFactory;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Keeps two representations of the settings: the Configuration object exchanged with other
    /// pages and the individual bound properties edited on screen, which
    /// CreateTemporaryConfiguration and SetPropertiesFromConfiguration convert between.
    /// </summary>
    public class ConfigPageViewModel : ViewModelBase
    {
        protected IFileAccessService _AccessFileService;
        /// <summary>
        /// Set only from an incoming navigation parameter and forwarded with every outgoing
        /// navigation; if no parameter supplied it, it stays null and SaveConfiguration throws,
        /// which TryToSaveConfig catches and shows as an error alert.
        /// </summary>
        protected IConfigurationService _ConfigService;

        /// <summary>
        /// Replaced by a newly built object in CreateTemporaryConfiguration rather than modified in
        /// place, so pages holding the previous instance keep their old values.
        /// </summary>
        protected Configuration _Configuration;
        protected ObservableCollection<WebServiceAccess> _Accesses;
        protected ObservableCollection<LanguageConfig> _Languages;
        protected bool _IsPasswordCheckDisplayed;
        protected bool _IsPrintButtonDisplayed;
        protected string _TraceLevel;
        protected string _UpdateServerUrl;
        /// <summary>
        /// Set to the first item of the list each time the properties are reloaded, if the list is
        /// not empty.
        /// </summary>
        protected WebServiceAccess _SelectedAccess;
        protected LanguageConfig _SelectedLanguage;

        #region BindingsProperties

        public virtual Configuration Configuration
        {
            get { return _Configuration; }
            set { SetProperty(ref _Configuration, value); }
        }

        public virtual ObservableCollection<WebServiceAccess> Accesses
        {
            get { return _Accesses; }
            set { SetProperty(ref _Accesses, value); }
        }

        public virtual ObservableCollection<LanguageConfig> Languages
        {
            get { return _Languages; }
            set { SetProperty(ref _Languages, value); }
        }

        public virtual bool IsPasswordCheckDisplayed
        {
            get { return _IsPasswordCheckDisplayed; }
            set { SetProperty(ref _IsPasswordCheckDisplayed, value); }
        }

        public virtual bool IsPrintButtonDisplayed
        {
            get { return _IsPrintButtonDisplayed; }
            set { SetProperty(ref _IsPrintButtonDisplayed, value); }
        }

        public virtual string TraceLevel
        {
            get { return _TraceLevel; }
            set { SetProperty(ref _TraceLevel, value); }
        }

        public virtual string UpdateServerUrl
        {
            get { return _UpdateServerUrl; }
            set { SetProperty(ref _UpdateServerUrl, value); }
        }

        public virtual WebServiceAccess SelectedAccess
        {
            get { return _SelectedAccess; }
            set { SetProperty(ref _SelectedAccess, value); }
        }

        public virtual LanguageConfig SelectedLanguage
        {
            get { return _SelectedLanguage; }
            set { SetProperty(ref _SelectedLanguage, value); }
        }

        #endregion

        #region Commands

        public virtual ICommand EditAccessListCommand { get; private set; }
        public virtual ICommand EditLanguageListCommand { get; private set; }
        public virtual ICommand SaveCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }

        #endregion

        /// <summary>
        /// Creates empty lists so bindings have collections before any configuration arrives
        /// through navigation; the real values are loaded later by DoInitialize.
        /// </summary>
        public ConfigPageViewModel(INavigationService navigationService, IPageDialogService dialogService,
            IFileAccessService accessFileService)
            : base(navigationService, dialogService)
        {
            Title = "Config";

            this._AccessFileService = accessFileService;

            Accesses = new ObservableCollection<WebServiceAccess>();
            Languages = new ObservableCollection<LanguageConfig>();

            // Each command can execute only while CanNavigate is true, and the view is told to
            // re-query that whenever CanNavigate raises a change notification.
            EditAccessListCommand = new DelegateCommand(DoEditAccessListCommand)
                .ObservesCanExecute(() => CanNavigate);
            EditLanguageListCommand = new DelegateCommand(DoEditLanguageListCommand)
                .ObservesCanExecute(() => CanNavigate);
            SaveCommand = new DelegateCommand(DoSaveCommand)
                .ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand)
                .ObservesCanExecute(() => CanNavigate);
        }

        /// <summary>
        /// Async void because it is the command's target delegate; the actual work and its error
        /// handling run inside TryToNavigateToAccessList.
        /// </summary>
        protected virtual async void DoEditAccessListCommand()
        {
            await ExecuteTask(TryToNavigateToAccessList);
        }

        protected virtual async void DoEditLanguageListCommand()
        {
            await ExecuteTask(TryToNavigateToLanguageList);
        }

        protected virtual async void DoSaveCommand()
        {
            await ExecuteTask(TryToSaveConfig);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        /// <summary>
        /// Handles the first arrival on the page; failures while loading are logged and shown as a
        /// navigation error alert instead of being thrown to the navigation service.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    e.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Reloads only on back navigation, for example after returning from the access or language
        /// list page, because the first arrival is already handled by InitializeAsync.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    e.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                // The parameter reads run on a worker thread; each value is taken only if its key
                // is present, so a missing key leaves the previous service or configuration in
                // place.
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(ConfigurationService.ConfigServiceKey))
                    {
                        _ConfigService = parameters.GetValue<IConfigurationService>(ConfigurationService.ConfigServiceKey);
                    }

                    if (parameters.ContainsKey(ConfigurationService.ConfigKey))
                    {
                        // If no configuration was ever supplied, Configuration stays null and the
                        // property copy below throws, which the catch turns into an alert.
                        Configuration = parameters.GetValue<Configuration>(ConfigurationService.ConfigKey);
                    }
                });

                // Runs after the await, so the bound properties are updated outside the Task.Run
                // body.
                SetPropertiesFromConfiguration(Configuration);
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    e.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task NavigateBack()
        {
            var parameters = new NavigationParameters();
            // Only the service is passed back, so the previous page does not receive unsaved edits
            // from this page.
            parameters.Add(ConfigurationService.ConfigServiceKey, _ConfigService);

            await NavigationService.GoBackAsync(parameters);
        }

        protected virtual async Task NavigateBackWithUpdatedConfig()
        {
            var parameters = new NavigationParameters();
            parameters.Add(ConfigurationService.ConfigServiceKey, _ConfigService);
            // The rebuilt configuration is passed back so the previous page can use the saved
            // values.
            parameters.Add(ConfigurationService.ConfigKey, Configuration);

            await NavigationService.GoBackAsync(parameters);
        }

        protected virtual async Task NavigateToAccessList()
        {
            var parameters = new NavigationParameters();
            parameters.Add(ConfigurationService.ConfigServiceKey, _ConfigService);
            // The sub-page receives the configuration just rebuilt from this page's properties,
            // and its own edits come back through OnNavigatedTo.
            parameters.Add(ConfigurationService.ConfigKey, Configuration);

            await NavigationService.NavigateAsync(NavigationUris.ConfigAccessListPage, parameters);
        }

        protected virtual async Task NavigateToLanguageList()
        {
            var parameters = new NavigationParameters();
            parameters.Add(ConfigurationService.ConfigServiceKey, _ConfigService);
            parameters.Add(ConfigurationService.ConfigKey, Configuration);

            await NavigationService.NavigateAsync(NavigationUris.ConfigLanguageListPage, parameters);
        }

        protected virtual async Task TryToNavigateToAccessList()
        {
            try
            {
                // Rebuilding first keeps edits made on this page, such as the trace level, so they
                // are not lost when the sub-page returns its copy of the configuration.
                CreateTemporaryConfiguration();

                await NavigateToAccessList();
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    e.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task TryToNavigateToLanguageList()
        {
            try
            {
                // Same ordering as the access list: current edits are folded into Configuration
                // before it is handed to the language list page.
                CreateTemporaryConfiguration();

                await NavigateToLanguageList();
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    e.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task TryToSaveConfig()
        {
            try
            {
                // Order matters: the configuration is rebuilt, then saved, then passed back; if
                // saving throws, no navigation happens and the user stays on the page with an
                // error alert.
                CreateTemporaryConfiguration();
                await SaveConfiguration();

                await NavigateBackWithUpdatedConfig();
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    e.Message,
                    Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual void CreateTemporaryConfiguration()
        {
            // Built from the lists and scalar properties only; SelectedAccess and SelectedLanguage
            // are not passed to the factory.
            Configuration = ConfigurationFactory.New(
                Accesses, Languages, TraceLevel, IsPasswordCheckDisplayed, IsPrintButtonDisplayed, UpdateServerUrl);
        }

        protected virtual async Task SaveConfiguration()
        {
            // The save is run on a worker thread through Task.Run, and any exception it throws
            // surfaces at the await in TryToSaveConfig.
            await Task.Run(() =>
            {
                _ConfigService.SaveConfiguration(Configuration);
            });
        }

        protected virtual void SetPropertiesFromConfiguration(Configuration config)
        {
            // New collections are created from the configuration's lists, so adding or removing
            // items here does not change the lists held by the configuration object, although the
            // items themselves are shared.
            Accesses = new ObservableCollection<WebServiceAccess>(config.Accesses);
            Languages = new ObservableCollection<LanguageConfig>(config.Languages);

            IsPasswordCheckDisplayed = config.IsPasswordCheckDisplayed;
            IsPrintButtonDisplayed = config.IsPrintButtonDisplayed;
            TraceLevel = config.TraceLevel;
            UpdateServerUrl = config.UpdateServerUrl;

            // With an empty list, the selection keeps whatever value it had before; with three
            // accesses, the first of the three becomes selected.
            if (!Accesses.Count.Equals(0))
            {
                SelectedAccess = Accesses.First();
            }

            if (!Languages.Count.Equals(0))
            {
                SelectedLanguage = Languages.First();
            }
        }
    }
}
