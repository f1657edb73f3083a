/*
 * Starts a truck loading: the operator scans a document, and the truck loading service received
 * through navigation loads its information for the selected dock location. The location can be
 * changed on the locations page, and the return from that page re-runs DoInitialize to store it on
 * the service. A scan is refused when it is empty, when no location is selected, when the service
 * throws, or when the loaded preparation sheet is not loadable. Otherwise the detail page opens
 * with the service and the scanned code.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// First step of truck loading (menu 012): scan a document for the selected dock location.
    /// The documents found (XINFO_DOC) are shown on the detail page.
    /// </summary>
    public class TruckLoadingScanPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Received under TruckLoadingServiceKey on first arrival and kept across returns from the
        /// locations, detail and list pages.
        /// </summary>
        protected ITruckLoadingService _TruckLoadingService;
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Copy of the service's selected location, used for display and for the location check
        /// before loading.
        /// </summary>
        protected Location _SelectedLocation;

        public virtual ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }

        public virtual Location SelectedLocation
        {
            get { return _SelectedLocation; }
            set { SetProperty(ref _SelectedLocation, value); }
        }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand LocationCommand { get; private set; }
        public virtual ICommand CancelCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        public TruckLoadingScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Scan = new ValidatableObject<string>(true);
            Scan.Validations.Add(new IsNotNullOrEmptyRule<string>());

            ScanEntryFocusedCommand = new DelegateCommand<object>(obj => SetFocusEntry((Entry)obj));
            // Completing the scan entry runs the same path as the OK button.
            ScanEntryCompletedCommand = new DelegateCommand<object>(obj => DoOkCommand());
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            LocationCommand = new DelegateCommand(DoLocationCommand).ObservesCanExecute(() => CanNavigate);
            CancelCommand = new DelegateCommand(DoCancelCommand).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToLoadDocumentAndNavigateToDetail);
        }

        protected virtual async void DoLocationCommand()
        {
            // The locations page receives this service so it can fetch the list and find the
            // current location.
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
        /// Only returns re-run initialization; the first arrival goes through InitializeAsync.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
        }

        /// <summary>
        /// The locations page goes back with the chosen dock under TruckLoadingLocationsKey.
        /// </summary>
        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            // A return from the locations page carries only the location, so the service kept from
            // the first arrival stays in use.
            if (parameters.ContainsKey(TruckLoadingService.TruckLoadingServiceKey))
            {
                _TruckLoadingService = parameters.GetValue<ITruckLoadingService>(TruckLoadingService.TruckLoadingServiceKey);
            }
            if (parameters.ContainsKey(TruckLoadingService.TruckLoadingLocationsKey))
            {
                _TruckLoadingService.SelectedLocation = parameters.GetValue<Location>(TruckLoadingService.TruckLoadingLocationsKey);
            }
            // Read back from the service so that the display matches whatever location another
            // page stored there.
            SelectedLocation = _TruckLoadingService.SelectedLocation;
        }

        protected virtual async Task TryToLoadDocumentAndNavigateToDetail()
        {
            if (!Scan.Validate())
            {
                return;
            }
            // The code is kept locally and the entry is cleared before the remaining checks, so
            // each refusal below leaves an empty entry ready for the next scan.
            string scan = Scan.Value;
            Scan.Value = string.Empty;
            // Covers both the case with no location and a location with an empty code.
            if (string.IsNullOrEmpty(SelectedLocation?.Code))
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), message.ResourceManager.GetString("NoSelectedLocation", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return;
            }
            try
            {
                // Runs off the UI thread; any exception is shown with its message under the
                // IncorrectScan title and stops the flow.
                await Task.Run(() => _TruckLoadingService.LoadTruckLoadingInformations(scan));
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return;
            }
            // When the service reports the preparation sheet as not loadable, the
            // NoLinesToBeTreated error is shown and the detail page is not opened.
            if (!_TruckLoadingService.IsPreparationSheetLoadable())
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), message.ResourceManager.GetString("NoLinesToBeTreated", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return;
            }
            // The detail page stores both values: the service it works on and the scanned code.
            NavigationParameters parameters = new NavigationParameters
            {
                { TruckLoadingService.TruckLoadingServiceKey, _TruckLoadingService },
                { TruckLoadingService.TruckLoadingScanKey, scan }
            };
            await NavigationService.NavigateAsync(NavigationUris.TruckLoadingDetailPage, parameters);
        }
    }
}
