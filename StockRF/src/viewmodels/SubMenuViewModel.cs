/*
 * Shows the current role's options as a paged list of menu buttons, five per page. CurrentPageMenu
 * rebuilds the visible entries for the current page, then updates which paging arrows show; the
 * previous and next commands change the page number and rebuild. Every entry shares one command
 * that, given an option code, makes that option current and awaits the current function while the
 * busy flag is set.
 */
using Prism.Navigation;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using com.jallarel.dotnet.stocksrf.interfaces;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.viewmodels {
    public class SubMenuViewModel : BaseViewModel {
        protected int m_ButtonsByPage = 5;

        /// <summary>
        /// Zero-based index of the shown page; only DoPreviousMenuPage and DoNextMenuPage change
        /// it.
        /// </summary>
        protected int m_CurrentPageNumber = 0;

        protected ObservableCollection<MenuEntry> m_SubFunctionCollection = new ObservableCollection<MenuEntry>();
        public ObservableCollection<MenuEntry> SubFunctionCollection {
            get { return m_SubFunctionCollection; }
            set { SetProperty(ref m_SubFunctionCollection, value); }
        }

        protected MenuEntry m_NavigationPrevious;
        protected MenuEntry m_NavigationNext;
        protected bool m_IsNavigationPreviousVisible = false;
        public bool IsNavigationPreviousVisible {
            get { return m_IsNavigationPreviousVisible; }
            set { SetProperty(ref m_IsNavigationPreviousVisible, value); }
        }

        protected bool m_IsNavigationNextVisible = false;
        public bool IsNavigationNextVisible {
            get { return m_IsNavigationNextVisible; }
            set { SetProperty(ref m_IsNavigationNextVisible, value); }
        }

        public IAsyncCommand<string> FunctionToRun { get; private set; }

        public ICommand NavigationPrevious { get; private set; }
        public ICommand NavigationNext { get; private set; }
        public ICommand NavigationBackToMenu { get; private set; }


        public SubMenuViewModel()
            : base() {
            FunctionToRun = new AsyncCommand<string>(AssignRoleThenExecuteFunction, CanExecuteFunction,this);

            NavigationPrevious = new Command(DoPreviousMenuPage);
            NavigationNext = new Command(DoNextMenuPage);
            NavigationBackToMenu = new Command(DoBackToMenu);

            // Exceptions while building the first page are swallowed, so the view model is still
            // created; the paging flags keep their false defaults if SetNavigationMenu is not
            // reached.
            try
            {
                CurrentPageMenu();
            } catch (Exception) { }
        }

        protected virtual void CurrentPageMenu() {
            m_SubFunctionCollection.Clear();
            int nCounter = 0;
            foreach (KeyValuePair<string, OptionRF> kVP in NavigationManager.CurrentRole.Options) {
                nCounter ++;
                // The counter is one-based, so page p shows the options numbered 5p+1 through 5p+5
                // in the dictionary's enumeration order; page 1 shows the sixth to the tenth.
                if (nCounter > m_ButtonsByPage * m_CurrentPageNumber && 
                    nCounter <= m_ButtonsByPage * m_CurrentPageNumber + m_ButtonsByPage) {
                    // Each entry carries the shared command and its option code, the key
                    // AssignRoleThenExecuteFunction looks up.
                    MenuEntry entry = new MenuEntry() {
                        Label = kVP.Value.Libelle,
                        Function = FunctionToRun,
                        FunctionName = kVP.Value.Code
                    };
                    m_SubFunctionCollection.Add(entry);
                }
            }
            SetNavigationMenu();
        }

        protected virtual async Task AssignRoleThenExecuteFunction (string pOptionCode) {
            // An unknown code does nothing; the finally block clears the busy flag even when the
            // function throws.
            if (NavigationManager.CurrentRole.Options.TryGetValue(pOptionCode, out OptionRF optionRF) == true) {
                NavigationManager.CurrentOption = optionRF;
                //DÃ©clenche l'indicateur d'activitÃ©
                IsBusy = true;
                try {
                    await NavigationManager.CurrentFunction();
                } finally {
                    IsBusy = false;
                }
            }
        }

        protected virtual void DoPreviousMenuPage() {
            if (m_CurrentPageNumber > 0) {
                m_CurrentPageNumber--;
            }
            CurrentPageMenu();
        }
        protected virtual void DoNextMenuPage() {
            // There is no upper bound here; the page range is held in by hiding the next arrow
            // through SetNavigationMenu.
            m_CurrentPageNumber++;
            CurrentPageMenu();
        }

        protected virtual void DoBackToMenu() {
            Application.Current.MainPage.Navigation.PopAsync();
        }

        protected virtual void SetNavigationMenu() {
            IsNavigationPreviousVisible = m_CurrentPageNumber > 0;
            // Next shows while options remain past the current page: with 12 options pages 0 and 1
            // show it (12 > 5, 12 > 10), page 2 does not (12 > 15 is false) and lists options 11
            // and 12.
            IsNavigationNextVisible = 
                NavigationManager.CurrentRole.Options.Count > (m_CurrentPageNumber + 1) * m_ButtonsByPage;
        }

        private bool CanExecuteFunction(string pOption) {
            return !m_IsBusy;
        }
    }
}
