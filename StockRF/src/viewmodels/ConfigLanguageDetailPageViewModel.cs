/*
 * Lets the user pick one language from LanguageManager.SupportedLanguages and add it to the
 * Languages list of a configuration received through navigation parameters. On first arrival
 * (InitializeAsync) and on back navigation (OnNavigatedTo), DoInitialize reads the configuration
 * service and the configuration from the parameters and then preselects the first supported
 * language. Save checks the selection, adds it to the configuration if it is absent, and goes
 * back; End only goes back. Failures are shown as alerts whose captions come from
 * Common.ResourceManager for Config.SelectedLanguage.
 */
using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class ConfigLanguageDetailPageViewModel : ViewModelBase
    {
        #region Attributes
        /// <summary>
        /// Assigned in DoInitialize only when the parameters carry
        /// ConfigurationService.ConfigServiceKey.
        /// </summary>
        protected IConfigurationService _ConfigService;
        /// <summary>
        /// SaveLanguage adds to this object's Languages list, so it must have been set by
        /// DoInitialize before Save runs.
        /// </summary>
        protected com.jallarel.dotnet.stockrf.config.Configuration _Config;
        protected LanguageConfig _SelectedLanguage;
        #endregion

        #region Constructors
        public ConfigLanguageDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IFileAccessService accessFileService) : base(navigationService, dialogService)
        {
            this.Title = "Détail langue";

            // The picker source is a new collection built from the shared list, so
            // SetPropertiesFromConfigService can take its first item as the default.
            this.SupportedLanguages = new ObservableCollection<LanguageConfig>(LanguageManager.SupportedLanguages);

            // Both commands are enabled only while CanNavigate is true, and are re-evaluated
            // whenever that property raises a change.
            this.SaveCommand = new DelegateCommand(this.DoSaveCommand).ObservesCanExecute(() => this.CanNavigate);
            this.EndCommand = new DelegateCommand(this.DoEndCommand).ObservesCanExecute(() => this.CanNavigate);
        }
        #endregion

        #region Properties
        public virtual LanguageConfig SelectedLanguage { get { return this._SelectedLanguage; } set { this.SetProperty(ref this._SelectedLanguage, value); } }
        ObservableCollection<LanguageConfig> _SupportedLanguages;
        public virtual ObservableCollection<LanguageConfig> SupportedLanguages { get { return this._SupportedLanguages; } set { this.SetProperty(ref this._SupportedLanguages, value); } }
        #endregion

        #region Commands
        public virtual ICommand SaveCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }

        /// <summary>
        /// This is async void because DelegateCommand takes an Action; errors from saving are
        /// caught and shown inside TryToSaveLanguageAndNavigateBack.
        /// </summary>
        protected virtual async void DoSaveCommand()
        {
            await this.ExecuteTask(this.TryToSaveLanguageAndNavigateBack);
        }

        protected virtual async void DoEndCommand()
        {
            await this.ExecuteTask(this.NavigateBack);
        }
        #endregion

        #region Methods
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await this.ExecuteTaskWithParameters(this.DoInitialize, parameters);
            }
            catch (Exception e)
            {
                this.LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only back navigation re-initializes here, because the first arrival is already
                // handled by InitializeAsync.
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await this.ExecuteTaskWithParameters(this.DoInitialize, parameters);
                }
            }
            catch (Exception e)
            {
                this.LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                // Keys missing from the parameters leave the earlier field values unchanged, so a
                // first navigation without ConfigKey leaves _Config null.
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(ConfigurationService.ConfigServiceKey))
                    {
                        this._ConfigService = parameters.GetValue<IConfigurationService>(ConfigurationService.ConfigServiceKey);
                    }
                    if (parameters.ContainsKey(ConfigurationService.ConfigKey))
                    {
                        this._Config = parameters.GetValue<com.jallarel.dotnet.stockrf.config.Configuration>(ConfigurationService.ConfigKey);
                    }
                });
                // Runs after the parameters are read, and on every initialization, including back
                // navigation. Any earlier choice is replaced by the first supported language.
                this.SetPropertiesFromConfigService();
            }
            catch (Exception e)
            {
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task NavigateBack()
        {
            await this.NavigationService.GoBackAsync();
        }

        protected virtual async Task TryToSaveLanguageAndNavigateBack()
        {
            try
            {
                // The order matters: a null selection throws here, so nothing is added and the
                // page stays open while the catch shows the message.
                this.ControlLanguage();

                await this.SaveLanguage();

                await this.NavigateBack();
            }
            catch (Exception e)
            {
                // The exception message becomes the alert body, for example the text thrown by
                // ControlLanguage or an error from saving when _Config is null.
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task SaveLanguage()
        {
            if (this.SelectedLanguage != null)
            {
                // Contains relies on LanguageConfig's equality, so selecting an already listed
                // language leaves the list unchanged instead of adding a duplicate.
                if (!this._Config.Languages.Contains(this.SelectedLanguage))
                {
                    this._Config.Languages.Add(this.SelectedLanguage);
                }
            }
            else
            {
                await this.PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), "Données incorrectes", Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual void SetPropertiesFromConfigService()
        {
            // With an empty supported list the current SelectedLanguage is kept as it is.
            if (!this.SupportedLanguages.Count.Equals(0))
            {
                this.SelectedLanguage = this.SupportedLanguages.First();
            }
        }

        protected virtual void ControlLanguage()
        {
            // This is the precondition for saving; the thrown text reaches the user through
            // TryToSaveLanguageAndNavigateBack's alert.
            if( this.SelectedLanguage == null)
            {
                throw new Exception("Language non paramétré");
            }
        }
        #endregion
    }
}
