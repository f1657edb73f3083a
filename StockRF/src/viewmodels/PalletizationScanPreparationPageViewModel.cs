/*
 * Turns a scanned value into an opened palletization preparation. The scan must be non-empty; the
 * palletization service then loads the matching preparation transaction, locks the document and
 * hands itself to the preparation lines page. Finishing the scan entry and the OK command both run
 * the same validation, while End only navigates back. The service instance can be swapped for one
 * passed in navigation parameters, so pages share one service object and whatever it has loaded.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.utils;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using System;
using System.Globalization;
using System.Windows.Input;
using System.Threading.Tasks;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class PalletizationScanPreparationPageViewModel : ViewModelBase
    {

        #region services

        protected IOverPackingService _OverPackingService;

        protected IPalletizationService _PalletizationService;

        #endregion

        protected ValidatableObject<string> _Scan;
        public ValidatableObject<string> Scan
        {
            get => _Scan;
            // Runs only when the whole ValidatableObject is replaced, as in the constructor, not
            // when Scan.Value changes, so SetExitStatus sees the value at assignment time.
            set
            {
                SetProperty(ref _Scan, value);
                SetExitStatus(_Scan.Value);
            }

        }


        #region commands

        public virtual ICommand OkCommand { get; private set; }

        public virtual ICommand EndCommand { get; private set; }

        public virtual ICommand EntryFocusedCommand { get; private set; }

        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        #endregion

        #region constructor

        public PalletizationScanPreparationPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // These factory instances are defaults; DoInitialize may replace the palletization
            // service with one received through navigation.
            _PalletizationService = PalletizationServiceFactory.New();
            _OverPackingService = OverPackingServiceFactory.New();

            Scan = new ValidatableObject<string>(true);

            // With this rule an empty or null scan makes IsScanValid false, so no service call is
            // made for it.
            var isNotNullOrEmptyRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(isNotNullOrEmptyRule);

            EntryFocusedCommand = new DelegateCommand<object>(DoEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            // The OK button's enabled state follows CanNavigate through ObservesCanExecute.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            // IsExitAuthorized is re-evaluated whenever CanNavigate or IsExitPossible raises a
            // change, so End is enabled only while both are true.
            EndCommand = new DelegateCommand(DoEndCommand, IsExitAuthorized).ObservesProperty(() => CanNavigate).ObservesProperty(() => IsExitPossible);
        }

        #endregion

        #region command's predicates

        protected virtual bool IsExitAuthorized()
        {
            return CanNavigate && IsExitPossible;
        }

        #endregion

        #region command's methods

        protected virtual void DoEntryFocusedCommand(object obj)
        {
            // The command parameter must be a Xamarin.Forms Entry; any other object throws an
            // InvalidCastException here.
            SetFocusEntry((Xamarin.Forms.Entry)obj);
        }

        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            // The entry passed in lets TryToValidate refocus it after a rejected scan.
            await ExecuteTaskWithObjectParameters(TryToValidate, obj);
        }

        public virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToValidate);

        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToClosePalletizationScan);
        }

        #endregion

        #region inherited methods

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

                // The first arrival is handled by InitializeAsync; here only a return from a later
                // page reloads the service, picking up the instance that page may pass back.
                if (!parameters.GetNavigationMode().Equals(NavigationMode.Back)) return;
                await ExecuteTaskWithParameters(DoInitialize, parameters);

            }
            catch (Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        #endregion

        #region protected methods

        protected async virtual Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Without the key the current service is kept, so a parameterless navigation
                    // does not discard the factory instance.
                    if (parameters.ContainsKey(PalletizationService.PalletizationServiceKey)) _PalletizationService = parameters.GetValue<IPalletizationService>(PalletizationService.PalletizationServiceKey);
                });

            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }


        }

        protected virtual async Task NavigateToPalletizationPreparationLines()
        {
            var parameters = new NavigationParameters();
            // Passing the same instance lets the lines page work on the transaction already loaded
            // and locked here.
            parameters.Add(PalletizationService.PalletizationServiceKey, _PalletizationService);
            await NavigationService.NavigateAsync(NavigationUris.PalletizationPreparationLinesPage, parameters);
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task TryToValidate(object obj)
        {
            try
            {
                // An invalid scan ends here silently: no alert, no clearing, no refocus.
                if (IsScanValid())
                {
                    var result = await TryToValidate();

                    // False comes from a failed control or from an exception already reported by
                    // the inner TryToValidate; the scan is cleared so the operator can rescan at
                    // once.
                    if (!result)
                    {
                        Scan.Value = string.Empty;
                        SetFocusEntry((Xamarin.Forms.Entry)obj);
                    }
                    ;
                }

            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// The order is load (inside ControlScan), clear the scan, lock, then navigate; if locking
        /// or navigation throws, the scan is already cleared and false is returned after the alert.
        /// </summary>
        protected virtual async Task<bool> TryToValidate()
        {
            try
            {
                var result = await ControlScan();

                if (result)
                {
                    // Clearing before navigating means the field is empty when the operator comes
                    // back to this page.
                    Scan.Value = string.Empty;
                    await LockPreparation();
                    await NavigateToPalletizationPreparationLines();
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));

                return false;
            }
        }

        protected virtual async Task TryToClosePalletizationScan()
        {
            try
            {
                await NavigateBack();
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }


        protected virtual async Task<bool> ControlScan()
        {
            // Checked again even though the entry-based caller already validated, because the OK
            // path reaches this method without that check.
            if (IsScanValid())
            {
                // Any exception from loading propagates to TryToValidate, which shows it and
                // returns false.
                await LoadPalletizationPreparationTransaction();
                return true;
            }
            else
            {
                return false;
            }
        }

        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }

        protected virtual async Task LoadPalletizationPreparationTransaction()
        {
            // The service call runs on a worker thread; Scan.Value is read there, after validation
            // has passed.
            await Task.Run(() => _PalletizationService.LoadPalletizationPreparationTransaction(Scan.Value));
        }

        protected virtual async Task LockPreparation()
        {
            // Locks the document the service loaded last, so it must follow
            // LoadPalletizationPreparationTransaction.
            await Task.Run(() => _PalletizationService.LockDocument());
        }

        #endregion
    }
}
