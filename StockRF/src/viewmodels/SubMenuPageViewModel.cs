/*
 * Shows a paged sub-menu for the current role. The constructor gets a menu service from its
 * factory and builds page zero. The previous and next commands move a page counter and rebuild the
 * shown entries from the service. Each command passes its work to a base-class task helper and is
 * enabled only while CanNavigate is true. The page counter is the shared state: it is read both
 * when loading entries and when deciding which arrows to show.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class SubMenuPageViewModel : ViewModelBase
    {
        #region Attributes =============================================================
        private IMenuService _MenuService;
        /// <summary>
        /// Zero-based index of the page on screen. It starts at 0, and moving back never takes it
        /// below 0.
        /// </summary>
        protected int _CurrentPageNumber;
        protected MenuEntry _NavigationPrevious;
        protected MenuEntry _NavigationNext;
        protected ObservableCollection<MenuEntry> _SubFunctionCollection;
        protected bool _IsNavigationPreviousVisible;
        protected bool _IsNavigationNextVisible;
        #endregion

        #region Properties =============================================================
        public ObservableCollection<MenuEntry> SubFunctionCollection
        {
            get { return _SubFunctionCollection; }
            set { SetProperty(ref _SubFunctionCollection, value); }
        }

        public bool IsNavigationPreviousVisible
        {
            get { return _IsNavigationPreviousVisible; }
            set { SetProperty(ref _IsNavigationPreviousVisible, value); }
        }

        public bool IsNavigationNextVisible
        {
            get { return _IsNavigationNextVisible; }
            set { SetProperty(ref _IsNavigationNextVisible, value); }
        }
        #endregion

        #region Commands ===============================================================
        public ICommand FunctionToRunCommand { get; private set; }
        public ICommand NavigationPreviousCommand { get; private set; }
        public ICommand NavigationNextCommand { get; private set; }
        public ICommand NavigationBackToMenuCommand { get; private set; }
        #endregion

        #region Constructor ============================================================
        public SubMenuPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = NavigationManager.CurrentRole.Libelle;

            _MenuService = MenuServiceFactory.New();

            // All four commands observe the same CanNavigate flag, so they are enabled or disabled
            // together.
            FunctionToRunCommand = new DelegateCommand<string>(DoFunctionToRunCommand)
                .ObservesCanExecute(() => CanNavigate);

            NavigationPreviousCommand = new DelegateCommand(DoNavigationPreviousCommand)
                .ObservesCanExecute(() => CanNavigate);

            NavigationNextCommand = new DelegateCommand(DoNavigationNextCommand)
                .ObservesCanExecute(() => CanNavigate);

            NavigationBackToMenuCommand = new DelegateCommand(DoNavigationBackToMenuCommand)
                .ObservesCanExecute(() => CanNavigate);

            // A failure while building the first page is caught, so construction still completes.
            // If the entry list fails to load, SubFunctionCollection stays null.
            try
            {
                GenerateCurrentPageSubMenuMenu();
            }
            catch (Exception)
            {
            }

        }
        #endregion

        #region Commands Actions ============================================================
        protected virtual async void DoFunctionToRunCommand(string pOptionCode)
        {
            await ExecuteTaskWithStringParameters(NavigateToFunction, pOptionCode);
        }

        protected virtual async void DoNavigationPreviousCommand()
        {
            await ExecuteTask(GeneratePreviousSubMenuPage);
        }

        protected virtual async void DoNavigationNextCommand()
        {
            await ExecuteTask(GenerateNextSubMenuPage);
        }

        protected virtual async void DoNavigationBackToMenuCommand()
        {
            await ExecuteTask(NavigateBackToMenu);
        }
        #endregion

        #region Helpers ================================================================

        protected virtual async Task NavigateBackToMenu()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateToFunction(string pOptionCode)
        {
            // The function runs only when the code resolves to an option; an unknown code does
            // nothing.
            if (NavigationManager.TryToSetCurrentOptionFromCode(pOptionCode))
            {
                await NavigationManager.RunCurrentFunction();
            }
        }

        protected virtual async Task GenerateNextSubMenuPage()
        {
            // The counter advances before the rebuild because the rebuild reads it to choose which
            // entries to load.
            _CurrentPageNumber++;
            // The rebuild runs on a thread-pool thread, so its property setters raise change
            // notifications from that thread.
            await Task.Run(() => GenerateCurrentPageSubMenuMenu());
        }

        protected virtual async Task GeneratePreviousSubMenuPage()
        {
            // On page 0 the guard leaves the counter unchanged, and page 0 is simply rebuilt.
            if (_CurrentPageNumber > 0)
            {
                _CurrentPageNumber--;
            }

            await Task.Run(() => GenerateCurrentPageSubMenuMenu());
        }

        protected virtual void GenerateCurrentPageSubMenuMenu()
        {
            List<MenuEntry> menuEntryList = _MenuService.GetCurrentPageSubMenuEntryList(_CurrentPageNumber);
            // A new collection replaces the old one, so bindings receive a single property change
            // rather than per-item updates.
            SubFunctionCollection = new ObservableCollection<MenuEntry>(menuEntryList);

            // Arrow visibility is recomputed after every page load, so it always matches the page
            // counter.
            SetNavigationMenu();
        }

        protected virtual void SetNavigationMenu()
        {
            IsNavigationPreviousVisible = _CurrentPageNumber > 0;
            // Next is shown while options remain past this page. For example, with 6 options and 4
            // per page, page 0 gives 6 > 4, so it is shown; page 1 gives 6 > 8, so it is hidden.
            IsNavigationNextVisible = NavigationManager.CurrentRole.Options.Count > ((_CurrentPageNumber + 1) * _MenuService.NumberOfSubMenuByPage);
        }
        #endregion
    }
}
