/*
 * Loads the transaction lines of an inventory session into a grid and opens the counting flow for
 * the selected line. When the page is first navigated to, or returned to, DoInitialize takes the
 * session service from the navigation parameters if they carry one, and otherwise keeps the one
 * made by the factory. It then copies the column setup and lines from that service and selects the
 * first line. The detail and double-tap commands check the selected line's session and go on to
 * the counting page or the counting choice page, passing the same service instance. All three
 * commands follow CanNavigate for their can-execute state.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Syncfusion.SfDataGrid.XForms;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class InventorySessionListPageViewModel : ViewModelBase
    {
        #region Attributes, Properties, Indexers

        #region service

        /// <summary>
        /// Service handed forward to the counting pages through navigation parameters, and replaced
        /// in DoInitialize whenever incoming parameters contain one under
        /// InventorySessionServiceKey.
        /// </summary>
        protected IInventorySessionService _InventorySessionService;

        #endregion
        #region ui class
        protected List<ElementTransactionRF> _Lines;
        protected ElementTransactionRF _SelectedLine;
        protected int _SelectedLineIndex;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;

        public ColumnConfig ColumnConfig
        {
            get
            {
                return _ColumnConfig;
            }
            set
            {
                SetProperty(ref _ColumnConfig, value);
            }
        }

        public Columns Columns
        {
            get
            {
                return _Columns;
            }
            set
            {
                SetProperty(ref _Columns, value);
            }
        }

        public List<ElementTransactionRF> Lines
        {
            get
            {
                return _Lines;
            }
            set
            {
                SetProperty(ref _Lines, value);
            }
        }

        public ElementTransactionRF SelectedLine
        {
            get
            {
                return _SelectedLine;
            }
            set
            {
                SetProperty(ref _SelectedLine, value);
            }
        }

        public int SelectedLineIndex
        {
            get
            {
                return _SelectedLineIndex;
            }
            set
            {
                SetProperty(ref _SelectedLineIndex, value);
            }
        }
        #endregion

        #region Commands
        public virtual ICommand DetailCommand { get; protected set; }
        public virtual ICommand EndCommand { get; protected set; }

        public virtual ICommand DoubleTappedCommand { get; private set; }

        #endregion

        #endregion

        #region Event Handler
        #endregion

        #region Constructors

        public InventorySessionListPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = NavigationManager.CurrentOption.Libelle;
            _Columns = new Columns();
            // Starting instance, used until DoInitialize receives a service through navigation
            // parameters.
            _InventorySessionService = InventorySessionServiceFactory.New();
            // init commands
            DetailCommand = (new DelegateCommand(DoDetailCommand)).ObservesCanExecute(() => CanNavigate);
            EndCommand = (new DelegateCommand(DoEndCommand)).ObservesCanExecute(() => CanNavigate);
            // The double-tap gesture runs the same load-and-navigate path as the detail command.
            DoubleTappedCommand = (new DelegateCommand(DoDoubleTappedCommand)).ObservesCanExecute(() => CanNavigate);
        }
        #endregion

        #region Methods

        #region Command

        protected virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToLoadAndNavigateToDetail);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBackToMenu);
        }

        protected virtual async void DoDoubleTappedCommand()
        {
            await ExecuteTask(TryToLoadAndNavigateToDetail);
        }

        #endregion

        #region Navigation Methods

        /// <summary>
        /// Passes the service itself so the counting page works on the same session state;
        /// GoBack1Page records the back-navigation target the counting page reads when it is
        /// reached directly from this list.
        /// </summary>
        protected async Task NavigateToCountingWithParameters()
        {
            _InventorySessionService.NavigationBackfromCounting = NavigationUris.GoBack1Page;
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            await NavigationService.NavigateAsync(NavigationUris.InventorySessionCountingPage, parameters);
        }

        /// <summary>
        /// Same as the counting navigation, except GoBack2Pages is stored because the choice page
        /// sits between this list and the counting page.
        /// </summary>
        protected async Task NavigateToCountingChoiceWithParameters()
        {
            _InventorySessionService.NavigationBackfromCounting = NavigationUris.GoBack2Pages;
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            await NavigationService.NavigateAsync(NavigationUris.InventorySessionCountingChoicePage, parameters);
        }

        protected virtual async Task NavigateBackToMenu()
        {
            await NavigationService.GoBackAsync();
        }
        #endregion

        #region ViewModel lifecycle


        /// <summary>
        /// Failures during first initialization are logged and shown as a localized alert rather
        /// than propagated to the navigation service.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Reloads only in Back mode, so the first arrival is loaded once by InitializeAsync.
        /// Coming back from counting re-reads the lines from the shared service instance those
        /// pages received.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reload only when coming back from another page
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                try
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
                catch (Exception ex)
                {
                    LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                    await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
        }

        /// <summary>
        /// The service lookup and property copy run inside Task.Run. Any exception, such as First()
        /// on an empty line list, surfaces at the await and lands in the catch below, which logs it
        /// and shows an alert. Without the key in the parameters, the current service is kept.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
                    {
                        _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);
                    }

                    SetPropertiesFromInventorySessionService();
                });
                // Runs after the await so that Lines already holds the freshly copied list before
                // the first line is picked.
                SelectLineByDefault();
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        #endregion

        #region Try Methods
        /// <summary>
        /// The selected line's session number is verified through the service, and the outcome
        /// depends on the session's NombreComptage. With 0, the type is set to Classique with
        /// counting number 0 and the counting page opens. With 1, the type is set to Comptage with
        /// counting number 1 and the counting page opens. With 2 or more, the choice page opens so
        /// the user can pick a counting.
        /// </summary>
        protected virtual async Task TryToLoadAndNavigateToDetail()
        {
            if (IsSelectedLineValid())
            {
                try
                {
                    // check params
                    _InventorySessionService.VerifyInventorySessionFromTransaction(SelectedLine.SessionInventaire.NumeroListe);
                    // check return
                    if (_InventorySessionService.InventorySession != null)
                    {
                        // Example: NombreComptage 1 takes this branch, then the else below,
                        // leaving NumeroComptage at 1 before opening the counting page.
                        if (_InventorySessionService.InventorySession.NombreComptage <= 1)
                        {
                            // no counting
                            if (_InventorySessionService.InventorySession.NombreComptage == 0)
                            {
                                _InventorySessionService.InventorySession.TypeInventaire = InventorySession.ListInventoryType.Classique;
                                _InventorySessionService.InventorySession.NumeroComptage = 0;
                            }
                            else
                            {
                                _InventorySessionService.InventorySession.TypeInventaire = InventorySession.ListInventoryType.Comptage;
                                _InventorySessionService.InventorySession.NumeroComptage = 1;
                            }

                            await NavigateToCountingWithParameters();
                        }
                        else
                        {
                            await NavigateToCountingChoiceWithParameters();
                        }
                    }
                    else
                    {
                        // A null session after verification is treated as an incorrect scan; the
                        // alert body shows ErrorMessage from the base class.
                        await PageDialogService.DisplayAlertAsync(translations.message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), ErrorMessage, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from verification or navigation is shown with its message as
                    // the alert title.
                    await PageDialogService.DisplayAlertAsync(ex.Message, ErrorMessage, "OK");
                }
            }
            else
            {
                // Reached when nothing is selected or the selected line has no session attached.
                await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Both checks are required because TryToLoadAndNavigateToDetail dereferences
        /// SelectedLine.SessionInventaire.NumeroListe.
        /// </summary>
        protected virtual bool IsSelectedLineValid()
        {
            return SelectedLine != null && SelectedLine.SessionInventaire != null;
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// ColumnConfig is assigned before it is parameterized and before Columns is built, because
        /// both later calls go through the property. Lines is set last, so if an earlier call
        /// throws, the grid keeps its previous lines.
        /// </summary>
        protected virtual void SetPropertiesFromInventorySessionService()
        {
            // Set ColumnConfig
            ColumnConfig = _InventorySessionService.InventorySessionTransaction.ColumnConfig;
            // The first transaction line is the sample used to set column parameters, together
            // with the formula and variable column constants. First() throws on an empty list, and
            // DoInitialize reports that as a navigation error.
            ColumnConfig.SetColumnParameter(_InventorySessionService.InventorySessionTransaction.LinesTransaction.First(), InventorySession.InventoryLinesFormulaColumn, InventorySession.InventoryLinesVariableColumn);
            Columns = ColumnConfig.SetColumns();
            Lines = _InventorySessionService.InventorySessionTransaction.LinesTransaction;
        }

        /// <summary>
        /// With an empty list nothing is selected and any previous selection stays as it was.
        /// </summary>
        protected virtual void SelectLineByDefault()
        {
            if (Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }
        #endregion

        #endregion
    }
}
