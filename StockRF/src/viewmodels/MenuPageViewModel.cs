/*
 * View model for the menu page shown after login. It shows one page of menu entries from a menu
 * service and lets the user page through them, start a route, run the test data call, print a
 * test, open the log page or return to login. On first navigation, and again on any back
 * navigation, DoInitialize takes a NavigationManager and a MenuService from the navigation
 * parameters, rebuilds the current page and refreshes the site and zone. The page index is shared
 * by the generate methods and SetNavigationMenu, and most commands run through the base class
 * ExecuteTask helpers.
 */
namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    #region

    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services.Dialogs;
    using StockRF.models;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using models;
    using services;
    using services.interfaces;
    using translations;
    using User = com.jallarel.dotnet.stocksrf.models.User;
    using com.jallarel.dotnet.stockrf.webservices;
    using navigation;
    using Xamarin.Forms.Internals;

    #endregion

    //The first page displayed after login. 
    public class MenuPageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Created here as a fresh MenuService and then replaced by the instance passed under
        /// MenuServiceKey. Its entry dictionary and page size decide what each page shows and which
        /// paging buttons appear.
        /// </summary>
        protected IMenuService _MenuService;
        /// <summary>
        /// Only assigned when the parameters contain NavigationManagerKey. If it is still null, the
        /// route call in SetRouteAndOpenMenu throws and the user sees a navigation error alert.
        /// </summary>
        protected NavigationManager _NavigationManager;
        protected ITestDataService _TestDataService;
        /// <summary>
        /// Zero-based page index read by GenerateCurrentPageMenu and SetNavigationMenu. The
        /// Previous path keeps it at zero or above.
        /// </summary>
        protected int _CurrentPageNumber;
        protected string _CurrentSiteAndZone;
        protected bool m_IsAutoClosed;
        protected IDialogService _dialogService2;
        protected ObservableCollection<MenuEntry> _CurrentPageMenuEntryCollection;
        protected bool m_IsNavigationPreviousVisible;
        protected bool m_IsNavigationNextVisible;
        protected bool m_IsPrintTestEnabled;

        #endregion

        #region Properties


        public string CurrentSiteAndZone
        {
            get
            { return _CurrentSiteAndZone; }
            set
            {
                SetProperty(ref _CurrentSiteAndZone, value);
            }
        }

        public ObservableCollection<MenuEntry> CurrentPageMenuCollection
        {
            get
            { return _CurrentPageMenuEntryCollection; }
            set
            {
                SetProperty(ref _CurrentPageMenuEntryCollection, value);
            }
        }

        public bool IsNavigationPreviousVisible
        {
            get
            { return m_IsNavigationPreviousVisible; }
            set
            {
                SetProperty(ref m_IsNavigationPreviousVisible, value);
            }
        }

        public bool IsNavigationNextVisible
        {
            get
            { return m_IsNavigationNextVisible; }
            set
            {
                SetProperty(ref m_IsNavigationNextVisible, value);
            }
        }

        public bool IsPrintTestEnabled
        {
            get
            { return m_IsPrintTestEnabled; }
            set
            {
                SetProperty(ref m_IsPrintTestEnabled, value);
            }
        }

        public ICommand RouteCommand { get; private set; }        
        public ICommand NavigationPreviousCommand { get; private set; }
        public ICommand NavigationNextCommand { get; private set; }
        public ICommand NavigationBackToLoginCommand { get; private set; }
        public ICommand TestDataCommand { get; private set; }
        public ICommand PrintTestCommand { get; private set; }
        public ICommand SendLogCommand { get; private set; }
        #endregion

        public MenuPageViewModel(INavigationService navigationService, Prism.Services.IPageDialogService pageDialogService, IDialogService dialogService2) :
            base(navigationService, pageDialogService)
        {
            
            

            // Reads User.Current so the title built next contains site and zone. It also sets
            // Title itself, and the next line then replaces that title with the login label
            // prefix.
            SetCurrentSiteAndZone();

            Title = Menu.LoginSrf + " " + CurrentSiteAndZone;
            
            _MenuService = new MenuService();
            _TestDataService = new TestDataService();

            // Each command's CanExecute follows the base class CanNavigate flag, so all seven
            // commands enable and disable together.
            RouteCommand = new DelegateCommand<string>(DoRouteCommand).ObservesCanExecute(() => CanNavigate);
            NavigationPreviousCommand = new DelegateCommand(DoNavigationPreviousCommand).ObservesCanExecute(() => CanNavigate);
            NavigationNextCommand = new DelegateCommand(DoNavigationNextCommand).ObservesCanExecute(() => CanNavigate);
            NavigationBackToLoginCommand = new DelegateCommand(DoNavigationBackToLoginCommand).ObservesCanExecute(() => CanNavigate);
            TestDataCommand = new DelegateCommand(DoTestDataCommand).ObservesCanExecute(() => CanNavigate);
            PrintTestCommand = new DelegateCommand(DoPrintTestCommand).ObservesCanExecute(() => CanNavigate);
            SendLogCommand = new DelegateCommand(DoSendLogCommand).ObservesCanExecute(() => CanNavigate);

            _CurrentPageMenuEntryCollection = new ObservableCollection<MenuEntry>();
            _CurrentPageNumber = 0;
            _dialogService2 = dialogService2;


            // The print test button state comes from configuration once, at construction.
            IsPrintTestEnabled = Config.IsPrintButtonDisplayed;
        }

        /// <summary>
        /// The route string arrives as the command parameter from the bound menu entry.
        /// </summary>
        protected async void DoRouteCommand(string route)
        {
            await ExecuteTaskWithStringParameters(SetRouteAndOpenMenu, route);
        }

        protected virtual async void DoNavigationPreviousCommand()
        {
            await ExecuteTask(GeneratePreviousMenuPage);
        }

        protected virtual async void DoNavigationNextCommand()
        {
            await ExecuteTask(GenerateNextMenuPage);
        }

        protected virtual async void DoNavigationBackToLoginCommand()
        {
            await ExecuteTask(TryToNavigateBackToLoginPage);
        }

        protected virtual async void DoPrintTestCommand()
        {
            await ExecuteTask(TryToTestPrint);
        }

        protected virtual async void DoSendLogCommand()
        {
            await ExecuteTask(TryToNavigateToSendLogPage);
        }


        /// <summary>
        /// Calls the test data service, then asks whether to call it again, and repeats only while
        /// OK is picked. For example, OK, OK, Cancel makes three getData calls. Unlike the other
        /// handlers, it does not go through ExecuteTask. Failures are only logged, with no alert.
        /// </summary>
        protected virtual async void DoTestDataCommand()
        {
			try
			{
                // Loop avec confirmation 

                bool confirm = false;
			    do
				{
                    await _TestDataService.getData();
                    string buttonOkLabel = Common.OK;
                    // The action sheet returns the label of the chosen button, so comparing it
                    // with the OK label tells a rerun apart from Cancel.
                    confirm = ((await PageDialogService.DisplayActionSheetAsync("Relancer WS DATA ?", Common.Cancel, buttonOkLabel)).Equals(buttonOkLabel));

    			} while (confirm);

				
			}
			catch (Exception ex)
			{
                LogService.Error("Erreur DATA " + ex.Message);
			}
			
        } 

        /// <summary>
        /// First arrival on the page. Any failure in DoInitialize is logged and also shown to the
        /// user as an alert.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
               await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception exception)
            {
                LogException(Common.NavigationError, exception);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }

        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // First arrival is already handled by InitializeAsync, so only back navigation,
                // such as returning from a route, re-runs DoInitialize. This avoids initializing
                // twice.
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                    return;

                await ExecuteTaskWithParameters(DoInitialize, parameters); 
            }
            catch (Exception exception)
            {
                LogException(Common.NavigationError, exception);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

         public virtual async Task DoInitialize(INavigationParameters parameters)
            {
                // The body runs on a background thread, so the property setters reached from here
                // raise change notifications off the calling thread.
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(MenuService.NavigationManagerKey))
                    {
                        _NavigationManager = parameters.GetValue<NavigationManager>(MenuService.NavigationManagerKey);
                    }

                    if (parameters.ContainsKey(MenuService.MenuServiceKey))
                    {
                        _MenuService = parameters.GetValue<MenuService>(MenuService.MenuServiceKey);
                        // The menu is rebuilt only when a menu service is passed. Otherwise the
                        // page keeps its previous entries.
                        GenerateCurrentPageMenu();
                    }

                    SetCurrentSiteAndZone();
                });
            }

        protected async Task Message(object o)
        {
            await PageDialogService.DisplayAlertAsync("FIN", "GOOD GOOD GOOD", "OK");
        }       

        /// <summary>
        /// Navigates back to the Login page and tells the login sfce to logoff the current user. 
        /// </summary>
        /// <returns></returns>
        protected virtual async Task NavigateBack()
        {
            // GoBackAsync passes LogoffKey=true to the previous page in the stack.
            INavigationParameters parameters = new NavigationParameters { { MenuService.LogoffKey, true } };
            await NavigationService.GoBackAsync(parameters);
        }

        protected virtual async Task NavigateToSendLogPage()
        {
            INavigationParameters parameters = new NavigationParameters();
            await NavigationService.NavigateAsync(NavigationUris.LogSendPage,parameters);
        }

        protected virtual async Task SetRouteAndOpenMenu(string route)
        {
            try
            {
                // We tell the Navigation manager to change routes. 
                await Task.Run(() => { _NavigationManager.SetRoute(route); });

                // Then the navigation manager is run.
                await _NavigationManager.RunRoute();

            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        protected virtual async Task GenerateNextMenuPage()
        {
            try
            { 
                // The index is raised before the page is rebuilt. The Next button is only visible
                // while more entries remain, as set by SetNavigationMenu.
                _CurrentPageNumber += 1;               
                await Task.Run(() =>  { GenerateCurrentPageMenu(); });             
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        protected virtual async Task GeneratePreviousMenuPage()
        {
            try
            {
                // On page 0 the index stays at 0 and the same page is rebuilt.
                if (_CurrentPageNumber > 0)
                {
                    _CurrentPageNumber -= 1;
                }
                await Task.Run(() => { GenerateCurrentPageMenu(); });
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }

        protected virtual void GenerateCurrentPageMenu()
        {
            // The service picks the entries that belong to the given page index.
            var menuEntries = _MenuService.GetCurrentPageMenuEntryList(_CurrentPageNumber);
            // The whole collection is replaced rather than edited, so the property setter raises
            // one change notification for the bound list.
            CurrentPageMenuCollection = new ObservableCollection<MenuEntry>(menuEntries);
            // The button visibility must be refreshed after every page change, because it depends
            // on the new index.
            SetNavigationMenu();
        }

        protected virtual void SetNavigationMenu()
        {
            IsNavigationPreviousVisible = _CurrentPageNumber > 0;
            // Next is shown while entries remain beyond the current page. With 25 entries and 10
            // per page: page 0 gives 25 > 10, shown; page 1 gives 25 > 20, shown; page 2 gives 25
            // > 30, hidden. With exactly 20 entries, page 1 gives 20 > 20, so Next is hidden.
            IsNavigationNextVisible = ((_MenuService.MenuEntryDictionary.Count) > ((_CurrentPageNumber + 1) * _MenuService.NumberOfMenuByPage));
        }

        protected virtual void SetCurrentSiteAndZone()
        {
            // The format is "site code / zone", for example "A1 / Z3". Title is set to the same
            // text.
            CurrentSiteAndZone = User.Current.Site.Code + " / " + User.Current.Site.Zone;
            Title = CurrentSiteAndZone;
        }

        protected virtual async Task TryToNavigateBackToLoginPage()
        {
            try
            {
                // Empty title with Yes and No buttons; the call returns true only for Yes.
                bool confirmExit = await PageDialogService.DisplayAlertAsync(string.Empty, message.ApplicationExitConfirmation,
                    Common.Yes, Common.No);

                if (confirmExit)
                {
                    // Navigation back to login happens only after the user confirms.
                    await this.NavigateBack();
                }
            }
            catch (Exception exception)
            {
                LogException(Common.LogoutError, exception);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }

        }

        protected virtual async Task TryToTestPrint()
        {
            try
            {

                // The print runs on a background thread. The success message appears only if
                // PrintTest completes without throwing.
                await Task.Run(() => { _TestDataService.PrintTest(); });
                await PageDialogService.DisplayAlertAsync(string.Empty, message.PrintTest, Common.OK);
            }
            catch(Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, exception.Message, Common.OK);
            }

        }

        /// <summary>
        /// Navigates to Send Log page of our application.
        /// </summary>
        /// <returns></returns>
        protected virtual async Task TryToNavigateToSendLogPage()
        {
            try
            {
                // Wrapped so that a navigation failure becomes an alert instead of an unhandled
                // exception in the command.
                await NavigateToSendLogPage();
            }
            catch (Exception exception)
            {
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, exception.Message, Common.OK);
            }
        }
    }
}
