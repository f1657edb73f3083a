/*
 * Collects navigation targets as public static strings, written in Prism path form: plain page
 * names, one nested path and relative back paths. Members are static, so they are read through the
 * class rather than an instance. Most values equal their field names; the login entry and
 * SiteChange are the exceptions.
 */
namespace com.jallarel.dotnet.stocksrf.viewmodels.navigation {
    public class NavigationUris {
        /// <summary>
        /// The constructor does nothing; every member is static, so no instance is needed to read
        /// them.
        /// </summary>
        public NavigationUris() {
        }

        /// <summary>
        /// Two path segments: LoginPage2 placed inside a NavigationPage, rather than a single page
        /// name.
        /// </summary>
        public static string LoginPage = "NavigationPage/LoginPage2";
        /// <summary>
        /// Relative paths: each "../" segment goes back one page, so these three go back one, two
        /// and three pages.
        /// </summary>
        public static string GoBack1Page = "../";
        public static string GoBack2Pages = "../../";
        public static string GoBack3Pages = "../../../";

        /// <summary>
        /// Apart from SiteChange, every value from here on is the page name spelled exactly as its
        /// field, so editing a value changes the target while renaming a field does not.
        /// </summary>
        public static string ConfigPage = "ConfigPage";
        public static string ConfigAccessListPage = "ConfigAccessListPage";
        public static string ConfigAccessDetailPage = "ConfigAccessDetailPage";
        public static string ConfigLanguageListPage = "ConfigLanguageListPage";
        public static string ConfigLanguageDetailPage = "ConfigLanguageDetailPage";
        public static string LogSendPage = "LogSendPage";

        /// <summary>
        /// These names contain no slash, so in Prism path form each is a single segment resolved
        /// relative to the current page.
        /// </summary>
        public static string MenuPage = "MenuPage";
        public static string SubMenuPage = "SubMenuPage";
        /// <summary>
        /// The only field below whose name differs from its value: SiteChange holds
        /// "SiteChangePage".
        /// </summary>
        public static string SiteChange = "SiteChangePage";

        public static string StockConsultationScanPage = "StockConsultationScanPage";
        public static string StockConsultationPage = "StockConsultationPage";

        public static string LocationChangeScanPage = "LocationChangeScanPage";
        public static string LocationChangePage = "LocationChangePage";
        public static string LocationChangeDetailPage = "LocationChangeDetailPage";
        public static string LocationChangeMassPage = "LocationChangeMassPage";

        public static string ListToMoveSelectPage = "ListToMoveSelectPage";
        public static string ListToMoveDetailPage = "ListToMoveDetailPage";
        public static string ListToMoveStockPage = "ListToMoveStockPage";

        public static string TruckLoadingScanPage = "TruckLoadingScanPage";
        public static string TruckLoadingDetailPage = "TruckLoadingDetailPage";
        public static string TruckLoadingLocationsPage = "TruckLoadingLocationsPage";
        public static string TruckLoadingListPage = "TruckLoadingListPage";
        public static string TruckLoadingValidationPage = "TruckLoadingValidationPage";

        /// <summary>
        /// Eleven entries share the Preparation prefix, the largest block; each string has to stay
        /// distinct, since one string identifies one page.
        /// </summary>
        public static string PreparationScanPage = "PreparationScanPage";
        public static string PreparationPushPage = "PreparationPushPage";
        public static string PreparationPickingPage = "PreparationPickingPage";
        public static string PreparationLocationListPage = "PreparationLocationListPage";
        public static string PreparationListPage = "PreparationListPage";
        public static string PreparationInProgressListPage = "PreparationInProgressListPage";
        public static string PreparationFreePage = "PreparationFreePage";
        public static string PreparationDetailPage = "PreparationDetailPage";
        public static string PreparationCancellationPage = "PreparationCancellationPage";
        public static string PreparationStockPage = "PreparationStockPage";
        public static string PreparationPalletizationPage = "PreparationPalletizationPage";

        public static string PalletizationScanPage = "PalletizationScanPage";
        public static string PalletizationSelectPage = "PalletizationSelectPage";
        public static string PalletizationPage = "PalletizationPage";
        public static string PalletizationScanPreparationPage = "PalletizationScanPreparationPage";
        public static string PalletizationPreparationLinesPage = "PalletizationPreparationLinesPage";
        public static string PalletizationSelectPackingPage = "PalletizationSelectPackingPage";

        public static string IntersiteTransferListPage = "IntersiteTransferListPage";
        public static string IntersiteTransferDestinationSitesPage = "IntersiteTransferDestinationSitesPage";
        public static string IntersiteTransferDetailPage = "IntersiteTransferDetailPage";
        public static string IntersiteTransferValidationPage = "IntersiteTransferValidationPage";

        /// <summary>
        /// Nine entries share the InventorySession prefix.
        /// </summary>
        public static string InventorySessionListPage = "InventorySessionListPage";
        public static string InventorySessionScanPage = "InventorySessionScanPage";
        public static string InventorySessionCountingChoicePage = "InventorySessionCountingChoicePage";
        public static string InventorySessionCountingPage = "InventorySessionCountingPage";
        public static string InventorySessionRecountingPage = "InventorySessionRecountingPage";
        public static string InventorySessionDetailPage = "InventorySessionDetailPage";
        public static string InventorySessionDetailLinePage = "InventorySessionDetailLinePage";
        public static string InventorySessionDetailLineNewPage = "InventorySessionDetailLineNewPage";
        public static string InventorySessionBatchSelectPage = "InventorySessionBatchSelectPage";

        public static string ReceptionExpectedStockDetailPage = "ReceptionExpectedStockDetailPage";
        public static string ReceptionExpectedListPage = "ReceptionExpectedListPage";
        public static string ReceptionExpectedLocationListPage = "ReceptionExpectedLocationListPage";
        public static string ReceptionExpectedPage = "ReceptionExpectedPage";
        public static string ReceptionExpectedScanPage = "ReceptionExpectedScanPage";
        public static string ReceptionExpectedStocksPage = "ReceptionExpectedStocksPage";

        /// <summary>
        /// The last two entries share no prefix with the blocks above.
        /// </summary>
        public static string DoubleScanPage = "DoubleScanPage";
        public static string UpdatePage = "UpdatePage";
    }
}
