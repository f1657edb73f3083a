/*
 * Runs the login page: the constructor builds the menu, login, update and configuration services
 * from their factories, wires the commands and makes the password mandatory. Each arrival on the
 * page either disconnects the user (back navigation carrying the logoff key) or loads the
 * configuration off the UI thread, fills the server and language lists and selects the first of
 * each. A login first asks the update service for a newer version; a confirmed update opens the
 * update page, otherwise the entries are validated, the login service is called and the menu page
 * is opened. ErrorMessage is shared state: the validation and login steps write it and the alerts
 * read it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.config.services.factories;
using System.Globalization;
using Prism.Services.Dialogs;
using com.jallarel.dotnet.stocksrf.dialogs;
using System.Windows.Input;
using Xamarin.Essentials;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class LoginPageViewModel : ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// Login value that enables the config button; ManageConfigButton compares it with exact,
        /// case-sensitive equality.
        /// </summary>
        protected string KEYWORD_CONFIG = "CONFIG";

        protected IMenuService _MenuService;
        protected ILoginService _LoginService;
        protected IUpdateService _UpdateService;
        /// <summary>
        /// Replaced in DoInitialize when navigation parameters carry a service, as when the config
        /// page returns the instance DoConfigCommand handed to it.
        /// </summary>
        protected IConfigurationService _ConfigService;
        protected NavigationManager _NavigationManager;

        protected string _Login;
        protected ValidatableObject<string> _Password;
        protected bool _IsLoginEntryFocused;

        /// <summary>
        /// Built in the constructor from the executing assembly. IsNewVersionAvailable overwrites
        /// its FolderName with the selected server alias before each update check.
        /// </summary>
        protected ApplicationFile _currentApplicationFile;

        /// <summary>
        /// Null until DoInitialize receives it through navigation parameters or TryToLoadConfig
        /// loads it; SetConfig and InitializePageData dereference it.
        /// </summary>
        protected Configuration _Config;

        protected ObservableCollection<WebServiceAccess> _ServerList;
        protected WebServiceAccess _SelectedServer;
        protected string _Server;

        protected ObservableCollection<LanguageConfig> _LanguageList;
        protected LanguageConfig _SelectedLanguage;

        /// <summary>
        /// Prism dialog service for registered custom dialogs, kept apart from the page dialog
        /// service passed to the base class.
        /// </summary>
        protected IDialogService _dialogService2;

        protected bool _IsConfigButtonEnabled;
        protected bool _IsUpdateButtonEnabled;
        protected bool _IsPasswordButtonEnabled;

        #endregion

        #region Getters & Setters

        public virtual string Login
        {
            get { return _Login; }
            // Re-evaluates the config button after every change, so typing the keyword enables it
            // and any other text disables it.
            set
            {
                SetProperty(ref _Login, value);

                ManageConfigButton();
            }
        }
        public virtual ValidatableObject<string> Password
        {
            get { return _Password; }
            set { SetProperty(ref _Password, value); }
        }

        public virtual ApplicationFile CurrentApplicationFile
        {
            get { return _currentApplicationFile; }
            set { SetProperty(ref _currentApplicationFile, value); }
        }
        public virtual ObservableCollection<WebServiceAccess> ServerList
        {
            get { return _ServerList; }
            set { SetProperty(ref _ServerList, value); }
        }
        public virtual WebServiceAccess SelectedServer
        {
            get { return _SelectedServer; }
            set { SetProperty(ref _SelectedServer, value); }
        }

        public ObservableCollection<LanguageConfig> LanguageList
        {
            get { return _LanguageList; }
            set { SetProperty(ref _LanguageList, value); }
        }
        public virtual LanguageConfig SelectedLanguage
        {
            get { return _SelectedLanguage; }
            // Every assignment, including the default made by SelectDefaultLanguage, is pushed to
            // the login service through ChangeLanguage, which is started without being awaited.
            set
            {
                SetProperty(ref _SelectedLanguage, value);
                ChangeLanguage(_SelectedLanguage);
            }
        }

        public virtual string Server
        {
            get { return _Server; }
            set { SetProperty(ref _Server, value); }
        }
        public virtual bool IsConfigButtonEnabled
        {
            get { return _IsConfigButtonEnabled; }
            set { SetProperty(ref _IsConfigButtonEnabled, value); }
        }
        public virtual bool IsPasswordButtonEnabled
        {
            get { return _IsPasswordButtonEnabled; }
            set { SetProperty(ref _IsPasswordButtonEnabled, value); }
        }
        public virtual bool IsUpdateButtonEnabled
        {
            get { return _IsUpdateButtonEnabled; }
            set { SetProperty(ref _IsUpdateButtonEnabled, value); }
        }

        public ICommand LoginCommand { get; private set; }
        public ICommand ConfigCommand { get; private set; }
        public ICommand ConfigAccessListCommand { get; private set; }
        public ICommand EntryFocusedCommand { get; private set; }
        public ICommand SelectedLanguageCommand { get; private set; }
        public ICommand UpdateCommand { get; private set; }
        public ICommand ExitCommand { get; protected set; }
        public ICommand PasswordEntryCompletedCommand { get; protected set; }

        public ICommand ShowDialogCommand { get; protected set; }
        #endregion

        #region Constructor

        /// <summary>
        /// SetCurrentApplication must run before Title is built, because the title reads
        /// VerticalVersion from the file it creates.
        /// </summary>
        public LoginPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IDialogService dialogservice2, IFileInstallService fileInstallService, IFileAccessService fileAccessService, IManagedConfigurationService managedConfigurationService) : base(navigationService, dialogService)
        {
            _dialogService2 = dialogservice2;
            SetCurrentApplication();
            Title = translations.Common.LoginSrfShort + " v" + CurrentApplicationFile.VerticalVersion;

            _MenuService = MenuServiceFactory.New();
            _LoginService = LoginServiceFactory.New();
            _UpdateService = UpdateServiceFactory.New(fileInstallService);
            _ConfigService = ConfigurationServiceFactory.New(LogService, fileAccessService, managedConfigurationService);

            // ObservesCanExecute re-queries CanNavigate each time that property raises a change,
            // so these four commands are enabled or disabled together.
            LoginCommand = new DelegateCommand(DoLoginCommand).ObservesCanExecute(() => CanNavigate);
            ConfigCommand = new DelegateCommand(DoConfigCommand).ObservesCanExecute(() => CanNavigate);
            UpdateCommand = new DelegateCommand(DoUpdateCommand).ObservesCanExecute(() => CanNavigate);
            ExitCommand = new DelegateCommand(DoExitCommand).ObservesCanExecute(() => CanNavigate);

            // Bound to the prompt method DoShowDisplayCommand, not to DoShowDialogCommand.
            ShowDialogCommand = new DelegateCommand(DoShowDisplayCommand);
            EntryFocusedCommand = new DelegateCommand<object>(DoFocusEntryCommand);
            SelectedLanguageCommand = new DelegateCommand<object>(DoSelectedLanguageCommand);
            PasswordEntryCompletedCommand = new DelegateCommand<object>(DoPasswordEntryCompletedCommand);

            // IsLoginEntriesValid calls Validate on this object, so an empty password blocks the
            // login and the rule's translated message becomes available.
            Password = new ValidatableObject<string>(true);
            IValidationRule<string> loginPasswordRule = new IsNotNullOrEmptyRule<string>();
            loginPasswordRule.ValidationMessage = translations.message.PasswordIsMandatory;
            Password.Validations.Add(loginPasswordRule);

            // The config button follows the Login setter, and the password button follows the
            // configuration flag read in InitializePageData.
            IsConfigButtonEnabled = false;
            IsUpdateButtonEnabled = false;
            IsPasswordButtonEnabled = false;
            _NavigationManager = NavigationManagerFactory.New(navigationService, dialogService);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Opens the dialog registered as "YesNoCancelDialog" with title and message keys, then
        /// reads the chosen status back from the "ResultKey" parameter.
        /// </summary>
        protected async Task DoShowDialogCommand()
        {
            DialogParameters dp = new DialogParameters();
            dp.Add("TitleKey", "Titre");
            dp.Add("MessageKey", "Message : Quelle action faire ?");
            IDialogResult dr = await _dialogService2.ShowDialogAsync("YesNoCancelDialog", dp);
            Dialog.ResultStatus res = dr.Parameters.GetValue<Dialog.ResultStatus>("ResultKey");
        }


        /// <summary>
        /// Shows a text prompt with OK and cancel buttons on the current main page.
        /// </summary>
        protected async void DoShowDisplayCommand()
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync("Double Scan", "Scan :", "OK", "Annuler");
        }

        protected void DoFocusEntryCommand(object obj)
        {
        }

        /// <summary>
        /// async void because it is a command handler; ExecuteTask from the base class runs the
        /// update check and login flow.
        /// </summary>
        protected async void DoLoginCommand()
        {
            await ExecuteTask(CheckUpdateAndLogin);
        }
        /// <summary>
        /// Hands the current config service and configuration to the config page under the same
        /// keys DoInitialize reads, so edits made there come back to this page.
        /// </summary>
        protected async void DoConfigCommand()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(ConfigurationService.ConfigServiceKey, _ConfigService);
            navigationParameters.Add(ConfigurationService.ConfigKey, _Config);
            await NavigationService.NavigateAsync(NavigationUris.ConfigPage, navigationParameters);
        }
        protected async void DoUpdateCommand()
        {
            await ExecuteTask(TryToUpdateApplication);
        }
        protected void DoExitCommand()
        {
            Xamarin.Forms.Application.Current.Quit();
        }
        /// <summary>
        /// The CultureInfo constructor throws for a name it does not recognise. Each translation
        /// resource class gets the culture, so later lookups use that language.
        /// </summary>
        protected void DoSelectedLanguageCommand(object obj)
        {
            CultureInfo cultureInfo = new System.Globalization.CultureInfo(SelectedLanguage.Name);
            
            translations.Common.Culture = cultureInfo;
            translations.Functions.Culture = cultureInfo;
            translations.Menu.Culture = cultureInfo;
            translations.message.Culture = cultureInfo;
            translations.Stock.Culture = cultureInfo;
            translations.User.Culture = cultureInfo;

            Config.SelectedLanguage = SelectedLanguage;
        }

        /// <summary>
        /// Fired when the password entry is completed; ValidateFromCompleted continues only when a
        /// login has been typed.
        /// </summary>
        protected virtual async void DoPasswordEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(ValidateFromCompleted, obj);
        }

        private void CloseDialogCallback(IDialogResult dialogResult)
        {
            
        }
        #endregion

        #region Navigation

        /// <summary>
        /// Passes the menu service, the login service and the navigation manager under the keys the
        /// menu page reads.
        /// </summary>
        protected virtual async Task NavigateToMenu()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(MenuService.MenuServiceKey, _MenuService);
            navigationParameters.Add(LoginService.LoginServiceKey, _LoginService);
            navigationParameters.Add(MenuService.NavigationManagerKey, _NavigationManager);
            await NavigationService.NavigateAsync(NavigationUris.MenuPage, navigationParameters);
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// A back navigation carrying the logoff key means the user left the menu by logging off,
        /// so only Disconnect runs. First loads and returns from the config page go through
        /// DoInitialize. Being async void, it must catch its own errors and show them as an alert.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if ((parameters.GetNavigationMode().Equals(NavigationMode.Back)) && (parameters.ContainsKey(MenuService.LogoffKey)))
                    await Disconnect();
                else
                    await ExecuteTaskWithParameters(DoInitialize, parameters);                
            }
            catch (Exception e)
            {
                LogException(translations.Common.NavigationError, e);
                await PageDialogService.DisplayAlertAsync(translations.Common.NavigationError, e.Message, translations.Common.OK);
            }
        }
        /// <summary>
        /// The first block runs on a worker thread. Parameters override the service and the
        /// configuration before TryToLoadConfig runs, and that method rethrows its errors into this
        /// catch.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    LogApplicationOpening();

                    if (parameters.ContainsKey(ConfigurationService.ConfigServiceKey))
                    {
                        _ConfigService = parameters.GetValue<IConfigurationService>(ConfigurationService.ConfigServiceKey);
                    }
                    if (parameters.ContainsKey(ConfigurationService.ConfigKey))
                    {
                        _Config = parameters.GetValue<Configuration>(ConfigurationService.ConfigKey);
                    }

                    TryToLoadConfig();
                });
                // The lists reach the pickers through the main thread's queue: select after them, or a reset picker clears the selection.
                await Task.Yield();
                InitializePageData();
            }
            catch (Exception e)
            {
                LogService.Error(e, "Erreur d'initialisation LoginViewModel");
                await PageDialogService.DisplayAlertAsync(translations.Common.Error, "Erreur d'initialisation", translations.Common.OK);
            }
        }

        /// <summary>
        /// The update service needs the running application's file to compare versions and install.
        /// </summary>
        protected virtual async Task NavigateToUpdatePage()
        {
            _UpdateService.CurrentApplicationFile = CurrentApplicationFile;

            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(UpdateService.UpdateServiceKey, _UpdateService);
            await NavigationService.NavigateAsync(NavigationUris.UpdatePage, navigationParameters);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Example: Login "CONFIG" enables the button; "config" or "CONFIG " leave it disabled.
        /// </summary>
        public void ManageConfigButton()
        {
            IsConfigButtonEnabled = _Login.Equals(KEYWORD_CONFIG);
        }


        /// <summary>
        /// Only the login is checked here; the password is checked later in TryToLogin.
        /// </summary>
        protected virtual async Task ValidateFromCompleted(object obj)
        {
            if(!string.IsNullOrEmpty(Login))
            {
                await CheckUpdateAndLogin();
            }
        }

        /// <summary>
        /// SetConfig runs first so Config carries the current language and options. A true result
        /// from the update check replaces the login with the update page.
        /// </summary>
        protected virtual async Task CheckUpdateAndLogin()
        {
            SetConfig();
            if (await TryToCheckUpdate())
            {
                await TryToUpdateApplication();
            }
            else
            {
                await TryToLogin();
            }
        }

        /// <summary>
        /// Copies the selected language and the display options and update server address from the
        /// loaded configuration into Config.
        /// </summary>
        protected virtual void SetConfig()
        {
            Config.SelectedLanguage = SelectedLanguage;
            Config.IsPasswordCheckDisplayed = _Config.IsPasswordCheckDisplayed;
            Config.IsPrintButtonDisplayed = _Config.IsPrintButtonDisplayed;
            Config.UpdateServer = _Config.UpdateServerUrl;
        }

        /// <summary>
        /// Short-circuit evaluation skips the server check when the password fails, so ErrorMessage
        /// holds the first failure. The menu dictionary is built before navigating, the timer
        /// starts after it, and the password is cleared last. An exception in any of these steps
        /// shows the menu loading error.
        /// </summary>
        protected virtual async Task TryToLogin()
        {
            if (IsLoginEntriesValid() && IsServerValid())
            {
                if (await IsLoginSucceded())
                {
                    try
                    {
                        await LoadMenuPage();
                        await NavigateToMenu();
                        StartAutoLogoutTimer();
                        ResetLoginPassword();
                    }
                    catch (Exception e)
                    {
                        ErrorMessage = e.Message;
                        await PageDialogService.DisplayAlertAsync(translations.Common.LoadingMenuError, translations.Common.LoadingMenuError, translations.Common.OK);
                    }
                }
                else
                {
                    // ErrorMessage here holds the exception message stored by IsLoginSucceded.
                    await PageDialogService.DisplayAlertAsync(translations.Common.ConnectionError, ErrorMessage, translations.Common.OK);
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.Error, ErrorMessage, translations.Common.OK);
            }
        }

        /// <summary>
        /// Gives NavigateBackToLoginPage as the timer's callback. A failure is only logged and the
        /// session stays open.
        /// </summary>
        public virtual void StartAutoLogoutTimer()
        {
            try
            {
                _LoginService.StartAutoLogoutTimer(NavigateBackToLoginPage);
            }
            catch (Exception e)
            {
                LogService.Error($@"Erreur en déconnexion automatique {e.Message}");
            }
        }
        /// <summary>
        /// Disconnects first, then returns to the navigation root, which is this login page.
        /// </summary>
        protected virtual async Task NavigateBackToLoginPage()
        {
            LogService.Info("Déconnexion automatique");
            await Disconnect();
            await NavigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Returns true only when a newer version exists and the user answers Yes. Any error, such
        /// as an unreachable update server, is logged and returns false, so the login goes ahead.
        /// </summary>
        protected virtual async Task<bool> TryToCheckUpdate()
        {
            bool isRootingToUpdate = false;
            try
            {
                bool isAvailableVersion = await IsNewVersionAvailable();
                if (isAvailableVersion)
                {
                    // With accept and cancel buttons, DisplayAlertAsync returns true for Yes; the
                    // result replaces the availability flag.
                    isAvailableVersion = await PageDialogService.DisplayAlertAsync($"{translations.Common.ApplicationUpdateAvailable} : { _UpdateService.LastApplicationFile.FullVersion}", 
                        translations.Common.ApplicationUpdateConfirmation, translations.Common.Yes, translations.Common.No);
                }

                if (isAvailableVersion)
                {
                    isRootingToUpdate = true;
                }
            }
            catch (Exception e)
            {
                LogService.Error(e, "Erreur de connexion au serveur de mise à jour");
                isRootingToUpdate = false;
            }
            return isRootingToUpdate;
        }

        /// <summary>
        /// The lambda writes a captured local that is read only after awaiting the worker task. A
        /// missing server sets FolderName to null.
        /// </summary>
        protected virtual async Task<bool> IsNewVersionAvailable()
        {
            bool isNewVersionAvailable = false;

            await Task.Run(() =>
            {
                CurrentApplicationFile.FolderName = SelectedServer?.Alias;
                isNewVersionAvailable = _UpdateService.IsNewVersionAvailable(CurrentApplicationFile);
            });

            return isNewVersionAvailable;
        }

        /// <summary>
        /// Navigation errors are logged and shown in an alert, so the caller sees no exception.
        /// </summary>
        protected virtual async Task TryToUpdateApplication()
        {
            try
            {
                await NavigateToUpdatePage();
            }
            catch (Exception e)
            {
                LogService.Error(e, "Erreur navigation update");
                await PageDialogService.DisplayAlertAsync("erreur mise à jour", e.Message, translations.Common.OK);
            }
        }

        /// <summary>
        /// File.CreateText creates or overwrites the file under the personal documents folder and
        /// writes one line; failures are logged and shown.
        /// </summary>
        protected virtual async Task SendLogFile()
        {
            try
            {
                string XamarinBackPath = Path.Combine(FileSystem.AppDataDirectory, "TestFile_Xamarin_back.txt");
                string cachePath = Path.Combine(FileSystem.CacheDirectory, "TestFile_cache.txt");
                string FTPPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "TestFile_FTP.txt");
                using (var writer = File.CreateText(FTPPath))
                {
                    await writer.WriteLineAsync("ceci est un test");
                }


            }
            catch (Exception e)
            {
                LogService.Error(e, "Erreur envoi fichier log");
                await PageDialogService.DisplayAlertAsync("erreur envoi FTP", e.Message, translations.Common.OK);
            }
        }

        /// <summary>
        /// Runs only the Password rules; on failure it sets a fixed message for the alert in
        /// TryToLogin.
        /// </summary>
        protected virtual bool IsLoginEntriesValid()
        {
            if (Password.Validate())
                return true;

            ErrorMessage = "Login/Mdp incorrects";
            return false;
        }

        /// <summary>
        /// Needs a selected server with a non-empty Url. Example: an empty server list leaves
        /// SelectedServer null, so this fails with "Serveur incorrect".
        /// </summary>
        protected virtual bool IsServerValid()
        {
            if (SelectedServer != null && !string.IsNullOrEmpty(SelectedServer.Url))
                return true;

            ErrorMessage = "Serveur incorrect";
            return false;
        }

        /// <summary>
        /// Instancie une nouvelle Dictionnary d'items du menu
        /// </summary>
        protected virtual async Task LoadMenuPage()
        {
            await Task.Run(() => _MenuService.InitMenuDictionary());
        }


        /// <summary>
        /// WebServiceManager's descriptions are cleared before each attempt. DoLogin reports
        /// failure by throwing, so the flag becomes true only if it returns. On failure the
        /// exception message goes to ErrorMessage.
        /// </summary>
        protected virtual async Task<bool> IsLoginSucceded()
        {
            bool isLoginSucceded = false;

            try
            {
                WebServiceManager.ClearWebServiceDescriptions();

                LogConnectionDetails();
                await Task.Run(() =>
                {
                    _LoginService.DoLogin(Login, Password.Value, SelectedServer, SelectedLanguage.AbreviationName, CurrentApplicationFile);
                    isLoginSucceded = true;
                });
            }
            catch (Exception e)
            {
                LogService.Error(e, translations.Common.ConnectionError);
                isLoginSucceded = false;
                ErrorMessage = e.Message;
            }

            return isLoginSucceded;
        }

        /// <summary>
        /// Called from the worker thread in DoInitialize; logs a separator, the current culture and
        /// the full version.
        /// </summary>
        public virtual void LogApplicationOpening()
        {
            LogService.Info("=====================");
            LogService.Info($"Ouverture application");
            LogService.Info($@"CultureInfo: {System.Globalization.CultureInfo.CurrentCulture.Name}");
            LogService.Info($@"Version: {CurrentApplicationFile.FullVersion}");
        }
        /// <summary>
        /// Dereferences SelectedLanguage and SelectedServer; TryToLogin calls it only after
        /// IsServerValid passed.
        /// </summary>
        protected virtual void LogConnectionDetails()
        {
            LogService.Info("Connexion");
            LogService.Info($@"Langue: {SelectedLanguage.AbreviationName}");
            LogService.Info($@"Pool: {SelectedServer.Alias}");
            LogService.Info($@"Login: {Login}");
        }

        /// <summary>
        /// async void, since the SelectedLanguage setter calls it; errors come back as an alert
        /// instead of reaching the setter.
        /// </summary>
        protected async virtual void ChangeLanguage(LanguageConfig language)
        {
            try
            {
                await Task.Run(() => _LoginService.SetCurrentLanguage(language));
            }
            catch (Exception e)
            {
                LogService.Error(e, "Erreur en changement de langue");
                await PageDialogService.DisplayAlertAsync(translations.Common.Error, e.Message, translations.Common.OK);
            }

        }

        /// <summary>
        /// Clears only the password; the login stays filled for the next session.
        /// </summary>
        protected virtual void ResetLoginPassword()
        {
            Password.Value = string.Empty;
        }

        /// <summary>
        /// Describes the running apk by the executing assembly's name and version, with empty
        /// strings for the other two factory arguments.
        /// </summary>
        protected virtual void SetCurrentApplication()
        {
            CurrentApplicationFile = ApplicationFileFactory.New(ApplicationFile.Types.apk, Assembly.GetExecutingAssembly().GetName().Name, string.Empty, string.Empty);
            CurrentApplicationFile.VerticalVersion = Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Disconnects User.Current on a worker thread, then flushes the log so the logout entry is
        /// written.
        /// </summary>
        protected virtual async Task Disconnect()
        {
            await Task.Run(() => _LoginService.DisconnectRF(User.Current));
            LogInfo($@"Deconnexion {Login}{Environment.NewLine}");
            LogService.Flush();
        }

        /// <summary>
        /// A configuration passed in through navigation is kept; otherwise one is loaded. New
        /// collections are assigned so the setters raise change notifications, and the update URL
        /// and trace level are applied. Errors are logged and rethrown to DoInitialize.
        /// </summary>
        protected virtual void TryToLoadConfig()
        {
            try
            {
                if (_Config == null)//config non chargée dans les paramètres
                {
                    _Config = _ConfigService.LoadConfiguration();

                }
                ServerList = new ObservableCollection<WebServiceAccess>(_Config.Accesses);
                LanguageList = new ObservableCollection<LanguageConfig>(_Config.Languages);

                _UpdateService.UpdateServerUrl = _Config.UpdateServerUrl;
                LogService.SetLogLevel(_Config.TraceLevel);
            }
            catch (Exception e)
            {
                LogService.Error(e, "Erreur en chargement de config");
                throw e;
            }
        }

        /// <summary>
        /// Runs on the UI thread after Task.Yield. The password button is only switched on here,
        /// never off.
        /// </summary>
        protected virtual void InitializePageData()
        {
            if (_Config.IsPasswordCheckDisplayed)
            {
                IsPasswordButtonEnabled = true;
            }
            SelectDefaultServer();
            SelectDefaultLanguage();
        }

        /// <summary>
        /// Picks the first server; a null or empty list leaves the selection unchanged.
        /// </summary>
        protected virtual void SelectDefaultServer()
        {
            if (ServerList != null && ServerList.Count > 0)
            {
                SelectedServer = ServerList.First();
            }
        }

        /// <summary>
        /// The assignment goes through the setter, so the default language is also sent to the
        /// login service.
        /// </summary>
        protected virtual void SelectDefaultLanguage()
        {
            if (LanguageList != null && LanguageList.Count > 0)
            {
                SelectedLanguage = LanguageList.First();
            }
        }
        #endregion
    }
}
