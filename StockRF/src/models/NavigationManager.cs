using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.views.factories;
using Prism.Navigation;
using Prism.Services;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using static com.jallarel.dotnet.stockrf.webservices.Config;
using static com.jallarel.dotnet.stocksrf.models.factories.RoleRfFactory;
using static com.jallarel.dotnet.stocksrf.translations.Common;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Gestionnaire de navigation de l'application<br />
    /// Un seul et unique gestionnaire de navigation par application<br/> 
    /// Adopte le modèle du design pattern singleton
    /// </summary>
    public class NavigationManager
    {
        /// <summary>
        /// Liste des fonctions accessibles par l'application.
        /// Clé  : code de la fonction de stockfct (identifiant)
        /// Valeur : la méthode à exécuter lorsqu'elle est requise
        /// </summary>
        public static Dictionary<string, FunctionX3> FunctionList { get; set; }

        #region "Fields"


        /// <summary>
        /// Service de navigation de Prism
        /// </summary>
        protected INavigationService _NavigationService;

        /// <summary>
        /// Boîte de dialogue de Prism
        /// </summary>
        protected IPageDialogService _PageDialogService;

        #endregion

        #region "Create instance (singleton) and functions list"

        /// <summary>
        /// Remplace l'implémentation actuelle
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation</param>
        public static void ChangeImplementation(NavigationManager pNewFactory)
        {
            // The constructor also sets the current instance, so whichever happens last wins: the
            // most recently constructed manager or the one passed here. All static entry points
            // dispatch through it.
            if (pNewFactory != null)
            {
                // L'instance est unique et accessible via la propriété CurrentInstance
                m_CurrentInstance = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Indique si l'option est disponible
        /// </summary>
        /// <param name="functionCode">Code de la fonction</param>
        /// <returns></returns>
        public static bool ContainsFunction(string functionCode)
        {
            // Every static wrapper here dispatches to m_CurrentInstance. Calling them before a
            // manager is constructed throws NullReferenceException.
            return m_CurrentInstance.DoContainsFunction(functionCode);
        }

        #endregion

        #region "CurrentRole, CurrentRoleCode, CurrentOption, CurrentOptionCode"

        /// <summary>
        /// Profil sélectionné par l'utilisateur lors de la saisie<br />
        /// </summary>
        public static RoleRF CurrentRole
        {
            get
            {
                return m_CurrentRole;
            }
            set
            {
                m_CurrentRole = value;
            }
        }
        /// <summary>
        /// Profil sélectionné par l'utilisateur lors de la saisie<br />
        /// </summary>
        protected static RoleRF m_CurrentRole;

        /// <summary>
        /// Option sélectionnée par l'utilisateur lors de la saisie<br />
        /// </summary>
        public static OptionRF CurrentOption
        {
            get
            {
                return m_CurrentOption;
            }
            set
            {
                m_CurrentOption = value;
            }
        }
        /// <summary>
        /// Option sélectionnée par l'utilisateur lors de la saisie<br />
        /// </summary>
        protected static OptionRF m_CurrentOption;

        /// <summary>
        /// Code du profil sélectionné pour la saisie en cours
        /// </summary>
        public static int CurrentRoleCode
        {
            get
            {
                // Without a role this yields 0, and callers cannot tell "no role" from a role
                // whose code is 0.
                if (m_CurrentRole != null)
                {
                    return m_CurrentRole.Code;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Code de l'option sélectionnée pour la saisie en cours
        /// </summary>
        public static string CurrentOptionCode
        {
            get
            {
                // Without an option this yields an empty string rather than null.
                if (m_CurrentOption != null)
                {
                    return m_CurrentOption.Code;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region "CurrentInstance, CurrentFunction"

        /// <summary>
        /// Fonction courante
        /// </summary>
        public static Func<Task> CurrentFunction
        {
            get
            {
                return m_CurrentFunction;
            }
        }
        /// <summary>
        /// Fonction courante
        /// </summary>
        protected static Func<Task> m_CurrentFunction;

        /// <summary>
        /// Fonction à exécuter
        /// </summary>
        protected static Func<Task> m_FunctionToRun;

        /// <summary>
        /// Fonction à exécuter
        /// </summary>
        public static async Task RunCurrentFunction()
        {
            // This requires a prior SetRoute with a known code. Otherwise m_CurrentFunction is
            // null and invoking it throws. Unlike RunRoute, this bypasses the role check and
            // always runs the function itself.
            await m_CurrentFunction();
        }

        /// <summary>
        /// Instance courante du gestionnaire de navigation
        /// </summary>
        protected static NavigationManager m_CurrentInstance;

        #endregion


        #region "Run functions (client code)"

        /// <summary>
        /// Création de la liste des fonctions et sous-fonctions disponibles pour l'utilisateur<br />
        /// Format : référence --> fonction (via tactiques)
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, FunctionX3> CreateFunctionList()
        {
            Dictionary<string, FunctionX3> list = new Dictionary<string, FunctionX3>
            {
                #region "Options de la racine du menu"

                // Changement de site
                { "001", new FunctionX3("001", SiteChange) },
                // Consultation stock
                { "002", new FunctionX3("002", StockConsultation, RoleStockConsultation) },
                // Inventaire de zone
                { "004", new FunctionX3("004", InventoryByScan, RoleInventoryByScan) },
                // Transfert palette
                { "005", new FunctionX3("005", LocationChange, RoleTransfer) },
                // Regroupement
                { "006", new FunctionX3("006", ListToMove, RoleListToMove) },
                // Palettisation
                { "008", new FunctionX3("008", PreparationByScan, RolePreparationByScan) },
                // Préparation saisie guidée
                { "009", new FunctionX3("009", PreparationByList, RolePreparationByList) },
                // Transfert inter-sites (inter sites : old, site distant : new)
                { "011", new FunctionX3("011", IntersiteTransfer, RoleIntersiteTransfer) },
                // Camion départ
                { "012", new FunctionX3("012", TruckLoading, RoleTruckLoading) },
                // Inventaire saisie guidée
                { "013", new FunctionX3("013", InventoryByList, RoleInventoryByList) },
                // Palettisation
                { "014", new FunctionX3("014", Palettization, RolePalettization) },
                // Réception avec commandes
                { "016", new FunctionX3("016", ReceptionByList, RoleReceptionByList) },
                // Réception hors commandes
                { "017", new FunctionX3("017", ReceptionByScan, RoleReceptionByScan) }

                #endregion
            };
            return list;
        }

        /// <summary>
        /// Constructeur du singleton<br />
        /// </summary>
        /// <param name="navigationService">Service de navigation</param>
        /// <param name="pageDialogService">Service de dialogue</param>
        public NavigationManager(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            // Service de navigation de Prism
            _NavigationService = navigationService;

            // Service de boîte de dialogue de Prism
            _PageDialogService = pageDialogService;

            // instance courante (singleton)
            m_CurrentInstance = this;

            // liste des fonctions
            InitializeMenuList();
        }

        /// <summary>
        /// Initialise la liste des fonctions disponibles pour le menu
        /// </summary>
        public virtual void InitializeMenuList()
        {
            // FunctionList is static and rebuilt by each new manager. The method groups bind to
            // the static wrappers, so they reach whichever instance is current when invoked, not
            // the one that built the list. Codes "003", "007", "010" and "015" are absent, so
            // ContainsFunction returns false for them and SetRoute ignores them.
            FunctionList = new Dictionary<string, FunctionX3>
            {
                #region "Options de la racine du menu"

                // Changement de site
                { "001", new FunctionX3("001", SiteChange) },
                // Consultation stock
                { "002", new FunctionX3("002", StockConsultation, RoleStockConsultation) },
                // Inventaire de zone
                { "004", new FunctionX3("004", InventoryByScan, RoleInventoryByScan) },
                // Transfert palette
                { "005", new FunctionX3("005", LocationChange, RoleTransfer) },
                // Regroupement
                { "006", new FunctionX3("006", ListToMove, RoleListToMove) },
                // Palettisation préparation
                { "008", new FunctionX3("008", PreparationByScan, RolePreparationByScan) },
                // Préparation saisie guidée
                { "009", new FunctionX3("009", PreparationByList, RolePreparationByList) },
                // Transfert inter-sites (inter sites : old, site distant : new)
                { "011", new FunctionX3("011", IntersiteTransfer, RoleIntersiteTransfer) },
                // Camion départ
                { "012", new FunctionX3("012", TruckLoading, RoleTruckLoading) },
                // Inventaire saisie guidée
                { "013", new FunctionX3("013", InventoryByList, RoleInventoryByList) },
                // Palettisation
                { "014", new FunctionX3("014", Palettization, RolePalettization) },
                // Réception avec commandes
                { "016", new FunctionX3("016", ReceptionByList, RoleReceptionByList) },
                // Réception hors commandes
                { "017", new FunctionX3("017", ReceptionByScan, RoleReceptionByScan) }

                #endregion
            };
        }

        /// <summary>
        /// Mémorise la fonction désignée par la route et prépare son exécution<br />
        /// selon le profil de la fonction
        /// </summary>
        public void SetRoute(string pRoute)
        {
            // Unknown route codes are ignored. The current function, role and option then stay as
            // they were, so a later RunRoute repeats the previous preparation.
            if (FunctionList.ContainsKey(pRoute))
            {
                // This must be assigned before OptionSelection. DoOptionSelection copies
                // m_CurrentFunction into m_FunctionToRun, and reversing the two lines would queue
                // the previous route's function.
                m_CurrentFunction = FunctionList[pRoute].Function;
                OptionSelection(FunctionList[pRoute].Role);
            }
        }

        /// <summary>
        /// Permet de démarrer la fonction préparée pour la route en cours<br />
        /// </summary>
        protected virtual async Task DoRunRoute()
        {
            // A null check, so RunRoute before any SetRoute does nothing instead of throwing.
            if (m_FunctionToRun != null)
            {
                await m_FunctionToRun();
            }
        }

        #endregion

        #region "Pages (client code)"

        /// <summary>
        /// Login de l'application
        /// Cette fonction renvoie toujours la page de login, sans changement de destination<br />
        /// </summary>
        /// <returns>Page de login</returns>
        public static Page Login()
        {
            return m_CurrentInstance.DoLogin();
        }

        /// <summary>
        /// Login de l'application
        /// </summary>
        /// <returns></returns>
        protected virtual Page DoLogin()
        {
            // Page du login
            Page loginPage;
            loginPage = LoginPageFactory.New();

            // retour
            return loginPage;
        }

        /// <summary>
        /// Menu de l'application
        /// Cette fonction change de page de destination<br />
        /// </summary>
        public static async Task Menu()
        {
            await m_CurrentInstance.DoMenu();
        }

        /// <summary>
        /// Menu de l'application
        /// </summary>
        /// <returns></returns>
        protected virtual async Task DoMenu()
        {
            // Navigation goes through Prism by registered page name. NavigationUris must hold
            // names registered with the container.
            await _NavigationService.NavigateAsync(NavigationUris.MenuPage);
        }

        /// <summary>
        /// Exécution de la fonction préparée pour la route en cours<br />
        /// </summary>
        public async Task RunRoute()
        {
            await m_CurrentInstance.DoRunRoute();
        }

        /// <summary>
        /// Sous menus d'une fonction de l'application
        /// </summary>
        /// <returns></returns>
        protected virtual async Task DoListSubMenus()
        {
            await _NavigationService.NavigateAsync(NavigationUris.SubMenuPage);
        }

        /// <summary>
        /// Sélection d'une option
        /// </summary>
        public static void OptionSelection(RoleRF pRole)
        {
            m_CurrentInstance.DoOptionSelection(pRole);
        }

        /// <summary>
        /// Sélection d'une option<br />
        /// Si aucun profil : exécution de la fonction sans option<br />
        /// Si le profil n'a aucune option : message d'absence d'option<br />
        /// Si une seule option : mémorisation de l'option et exécution de la fonction<br />
        /// Si plusieurs options : affichage des options disponibles dans un sous menu
        /// </summary>
        protected virtual void DoOptionSelection(RoleRF pRole)
        {
            // Affectation du profil courant demandé
            m_CurrentRole = pRole;

            // The role decides what RunRoute starts. With no role the function runs with no
            // option. With zero options the no-option handler runs. With one option that option is
            // stored and the function runs. With two or more, the sub-menu opens so the user can
            // pick.
            if (m_CurrentRole == null)
            {
                // Cette fonction n'a pas de profil défini
                m_CurrentOption = null;

                // Préparation de l'exécution
                m_FunctionToRun = m_CurrentFunction;
            }
            else if (m_CurrentRole.Options.Count.Equals(0))
            {
                // Il n'y a aucune option respectant le profil sélectionné
                m_FunctionToRun = NoAvailableOption;
            }
            else if (m_CurrentRole.Options.Count.Equals(1))
            {
                // S'il y a une seule option, on la sélectionne automatiquement
                // L'option est forcément la première de la liste
                m_CurrentOption = m_CurrentRole.Options.First().Value;

                // Préparation de l'exécution
                m_FunctionToRun = m_CurrentFunction;
            }
            else
            {
                // S'il y a plusieurs options, affichage d'un menu
                m_FunctionToRun = ListSubMenus;
            }
        }

        /// <summary>
        /// Sous menus d'une fonction de l'application
        /// </summary>
        public static async Task ListSubMenus()
        {
            await m_CurrentInstance.DoListSubMenus();
        }

        /// <summary>
        /// Saisie d'un changement de site
        /// </summary>
        public static async Task SiteChange()
        {
            await m_CurrentInstance.DoSiteChange();
        }

        /// <summary>
        /// Saisie d'un changement de site
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoSiteChange()
        {
            await _NavigationService.NavigateAsync(NavigationUris.SiteChange);
        }

        /// <summary>
        /// Saisie d'une consultation de stock
        /// </summary>
        public static async Task StockConsultation()
        {
            await m_CurrentInstance.DoStockConsultation();
        }

        /// <summary>
        /// Saisie d'une consultation de stock par zone
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoStockConsultation()
        {
            // Navigation failures are shown as an alert with the exception message instead of
            // propagating to the caller.
            try
            {
                await _NavigationService.NavigateAsync(NavigationUris.StockConsultationScanPage);
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("NavigationError", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Aucune option disponible pour le profil sélectionné
        /// </summary>
        public static async Task NoAvailableOption()
        {
            await m_CurrentInstance.DoNoAvailableOption();
        }

        /// <summary>
        /// Aucune option disponible pour le profil sélectionné
        /// </summary>
        protected virtual async Task DoNoAvailableOption()
        {
            // This completes after an empty background task, so a role with no options ends with
            // no page change.
            await Task.Run(() =>
            {
                // rien à faire
            });
        }

        /// <summary>
        /// Saisie d'un inventaire de zone
        /// </summary>
        public static async Task InventoryByScan()
        {
            await m_CurrentInstance.DoInventoryByScan();
        }

        /// <summary>
        /// Saisie d'un inventaire de zone
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoInventoryByScan()
        {
            try
            {
                // Each entry creates a fresh service, so no session state carries over from a
                // previous visit to this screen.
                IInventorySessionService inventorySessionService = InventorySessionServiceFactory.New();
                // The transaction load runs off the UI thread so the screen stays responsive. Any
                // exception it throws surfaces at the await and lands in the catch below.
                await Task.Run(()
                    => inventorySessionService.InventorySessionTransaction = InventorySessionTransactionFactory.GetInventorySessionListTransaction()
                );

                NavigationParameters navParams = new NavigationParameters();
                // The target page receives the prepared service under this key. The key must match
                // what that page reads.
                navParams.Add(InventorySessionService.InventorySessionServiceKey, inventorySessionService);

                await _NavigationService.NavigateAsync(NavigationUris.InventorySessionScanPage, navParams);
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("Information", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'un changement d'emplacement
        /// </summary>
        public static async Task LocationChange()
        {
            await m_CurrentInstance.DoLocationChange();
        }

        /// <summary>
        /// Saisie d'un transfert palette de 1 emplacement vers un autre
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoLocationChange()
        {
            await _NavigationService.NavigateAsync(NavigationUris.LocationChangeScanPage);
        }

        /// <summary>
        /// Saisie du regroupement des stocks
        /// </summary>
        public static async Task ListToMove()
        {
            await m_CurrentInstance.DoListToMove();
        }

        /// <summary>
        /// Saisie du regroupement des stocks
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoListToMove()
        {
            try
            {
                // service
                IListToMoveService listToMoveService = ListToMoveServiceFactory.New();
                await Task.Run(()
                    => listToMoveService.ListToMoveSelectTransaction = ListToMoveTransactionFactory.GetListToMoveSelectTransaction(false)
                );

                // params
                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(ListToMoveService.ListToMoveServiceKey, listToMoveService);

                // navigation
                await _NavigationService.NavigateAsync(NavigationUris.ListToMoveSelectPage, navParams);
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("NavigationError", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'une préparation de commandes
        /// en mode scan
        /// </summary>
        public static async Task PreparationByScan()
        {
            await m_CurrentInstance.DoPreparationByScan();
        }

        /// <summary>
        /// Saisie d'une préparation de commandes
        /// en mode scan
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoPreparationByScan()
        {
            try
            {
                // emplacements de la préparation
                List<Location> preparationLocationList = new List<Location>();
                // The location list and preparation sheets load sequentially, each off the UI
                // thread. A failure in the first skips the second and the navigation.
                await Task.Run(()
                    => preparationLocationList = LocationFactory.ListEmplacementsPreparation(User.Current)
                );

                // liste des feuilles de préparation
                IPreparationService preparationService = PreparationServiceFactory.New();
                await Task.Run(()
                    => preparationService.PreparationTransaction =
                    PreparationTransactionFactory.GetPreparationSheetsTransaction(true, false));

                // service
                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(PreparationService.PreparationServiceKey, preparationService);
                navParams.Add(PreparationService.PreparationLocationsListKey, preparationLocationList);

                // CurrentOption must be set, by a single-option role or a sub-menu choice, before
                // this runs. If it is null this throws inside the try and ends as an alert, with
                // no navigation.
                if (CurrentOption.ModeSaisie.Equals(OptionRF.ModesSaisie.Cancellation))
                {
                    // In cancellation mode the same service and locations go to the cancellation
                    // page, instead of the scan page.
                    await _NavigationService.NavigateAsync(NavigationUris.PreparationCancellationPage, navParams);
                }
                else
                {
                    await _NavigationService.NavigateAsync(NavigationUris.PreparationScanPage, navParams);
                }
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("NavigationError", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'une préparation de commandes
        /// en mode liste guidée
        /// </summary>
        public static async Task PreparationByList()
        {
            await m_CurrentInstance.DoPreparationByList();
        }

        /// <summary>
        /// Saisie d'une préparation de commandes
        /// en mode liste guidée
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoPreparationByList()
        {
            try
            {
                // emplacements de la préparation
                List<Location> preparationLocationList = new List<Location>();
                // The loading here is the same as in PreparationByScan. Only the non-cancellation
                // target page differs.
                await Task.Run(() => preparationLocationList = LocationFactory.ListEmplacementsPreparation(User.Current)
                );

                // liste des feuilles de préparation
                IPreparationService preparationService = PreparationServiceFactory.New();
                await Task.Run(() => preparationService.PreparationTransaction =
                    PreparationTransactionFactory.GetPreparationSheetsTransaction(true, false)
                );

                // service
                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(PreparationService.PreparationServiceKey, preparationService);
                navParams.Add(PreparationService.PreparationLocationsListKey, preparationLocationList);

                // Same precondition as PreparationByScan: a null CurrentOption ends in the alert.
                if (CurrentOption.ModeSaisie.Equals(OptionRF.ModesSaisie.Cancellation))
                {
                    await _NavigationService.NavigateAsync(NavigationUris.PreparationCancellationPage, navParams);
                }
                else
                {
                    await _NavigationService.NavigateAsync(NavigationUris.PreparationListPage, navParams);
                }
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("NavigationError", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'un tranfert entre sites
        /// en mode liste guidée
        /// </summary>
        public static async Task IntersiteTransfer()
        {
            await m_CurrentInstance.DoIntersiteTransfer();
        }

        /// <summary>
        /// Saisie d'un tranfert entre sites
        /// en mode liste guidée
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoIntersiteTransfer()
        {
            try
            {
                IIntersiteTransferService intersiteTransferService = IntersiteTransferServiceFactory.New();

                // Both assignments run in one background task, in this order. The list query reads
                // the destination site from the transaction that was just loaded.
                await Task.Run(()
                    =>
                {
                    intersiteTransferService.IntersiteTransferTransaction =
                        IntersiteTransferTransactionFactory.GetIntersiteTransferTransaction(null);
                    intersiteTransferService.IntersiteTransferList =
                        intersiteTransferService.DoGetIntersiteTransferList(intersiteTransferService.IntersiteTransferTransaction.IntersiteTransferDestinationSite);
                }
                );

                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(IntersiteTransferService.IntersiteTransferServiceKey, intersiteTransferService);

                await _NavigationService.NavigateAsync(NavigationUris.IntersiteTransferListPage, navParams);
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("NavigationError", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Attribution d'un camion d'expédition
        /// </summary>
        public static async Task TruckLoading()
        {
            await m_CurrentInstance.DoTruckLoading();
        }

        /// <summary>
        /// Attribution d'un camion d'expédition
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoTruckLoading()
        {
            try
            {
                ITruckLoadingService truckLoadingService = TruckLoadingServiceFactory.New();
                // The truck loading location comes from Params and is resolved off the UI thread
                // before the page opens.
                await Task.Run(()
                    => truckLoadingService.SelectedLocation = LocationFactory.New(Params.TruckLoadingLocation)
                );

                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(TruckLoadingService.TruckLoadingServiceKey, truckLoadingService);

                await _NavigationService.NavigateAsync(NavigationUris.TruckLoadingScanPage, navParams);
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("NavigationError", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'un inventaire par liste
        /// </summary>
        public static async Task InventoryByList()
        {
            await m_CurrentInstance.DoInventoryByList();
        }

        /// <summary>
        /// Saisie d'un inventaire par liste
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoInventoryByList()
        {
            try
            {
                // positionne le service d'inventaire avec les articles à saisir, dans l'emplacement
                IInventorySessionService inventorySessionService = InventorySessionServiceFactory.New();
                await Task.Run(() =>
                    inventorySessionService.InventorySessionTransaction =
                    InventorySessionTransactionFactory.GetInventorySessionListTransaction()
                );

                // service d'inventaire
                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(InventorySessionService.InventorySessionServiceKey, inventorySessionService);

                await _NavigationService.NavigateAsync(NavigationUris.InventorySessionListPage, navParams);
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("Information", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'une palettisation
        /// selon le paramétrage et le contexte (comportement)
        /// </summary>
        public static async Task Palettization()
        {
            await m_CurrentInstance.DoPalettization();
        }

        /// <summary>
        /// Saisie d'une palettisation selon le paramétrage et le contexte (comportement)
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoPalettization()
        {
            try
            {
                IPalletizationService palletizationService = PalletizationServiceFactory.New();
                bool isOverpackingPreparationMode = false;

                // The option parameters are refreshed before the mode is queried, in the same
                // background task. This way the page choice is made after the refresh.
                await Task.Run(()
                    =>
                {
                    CurrentOption.RefreshParams();
                    isOverpackingPreparationMode = palletizationService.IsOverpackingPreparationMode();
                }
                );

                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(PalletizationService.PalletizationServiceKey, palletizationService);

                // The overpacking preparation mode opens the preparation variant of the
                // palletization page. Otherwise the plain scan page opens.
                if (isOverpackingPreparationMode)
                {
                    await _NavigationService.NavigateAsync(NavigationUris.PalletizationScanPreparationPage, navParams);
                }
                else
                {
                    await _NavigationService.NavigateAsync(NavigationUris.PalletizationScanPage, navParams);
                }
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("Information", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'une réception normale
        /// </summary>
        public static async Task ReceptionByList()
        {
            await m_CurrentInstance.DoReceptionByList();
        }

        /// <summary>
        /// Saisie d'une réception normale
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoReceptionByList()
        {
            try
            {
                // liste des réceptions et service
                IReceptionExpectedService receptionService = ReceptionExpectedServiceFactory.New();

                // liste des emplacements
                await Task.Run(()
                    => receptionService.LocationsList = LocationFactory.ListEmplacementsReception(User.Current)
                );

                // liste des réceptions attendues
                receptionService.SetDefaultLocation();
                // Expected receptions are loaded only after the default location is set.
                await Task.Run(()
                    => receptionService.ReceptionExpectedListTransaction =
                    ReceptionExpectedTransactionFactory.GetReceptionExpectedListTransaction(true, false)
                );

                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, receptionService);

                await _NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedListPage, navParams);
            }
            catch (Exception ex)
            {
                // The alert titles vary by function: "Error" here, "Information" for inventories
                // and palletization, "NavigationError" elsewhere. The text is always the exception
                // message.
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("Error", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        /// <summary>
        /// Saisie d'une réception hors commandes
        /// </summary>
        public static async Task ReceptionByScan()
        {
            await m_CurrentInstance.DoReceptionByScan();
        }

        /// <summary>
        /// Saisie d'une réception hors commandes
        /// Ecran de la fonction<br />
        /// Cette fonction change de page de destination<br />
        /// </summary>
        protected virtual async Task DoReceptionByScan()
        {
            try
            {
                // liste des réceptions et service
                IReceptionExpectedService receptionService = ReceptionExpectedServiceFactory.New();

                // liste des emplacements
                await Task.Run(()
                    => receptionService.LocationsList = LocationFactory.ListEmplacementsReception(User.Current)
                );

                // emplacement par défaut
                receptionService.SetDefaultLocation();

                NavigationParameters navParams = new NavigationParameters();
                navParams.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, receptionService);

                await _NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedScanPage, navParams);
            }
            catch (Exception ex)
            {
                await _PageDialogService.DisplayAlertAsync(ResourceManager.GetString("Error", (CultureInfo)SelectedLanguage),
                                                           ex.Message,
                                                           ResourceManager.GetString("OK", (CultureInfo)SelectedLanguage));
            }
        }

        #endregion

        #region "Server code (controlleurs)"

        #region "Debug: run in another thread in order to prevent GUI hanging"

        /// <summary>
        /// Suspendre le traitement pendant la durée mseconds en milliisecondes
        /// </summary>
        public static void DEBUG_SYNC(int mseconds = 5000)
        {
            // This blocks the calling thread for the full delay. On the UI thread it freezes the
            // screen, and DEBUG_ASYNC avoids that.
            Thread.Sleep(mseconds);
        }

        /// <summary>
        /// Suspendre le traitement pendant la durée mseconds en milliisecondes<br />
        /// en appelant une tâche indépendante du thread courant, pour éviter le blocage de l'interface graphique
        /// https://docs.microsoft.com/fr-fr/dotnet/api/system.threading.thread.currentthread?view=netframework-4.7.2
        /// </summary>
        public static async Task DEBUG_ASYNC(int mseconds = 5000)
        {
            // The sleep runs on a thread-pool thread. Awaiting it delays the caller without
            // blocking the UI thread. The default is 5000 ms.
            await Task.Run(() =>
            {
                // tâche asynchrone, hors du thread de l'interface cliente
                DEBUG_SYNC(mseconds);
            });
        }

        #endregion
        /// <summary>
        /// Indique si l'option est disponible
        /// </summary>
        /// <param name="functionCode">Code de la fonction</param>
        /// <returns></returns>
        public virtual bool DoContainsFunction(string functionCode)
        {
            // This does a case-sensitive exact match on the code string. Throws
            // ArgumentNullException for a null code.
            return FunctionList.ContainsKey(functionCode);
        }

        /// <summary>
        /// Essaie de mettre à jour l'option courante en utilisant le code de l'option 
        /// </summary>
        /// <param name="optionCode"></param>
        /// <returns>Vrai si OK sinon faux </returns>
        public static bool TryToSetCurrentOptionFromCode(string optionCode)
        {
            // CurrentRole must be non-null here, or this throws NullReferenceException. An unknown
            // code leaves CurrentOption unchanged and returns false.
            if (CurrentRole.Options.TryGetValue(optionCode, out OptionRF optionRF))
            {
                m_CurrentOption = optionRF;
                return true;
            }

            return false;
        }
        #endregion
    }

}
