using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// View model for the screen that edits one web service connection: two required inputs, alias
    /// and URL, which are written to a WebServiceAccess on save, and that access is added to the
    /// configuration's list of accesses.
    /// </summary>
    public class ConfigAccessDetailPageViewModel : ViewModelBase
    {
        #region fields
        /// <summary>
        /// Service de configuration
        /// </summary>
        protected IConfigurationService _ConfigService;
        /// <summary>
        /// La configuration de l'app
        /// </summary>
        protected Configuration _Config;
        /// <summary>
        /// Accès en cours de paramétrage
        /// </summary>
        protected WebServiceAccess _WebServiceAccess;

        /// <summary>
        /// Zone de saisie de l'alias
        /// </summary>
        protected ValidatableObject<string> _Alias;
        /// <summary>
        /// Zone de saisie de l'url
        /// </summary>
        protected ValidatableObject<string> _Url;
        #endregion fields

        #region public properties
        /// <summary>
        /// Accès en cours de paramétrage
        /// </summary>
        public virtual WebServiceAccess WebServiceAccess
        {
            get => _WebServiceAccess;
            set => SetProperty(ref _WebServiceAccess, value);
        }
        /// <summary>
        /// Zone de saisie de l'alias
        /// </summary>
        public virtual ValidatableObject<string> Alias
        {
            get => _Alias;
            set => SetProperty(ref _Alias, value);
        }
        /// <summary>
        /// Zone de saisie de l'url
        /// </summary>
        public virtual ValidatableObject<string> Url
        {
            get => _Url;
            set => SetProperty(ref _Url, value);
        }
        #endregion public properties

        #region commands
        /// <summary>
        /// Commande Enregistrer
        /// </summary>
        public virtual ICommand SaveCommand { get; private set; }
        /// <summary>
        /// Commande fin (retour à page précédente)
        /// </summary>
        public virtual ICommand EndCommand { get; private set; }
        /// <summary>
        /// Commande click entry (selectage contenu)
        /// </summary>
        public virtual ICommand EntryFocusedCommand { get; private set; }
        /// <summary>
        /// Commande entrée d'une référence dans entry
        /// </summary>
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        #endregion commands

        #region constructors
        public ConfigAccessDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IFileAccessService accessFileService) : base(navigationService, dialogService)
        {
            Title = "Détail connexion";

            // This is the default target, so saving works even when no access is passed in.
            WebServiceAccess = new WebServiceAccess();

            Alias = new ValidatableObject<string>(true);
            Alias.Validations.Add(new IsNotNullOrEmptyRule<string>() { ValidationMessage = "Alias obligatoire" });

            Url = new ValidatableObject<string>(true);
            Url.Validations.Add(new IsNotNullOrEmptyRule<string>() { ValidationMessage = "Url obligatoire" });

            // Prism re-evaluates CanExecute whenever CanNavigate raises a change, so Save and End
            // are disabled while it is false.
            SaveCommand = new DelegateCommand(DoSaveCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);
        }
        #endregion constructors

        /// <summary>
        /// Commande click sur entry (pour sélectionner tout le contenu)
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void DoEntryFocusedCommand(object obj)
        {
            // This throws InvalidCastException when the parameter is not an Entry. A null
            // parameter passes through as null.
            SetFocusEntry((Entry)obj);
        }
        /// <summary>
        /// Commande Enregistrer
        /// </summary>
        protected virtual async void DoSaveCommand()
        {
            await ExecuteTask(TryToSaveAccessAndNavigateBack);
        }
        /// <summary>
        /// Commande terminer, retour à la page précédente
        /// </summary>
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }
        /// <summary>
        /// Méthode d'initialisation de la page
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Méthode de navigation vers la page
        /// </summary>
        /// <param name="parameters"></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // This reloads from the parameters only when coming back from another page. Other
                // navigation modes leave the inputs as they are.
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Méthode d'initialisation de la vue   
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public async virtual Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                // An exception thrown inside the task is rethrown by the await, then shown by the
                // catch below and not rethrown. So the catches in InitializeAsync and
                // OnNavigatedTo do not see it.
                await Task.Run(() =>
                {
                    // le service de configuration
                    if (parameters.ContainsKey(ConfigurationService.ConfigServiceKey))
                    {
                        _ConfigService = parameters.GetValue<IConfigurationService>(ConfigurationService.ConfigServiceKey);
                    }
                    // la configuration
                    if (parameters.ContainsKey(ConfigurationService.ConfigKey))
                    {
                        _Config = parameters.GetValue<Configuration>(ConfigurationService.ConfigKey);
                    }
                    // l'accès
                    if (parameters.ContainsKey(ConfigurationService.AccessKey))
                    {
                        // When no access is passed, the empty instance made in the constructor is
                        // kept, and saving then creates a new entry.
                        WebServiceAccess = parameters.GetValue<WebServiceAccess>(ConfigurationService.AccessKey);
                    }
                    // This runs whether or not an access was passed. With the constructor's empty
                    // access, it sets both inputs to that access's alias and URL.
                    SetPropertiesFromConfigService();
                });
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Méthode de navigation arrière
        /// </summary>
        /// <returns></returns>
        protected async virtual Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }
        /// <summary>
        /// Méthode d'enregistrement des informations et navigation page précédente
        /// </summary>
        /// <returns></returns>
        protected async virtual Task TryToSaveAccessAndNavigateBack()
        {
            try
            {
                // Validation throws before anything is saved, so invalid input never reaches the
                // configuration. Any exception skips the save and the navigation, and the page
                // stays open with an error dialog.
                ControlWebServiceAccess();
                // Saving comes before navigating back, so the list already holds the access when
                // the previous page is shown again.
                await SaveWebServiceAccess();
                await NavigateBack();
            }
            catch (Exception ex)
            {
                // ex.Message is the validation message or "Accès non paramétré" from
                // ControlWebServiceAccess, or the message of a save or navigation failure.
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Méthode de sauvegarde des paramétrages web service
        /// </summary>
        /// <returns></returns>
        protected async virtual Task SaveWebServiceAccess()
        {
            if(WebServiceAccess != null)
            {
                WebServiceAccess.Alias = Alias.Value;
                WebServiceAccess.Url = Url.Value;

                // When an access received through navigation parameters is already in the list, it
                // is only updated above and not added a second time. The empty access made in the
                // constructor is not in the list, so it is appended.
                if (!_Config.Accesses.Contains(WebServiceAccess))
                {
                    _Config.Accesses.Add(WebServiceAccess);
                }
            }
            else
            {
                // This branch shows a dialog but does not throw, so the caller still navigates
                // back afterwards.
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), "Données incorrectes", Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Application des propriétés du service de configuration sur les propriétés de la page
        /// </summary>
        protected virtual void SetPropertiesFromConfigService()
        {
            if(WebServiceAccess != null)
            {
                Alias.Value = WebServiceAccess.Alias;
                Url.Value = WebServiceAccess.Url;
            }
        }
        /// <summary>
        /// Méthode de contrôle des zones pour les accès aux services
        /// </summary>
        protected virtual void ControlWebServiceAccess()
        {
            if (WebServiceAccess == null)
            {
                throw new Exception("Accès non paramétré");
            }
            // The alias is checked first. When both inputs are empty, only the alias message is
            // shown.
            if (!Alias.Validate())
            {
                throw new Exception(Alias.FirstError);
            }
            if (!Url.Validate())
            {
                throw new Exception(Url.FirstError);
            }
        }
    }
}
