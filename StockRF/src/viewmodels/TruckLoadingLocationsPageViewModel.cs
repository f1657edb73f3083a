/*
 * Lets the operator pick a truck dock location for the shared truck loading service.
 * Initialization fetches the location list through the service off the UI thread, stores it on the
 * service and preselects the entry whose Code matches the service's current location. OK goes back
 * with the selection, or shows an error when none is selected. End goes back without a location,
 * so the calling page keeps its current one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Lists the truck dock locations (XSLISTEMPC) and goes back with the chosen one under
    /// TruckLoadingLocationsKey.
    /// </summary>
    public class TruckLoadingLocationsPageViewModel : ViewModelBase
    {
        protected ITruckLoadingService _TruckLoadingService;
        protected List<Location> _LocationLines;
        /// <summary>
        /// Bound to the list's selection; it is null when no entry matched at initialization or
        /// none has been picked, and OK refuses that case.
        /// </summary>
        protected Location _SelectedLocation;
        protected int _SelectedLocationIndex;

        public virtual List<Location> LocationLines { get => _LocationLines; set => SetProperty(ref _LocationLines, value); }
        public virtual Location SelectedLocation { get => _SelectedLocation; set => SetProperty(ref _SelectedLocation, value); }
        public virtual int SelectedLocationIndex { get => _SelectedLocationIndex; set => SetProperty(ref _SelectedLocationIndex, value); }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }

        public TruckLoadingLocationsPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(NavigateBackWithLocation);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(async () => await NavigationService.GoBackAsync());
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        /// <summary>
        /// The current dock of the service is selected when it is in the list.
        /// </summary>
        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            _TruckLoadingService = parameters.GetValue<ITruckLoadingService>(TruckLoadingService.TruckLoadingServiceKey);
            // The fetched list is also stored in the service's LocationList before this page reads
            // it back.
            await Task.Run(() => _TruckLoadingService.LocationList = _TruckLoadingService.GetListTruckLocations());
            LocationLines = _TruckLoadingService.LocationList;
            // With no current location the compared Code is null, so Equals returns false for each
            // entry and nothing is preselected; the comparison is ordinal and case-sensitive.
            SelectedLocation = LocationLines.Find(location => location.Code.Equals(_TruckLoadingService.SelectedLocation?.Code));
        }

        protected virtual async Task NavigateBackWithLocation()
        {
            if (SelectedLocation == null)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), message.ResourceManager.GetString("NoSelectedLocation", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return;
            }
            // The scan and detail pages store this location on the service when they find this key
            // on return.
            await NavigationService.GoBackAsync(new NavigationParameters { { TruckLoadingService.TruckLoadingLocationsKey, SelectedLocation } });
        }
    }
}
