/*
 * Backs the login screen: the constructor wires the login and entry-focus commands, fills the
 * displayed version strings and preset credentials, and logs that the screen started. LoginIn
 * raises the busy flag, runs DoLogin with the stored login and password on a worker thread, then
 * awaits navigation to the menu and clears the flag. CanExecuteLoginIn blocks the command while
 * busy, and HandleError clears the flag.
 */
using Plugin.Permissions;
using Prism.Navigation;
using StockRF.models;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.interfaces;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class LoginViewModel : BaseViewModel
    {
        protected string m_Login;
        protected string m_Password;

        protected bool m_IsLoginEntryFocused;

        protected string m_ApplicationStandardVersion;
        protected string m_ApplicationSpecificVersion;

        public IAsyncCommand LoginCommand { get; private set; }
        

        public ICommand EntryFocusedCommand { get; private set; }

        public virtual string Login
        {
            get { return m_Login; }
            // Stores the text upper-cased with the current culture, so the constructor's "demo" is
            // kept as "DEMO"; a null value throws from ToUpper before anything is stored.
            set { SetProperty(ref m_Login, value.ToUpper()); }
        }

        public virtual string Password
        {
            get { return m_Password; }
            set { SetProperty(ref m_Password, value); }
        }

        public virtual bool IsLoginEntryFocused
        {
            get { return m_IsLoginEntryFocused; }
            set { SetProperty(ref m_IsLoginEntryFocused, value); }
        }

        public virtual string ApplicationStandardVersion
        {
            get { return m_ApplicationStandardVersion; }
            set { SetProperty(ref m_ApplicationStandardVersion, value); }
        }

        public virtual string ApplicationSpecificVersion
        {
            get { return m_ApplicationSpecificVersion; }
            set { SetProperty(ref m_ApplicationSpecificVersion, value); }
        }

        public LoginViewModel()
        {
            LoginCommand = new AsyncCommand(LoginIn, CanExecuteLoginIn, this);

            ApplicationStandardVersion = "5.0.0.1";
            ApplicationSpecificVersion = "1.0.0.3";

            // Code only in development
            Login = "demo";
            Password = "PASSWORD_PLACEHOLDER";

            EntryFocusedCommand = new Command<object>(FocusEntry);

            // Any exception from logging is swallowed, so a logging failure cannot stop the view
            // model from being built.
            try
            {
                Logger.Info("Initialisation écran Login");
            } catch (Exception) { }
        }

        /// <summary>
        /// The command parameter must be an Entry; the cast throws InvalidCastException for
        /// anything else.
        /// </summary>
        public void FocusEntry(object obj)
        {
            ((Entry) obj).Focus();
        }
       
        public async Task LoginIn()
        {
            IsBusy = true;
            
            // DoLogin runs on the thread pool with the fields' current values, and navigation to
            // the menu starts only after it completes.
            await Task.Run(() => DoLogin(m_Login , m_Password));

            await NavigationManager.Menu();
           
            IsBusy = false;
        }

        public override void HandleError(Exception ex)
        {
            // Clearing the flag lets CanExecuteLoginIn report the command as runnable again.
            IsBusy = false;
        }

        protected void DoLogin(string pLogin, string pPassword)
        {
        }
        #region Validate Login Command

        private bool CanExecuteLoginIn()
        {
            return !m_IsBusy;
        }
        #endregion
        
    }
}
