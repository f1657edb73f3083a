/*
 * Runs a pallet cancellation screen in two scan steps. A pallet scan is checked by the preparation
 * service, then a destination location scan is controlled. After that the pallet service cancels
 * the pallet and the preparation sheet list is unlocked before the page navigates back. Completing
 * the pallet entry validates it, fills the sheet details and moves focus to the destination entry,
 * whose reference the view supplies through a command. The destination can be confirmed on entry
 * completion, but only when the transaction allows validation by scan, or through the OK button.
 * The End button unlocks and goes back without cancelling. All steps read and write the same
 * preparation service instance, which may be replaced by one passed in navigation parameters.
 */
namespace com.jallarel.dotnet.stocksrf.viewmodels
{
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
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class PreparationCancellationPageViewModel : ViewModelBase
    {
        #region -- Private members --
        /// <summary>
        /// Created by the factory in the constructor, replaced in InitializeAsync when the
        /// navigation parameters carry one, and handed on unchanged by every navigation helper so
        /// the next page works on the same preparation state.
        /// </summary>
        protected IPreparationService _PreparationService;
        protected IPalletService _PalletService;
        /// <summary>
        /// Pallet scan value; the rule added in the constructor is what IsScanValid checks.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Destination location scan; TryToControlScan may prefill it from the preparation sheet's
        /// location for a single-preparation pallet.
        /// </summary>
        protected ValidatableObject<string> _ScanDestination;
        protected PreparationSheet _PreparationSheet;
        /// <summary>
        /// Holds "Multi-BP" when the scanned pallet spans several preparations, otherwise an empty
        /// string.
        /// </summary>
        protected string _PreparationSheetText;
        /// <summary>
        /// True only after the last pallet scan passed the service control; TryToControlScan sets
        /// it from that result and forces it to false on any exception.
        /// </summary>
        protected bool _IsPalletDetailsVisible;
        #endregion

        #region -- Public Properties --
        public ValidatableObject<string> Scan
        {
            get => this._Scan;
            set => SetProperty(ref _Scan, value);
        }

        public ValidatableObject<string> ScanDestination
        {
            get => this._ScanDestination;
            set => SetProperty(ref _ScanDestination, value);
        }

        public PreparationSheet PreparationSheet
        {
            get
            {
                return _PreparationSheet;
            }
            set
            {
                SetProperty(ref _PreparationSheet, value);
            }
        }

        public bool IsPalletDetailsVisible
        {
            get
            {
                return _IsPalletDetailsVisible;
            }
            set
            {
                SetProperty(ref _IsPalletDetailsVisible, value);
            }
        }

        public string PreparationSheetText
        {
            get
            {
                return _PreparationSheetText;
            }
            set
            {
                SetProperty(ref _PreparationSheetText, value);
            }
        }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }

        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand DestinationEntrySetReferenceCommand { get; private set; }

        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        public virtual ICommand DestinationEntryCompletedCommand { get; private set; }

        /// <summary>
        /// Set by DestinationEntrySetReferenceCommand; stays null until the view runs that command,
        /// and it is the target of the focus move after a valid pallet scan.
        /// </summary>
        public virtual Entry DestinationEntryReference { get; private set; }
        #endregion

