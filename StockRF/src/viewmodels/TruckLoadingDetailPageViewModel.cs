/*
 * Shows the header and line count of the truck loading that the scan page loaded into the shared
 * truck loading service, which each page of the flow passes on under TruckLoadingServiceKey.
 * Initialization runs both on first arrival and on return from the locations page. When a location
 * comes back, it is stored on the service and the preparation sheet information is refreshed
 * before the fields are copied from TruckLoadingHeader. OK locks the loading, loads its
 * transaction and opens the list page with the same service instance, while Cancel simply goes
 * back.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Shows the documents found for the truck loading scan. OK locks them (XLCKDOC), loads the
    /// allocated stock to load (XSLISALLOC) and opens the list page. Changing the dock reloads the
    /// documents for the new location.
    /// </summary>
    public class TruckLoadingDetailPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared with the scan, locations and list pages; this page only reads its header and
        /// preparation sheets, and sets its SelectedLocation when a new location comes back.
        /// </summary>
        protected ITruckLoadingService _TruckLoadingService;
        /// <summary>
        /// Scan code received from the scan page; this view model only stores it.
        /// </summary>
        protected string _Scan;
        protected Location _SelectedLocation;
        protected string _DocumentCode;
        protected string _ShipmentDateCode;
        protected string _CustomerCode;
        protected string _CityCode;
        protected string _CarrierCode;
        protected string _TourCode;
        /// <summary>
        /// Sum of TotalLignesAPreparer over every preparation sheet of the service.
        /// </summary>
        protected int _TotalLinesToPrepare;

        public virtual string Scan { get => _Scan; set => SetProperty(ref _Scan, value); }
        public virtual Location SelectedLocation { get => _SelectedLocation; set => SetProperty(ref _SelectedLocation, value); }
        public virtual string DocumentCode { get => _DocumentCode; set => SetProperty(ref _DocumentCode, value); }
        public virtual string ShipmentDateCode { get => _ShipmentDateCode; set => SetProperty(ref _ShipmentDateCode, value); }
        public virtual string CustomerCode { get => _CustomerCode; set => SetProperty(ref _CustomerCode, value); }
        public virtual string CityCode { get => _CityCode; set => SetProperty(ref _CityCode, value); }
        public virtual string CarrierCode { get => _CarrierCode; set => SetProperty(ref _CarrierCode, value); }
        public virtual string TourCode { get => _TourCode; set => SetProperty(ref _TourCode, value); }
        public virtual int TotalLinesToPrepare { get => _TotalLinesToPrepare; set => SetProperty(ref _TotalLinesToPrepare, value); }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand LocationCommand { get; private set; }
        public virtual ICommand CancelCommand { get; private set; }

        public TruckLoadingDetailPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            // Opens the locations page with this service; the chosen location comes back through
            // OnNavigatedTo.
            LocationCommand = new DelegateCommand(DoLocationCommand).ObservesCanExecute(() => CanNavigate);
            CancelCommand = new DelegateCommand(DoCancelCommand).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(LockAndNavigateToList);
        }

        protected virtual async void DoLocationCommand()
        {
            await ExecuteTask(async () => await NavigationService.NavigateAsync(NavigationUris.TruckLoadingLocationsPage, new NavigationParameters { { TruckLoadingService.TruckLoadingServiceKey, _TruckLoadingService } }));
        }

        protected virtual async void DoCancelCommand()
        {
            await ExecuteTask(async () => await NavigationService.GoBackAsync());
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        /// <summary>
        /// Forward navigation is handled by InitializeAsync; only a return, such as from the
        /// locations page, re-runs DoInitialize so that a new location is applied.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
        }

        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            // The service key is optional because a return from the locations page carries only
            // the location; the field set on first arrival is then kept.
            if (parameters.ContainsKey(TruckLoadingService.TruckLoadingServiceKey))
            {
                _TruckLoadingService = parameters.GetValue<ITruckLoadingService>(TruckLoadingService.TruckLoadingServiceKey);
            }
            if (parameters.ContainsKey(TruckLoadingService.TruckLoadingScanKey))
            {
                Scan = parameters.GetValue<string>(TruckLoadingService.TruckLoadingScanKey);
            }
            // Present only on a return from the locations page: the new location is stored on the
            // service before the refresh runs, and the header and sheets are read again below.
            if (parameters.ContainsKey(TruckLoadingService.TruckLoadingLocationsKey))
            {
                _TruckLoadingService.SelectedLocation = parameters.GetValue<Location>(TruckLoadingService.TruckLoadingLocationsKey);
                // Task.Run moves the service call off the UI thread; it is awaited, so the fields
                // below read the refreshed data.
                await Task.Run(() => _TruckLoadingService.RefreshPreparationSheetInformation());
            }
            // The fields are copied from the service on every call, so a return without a location
            // still redisplays the current values.
            TruckLoadingHeader header = _TruckLoadingService.TruckLoadingHeader;
            SelectedLocation = _TruckLoadingService.SelectedLocation;
            DocumentCode = header.DocumentCode;
            ShipmentDateCode = header.ShipmentDateCode;
            CustomerCode = header.CustomerCode;
            CityCode = header.CityCode;
            CarrierCode = header.CarrierCode;
            TourCode = header.TourCode;
            // For example, sheets with 3 and 5 lines to prepare show 8, and with no sheets the
            // total is 0.
            TotalLinesToPrepare = _TruckLoadingService.PreparationSheetList.Sum(sheet => sheet.TotalLignesAPreparer);
        }

        /// <summary>
        /// The documents stay locked while the list page is open; a failed load unlocks them.
        /// </summary>
        protected virtual async Task LockAndNavigateToList()
        {
            // If locking throws, the method stops here and the list page is not opened.
            await Task.Run(() => _TruckLoadingService.LockTruckLoading());
            try
            {
                await Task.Run(() => _TruckLoadingService.LoadTruckLoadingTransactionRf());
            }
            catch
            {
                await Task.Run(() => _TruckLoadingService.UnLockTruckLoading());
                throw;
            }
            // The list page receives the locked and loaded service, and its EndLoading unlocks the
            // documents when the loading ends.
            await NavigationService.NavigateAsync(NavigationUris.TruckLoadingListPage, new NavigationParameters { { TruckLoadingService.TruckLoadingServiceKey, _TruckLoadingService } });
        }
    }
}
