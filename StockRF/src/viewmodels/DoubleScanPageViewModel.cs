/*
 * View model for a page where the user enters a second scan and returns it to the previous page.
 * The scan must pass a not-null-or-empty rule; when it does, the value is sent back under the
 * DoubleScanService.DoubleScanCode navigation key, while cancelling sends the same key with an
 * empty string. Validation can be triggered by the Validate command or by completing the entry,
 * and in the latter case a failed check puts focus back on that entry. Validate and Cancel are
 * enabled only while CanNavigate is true, and errors are shown in a localized alert.
 */
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stocksrf.models;
using Prism.Commands;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using System.Globalization;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stockrf.webservices;


namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class DoubleScanPageViewModel : ViewModelBase
    {
        protected IDoubleScanService _DoubleScanService;

        #region -- Public properties --
        protected ValidatableObject<string> _Scan;
        public virtual ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }

        public virtual ICommand ValidateCommand { get; private set; }

        public virtual ICommand CancelCommand { get; private set; }

        public virtual ICommand ScanEntryFocusedCommand { get; private set; }

        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        #endregion

        #region -- Overrides --

        public DoubleScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // The page title comes from the label of the option currently selected in
            // NavigationManager.
            Title = NavigationManager.CurrentOption.Libelle;
            Scan = new ValidatableObject<string>(true);

            var Rule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(Rule);

            _DoubleScanService = DoubleScanServiceFactory.New();

            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);

            // ObservesCanExecute makes both commands re-check their enabled state whenever
            // CanNavigate raises a change notification.
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            CancelCommand = new DelegateCommand(DoCancelCommand).ObservesCanExecute(() => CanNavigate);
        }

        #region -- DoueCommands --
        /// <summary>
        /// The command parameter must be an Entry; any other object makes the cast throw.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// The completed entry is passed along so TryToValidateScan(object) can refocus it if
        /// validation fails.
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
            await ExecuteTask(TryToNavigateBack);
        }
        #endregion

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Clears any previous scan so the page opens with an empty entry.
                    Scan.Value = String.Empty;
                });
            }
            catch (Exception ex)
            {
                // Failures are both logged and shown to the user with the localized
                // NavigationError text.
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        #endregion

        #region  -- Private helpers --
        protected virtual async Task NavigateBack()
        {
            var mNavigationParam = new NavigationParameters();
            // An empty value under the same key lets the previous page tell a cancel apart from a
            // scan.
            mNavigationParam.Add(DoubleScanService.DoubleScanCode, String.Empty);
            await NavigationService.GoBackAsync(mNavigationParam);
        }

        protected virtual async Task NavigateBackWithDoubleScan()
        {
            var mNavigationParam = new NavigationParameters();
            mNavigationParam.Add(DoubleScanService.DoubleScanCode, Scan.Value);
            await NavigationService.GoBackAsync(mNavigationParam);
        }

        protected virtual async Task TryToValidateScan(object obj)
        {
            if (!await TryToValidateScan())
            {
                // Refocusing the entry after a failed check lets the user scan again straight
                // away.
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// Returns true only when the scan passes validation and navigation back completes; an
        /// invalid scan returns false without an alert, while an exception raised during navigation
        /// is shown in an alert and also yields false.
        /// </summary>
        protected virtual async Task<bool> TryToValidateScan()
        {
            try
            {
                if (IsScanValid())
                {
                    await NavigateBackWithDoubleScan();
                    return true;
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            return false;
        }

        protected virtual async Task TryToNavigateBack()
        {
            try
            {
                await NavigateBack();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected bool IsScanValid()
        {
            return Scan.Validate();
        }
        #endregion
    }
}