        #region -- Ctor --
        public PreparationCancellationPageViewModel(
            INavigationService navigationService
            , IPageDialogService dialogService) :
            base(navigationService, dialogService)
        {
            // Init
            this.Scan = new ValidatableObject<string>(true);
            // Both scan fields are built with the same rule, so an empty value fails validation
            // before any service call is made.
            IValidationRule<string> lScanRule = new IsNotNullOrEmptyRule<string>();
            this.Scan.Validations.Add(lScanRule);

            // Init: ScanDestination
            this.ScanDestination = new ValidatableObject<string>(true);
            IValidationRule<string> lScanDestinationRule = new IsNotNullOrEmptyRule<string>();
            this.ScanDestination.Validations.Add(lScanDestinationRule);

            // Services exist from construction, so the commands work even when InitializeAsync
            // receives no service parameter.
            _PreparationService = PreparationServiceFactory.New();
            _PalletService = PalletServiceFactory.New();

            // Commands
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            DestinationEntrySetReferenceCommand = new DelegateCommand<object>(DoDestinationEntrySetReferenceCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            DestinationEntryCompletedCommand = new DelegateCommand<object>(DoDestinationEntryCompletedCommand);
            // OK and End can execute only while CanNavigate is true; Prism re-evaluates CanExecute
            // whenever CanNavigate raises a property change.
            OkCommand = new DelegateCommand(DoOkCommand)
                .ObservesCanExecute(() => this.CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand)
                .ObservesCanExecute(() => this.CanNavigate);
        }

        /// <summary>
        /// The command parameter must be the Entry itself, because it is cast directly.
        /// </summary>
        protected virtual async void DoScanEntryFocusedCommand(object obj)
        {
            this.SetFocusEntry((Entry)obj);
        }

        protected virtual async void DoDestinationEntrySetReferenceCommand(object obj)
        {
            this.DestinationEntryReference = (Entry)obj;
        }

        /// <summary>
        /// Passes the entry along so the validation can clear it and return focus to it on failure.
        /// </summary>
        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateScanFromUnfocus, obj);
        }

        protected virtual async void DoDestinationEntryCompletedCommand(object obj)
        {
            await ExecuteTaskWithObjectParameters(TryToValidateDestinationScanFromUnfocus, obj);
        }

        /// <summary>
        /// Unlike the destination entry's completion, this path cancels after a valid destination
        /// whatever the transaction's IsValidatableByScan flag says.
        /// </summary>
        public virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToValidateDestinationScanFromButton);
        }

        /// <summary>
        /// Leaves without calling the pallet service; only the sheet list unlock happens.
        /// </summary>
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToUnlockAndNavigateBack);
        }
        #endregion

        /// <summary>
        /// The parameter lookup runs on a background task; any exception there is logged and shown
        /// under the navigation error title, and the factory-created service is kept.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                    {
                        _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);
                        // Hook called only after a service arrives through navigation; this class
                        // leaves it empty for subclasses.
                        SetPropertiesFromStockConsultationTransaction();
                    }
                });
            }
            catch (Exception ex)
            {
                LogException(Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(Common.NavigationError, ex.Message, Common.OK);
            }
        }

        #region for navigation shortcuts
        /// <summary>
        /// Each navigation helper below puts the current preparation service under
        /// PreparationServiceKey so the target page's InitializeAsync can pick it up.
        /// </summary>
        protected virtual async Task NavigateToPreparationStock(IStockConsultationService stockConsultationService)
        {
            NavigationParameters lNavigationParameters = new NavigationParameters();
            lNavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationStockPage, lNavigationParameters);
        }

        protected virtual async Task NavigateToPreparationPalletization()
        {
            NavigationParameters lNavigationParameters = new NavigationParameters();
            lNavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationPalletizationPage, lNavigationParameters);
        }

        protected virtual async Task NavigateToPickingDetail()
        {
            NavigationParameters lNavigationParameters = new NavigationParameters();
            lNavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationPickingPage, lNavigationParameters);
        }

        protected virtual async Task NavigateToPreparationDetailToCancelPallet()
        {
            NavigationParameters lNavigationParameters = new NavigationParameters();
            lNavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationDetailPage, lNavigationParameters);
        }

        /// <summary>
        /// Goes back without parameters, so the previous page gets no service from here.
        /// </summary>
        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateToInProgressListPage()
        {
            NavigationParameters lNavigationParameters = new NavigationParameters();
            lNavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationInProgressListPage, lNavigationParameters);
        }

        protected virtual async Task NavigateToPalletizationPage()
        {
            NavigationParameters lNavigationParameters = new NavigationParameters();
            lNavigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationPalletizationPage, lNavigationParameters);
        }
        #endregion

        protected virtual void SetPropertiesFromStockConsultationTransaction()
        {

        }

        #region -- Private helpers --
        protected virtual bool IsScanDestinationValid()
        {
            return this.ScanDestination.Validate();
        }

        protected virtual bool IsScanValid()
        {
            return this.Scan.Validate();
        }

        /// <summary>
        /// No-op in this class; subclasses may override it.
        /// </summary>
        protected virtual void CancelPallet()
        {
            //Do not delete this method
        }
        #endregion

        #region for TryTo... methods 
        /// <summary>
        /// The background task is empty. The two navigations sit in separate try blocks, so a
        /// failure navigating to the palletization page is shown and the in-progress list
        /// navigation is still attempted.
        /// </summary>
        protected virtual async Task TryToLoadAndNavigateToPreparationPalletSelection()
        {
            try
            {
                await Task.Run(() =>
                {
                });

                await NavigateToPalletizationPage();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }

            try
            {
                await NavigateToInProgressListPage();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// The destination is validated again here even when the caller already checked it. The
        /// cancellation uses the service's PalletToCancel and DestinationLocation together with the
        /// current option's Norme128 value. A failure in cancelling, unlocking or navigating is
        /// shown with an empty title, and the page stays open.
        /// </summary>
        protected virtual async Task TryToCancelPalletizationAndNavigateBack()
        {
            try
            {
                if (IsScanDestinationValid())
                {
                    await Task.Run(() =>
                    {
                        _PalletService.Cancellation(_PreparationService.PalletToCancel, _PreparationService.DestinationLocation, NavigationManager.CurrentOption.GetNorme128());
                    });

                    await UnlockAndNavigateBack();
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// The unlock runs before navigation; if it throws, NavigateBack is skipped and the
        /// exception reaches the caller's catch.
        /// </summary>
        protected virtual async Task UnlockAndNavigateBack()
        {
            await Task.Run(() =>
            {
                _PreparationService.UnlockPreparationSheetList(_PreparationService.PreparationSheetList);
            });

            await NavigateBack();
        }

        /// <summary>
        /// Returns true only when the scan is non-empty and ControlScanPalletToCancel completes
        /// without throwing. A service exception is shown here and turned into false, so callers
        /// see a plain failure rather than the exception.
        /// </summary>
        protected virtual async Task<bool> TryToValidatePalletScan()
        {
            try
            {
                if (IsScanValid())
                {
                    await Task.Run(() =>
                    {
                        _PreparationService.ControlScanPalletToCancel(this.Scan.Value);
                    });

                    return true;
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }

            return false;
        }

        /// <summary>
        /// With a valid destination and IsValidatableByScan false, nothing further happens and the
        /// user must press OK. With an invalid destination, the value is cleared and focus returns
        /// to the entry that fired the event.
        /// </summary>
        protected virtual async Task TryToValidateDestinationScanFromUnfocus(object obj)
        {
            try
            {
                if (await TryToValidateDestination())
                {
                   if(_PreparationService.PreparationTransaction.IsValidatableByScan)
                        await TryToCancelPalletizationAndNavigateBack();
                }
                else
                {
                    ScanDestination.Value = string.Empty;
                    SetFocusEntry((Entry)obj);
                    return;
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// Same flow as the completion handler, except that it always cancels on success and does
        /// not refocus after clearing an invalid destination.
        /// </summary>
        protected virtual async Task TryToValidateDestinationScanFromButton()
        {
            try
            {

                if (await TryToValidateDestination())
                {
                    await TryToCancelPalletizationAndNavigateBack();
                }
                else
                {
                    ScanDestination.Value = string.Empty;
                    return;
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// ControlDestination must finish before ShowPreparationServiceMessage, because the message
        /// is read from the service state that the control sets. Returns false for an empty value
        /// or when either step throws; any exception is shown to the user.
        /// </summary>
        protected virtual async Task<bool> TryToValidateDestination()
        {
            try
            {
                if (IsScanDestinationValid())
                {
                    await ControlDestination();

                    await ShowPreparationServiceMessage();

                    return true;
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }

            return false;
        }

        protected virtual async Task TryToUnlockAndNavigateBack()
        {
            try
            {
                await UnlockAndNavigateBack();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.OK);
            }
        }
        #endregion

        #region for Tasks
        protected virtual async Task ControlDestination()
        {
            await Task.Run(() =>
            {
                // Passes false and null as the last two arguments; only the scanned value varies.
                _PreparationService.ControlDestination(this.ScanDestination.Value, false, null);
            });
        }

        /// <summary>
        /// Shows a dialog only when the service left a non-empty FirstControlMessage; otherwise
        /// this completes silently.
        /// </summary>
        protected virtual async Task ShowPreparationServiceMessage()
        {
            if (!string.IsNullOrEmpty(_PreparationService.FirstControlMessage))
            {
                await PageDialogService.DisplayAlertAsync(Common.Information, _PreparationService.FirstControlMessage, Common.OK);
            }
        }

        /// <summary>
        /// An empty scan does nothing, with no clearing and no focus change. A rejected scan is
        /// cleared and refocused. An accepted scan moves focus to the destination entry.
        /// </summary>
        protected virtual async Task TryToValidateScanFromUnfocus(object obj)
        {
            try
            {
                if (IsScanValid())
                {
                    var scanVerified = await TryToControlScan();
                    if (!scanVerified)
                    {
                        Scan.Value = string.Empty;
                        SetFocusEntry((Entry)obj);
                        return;
                    }
                    SetFocusEntry(DestinationEntryReference);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.Error, ex.Message, Common.OK);
            }
        }

        /// <summary>
        /// Publishes the pallet check result through IsPalletDetailsVisible. A multi-preparation
        /// pallet shows no sheet and leaves the destination untouched. A single one exposes the
        /// service's sheet and prefills the destination with its location code, which is null if
        /// the sheet has no location. Any exception, such as a null sheet when its location is
        /// read, resets the three display properties and returns false without a message.
        /// </summary>
        protected virtual async Task<bool> TryToControlScan() 
        {
            try
            {
                IsPalletDetailsVisible = await TryToValidatePalletScan();

                if (IsPalletDetailsVisible)
                {
                    if (_PreparationService.IsSsccMultiPreparation)
                    {
                        PreparationSheet = null;
                        PreparationSheetText = "Multi-BP";
                    }
                    else
                    {
                        PreparationSheet = _PreparationService.PreparationSheet;
                        // The prefill lets the user confirm the expected location, or overwrite it
                        // by scanning another one.
                        ScanDestination.Value = PreparationSheet.EmplacementPreparation?.Code;
                        PreparationSheetText = string.Empty;
                    }
                }
           
                return IsPalletDetailsVisible;
            }
            catch (Exception)
            {
                IsPalletDetailsVisible = false;
                PreparationSheet = null;
                PreparationSheetText = string.Empty;
                return false;
            }
        }

        #endregion
    }
}
