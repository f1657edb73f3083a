using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.xamarin.android.webservices;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.views;
using com.jallarel.dotnet.stocksrf.viewmodels;
using Prism;
using Prism.Ioc;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Prism.Unity;
using com.jallarel.dotnet.stocksrf.dialogs.viewmodels;
using com.jallarel.dotnet.stocksrf.dialogs.views;
using Plugin.Permissions;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using com.jallarel.dotnet.stocksrf.utils.factories;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.interfaces;

namespace com.jallarel.dotnet.stocksrf {
    /// <summary>
    /// Prism application root. Services shared by the whole app are held in the static properties
    /// below.
    /// </summary>
    public class VerticalApp : PrismApplication {

        public static com.jallarel.dotnet.stocksrf.logs.ILogService LogService { get; set; }
        public static IFileInstallService FileService { get; set; }
        public static IIdleService IdleService { get; set; }
        public static ILockService LockService { get; set; }
        public static IUniqueIdService UniqueIdService { get; set; }

        /// <summary>
        /// Must be assigned before any model reads settings, because OptionRF and Params call
        /// Execute on it directly.
        /// </summary>
        public static WebServiceServerManager WebServiceServerManager { get; set; }

        public VerticalApp() : this(null) {

        }

        public VerticalApp(IPlatformInitializer initializer) : base(initializer) {
        }

        protected override void OnInitialized() {
            try {
                // Registered first, before any Syncfusion control is created by the pages.
                Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("<syncfusion-license-key>");
                // Json parsers for the web services
                WebServiceManager.SetWebServiceParser(WebServiceManager.FlowTypes.Json, new SubProgSimpleParamsParserJson(), new SubProgSimpleResultParserJson());
                // Start status check without blocking the UI thread
                VerticalApp.CheckStatus();

                // Default language
                Config.SelectedLanguage = new LanguageConfig("fr-FR");

                // Idle service
                IdleService = new IdleService();
                LockService = new LockService();

                // The handler only logs, and it cannot stop the process from ending once the event
                // is raised.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            } catch (Exception ex) {
            }
        }

        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry) {

            // This shares StaticRegisterTypes, so both entry points register the same pages and
            // dialogs.
            VerticalApp.StaticRegisterTypes(containerRegistry);
        }

        /// <summary>
        /// Prism declares this as void, so nothing awaits it, and navigation errors must be caught
        /// here.
        /// </summary>
        protected override async void OnStart() {
            try {
                // The login page is the first page on every start.
                var ret = await this.NavigationService.NavigateAsync($"{NavigationUris.LoginPage}");
            } catch (Exception ex) {
                await DialogMessageFactory.ShowError(ex.Message);
            }
        }

        protected override void OnSleep() {
        }

        protected override void OnResume() {
        }

