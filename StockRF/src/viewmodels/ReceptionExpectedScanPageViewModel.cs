/*
 * Drives a scan page for expected receptions: the user enters or scans a value, it must pass a
 * non-empty rule, and the reception service then loads the matching expected transaction. On a
 * successful load, the receiving location is reconciled with the service's selected Location, any
 * transaction message is shown, and the app navigates to the reception expected page. The service
 * instance is the shared state. The constructor creates it, DoInitialize can replace it with one
 * passed in navigation parameters, and every forward navigation hands it on under the same key. A
 * rejected scan shows an alert and clears the field so the user can scan again.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class ReceptionExpectedScanPageViewModel : ViewModelBase
    {
        #region Attributs

        /// <summary>
        /// Reception service that holds the loaded transaction and the selected Location; replaced
        /// in DoInitialize when incoming parameters carry one.
        /// </summary>
        protected IReceptionExpectedService _ReceptionService;
        protected validation.ValidatableObject<string> _Scan;

        #endregion

        #region public properties
        /// <summary>
        /// Bound scan value; its validation rules are attached in the constructor.
        /// </summary>
        public virtual validation.ValidatableObject<string> Scan
        {
            get
            {
                return _Scan;
            }
            set
            {
                SetProperty(ref _Scan, value);
            }
        }
        #endregion
        #region commands
        /// <summary>
        /// Validate, Location and Cancel are enabled only while CanNavigate is true; Prism's
        /// ObservesCanExecute re-queries CanExecute whenever that property raises a change
        /// notification.
        /// </summary>
        public virtual System.Windows.Input.ICommand ValidateCommand
        {
            get; private set;
        }

        public virtual System.Windows.Input.ICommand CancelCommand
        {
            get; private set;
        }

        public virtual System.Windows.Input.ICommand LocationCommand
        {
            get; private set;
        }

        /// <summary>
        /// Expects the Entry control itself as the command parameter.
        /// </summary>
        public virtual System.Windows.Input.ICommand ScanEntryFocusedCommand
        {
            get; private set;
        }
        /// <summary>
        /// Receives the Entry so focus can be returned to it after a rejected scan, whereas
        /// ValidateCommand passes no control.
        /// </summary>
        public virtual System.Windows.Input.ICommand ScanEntryCompletedCommand
        {
            get; private set;
        }
        #endregion

        public ReceptionExpectedScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService): base(navigationService, dialogService)
        {
            Title = translations.Menu.ResourceManager.GetString("ReceptionExpected", Config.SelectedLanguage);
            Scan = new validation.ValidatableObject<string>(true);
            // An empty or null scan fails Validate, so the service is never asked to load a blank
            // value.
            var isScanValidRule = new validation.IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(isScanValidRule);
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            LocationCommand = new DelegateCommand(DoLocationCommand).ObservesCanExecute(() => CanNavigate);
            CancelCommand = new DelegateCommand(DoCancelCommand).ObservesCanExecute(() => CanNavigate);
            // Default service; DoInitialize may overwrite it with the instance passed by the
            // previous page.
            _ReceptionService = services.factories.ReceptionExpectedServiceFactory.New();
        }
        #region commands handlers
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            // Throws InvalidCastException if the parameter is not an Entry.
            var entry = (Entry)obj;
            entry.Focus();
        }
        protected async virtual void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScanCompleted, obj);
        }
        protected async virtual void DoValidateCommand()
        {
            await ExecuteTask(TryToValidateScan);
        }
        protected async virtual void DoCancelCommand()
        {
            await ExecuteTask(NavigateBack);
        }
        protected async virtual void DoLocationCommand()
        {
            //Do navigate
            await ExecuteTask(TryToNavigateToLocationList);
        }
        #endregion
        #region override page lifecycle method
        /// <summary>
        /// Errors while reading parameters are logged and shown as a navigation error alert instead
        /// of propagating.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Parameters are re-read only on back navigation, so a service returned by a later
                // page replaces the current one; InitializeAsync covers the first arrival.
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        #endregion
        #region methods
        public async virtual Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run
            (
                () =>
                {
                    // Without the key the existing service is kept.
                    if (parameters.ContainsKey(ReceptionExpectedService.ReceptionExpectedServiceKey))
                    {
                        _ReceptionService = parameters.GetValue<IReceptionExpectedService>(ReceptionExpectedService.ReceptionExpectedServiceKey);
                    }
                }
            );
        }
        protected virtual async Task NavigateToReceptionExpected()
        {
            // The same service goes forward so the next page works on the transaction loaded here
            // and its chosen location.
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionService);
            await NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedPage, navigationParameters);
        }
        protected virtual async Task NavigateToLocationList()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(ReceptionExpectedService.ReceptionExpectedServiceKey, _ReceptionService);
            await NavigationService.NavigateAsync(NavigationUris.ReceptionExpectedLocationListPage, navigationParameters);
        }
        protected async virtual Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }
        /// <summary>
        /// Runs the load on a thread-pool thread; an exception from
        /// LoadReceptionExpectedTransaction surfaces through the await into IsScanValid.
        /// </summary>
        protected async virtual Task ValidateScan()
        {
            await Task.Run
            (
                () =>
                {
                    _ReceptionService.LoadReceptionExpectedTransaction(Scan.Value);
                }
            );
        }
        protected virtual bool IsScanEntryValid()
        {
            return Scan.Validate();
        }
        /// <summary>
        /// Passes null, so a rejected scan clears the field but no focus is set.
        /// </summary>
        protected async virtual Task TryToValidateScan()
        {
            await TryToValidateScanCompleted(null);
        }
        protected async virtual Task TryToValidateScanCompleted(object obj)
        {
            try
            {
                bool isScanValid = false;
                // When the local rule fails, neither the service nor any dialog is reached.
                if (IsScanEntryValid())
                {
                    isScanValid = await IsScanValid();
                    // The location is settled before the message and navigation so the next page
                    // receives the final location; ChangeReceivingLocation reads
                    // ReceptionExpected, which is loaded only by a successful ValidateScan.
                    if (isScanValid) {
                        await ChangeReceivingLocation();
                        await ShowTransactionMessage();
                        await NavigateToReceptionExpected();
                    }
                    // IsScanValid has already shown the alert, so only the field is cleared for a
                    // new scan.
                    if (!isScanValid)
                    {
                        Scan.Value = string.Empty;
                        if(obj != null)
                        {
                            SetFocusEntry((Entry)obj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from location change, message or navigation, shows a generic
                // error and clears the scan without refocusing.
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                Scan.Value = string.Empty;
            }
        }
        protected async virtual Task TryToNavigateToLocationList()
        {
            try
            {
                await NavigateToLocationList();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Turns a load failure into false instead of an exception. For example, if the load throws
        /// with message "X", ErrorMessage becomes "X", an alert titled with the IncorrectScan text
        /// shows it, and the method returns false.
        /// </summary>
        protected async virtual Task<bool> IsScanValid()
        {
            bool isScanValid = false;
            try
            {
                await ValidateScan();
                isScanValid = true;
            }
            catch (Exception ex)
            {
                isScanValid = false;
                ErrorMessage = ex.Message;
            }
            if (!isScanValid)
            {
                await PageDialogService.DisplayAlertAsync(translations.message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), ErrorMessage, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            return isScanValid;
        }
        protected async virtual Task ShowTransactionMessage()
        {
            var message = GetTransactionMessage();
            // A null or empty message skips the dialog entirely.
            if (!string.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        protected virtual string GetTransactionMessage()
        {
            return _ReceptionService.GetTransactionParametersMessage();
        }
        /// <summary>
        /// There are three cases. If the transaction has no receiving location code, the selected
        /// Location is written into it without asking. If it differs from the selected Location,
        /// the user chooses Yes to overwrite it or No to keep it. If they are equal, nothing
        /// changes.
        /// </summary>
        protected async virtual Task ChangeReceivingLocation()
        {
            if (IsReceivingLocationEmpty())
            {
                await SetReceptionExpectedReceivingLocation(_ReceptionService.Location);
            }
            else if (IsReceivingLocationDifferentOfSelectedLocation())
            {
                if (await PageDialogService.DisplayAlertAsync(string.Empty, translations.Common.ResourceManager.GetString("TheExpectedReceivingLocationIsDifferentFromTheSelectedLocation", Config.SelectedLanguage) + "\n" + translations.Common.ResourceManager.GetString("ChangeTheExpectedReceivingLocation", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("Yes", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("No", Config.SelectedLanguage)))
                {
                    await SetReceptionExpectedReceivingLocation(_ReceptionService.Location);
                }
                else
                {
                    // On No, the service's selected Location is aligned to the transaction's, so
                    // later pages see a single consistent location.
                    _ReceptionService.Location = _ReceptionService.ReceptionExpected.ReceivingLocation;
                }
            }
        }
        protected virtual bool IsReceivingLocationEmpty()
        {
            // The null-conditional chain treats a null service, transaction, location or code as
            // empty.
            return string.IsNullOrEmpty(_ReceptionService?.ReceptionExpected?.ReceivingLocation?.Code);
        }
        protected virtual bool IsReceivingLocationDifferentOfSelectedLocation()
        {
            // Reached only after IsReceivingLocationEmpty returned false, so ReceivingLocation is
            // non-null here; the comparison relies on Location's Equals.
            return !_ReceptionService.ReceptionExpected.ReceivingLocation.Equals(_ReceptionService.Location);
        }
        protected async virtual Task SetReceptionExpectedReceivingLocation(Location location)
        {
            // The service update runs on a thread-pool thread, and exceptions surface at the await
            // in ChangeReceivingLocation.
            await Task.Run
            (
                () =>
                {
                    _ReceptionService.SetReceptionExpectedReceivingLocation(_ReceptionService.ReceptionExpected, location);
                }
            );
        }
        #endregion
    }
}
