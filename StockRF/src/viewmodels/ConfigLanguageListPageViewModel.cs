/*
 * Drives a page that lists the language entries of a configuration object and lets the user add or
 * delete them. The configuration and its service arrive as navigation parameters, and DoInitialize
 * stores them and loads the configuration's languages into LanguageList, both on first
 * initialization and whenever the page is returned to. Adding goes to the language detail page and
 * ending goes back, each handing on the same two parameters so the pages share one configuration.
 * Deleting asks for confirmation, removes the entry from LanguageList and stores the list back in
 * the configuration.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;


namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class ConfigLanguageListPageViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// Kept only so it can be passed on during navigation; nothing in this class calls it.
        /// </summary>
        protected IConfigurationService _ConfigService;
        /// <summary>
        /// Configuration whose Languages is read into LanguageList and overwritten by
        /// SaveLanguageList; DoInitialize must have set it before a load or delete uses it.
        /// </summary>
        protected com.jallarel.dotnet.stockrf.config.Configuration _Config;

        protected ObservableCollection<LanguageConfig> _LanguageList;
        /// <summary>
        /// Used for deletion when the delete command receives no parameter; it is a plain
        /// auto-property, so setting it raises no change notification.
        /// </summary>
        public virtual LanguageConfig SelectedLanguage { get; set; }
        public virtual ObservableCollection<LanguageConfig> LanguageList
        {
            get { return _LanguageList; }
            set { SetProperty(ref _LanguageList, value); }
        }

        public virtual ICommand AddCommand { get; protected set; }
        public virtual ICommand EndCommand { get; protected set; }
        public virtual ICommand DeleteSelectedCommand { get; protected set; }
        #endregion Properties

        #region Constructors, destructors

        public ConfigLanguageListPageViewModel(INavigationService navigationService,
                                                IPageDialogService dialogService,
                                                IFileAccessService accessFileService)
                                        : base(navigationService, dialogService)
        {
            Title = "Liste des langues";

            LanguageList = new ObservableCollection<LanguageConfig>();

            {
                // Each command is enabled only while the base class's CanNavigate is true;
                // ObservesCanExecute re-queries it whenever that property raises a change
                // notification.
                AddCommand = new DelegateCommand(DoAddCommand)
                                        .ObservesCanExecute(() => CanNavigate);

                EndCommand = new DelegateCommand(DoEndCommand)
                                        .ObservesCanExecute(() => CanNavigate);
                
                // Generic so that a row can pass its own LanguageConfig as the command parameter.
                DeleteSelectedCommand = new DelegateCommand<LanguageConfig>(DoDeleteSelectedCommand)
                                        .ObservesCanExecute(() => CanNavigate);
            }
        }
        #endregion Constructors, destructors


        #region Commands
        protected virtual async void DoAddCommand()
        {
            await ExecuteTask(TryToAddLanguage);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        protected virtual async void DoDeleteSelectedCommand(LanguageConfig language)
        {
            await ExecuteTaskWithObjectParameters(TryToDeleteLanguage, language);
        }
        #endregion Commands

        #region Pages Behavior

        /// <summary>
        /// Runs on first arrival at the page; an exception is logged and shown in an alert instead
        /// of leaving the method.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, ex.Message, Common.OK);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only a return from another page reloads, so the list reflects the configuration
                // that page passed back; a forward arrival is left to InitializeAsync, which
                // avoids loading twice.
                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {
                LogException(Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, ex.Message, Common.OK);
            }
        }
        #endregion  Pages Behavior


        #region Pages Update
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                // Each key is read only if present, so a navigation that omits one keeps the value
                // stored earlier. If _Config was never set, or its Languages is null,
                // SetPropertiesFromConfig throws inside the task and the await rethrows it into
                // the catch below.
                await Task.Run(() =>
                {

                    if (parameters.ContainsKey(ConfigurationService.ConfigServiceKey))
                    {
                        _ConfigService = parameters.GetValue<IConfigurationService>(ConfigurationService.ConfigServiceKey);
                    }

                    if (parameters.ContainsKey(ConfigurationService.ConfigKey))
                    {
                        _Config = parameters.GetValue<com.jallarel.dotnet.stockrf.config.Configuration>(ConfigurationService.ConfigKey);
                    }

                    SetPropertiesFromConfig();
                });
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, ex.Message, Common.OK);
            }
        }

        protected virtual async Task NavigateBack()
        {
            // Uses the same two keys DoInitialize reads, so the previous page can pick up the
            // configuration and service again.
            NavigationParameters navParam = new NavigationParameters();

            navParam.Add(ConfigurationService.ConfigServiceKey, _ConfigService);
            navParam.Add(ConfigurationService.ConfigKey, _Config);

            await NavigationService.GoBackAsync(navParam);

        }
        protected virtual async Task NavigateToLanguageDetailPage()
        {
            // Hands the configuration to the detail page, where a new language is entered.
            NavigationParameters navParam = new NavigationParameters();

            navParam.Add(ConfigurationService.ConfigServiceKey, _ConfigService);
            navParam.Add(ConfigurationService.ConfigKey, _Config);

            await NavigationService.NavigateAsync(NavigationUris.ConfigLanguageDetailPage, navParam);

        }
        #endregion Pages Navigation

        #region Languages Behaviors

        protected virtual async Task TryToAddLanguage()
        {
            try
            {
                   await NavigateToLanguageDetailPage();
            }
            catch (Exception ex)
            {
                await this.PageDialogService.DisplayAlertAsync("", ex.Message, com.jallarel.dotnet.stocksrf.translations.Common.OK);
            }
        }
        protected virtual async Task TryToDeleteLanguage(object language)
        {
            try
            {
                // A null parameter means the command was invoked without a row, so the current
                // selection is used instead.
                if (language == null)
                {
                    language = SelectedLanguage;
                }

                // The cast throws InvalidCastException for anything other than a LanguageConfig,
                // and the catch reports it in an alert with an empty title.
                bool deleteConfirmed = await IsLanguageDeleteConfirmed((LanguageConfig)language);
                if (deleteConfirmed == true)
                {
                    await DeleteLanguage((LanguageConfig)language);
                }
            }
            catch (Exception ex)
            {
                await this.PageDialogService.DisplayAlertAsync("", ex.Message, com.jallarel.dotnet.stocksrf.translations.Common.OK);
            }
        }

        protected virtual async Task<bool> IsLanguageDeleteConfirmed(LanguageConfig language)
        {
            // Resolves to true only when the user picks the Yes button. The message shows the
            // language's description, a blank line, then the question.
            return await PageDialogService.DisplayAlertAsync(message.Confirmation, 
                                                             language.Description + System.Environment.NewLine + System.Environment.NewLine + message.DoYouWantToDeleteIt,
                                                             Common.Yes,
                                                             Common.No);
        }
        protected virtual async Task DeleteLanguage(LanguageConfig language)
        {
            if (language != null)
            {
                // Removing the entry from the ObservableCollection updates the bound list at once.
                // SaveLanguageList then stores the shortened list in the configuration so that
                // later navigation hands it on.
                LanguageList.Remove(language);
                SaveLanguageList();
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, message.NoLineSelected, Common.OK);
            }
        }
                

        protected virtual void SaveLanguageList()
        {
            // Assigns the displayed collection to the configuration's Languages, the object that
            // NavigateBack and NavigateToLanguageDetailPage pass on.
            _Config.Languages = _LanguageList;
        }
        #endregion Behaviors
        
        protected virtual void SetPropertiesFromConfig()
        {
            // Builds a new ObservableCollection from the configuration's languages, copying its
            // elements. It is assigned through the LanguageList setter, which goes through
            // SetProperty.
            LanguageList = new ObservableCollection<LanguageConfig>(_Config.Languages);
        }
     }
}
