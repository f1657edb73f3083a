/*
 * Abstract Prism view model that holds the shared navigation, dialog and log services and wraps
 * asynchronous work. Each ExecuteTask variant logs the delegate's method name, then sets IsBusy
 * true and CanNavigate false and stops VerticalApp.IdleService. It then awaits the delegate and
 * turns any exception into a logged alert; finally it reverses the flags and restarts the idle
 * service. The constructor subscribes to function-key messages, and FunctionKeyPress runs the
 * registered command only when this instance is the binding context of the top page. Translation
 * helpers read resource strings for Config.SelectedLanguage.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.messages;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using PCLAppConfig;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public abstract class ViewModelBase : BindableBase, INavigatedAware, IDestructible, IInitializeAsync
    {
        /// <summary>
        /// Signature for handlers that receive a function-key code string.
        /// </summary>
        protected delegate void FunctionKeyPressed(string keyCode);
        #region Fields

        protected readonly IPageDialogService PageDialogService;
        protected readonly ILogService LogService;
        protected readonly IFileInstallService FileService;
        #endregion
        #region Inner Fields
        /// <summary>
        /// Assigned once in the constructor; the setter is private.
        /// </summary>
        protected INavigationService NavigationService { get; private set; }
        protected string _Title;
        protected bool _IsBusy;
        protected bool _CanNavigate;
        protected string _ErrorMessage;
        /// <summary>
        /// Driven by SetExitStatus from an input value.
        /// </summary>
        protected bool _isExitPossible;
        #endregion

        #region Properties

        /// <summary>
        /// Title de la page courante.
        /// </summary>
        public virtual string Title
        {
            get {  return _Title; }
            set {  SetProperty(ref _Title, value); }
        }

        /// <summary>
        /// ViewModel en traitement.
        /// </summary>
        public virtual bool IsBusy
        {
            get { return _IsBusy; }
            set { SetProperty(ref _IsBusy, value); }
        }

        /// <summary>
        /// Naviguation en cours possible.
        /// </summary>
        public virtual bool CanNavigate
        {
            get { return _CanNavigate; }
            set { SetProperty(ref _CanNavigate, value); }
        }

        /// <summary>
        /// Message d'erreur affichée.
        /// </summary>
        public virtual string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { SetProperty(ref _ErrorMessage, value); }
        }

        public virtual bool IsExitPossible
        {
            get { return _isExitPossible; }
            set { SetProperty(ref _isExitPossible, value); }
        }
        #endregion
        protected event FunctionKeyPressed FunctionKeyPressedEvent;
        /// <summary>
        /// Maps a key code from the FxKeyPressed message to the command it triggers; filled through
        /// SetFunctionKeyCommand.
        /// </summary>
        protected Dictionary<string, ICommand> FunctionKeyCommands = new Dictionary<string, ICommand>();
        #region Constructor

        public ViewModelBase(INavigationService navigationService, IPageDialogService dialogService )
        {
            // Null when NavigationManager.CurrentOption is null.
            Title = NavigationManager.CurrentOption?.Libelle;
            NavigationService = navigationService;
            PageDialogService = dialogService;
            LogService = VerticalApp.LogService;
            // Backing fields are set directly, so no PropertyChanged is raised during
            // construction.
            _CanNavigate = true;
            _IsBusy = false;
            VerticalApp.IdleService.Restart();
            // dispatching message to current viewmodel which the current page is executing the message
            MessagingCenter.Subscribe<string>(this, MessageNames.FxKeyPressed, (message) => {
                FunctionKeyPress(message);
                });
        }
        #endregion

        public virtual async void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Navigation in either direction restarts VerticalApp.IdleService.
            VerticalApp.IdleService.Restart();
        }

        public virtual async void OnNavigatedTo(INavigationParameters parameters)
        {
            VerticalApp.IdleService.Restart();
        }

        public virtual async Task InitializeAsync(INavigationParameters parameters)
        {
            VerticalApp.IdleService.Restart();
        }

        public virtual void Destroy()
        {
        }
        #region Methods

        protected virtual void SetExitStatus(string propertyValue)
        {
            // Example: null or "" gives true, and "A12" gives false.
            IsExitPossible = string.IsNullOrEmpty(propertyValue);
        }

        #region Tasks Execution Codes
        /// <summary>
        /// Same wrapper as ExecuteTask, but passes an Entry to the task.
        /// </summary>
        protected virtual async Task ExecuteTaskFocusCommand(Func<Entry, Task> taskToRun, Entry entry)
        {
            try
            {
                LogTaskToRun(taskToRun.Method.Name);
                SetNavigationBusy();
                await taskToRun(entry);
            }
            catch (Exception e)
            {
                await CatchTaskToRunException(e);
            }
            finally
            {
                SetNavigationDisponible();
            }
        }

        /// <summary>
        /// use when taskToRun expects only a string for parameters
        /// </summary>
        /// <param name="taskToRun">A reference to task with parameters to run in async </param>
        /// <param name="args">A parameters to set in task to run</param>
        /// <returns></returns>
        protected virtual async Task ExecuteTaskWithStringParameters(Func<string, Task> taskToRun, string args)
        {
            try
            {
                LogTaskToRun(taskToRun.Method.Name);
                SetNavigationBusy();
                await taskToRun(args);
            }
            catch (Exception e)
            {
                await CatchTaskToRunException(e);
            }
            finally
            {
                SetNavigationDisponible();
            }
        }

        protected virtual async Task ExecuteTaskWithObjectParameters(Func<Object, Task> taskToRun, Object obj)
        {
            try
            {
                LogTaskToRun(taskToRun.Method.Name);
                SetNavigationBusy();
                await taskToRun(obj);
            }
            catch (Exception e)
            {
                await CatchTaskToRunException(e);
            }
            finally
            {
                SetNavigationDisponible();
            }
        }

        /// <summary>
        /// Used by UpdatePageViewModel.OnNavigatedTo to run initialization with the navigation
        /// parameters.
        /// </summary>
        protected virtual async Task ExecuteTaskWithParameters(Func<INavigationParameters, Task> taskToRun, INavigationParameters parameters)
        {
            try
            {
                LogTaskToRun(taskToRun.Method.Name);
                SetNavigationBusy();
                await taskToRun(parameters);
            }
            catch (Exception e)
            {
                await CatchTaskToRunException(e);
            }
            finally
            {
                SetNavigationDisponible();
            }
        }

        /// <summary>
        /// Exceptions are handled in CatchTaskToRunException, so callers do not see them unless the
        /// alert itself throws.
        /// </summary>
        protected virtual async Task ExecuteTask(Func<Task> taskToRun)
        {
            try
            {
                LogTaskToRun(taskToRun.Method.Name);
                SetNavigationBusy();
                await taskToRun();
            }
            catch (Exception e)
            {
                await CatchTaskToRunException(e);
            }
            finally
            {
                SetNavigationDisponible();
            }
        }

        protected virtual async Task<bool> ExecuteBoolTask(Func<Task<bool>> taskToRun)
        {
            // Stays false when the task throws, so callers cannot tell a failure from a task that
            // returned false.
            bool isExecutionSuccess = false;
            try
            {
                LogTaskToRun(taskToRun.Method.Name);
                SetNavigationBusy();
                isExecutionSuccess = await taskToRun();
            }
            catch (Exception e)
            {
                await CatchTaskToRunException(e);
            }
            finally
            {
                SetNavigationDisponible();
            }
            return isExecutionSuccess;
        }

        #endregion

        #region Logs

        protected virtual void LogTaskToRun(string taskToRunName)
        {
            // Example: a task method DoInitialize on UpdatePageViewModel logs "Action:
            // UpdatePageViewModel.DoInitialize".
            LogService.Trace("Action: " + GetType().Name + "." + taskToRunName);
        }

        protected virtual void LogException(string title, Exception e)
        {
            // One line each for the class name, title, message, inner exception and stack trace; a
            // null inner exception adds an empty line.
            LogService.Warn("Exception: " + GetType().Name + Environment.NewLine +
                                title + Environment.NewLine +
                               e.Message + Environment.NewLine +
                               e.InnerException?.ToString() + Environment.NewLine +
                               e.StackTrace);
        }

        protected virtual void LogInfo(string message)
        {
            LogService.Info(message);
        }

        protected virtual void LogError(string title, Exception e)
        {
            // Same layout as LogException, but at error level.
            LogService.Error("Exception: " + GetType().Name + Environment.NewLine +
                                       title + Environment.NewLine +
                                      e.Message + Environment.NewLine +
                                      e.InnerException?.ToString() + Environment.NewLine +
                                      e.StackTrace);
        }
        #endregion

        #region Inner Methods

        protected virtual void SetNavigationBusy()
        {
            // Indicators are set before VerticalApp.IdleService is stopped;
            // SetNavigationDisponible undoes both in the same order.
            SetNavigationIndicators(true);
            VerticalApp.IdleService.Stop();
        }

        protected virtual void SetNavigationDisponible()
        {
            SetNavigationIndicators(false);
            VerticalApp.IdleService.Restart();
        }

        protected virtual void SetNavigationIndicators(bool isBusyIndicator)
        {
            // IsBusy and CanNavigate are always set to opposite values.
            IsBusy = isBusyIndicator;
            CanNavigate = !isBusyIndicator;
        }

        protected virtual async Task CatchTaskToRunException(Exception e)
        {
            LogException("CatchTaskToRunException", e);
            // An exact type match: subclasses of WebServiceException get the generic alert.
            if (e.GetType().Equals(typeof(WebServiceException)))
            {
                await PageDialogService.DisplayAlertAsync("Erreur de connexion", e.Message, Common.ResourceManager.GetString("OK",Config.SelectedLanguage));
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("Oups ! Exception", e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual void SetFocusEntry(Entry entry)
        {
            entry.Focus();
        }

        #endregion
        #region Keyboard entries management such as F1..F8 press

        /// <summary>
        /// Inserts or replaces, so registering a key twice keeps the latest command.
        /// </summary>
        protected virtual void SetFunctionKeyCommand(string key, ICommand command)
        {
            if (FunctionKeyCommands.ContainsKey(key))
            {
                FunctionKeyCommands[key] = command;
            } else
            {
                FunctionKeyCommands.Add(key, command);
            }
        }

        protected virtual void FunctionKeyPress(string key)
        {
            var page = GetCurrentPage();
            // Requires the top page to be bound to this instance, the key to be registered, and
            // CanExecute(null) to be true; otherwise the key press is ignored.
            if (page?.BindingContext == this && FunctionKeyCommands.ContainsKey(key) && FunctionKeyCommands[key].CanExecute(null))
            {
                FunctionKeyCommands[key].Execute(null);
            }
        }

        protected virtual Page GetCurrentPage()
        {
            Page page = null;
            // The last element of MainPage's NavigationStack is the top page; an empty stack
            // yields null.
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var currentPageIndex = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                page = Application.Current.MainPage.Navigation.NavigationStack[currentPageIndex];
            }
            return page;
        }

        protected virtual void SetFocusToField(string entryName)
        {
            // Looks up the named Entry on the top page and focuses it; nothing happens when the
            // stack is empty.
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var currentPage = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                Application.Current.MainPage.Navigation.NavigationStack[currentPage].FindByName<Entry>(entryName).Focus();
            }
        }
        #endregion

        #region Translation management
        ////<summary>
        /// Method to get text from Resources message file in order to get text bound to asked culture languague
        ////</summary>
        protected virtual string Translate(ResourceManager resourcemanager, string name, LanguageConfig language)
        {
            // Looks up a resource string by name for the given language.
            return resourcemanager.GetString(name, language);
        }

        ////<summary>
        /// Method to get text from Resources message file in order to get text bound to asked culture languague
        ////</summary>
        protected virtual string TranslateMessage(string name)
        {
            // Reads from the message resource set.
            return Translate(translations.message.ResourceManager, name, Config.SelectedLanguage);
        }

        ////<summary>
        /// Method to get text from Resources message file in order to get text bound to asked culture languague
        ////</summary>
        protected virtual string TranslateCommon(string name)
        {
            // Reads from the Common resource set, which supplies labels such as "OK" and "Error".
            return Translate(Common.ResourceManager, name, Config.SelectedLanguage);
        }
        #endregion
        #endregion
    }
}