        /// <summary>
        /// Static counterpart of the license step in OnInitialized, for use without an app
        /// instance.
        /// </summary>
        public static void StaticInitializeKey() {
            try {
                Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("<syncfusion-license-key-2>");
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// Repeats OnInitialized without the license step, so changes to one should be made to the
        /// other. Running both subscribes the UnhandledException handler twice.
        /// </summary>
        public static void StaticOnInitialized() {
            try {
                WebServiceManager.SetWebServiceParser(WebServiceManager.FlowTypes.Json, new SubProgSimpleParamsParserJson(), new SubProgSimpleResultParserJson());
                // Start status check without blocking the UI thread
                VerticalApp.CheckStatus();

                // Default language
                Config.SelectedLanguage = new LanguageConfig("fr-FR");

                // Idle service
                IdleService = new IdleService();
                LockService = new LockService();

                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            } catch (Exception ex) {
            }
        }


        public static void StaticRegisterTypes(IContainerRegistry containerRegistry) {
            // Without an explicit name, each page is registered under its type name, which is the
            // key used in navigation URIs.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<LoginPage2, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfigPage, ConfigPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfigAccessListPage, ConfigAccessListPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfigAccessDetailPage, ConfigAccessDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfigLanguageListPage, ConfigLanguageListPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfigLanguageDetailPage, ConfigLanguageDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<LogSendPage, LogSendPageViewModel>();
            containerRegistry.RegisterForNavigation<MenuPage, MenuPageViewModel>();
            containerRegistry.RegisterForNavigation<SubMenuPage, SubMenuPageViewModel>();
            containerRegistry.RegisterForNavigation<StockConsultationScanPage, StockConsultationScanPageViewModel>();
            containerRegistry.RegisterForNavigation<StockConsultationPage, StockConsultationPageViewModel>();
            containerRegistry.RegisterForNavigation<SiteChangePage, SiteChangePageViewModel>();
            containerRegistry.RegisterForNavigation<LocationChangeScanPage, LocationChangeScanPageViewModel>();
            containerRegistry.RegisterForNavigation<LocationChangePage, LocationChangePageViewModel>();
            containerRegistry.RegisterForNavigation<LocationChangeDetailPage, LocationChangeDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<LocationChangeMassPage, LocationChangeMassPageViewModel>();
            containerRegistry.RegisterForNavigation<ListToMoveSelectPage, ListToMoveSelectPageViewModel>();
            containerRegistry.RegisterForNavigation<ListToMoveDetailPage, ListToMoveDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<ListToMoveStockPage, ListToMoveStockPageViewModel>();
            containerRegistry.RegisterForNavigation<TruckLoadingScanPage, TruckLoadingScanPageViewModel>();
            containerRegistry.RegisterForNavigation<TruckLoadingDetailPage, TruckLoadingDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<TruckLoadingLocationsPage, TruckLoadingLocationsPageViewModel>();
            containerRegistry.RegisterForNavigation<TruckLoadingListPage, TruckLoadingListPageViewModel>();
            containerRegistry.RegisterForNavigation<TruckLoadingValidationPage, TruckLoadingValidationPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationScanPage, PreparationScanPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationPushPage, PreparationPushPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationPickingPage, PreparationPickingPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationLocationListPage, PreparationLocationListPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationListPage, PreparationListPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationInProgressListPage, PreparationInProgressListPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationFreePage, PreparationFreePageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationDetailPage, PreparationDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationCancellationPage, PreparationCancellationPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationPalletizationPage, PreparationPalletizationPageViewModel>();
            containerRegistry.RegisterForNavigation<PreparationStockPage, PreparationStockPageViewModel>();
            containerRegistry.RegisterForNavigation<PalletizationScanPage, PalletizationScanPageViewModel>();
            containerRegistry.RegisterForNavigation<PalletizationSelectPage, PalletizationSelectPageViewModel>();
            containerRegistry.RegisterForNavigation<PalletizationPage, PalletizationPageViewModel>();
            containerRegistry.RegisterForNavigation<PalletizationScanPreparationPage, PalletizationScanPreparationPageViewModel>();
            containerRegistry.RegisterForNavigation<PalletizationPreparationLinesPage, PalletizationPreparationLinesPageViewModel>();
            // The page and view model names differ here; the page type name is the navigation key.
            containerRegistry.RegisterForNavigation<PalletizationSelectPackingPage, PalletizationSelectPackagingPageViewModel>();
            containerRegistry.RegisterForNavigation<IntersiteTransferListPage, IntersiteTransferListPageViewModel>();
            containerRegistry.RegisterForNavigation<IntersiteTransferDestinationSitesPage, IntersiteTransferDestinationSitesPageViewModel>();
            containerRegistry.RegisterForNavigation<IntersiteTransferDetailPage, IntersiteTransferDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<IntersiteTransferValidationPage, IntersiteTransferValidationPageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionListPage, InventorySessionListPageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionScanPage, InventorySessionScanPageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionCountingChoicePage, InventorySessionCountingChoicePageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionCountingPage, InventorySessionCountingPageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionRecountingPage, InventorySessionRecountingPageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionDetailPage, InventorySessionDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionDetailLinePage, InventorySessionDetailLinePageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionDetailLineNewPage, InventorySessionDetailLineNewPageViewModel>();
            containerRegistry.RegisterForNavigation<InventorySessionBatchSelectPage, InventorySessionBatchSelectPageViewModel>();
            containerRegistry.RegisterForNavigation<ReceptionExpectedListPage, ReceptionExpectedListPageViewModel>();
            containerRegistry.RegisterForNavigation<ReceptionExpectedScanPage, ReceptionExpectedScanPageViewModel>();
            containerRegistry.RegisterForNavigation<ReceptionExpectedLocationListPage, ReceptionExpectedLocationListPageViewModel>();
            containerRegistry.RegisterForNavigation<ReceptionExpectedPage, ReceptionExpectedPageViewModel>();
            containerRegistry.RegisterForNavigation<ReceptionExpectedStockDetailPage, ReceptionExpectedStockDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<ReceptionExpectedStocksPage, ReceptionExpectedStocksPageViewModel>();
            containerRegistry.RegisterForNavigation<UpdatePage, UpdatePageViewModel>();
            containerRegistry.RegisterForNavigation<DoubleScanPage, DoubleScanPageViewModel>();

            // Dialogs
            containerRegistry.RegisterDialog<WarningDialogView, DialogViewModel>("WarningDialog");
            // Dialogs are looked up by these string names, so callers of the dialog service must
            // use the same names.
            containerRegistry.RegisterDialog<InformationDialogView, DialogViewModel>("InformationDialog");
            containerRegistry.RegisterDialog<ErrorDialogView, DialogViewModel>("ErrorDialog");
            containerRegistry.RegisterDialog<QuestionDialogView, DialogViewModel>("QuestionDialog");
            containerRegistry.RegisterDialog<SampleDialog, SampleDialogViewModel>("SampleDialog");
            containerRegistry.RegisterDialog<ScanEntryDialog, ScanEntryDialogViewModel>("ScanEntryDialog");
            containerRegistry.RegisterDialog<YesNoCancelDialogView, YesNoCancelDialogViewModel>("YesNoCancelDialog");
        }

        /// <summary>
        /// Returns false only when storage permission was not granted and was still refused after
        /// asking.
        /// </summary>
        private static async Task<bool> CheckStatus() {
            // Request for write status if not granted yet
            if ((await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>()) != PermissionStatus.Granted) {
                // The user is asked only when permission is not already granted, so once it is
                // granted later starts show no prompt.
                if ((await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>()) != PermissionStatus.Granted) {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Matches only MenuPage itself, because GetType().Equals requires an exact type, so
        /// subclasses are ignored.
        /// </summary>
        protected void PopRequested(object sender, EventArgs e) {
            if (sender.GetType().Equals(typeof(MenuPage))) {
                // Shown on a thread-pool task so the event handler returns at once.
                Task.Run(async () => {
                    await DialogMessageFactory.ShowQuestionYesNo("Etes vous sur de vouloir fermer l'appli ?");
                });
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // Writes the event arguments to the console only.
            Console.WriteLine(e);
        }
    }
}
