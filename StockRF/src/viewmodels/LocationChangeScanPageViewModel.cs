/*
 * Takes the code scanned for a location change and opens the next page with a transaction loaded
 * for it. A scan that needs a second code first goes to DoubleScanPage; the code it returns comes
 * back through OnNavigatedTo, and the pair is loaded there. Loading creates a fresh
 * LocationChangeService, runs its LoadTransaction off the UI thread and, on success, hands that
 * service and the original scan to the next page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.messages;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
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
    /// Scan step of location change (menu 005). The transaction loaded for the scan decides the
    /// next page: a simple transfer opens LocationChangePage, a mass transfer or a pallet merge
    /// opens LocationChangeMassPage.
    /// </summary>
    public class LocationChangeScanPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Decides whether a scan needs a second code and whether a returned pair is valid.
        /// </summary>
        protected IDoubleScanService _DoubleScanService;
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second code from DoubleScanPage; empty until that page returns, and reset after every
        /// load attempt.
        /// </summary>
        protected string _Scan2;

        public virtual ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        public LocationChangeScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _DoubleScanService = DoubleScanServiceFactory.New();
            Scan = new ValidatableObject<string>(true);
            // An empty scan fails validation, so nothing is loaded for it.
            Scan.Validations.Add(new IsNotNullOrEmptyRule<string>());
            _Scan2 = string.Empty;

            ScanEntryFocusedCommand = new DelegateCommand<object>(obj => SetFocusEntry((Entry)obj));
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            // F4 ends the scan step like the End button.
            SetFunctionKeyCommand(FunctionKeys.F4, EndCommand);
        }

        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            // The entry is passed along so focus can return to it after a failed load; the
            // Validate button passes null instead.
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }

        protected virtual async void DoValidateCommand()
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, null);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(async () => await NavigationService.GoBackAsync());
        }

        /// <summary>
        /// Coming back from the second-scan page, the returned code completes the pending scan.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only a return from a page that supplied the second code matters; a refused pair
            // leaves the scan in place without loading, and the returned code stays in _Scan2.
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back) && parameters.ContainsKey(DoubleScanService.DoubleScanCode))
            {
                _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                if (_DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2))
                {
                    await ExecuteTask(TryToLoadAndNavigate);
                }
            }
        }

        protected virtual async Task TryToValidateScan(object obj)
        {
            if (!Scan.Validate())
            {
                return;
            }
            if (_DoubleScanService.IsDoubleScanManaged(Scan.Value))
            {
                // The current second code is passed to DoubleScanPage; the load then happens in
                // OnNavigatedTo.
                NavigationParameters parameters = new NavigationParameters { { DoubleScanService.DoubleScanCode, _Scan2 } };
                await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, parameters);
            }
            else if (!await TryToLoadAndNavigate() && obj != null)
            {
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// Loads the XTRANSACRF transaction for the scan and opens the page of its input mode.
        /// A refused scan shows the IncorrectScan alert. The scan is cleared in both cases.
        /// </summary>
        protected virtual async Task<bool> TryToLoadAndNavigate()
        {
            // A new service for each attempt; on success it goes to the next page, which works on
            // its loaded transaction.
            LocationChangeService locationChangeService = LocationChangeServiceFactory.New();
            // Copied before the field is cleared, so the next page still receives the scanned
            // code.
            string scan = Scan.Value;
            bool isLoaded = false;
            try
            {
                await Task.Run(() => locationChangeService.LoadTransaction(scan, _Scan2));
                isLoaded = true;
            }
            catch (Exception e)
            {
                // Any load failure becomes the text of the IncorrectScan alert below.
                ErrorMessage = e.Message;
            }
            // Both codes are cleared whether or not the load succeeded, so the next scan starts
            // from scratch.
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;

            if (!isLoaded)
            {
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), ErrorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return false;
            }

            string transactionMessage = locationChangeService.GetTransactionMessage();
            if (!string.IsNullOrEmpty(transactionMessage))
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), transactionMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            NavigationParameters parameters = new NavigationParameters
            {
                { LocationChangeService.LocationChangeServiceKey, locationChangeService },
                { LocationChangeService.LocationChangeScanOriginKey, scan }
            };
            // Any input mode other than TransfertSimple goes to the mass page.
            bool isSimpleTransfer = locationChangeService.LocationChangeTransaction.ModeDeSaisie.Equals(TransactionRfBase.ModesDeSaisie.TransfertSimple);
            await NavigationService.NavigateAsync(isSimpleTransfer ? NavigationUris.LocationChangePage : NavigationUris.LocationChangeMassPage, parameters);
            return true;
        }
    }
}
