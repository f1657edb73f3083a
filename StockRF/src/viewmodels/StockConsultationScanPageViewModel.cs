/*
 * Drives a scan-entry page for consulting stock: a scanned code is validated, completed by a
 * second scan on another page when needed, loaded into a stock consultation service and then
 * handed to the stock consultation page. Entry completion and the validate command both go through
 * TryToValidateScan, which asks the double-scan service whether the code needs a second scan; if
 * it does, it opens the double-scan page and stops there. When that page navigates back,
 * DoInitialize reads the second code into _Scan2 and, if the pair is valid, resumes with
 * TryToConsultStock. Scan and _Scan2 are shared across these steps and are cleared by ResetScan at
 * the end of a consultation attempt. Most failures are caught and shown as localized alerts.
 */
using System;
using System.Runtime.CompilerServices;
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
    /// View model behind the stock consultation scan page, with its navigation and dialogs supplied
    /// by the base class.
    /// </summary>
    public class StockConsultationScanPageViewModel
        : ViewModelBase
    {
        /// <summary>
        /// Created once in the constructor and passed to the stock consultation page, so the
        /// transaction loaded here travels with it.
        /// </summary>
        protected IStockConsultationService _StockConsultationService;
        protected IDoubleScanService _DoubleScanService;

        /// <summary>
        /// Backing field of Scan, holding the first scanned code; LoadTransaction reads it
        /// directly.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        public virtual ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }

        /// <summary>
        /// Second scan code, filled only from the navigation parameters returned by the double-scan
        /// page.
        /// </summary>
        protected string _Scan2;

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand CancelCommand { get; private set; }

        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        public StockConsultationScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // The page title comes from the currently selected navigation option.
            this.Title = NavigationManager.CurrentOption.Libelle;

            _StockConsultationService = StockConsultationServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();

            // Attaching the rule below means Scan.Validate fails for an empty code, so an empty
            // scan never reaches LoadTransaction.
            Scan = new ValidatableObject<string>(true);

            IValidationRule<string> isNotNullOrEmptyScanRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(isNotNullOrEmptyScanRule);

            _Scan2 = string.Empty;

            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);

            // Both commands observe CanNavigate, so they are disabled while the base class reports
            // that navigation is not allowed.
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            CancelCommand = new DelegateCommand(DoCancelCommand).ObservesCanExecute(() => CanNavigate);

            // The F4 function key triggers the same action as the cancel command.
            SetFunctionKeyCommand(FunctionKeys.F4, CancelCommand);
        }

        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            SetFocusEntry((Entry)obj);
        }

        /// <summary>
        /// The completed entry is passed through so that the focus can be returned to it after a
        /// failure.
        /// </summary>
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }

        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToValidateScan);
        }

        protected virtual async void DoCancelCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        /// <summary>
        /// Runs DoInitialize on first navigation as well; with no second code in the parameters,
        /// the double-scan check decides whether anything happens.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only a return from another page, such as the double-scan page, re-runs
                // initialization; a new navigation is handled by InitializeAsync.
                switch (parameters.GetNavigationMode())
                {
                    case NavigationMode.Back:
                        await ExecuteTaskWithParameters(DoInitialize, parameters);
                        break;
                    case NavigationMode.New:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Resumes the flow after a second scan: it stores the returned code and, if the pair of
        /// codes is valid, starts the consultation without waiting for user input.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Without the key, _Scan2 keeps its previous value, which ResetScan leaves as
                    // an empty string.
                    if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                    {
                        _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                    }
                });

                if (IsDoubleScanValid())
                {
                    await TryToConsultStock();
                }
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Hands the service that holds the loaded transaction to the consultation page, together
        /// with Scan.Value under the scan origin key.
        /// </summary>
        protected virtual async Task NavigateToStockConsultation()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(StockConsultationService.StockConsultationServiceKey, _StockConsultationService);
            parameters.Add(StockConsultationService.StockConsultationScanOriginKey, Scan.Value);

            await NavigationService.NavigateAsync(NavigationUris.StockConsultationPage, parameters);
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Sends the current second code to the double-scan page under the key that DoInitialize
        /// later reads back.
        /// </summary>
        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(DoubleScanService.DoubleScanCode, _Scan2);

            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, parameters);
        }

        /// <summary>
        /// Returns true only when LoadTransaction succeeds; the scan is reset afterwards on both
        /// outcomes.
        /// </summary>
        protected virtual async Task<bool> TryToConsultStock()
        {
            bool isStockConsultationAccessible = false;
            try
            {
                isStockConsultationAccessible = await LoadTransaction();
            }
            catch (Exception e)
            {
                // The exception text becomes ErrorMessage, which the failure alert below displays.
                isStockConsultationAccessible = false;
                ErrorMessage = e.Message;
            }

            if (isStockConsultationAccessible)
            {
                // An optional transaction message is shown before the page moves on to the
                // consultation.
                await ShowTransactionMessage();
                await NavigateToStockConsultation();
            }
            else
            {
                // When LoadTransaction returns false without throwing, the alert shows whatever
                // ErrorMessage already holds.
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), ErrorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            ResetScan();

            return isStockConsultationAccessible;
        }

        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }

        /// <summary>
        /// Entry-driven variant: after a failed consultation it resets the scan again and puts the
        /// focus back on the entry so the user can rescan at once.
        /// </summary>
        protected virtual async Task TryToConsultStock(object obj)
        {
            try
            {
                if (IsScanValid())
                {
                    if (!await TryToConsultStock())
                    {
                        ResetScan();
                        SetFocusEntry((Entry)obj);
                    }
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Loads the transaction on a background task; it returns false without calling the service
        /// when Scan fails validation.
        /// </summary>
        protected virtual async Task<bool> LoadTransaction()
        {
            bool isTransactionLoaded = false;

            await Task.Run(() =>
            {
                if (IsScanValid())
                {
                    // Any exception thrown by the service leaves isTransactionLoaded false and
                    // propagates through the awaited task to TryToConsultStock.
                    _StockConsultationService.LoadTransaction(_Scan.Value, _Scan2);
                    isTransactionLoaded = true;

                    // Clears both codes right after a successful load, before the caller
                    // navigates.
                    ResetScan();
                }
            });

            return isTransactionLoaded;
        }

        protected bool IsScanValid()
        {
            return Scan.Validate();
        }

        /// <summary>
        /// Delegates the check of the pair (first code, second code) to the double-scan service.
        /// </summary>
        protected virtual bool IsDoubleScanValid()
        {
            return _DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2);
        }

        protected virtual async Task OpenDoubleScan()
        {
            await NavigateToDoubleScan();
        }

        /// <summary>
        /// Completion of the scan entry; an exception is shown as an alert and the focus is
        /// returned to the entry that triggered it.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToConsultStock(obj);
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// Variant used by the validate command, with no entry to refocus.
        /// </summary>
        protected virtual async Task TryToValidateScan()
        {
            try
            {
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToConsultStock();
                }
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Returns false whenever a second scan is required, because the consultation then resumes
        /// from DoInitialize after the double-scan page returns, not from here.
        /// </summary>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            bool isScanCompleted = false;

            if (_DoubleScanService.IsDoubleScanManaged(scan))
            {
                await OpenDoubleScan();

                isScanCompleted = false;
            }
            else
            {
                isScanCompleted = true;
            }

            return isScanCompleted;
        }

        protected virtual string GetTransactionMessage()
        {
            return _StockConsultationService.GetTransactionMessage();
        }

        protected virtual async Task ShowTransactionMessage()
        {
            var message = GetTransactionMessage();
            // Nothing is shown when the service returns a null or empty message.
            if (!string.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
    }
}
