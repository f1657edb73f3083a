/*
 * View model for a page that lists the lists to move in a grid, lets the user pick one and opens
 * its detail page. Its rows, column setup and selection all come from one shared list-to-move
 * service, which holds the select transaction for this page and the detail transaction for the
 * next. On arrival, and again on returning from the detail page, the service is taken from the
 * navigation parameters when present and the grid is rebuilt from its select transaction. Opening
 * a detail loads that list's lines, locks the list, and passes the service, index and list on to
 * the detail page.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;


namespace com.jallarel.dotnet.stocksrf.viewmodels
{



    public class ListToMoveSelectPageViewModel : ViewModelBase
    {


        /// <summary>
        /// Shared with the detail page through navigation parameters, and replaced by the instance
        /// found in them in DoInitialize; the factory instance only survives if no parameter
        /// supplies one.
        /// </summary>
        protected IListToMoveService _ListToMoveService;


        #region Public Properties

        protected ColumnConfig _ColumnConfig;

        protected Columns _Columns;

        /// <summary>
        /// Must be non-null before SelectLineByDefault runs, since it reads Count; both of its
        /// callers first assign it through SetPropertiesFromListToMoveTransaction.
        /// </summary>
        protected List<ElementTransactionRF> _Lines;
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

        protected ElementTransactionRF _SelectedLine;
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

        /// <summary>
        /// Never written in this class; NavigateToDetails only reads it and passes it to the detail
        /// page.
        /// </summary>
        protected int _SelectedLineIndex;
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
        #endregion Public Properties

        #region Commands

        public virtual ICommand DetailCommand
        {
            get;
            protected set;
        }

        public virtual ICommand SelectOneOrAllCommand
        {
            get;
            protected set;
        }

        public virtual ICommand CancelCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Runs the same action as DetailCommand, so a double tap on a row behaves like the detail
        /// button.
        /// </summary>
        public virtual ICommand DoubleTappedCommand { get; private set; }

        #endregion Commands

        /// <summary>
        /// Starts false and is flipped before each reload, so the first press of
        /// SelectOneOrAllCommand requests the list filtered by current user, the second the full
        /// list, and so on.
        /// </summary>
        protected bool _IsListFilteredByCurrentUser;

        public ListToMoveSelectPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
                                    : base(navigationService, dialogService)
        {
            _ListToMoveService = ListToMoveServiceFactory.New();
            _Columns = new Columns();
            _IsListFilteredByCurrentUser = false;
            // Every command is enabled only while the base class's CanNavigate is true;
            // ObservesCanExecute re-raises CanExecuteChanged whenever that property changes.
            DetailCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => this.CanNavigate);
            SelectOneOrAllCommand = new DelegateCommand(DoSelectOneOrAllCommand).ObservesCanExecute(() => this.CanNavigate);
            CancelCommand = new DelegateCommand(DoCancelCommand).ObservesCanExecute(() => this.CanNavigate);
            DoubleTappedCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => this.CanNavigate);
        }

        /// <summary>
        /// These handlers are async void because DelegateCommand takes an Action, so each one
        /// routes its work through the base ExecuteTask.
        /// </summary>
        protected virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToLoadAndNavigateToDetail);
        }

        protected virtual async void DoCancelCommand()
        {
            await ExecuteTask(NavigateBackToMenu);
        }

        protected virtual async void DoSelectOneOrAllCommand()
        {
            await ExecuteTask(LoadAndFilterListsToMove);
        }
        /// <summary>
        /// Assumes SelectedLine is not null; the caller checks this through IsSelectedLineValid
        /// before reaching here.
        /// </summary>
        protected virtual async Task NavigateToDetails()
        {
            var navigationParams = new NavigationParameters();
            navigationParams.Add(ListToMoveService.ListToMoveServiceKey, _ListToMoveService);
            navigationParams.Add(ListToMoveService.ListToMoveIndiceKey, SelectedLineIndex);
            navigationParams.Add(ListToMoveService.ListToMoveKey, SelectedLine.ListeADeplacer);
            await NavigationService.NavigateAsync(NavigationUris.ListToMoveDetailPage, navigationParams);
        }

        protected virtual async Task NavigateBackToMenu()
        {
            await NavigationService.GoBackAsync();
        }

        #region Navigation and Initialize Methods

        /// <summary>
        /// Any failure during setup is logged and shown as a navigation error dialog rather than
        /// propagated to the navigation service.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (System.Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    e.Message,
                      Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // OnNavigatedTo On revien d'une ListToMoveDetailPage
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (System.Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                    e.Message,
                      Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// The service lookup and property assignment run on a worker thread, while the default row
        /// selection happens after the await.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
                {
                    // On vien du page HomePage
                    if (parameters.ContainsKey(ListToMoveService.ListToMoveServiceKey))
                    {
                        // Only replaces the current service when the key is present; otherwise the
                        // existing service and its select transaction are reused.
                        _ListToMoveService = parameters.GetValue<IListToMoveService>(ListToMoveService.ListToMoveServiceKey);
                    }
                    SetPropertiesFromListToMoveTransaction();
                });
            // Throws if Lines is still null, which the outer catch in the caller turns into an
            // error dialog.
            SelectLineByDefault();
        }
        #endregion Navigation and Initialize Methods

        // Essaie de verifier si la liste n'est pas verrouillée par l'application mobile pour aller vers les details
        protected virtual async Task TryToLoadAndNavigateToDetail()
        {
            try
            {
                // Both locals are set inside the Task.Run closure and read only after it has been
                // awaited.
                bool isListToMoveDetailsAccessible = false;
                var errorMessage = string.Empty;
                if (IsSelectedLineValid())
                {
                    await Task.Run(() =>
                     {
                         // Load failures are caught here and turned into a message, so a list that
                         // cannot be loaded gives an error dialog instead of an exception leaving
                         // the worker task.
                         try
                         {
                             _ListToMoveService.ListToMoveTransaction = ListToMoveTransactionFactory.GetListToMoveLinesTransaction(SelectedLine.ListeADeplacer);
                             isListToMoveDetailsAccessible = true;
                         }
                         catch (System.Exception e)
                         {
                             isListToMoveDetailsAccessible = false;
                             errorMessage = e.Message;
                         }
                     });
                    if (isListToMoveDetailsAccessible)
                    {
                        // Locking is attempted only after the detail transaction has been loaded
                        // successfully into the shared service.
                        await TryToLockAndNavigateToDetails();
                    }
                    else
                    {
                        await PageDialogService.DisplayAlertAsync(
                            Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                            errorMessage,
                              Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    }
                }
                else
                {
                    // Shown with an empty title when no row is selected or the row has no list.
                    await PageDialogService.DisplayAlertAsync(
                     "",
                     message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage),
                     Common.ResourceManager.GetString("OK", Config.SelectedLanguage));

                }
            }
            catch (System.Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                   Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                   e.Message,
                     Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        // Essaie de mettre la liste à deplacer em mode verrouillée par l'application mobile
        protected virtual async Task TryToLockAndNavigateToDetails()
        {
            try
            {
                // The lock must succeed before navigating; if Lock throws, navigation is skipped
                // and the exception message is shown.
                await LockListToMove();
                await NavigateToDetails();
            }
            catch (System.Exception e)
            {
                await PageDialogService.DisplayAlertAsync(
                    Common.ResourceManager.GetString("Error", Config.SelectedLanguage),
                    e.Message,
                      Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LockListToMove()
        {
            await Task.Run(() => _ListToMoveService.Lock(SelectedLine.ListeADeplacer));
        }

        protected virtual async Task LoadAndFilterListsToMove()
        {
            // Toggled before loading, so the reload reflects the new filter state.
            _IsListFilteredByCurrentUser = !_IsListFilteredByCurrentUser;
            await Task.Run(() =>
            {
                LoadListToMove();
                SetPropertiesFromListToMoveTransaction();
            });
            SelectLineByDefault();
        }

        protected virtual bool IsSelectedLineValid()
        {
            // A row whose list is null is treated the same as having no selection.
            return SelectedLine != null && SelectedLine.ListeADeplacer != null;
        }

        protected virtual void SetPropertiesFromListToMoveTransaction()
        {
            // Requires the service's select transaction to be set, either by LoadListToMove or by
            // whichever page supplied the service.
            ColumnConfig = _ListToMoveService.ListToMoveSelectTransaction.ColumnConfig;
            // Columns are derived from the config just assigned, so this order must be kept.
            Columns = ColumnConfig.SetColumns();
            Lines = _ListToMoveService.ListToMoveSelectTransaction.LinesTransaction;
        }

        protected void SelectLineByDefault()
        {
            // On an empty list the previous SelectedLine is left as it was rather than cleared.
            if (Lines.Count > 0)
            {
                SelectedLine = Lines.First();
            }
        }

        protected virtual void LoadListToMove()
        {
            // Replaces the service's select transaction with a newly loaded one, filtered by
            // current user when the flag is true.
            _ListToMoveService.ListToMoveSelectTransaction = ListToMoveTransactionFactory.GetListToMoveSelectTransaction(_IsListFilteredByCurrentUser);
        }
    }
}
