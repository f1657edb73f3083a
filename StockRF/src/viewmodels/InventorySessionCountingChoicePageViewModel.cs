/*
 * Drives a page where the user picks which count or recount of an inventory session to run. The
 * constructor creates a service and eight commands, each enabled only while the inherited
 * CanNavigate is true. DoInitialize then takes the service passed in the navigation parameters and
 * disables the buttons beyond the session's configured numbers of counts and recounts. It runs on
 * first load and again when the user returns to this page. A count or recount command writes the
 * inventory type and number onto that shared session, builds a recount transaction for recounts,
 * and navigates on, handing over the same service object.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class InventorySessionCountingChoicePageViewModel : ViewModelBase
    {
        #region De classe de base
        /// <summary>
        /// Replaced in DoInitialize whenever the navigation parameters carry a service under
        /// InventorySessionServiceKey. Otherwise the instance created in the constructor stays in
        /// use.
        /// </summary>
        protected IInventorySessionService _InventorySessionService;
        #endregion
        #region Propriétés
        /// <summary>
        /// The availability flags all start true and are only ever cleared, by
        /// SetPropertiesFromInventorySessionService. Count 1 has no flag, so it is never disabled
        /// here.
        /// </summary>
        protected bool _IsActiveCounting2 = true;
        public bool IsActiveCounting2
        {
            get => _IsActiveCounting2;
            set => SetProperty(ref _IsActiveCounting2, value);
        }

        protected bool _IsActiveCounting3 = true;
        public bool IsActiveCounting3
        {
            get => _IsActiveCounting3;
            set => SetProperty(ref _IsActiveCounting3, value);
        }

        protected bool _IsActiveCounting4 = true;
        public bool IsActiveCounting4
        {
            get => _IsActiveCounting4;
            set => SetProperty(ref _IsActiveCounting4, value);
        }

        protected bool _IsActiveRecounting1 = true;
        public bool IsActiveRecounting1
        {
            get => _IsActiveRecounting1;
            set => SetProperty(ref _IsActiveRecounting1, value);
        }

        protected bool _IsActiveRecounting2 = true;
        public bool IsActiveRecounting2
        {
            get => _IsActiveRecounting2;
            set => SetProperty(ref _IsActiveRecounting2, value);
        }

        protected bool _IsActiveRecounting3 = true;
        public bool IsActiveRecounting3
        {
            get => _IsActiveRecounting3;
            set => SetProperty(ref _IsActiveRecounting3, value);
        }
        #endregion

        #region Commandes
        public ICommand Counting1Command { get; private set; }
        public ICommand Counting2Command { get; private set; }
        public ICommand Counting3Command { get; private set; }
        public ICommand Counting4Command { get; private set; }
        public ICommand Recounting1Command { get; private set; }
        public ICommand Recounting2Command { get; private set; }
        public ICommand Recounting3Command { get; private set; }
        public ICommand EndCommand { get; private set; }
        #endregion

        #region Constructeurs
        public InventorySessionCountingChoicePageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // Read once, at construction, from NavigationManager's current option.
            Title = NavigationManager.CurrentOption.Libelle;
            _InventorySessionService = new InventorySessionService();

            // ObservesCanExecute makes Prism re-query CanExecute whenever CanNavigate raises a
            // change. All eight commands therefore grey out together while it is false.
            Counting1Command = new DelegateCommand(DoCounting1Command).ObservesCanExecute(() => CanNavigate);
            Counting2Command = new DelegateCommand(DoCounting2Command).ObservesCanExecute(() => CanNavigate);
            Counting3Command = new DelegateCommand(DoCounting3Command).ObservesCanExecute(() => CanNavigate);
            Counting4Command = new DelegateCommand(DoCounting4Command).ObservesCanExecute(() => CanNavigate);
            Recounting1Command = new DelegateCommand(DoRecounting1Command).ObservesCanExecute(() => CanNavigate);
            Recounting2Command = new DelegateCommand(DoRecounting2Command).ObservesCanExecute(() => CanNavigate);
            Recounting3Command = new DelegateCommand(DoRecounting3Command).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }
        #endregion

        #region Exécutions des commandes
        protected async void DoCounting1Command()
        {
            // The option code is a digit string that TryNavigateToCounting turns into the count
            // number. For example, "1" becomes 1.
            await ExecuteTaskWithStringParameters(TryNavigateToCounting, "1");
        }
        protected async void DoCounting2Command()
        {
            await ExecuteTaskWithStringParameters(TryNavigateToCounting, "2");
        }
        protected async void DoCounting3Command()
        {
            await ExecuteTaskWithStringParameters(TryNavigateToCounting, "3");
        }
        protected async void DoCounting4Command()
        {
            await ExecuteTaskWithStringParameters(TryNavigateToCounting, "4");
        }
        protected async void DoRecounting1Command()
        {
            await ExecuteTaskWithStringParameters(TryNavigateToRecounting, "1");
        }
        protected async void DoRecounting2Command()
        {
            await ExecuteTaskWithStringParameters(TryNavigateToRecounting, "2");
        }
        protected async void DoRecounting3Command()
        {
            await ExecuteTaskWithStringParameters(TryNavigateToRecounting, "3");
        }
        protected async void DoEndCommand()
        {
            // Goes back without changing the session.
            await ExecuteTask(NavigateBack);
        }
        #endregion

        /// <summary>
        /// Any exception, including one from navigation, is caught and shown as an alert with the
        /// localized "Error" title. The caller never sees it.
        /// </summary>
        protected virtual async Task TryNavigateToCounting(string pOptionCode)
        {
            try
            {
                // The type and number are set on the shared session before navigating, so the
                // counting page receives the service with them already filled in.
                _InventorySessionService.InventorySession.TypeInventaire = InventorySession.ListInventoryType.Comptage;
                // Convert.ToInt32 on the fixed strings "1" to "4" yields 1 to 4.
                _InventorySessionService.InventorySession.NumeroComptage = Convert.ToInt32(pOptionCode);
                await NavigateToCountingWithParameters();
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Failures here, including those from building the recount transaction, are shown with the
        /// localized "Information" title rather than "Error".
        /// </summary>
        protected virtual async Task TryNavigateToRecounting(string pOptionCode)
        {
            try
            {
                _InventorySessionService.InventorySession.TypeInventaire = InventorySession.ListInventoryType.Recomptage;
                _InventorySessionService.InventorySession.NumeroComptage = Convert.ToInt32(pOptionCode);
                // The transaction must be loaded after the type and number are set, because the
                // factory reads them from the session. Navigation waits until the transaction has
                // been stored on the service.
                await LoadInventorySessionRecountingTransaction();
                await NavigateToRecountingWithParameters();
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LoadInventorySessionRecountingTransaction()
        {
            // The factory call runs on a thread-pool thread. The awaiting code resumes only after
            // the result has been assigned.
            await Task.Run(() => 
            {
                    _InventorySessionService.InventorySessionTransaction = InventorySessionTransactionFactory.GetInventorySessionRecountingTransaction(_InventorySessionService.InventorySession);
            });
        }

        protected async Task NavigateToCountingWithParameters()
        {
            var navigationParameters = new NavigationParameters();
            // The service object itself goes into the parameters, so the next page works on the
            // same session and transaction this page prepared.
            navigationParameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            
            await NavigationService.NavigateAsync(NavigationUris.InventorySessionCountingPage, navigationParameters);
        }

        protected async Task NavigateToRecountingWithParameters()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);

            await NavigationService.NavigateAsync(NavigationUris.InventorySessionRecountingPage, navigationParameters);
        }
        
        protected async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        #region De classe de base
        /// <summary>
        /// Runs the shared DoInitialize for the first arrival on the page. Errors are both logged
        /// and shown to the user with the localized "NavigationError" text.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only a return from a later page re-initializes here. The first arrival is
                // handled by InitializeAsync, so skipping other modes avoids initializing twice.
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                    return;
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. A service found under InventorySessionServiceKey replaces
        /// the current one before the flags are recomputed, so they reflect the session handed back
        /// by the previous page.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
                {
                    _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);
                }

                SetPropertiesFromInventorySessionService();
            });
        }

        /// <summary>
        /// Each flag is cleared when the session's configured count is below that button's number.
        /// For example, NombreComptage 2 leaves count 2 enabled and disables counts 3 and 4.
        /// NombreRecomptage 0 disables all three recount buttons. A flag that is already false
        /// stays false even if a later session allows more counts.
        /// </summary>
        protected void SetPropertiesFromInventorySessionService()
        {
            if (_InventorySessionService.InventorySession.NombreComptage < 2)
            {
                IsActiveCounting2 = false;
            }
            if (_InventorySessionService.InventorySession.NombreComptage < 3)
            {
                IsActiveCounting3 = false;
            }
            if (_InventorySessionService.InventorySession.NombreComptage < 4)
            {
                IsActiveCounting4 = false;
            }

            // Recounts are numbered from 1, so here the thresholds are 1 to 3, while for counts
            // they are 2 to 4.
            if (_InventorySessionService.InventorySession.NombreRecomptage < 1)
            {
                IsActiveRecounting1 = false;
            }
            if (_InventorySessionService.InventorySession.NombreRecomptage < 2)
            {
                IsActiveRecounting2 = false;
            }
            if (_InventorySessionService.InventorySession.NombreRecomptage < 3)
            {
                IsActiveRecounting3 = false;
            }
        }
        #endregion
    }
}
