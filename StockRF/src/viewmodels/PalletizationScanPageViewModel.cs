/*
 * View model for the scan page that opens a palletization: the user scans an overpacking code,
 * starts a new pallet or picks an in-progress one, and the page hands control to the palletization
 * page. A scan is checked, its overpacking is loaded through the palletization service, the user
 * may be asked to unvalidate it, and then either packaging selection or the palletization page is
 * opened. The same service instance is passed in the navigation parameters to every page opened,
 * and taken back when this page is returned to, so overpacking, packaging and document state
 * travel on that one object. On back navigation DoInitialize runs again, applies any selected
 * overpacking, packaging or double-scan code, and can carry on to the palletization page without a
 * key press.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using System.Diagnostics;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.translations;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class PalletizationScanPageViewModel : ViewModelBase
    {
        #region service

        /// <summary>
        /// Created by the factory in the constructor, but replaced in DoInitialize whenever the
        /// parameters carry a service under PalletizationServiceKey, so every later call works on
        /// the instance handed back by the other pages.
        /// </summary>
        protected IPalletizationService _PalletizationService;
        /// <summary>
        /// Used to decide whether a code needs a second scan and to set the palletization service's
        /// IsDoubleScanManaged flag before navigating.
        /// </summary>
        protected IDoubleScanService _DoubleScanService;

        #endregion

        #region Attributs

        /// <summary>
        /// Holds the scanned overpacking code, with one rule requiring it to be neither null nor
        /// empty; every service lookup reads its Value.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second code of a double scan; filled from the parameters when DoubleScanCode is present,
        /// sent to the double scan page, and kept unchanged when absent.
        /// </summary>
        protected string _Scan2;
        protected bool _IsPalletizationMode;

        /// <summary>
        /// True when the last DoInitialize received a selected overpacking; TryToValidate(object)
        /// then skips validation, because DoInitialize has already moved on to the palletization
        /// page.
        /// </summary>
        protected bool _IsOverPackingFromSelection;
        /// <summary>
        /// True when the last DoInitialize received a selected packaging; together with a non-empty
        /// scan it makes DoInitialize go straight to the palletization page.
        /// </summary>
        protected bool _IsPackagingFromSelection;
        protected IDocumentX3 _Document;
        protected bool _IsDocumentVisible;
        protected Packaging _Packaging;
        protected bool _IsPackagingVisible;

        #endregion

        #region Accesseurs

        /// <summary>
        /// Only assigning a whole new object reaches SetExitStatus; writes to Scan.Value elsewhere
        /// in this class go through the ValidatableObject and do not call it.
        /// </summary>
        public ValidatableObject<string> Scan
        {
            get => _Scan;
            set
            {
                SetProperty(ref _Scan, value);
                SetExitStatus(_Scan.Value);
            }
        }

        /// <summary>
        /// Refreshed from the service's IsOverpackingMode at the end of each DoInitialize.
        /// </summary>
        public bool IsPalletizationMode
        {
            get => _IsPalletizationMode;
            set => SetProperty(ref _IsPalletizationMode, value);
        }

        public IDocumentX3 Document
        {
            get => _Document;
            set => SetProperty(ref _Document, value);
        }

        public bool IsDocumentVisible
        {
            get => _IsDocumentVisible;
            set => SetProperty(ref _IsDocumentVisible, value);
        }

        public Packaging Packaging
        {
            get => _Packaging;
            set => SetProperty(ref _Packaging, value);
        }

        public bool IsPackagingVisible
        {
            get => _IsPackagingVisible;
            set => SetProperty(ref _IsPackagingVisible, value);
        }

        #endregion

        #region Commands

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand NewCommand { get; private set; }
        public virtual ICommand SelectCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand EntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        #endregion

        #region constructor

        /// <summary>
        /// Services come from their factories until a navigation parameter replaces the
        /// palletization service; OK, New and Select are enabled only while CanNavigate is true.
        /// </summary>
        public PalletizationScanPageViewModel(INavigationService navigationService, Prism.Services.IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _PalletizationService = PalletizationServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();
            _IsOverPackingFromSelection = false;
            _IsPackagingFromSelection = false;
            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> scanRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(scanRule);
            _Scan2 = string.Empty;

            EntryFocusedCommand = new Prism.Commands.DelegateCommand<object>(DoEntryFocusedCommand);
            ScanEntryCompletedCommand = new Prism.Commands.DelegateCommand<object>(DoScanEntryCompletedCommand);
            OkCommand = new Prism.Commands.DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            NewCommand = new Prism.Commands.DelegateCommand(DoNewCommand).ObservesCanExecute(() => CanNavigate);
            SelectCommand = new Prism.Commands.DelegateCommand(DoSelectCommand).ObservesCanExecute(() => CanNavigate);
            // End needs both CanNavigate and IsExitPossible, and its enabled state is re-evaluated
            // whenever either property raises a change.
            EndCommand = new Prism.Commands.DelegateCommand(DoEndCommand, IsExitAuthorized).ObservesProperty(() => CanNavigate).ObservesProperty(() => IsExitPossible);
        }

        protected virtual bool IsExitAuthorized()
        {
            return CanNavigate && IsExitPossible;
        }

        protected virtual void DoEntryFocusedCommand(object obj)
        {
            // The command parameter must be an Entry; any other object throws an
            // InvalidCastException from the cast.
            SetFocusEntry((Entry)obj);
        }

        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            // The Entry that completed is passed along so that focus can be put back on it when
            // the scan is refused or fails.
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }
        public virtual async void DoOkCommand()
        {
            // Uses the parameterless path, which validates through ControlScan but neither checks
            // the selection flag nor clears the scan or refocuses on refusal.
            await ExecuteTask(TryToValidateScan);
        }

        public virtual async void DoNewCommand()
        {
            await ExecuteTask(TryToStartNewPalletizationAndAndNavigateToPalletization);
        }

        public virtual async void DoSelectCommand()
        {
            await ExecuteTask(TryToSelectPalletization);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToClosePalletizationScan);
        }

        #endregion

        #region ViewModelBase

        /// <summary>
        /// First arrival on the page runs the same initialization as a return; any exception is
        /// logged and shown as a navigation error.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(translations.Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.NavigationError, ex.Message, translations.Common.OK);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Only back navigation re-runs DoInitialize, so values passed back by the
                // selection and double scan pages are applied; other navigation modes do nothing
                // here.
                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {
                LogException(translations.Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.NavigationError, ex.Message, translations.Common.OK);
            }
        }

        #endregion

        #region methodes

        /// <summary>
        /// Order inside the task matters: the service is replaced first, so the selected
        /// overpacking and packaging that follow are stored on the received instance and not on the
        /// factory one.
        /// </summary>
        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (parameters.ContainsKey(PalletizationService.PalletizationServiceKey))
                    {
                        _PalletizationService = parameters.GetValue<IPalletizationService>(PalletizationService.PalletizationServiceKey);
                        SetPropertiesFromStockPalletizationTransaction();
                    }

                    if (parameters.ContainsKey(PalletizationService.PalletizationSelectedOverpackingKey))
                    {
                        _PalletizationService.OverPacking = parameters.GetValue<OverPacking>(PalletizationService.PalletizationSelectedOverpackingKey);
                        // Putting the selected code into Scan lets the later loads and checks,
                        // which all read Scan.Value, work on that overpacking.
                        Scan.Value = _PalletizationService.OverPacking.Code;
                        _IsOverPackingFromSelection = true;
                    }
                    else
                    {
                        _IsOverPackingFromSelection = false;
                    }

                    if (parameters.ContainsKey(PalletizationService.PalletizationSelectedPackagingKey))
                    {
                        _PalletizationService.CurrentPackaging = parameters.GetValue<Packaging>(PalletizationService.PalletizationSelectedPackagingKey);
                        // Copies the service's packaging into the bound Packaging property and
                        // updates its visibility.
                        SetPropertiesFromSelectPackagingTransaction();
                        _IsPackagingFromSelection = true;
                    }
                    else
                    {
                        _IsPackagingFromSelection = false;
                    }

                    if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                    {
                        _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                    }

                    IsPalletizationMode = _PalletizationService.IsOverpackingMode();
                });

                // For example, returning from packaging selection after a scan of a code leaves
                // Scan non-empty with _IsPackagingFromSelection true, so the transaction is loaded
                // and the palletization page opens; with an empty scan the page just waits for
                // input.
                if (!string.IsNullOrEmpty(Scan.Value))
                {
                    if (_IsOverPackingFromSelection || _IsPackagingFromSelection)
                    {
                        await LoadTransactionAndNavigateToPalletization();
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(translations.Common.NavigationError, ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.NavigationError, ex.Message, translations.Common.OK);
            }
        }

        /// <summary>
        /// The palletization page receives the very same service instance, with the overpacking,
        /// packaging and double-scan flag set here.
        /// </summary>
        protected virtual async Task NavigateToPalletization()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PalletizationService.PalletizationServiceKey, _PalletizationService);
            await NavigationService.NavigateAsync(NavigationUris.PalletizationPage, parameters);
        }

        /// <summary>
        /// The select page receives the service after LoadInProgressOverpackings has filled its
        /// list.
        /// </summary>
        protected virtual async Task NavigateToPalletizationSelect()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PalletizationService.PalletizationServiceKey, _PalletizationService);
            await NavigationService.NavigateAsync(NavigationUris.PalletizationSelectPage, parameters);
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateToPackagingSelection()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PalletizationService.PalletizationServiceKey, _PalletizationService);
            await NavigationService.NavigateAsync(NavigationUris.PalletizationSelectPackingPage, parameters);
        }

        /// <summary>
        /// The double scan page gets _Scan2 under DoubleScanCode, the same key DoInitialize reads
        /// when this page is returned to.
        /// </summary>
        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(DoubleScanService.DoubleScanCode, _Scan2);
            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, parameters);
        }

        protected virtual void SetPropertiesFromStockPalletizationTransaction()
        {
            Document = _PalletizationService.Document;
            // Visibility follows whether the service had a document.
            IsDocumentVisible = SetDocumentVisibility();
        }

        protected virtual void SetPropertiesFromSelectPackagingTransaction()
        {
            Packaging = _PalletizationService.CurrentPackaging;
            IsPackagingVisible = SetPackagingVisibility();
        }

        protected virtual bool SetDocumentVisibility()
        {
            // Sets IsDocumentVisible itself and returns the same value, so the caller's assignment
            // repeats it.
            return IsDocumentVisible = Document != null;
        }

        protected virtual bool SetPackagingVisibility()
        {
            // Same pattern as SetDocumentVisibility: true only when a packaging is present.
            return IsPackagingVisible = Packaging != null;
        }

        /// <summary>
        /// Entry-completed path: nothing happens when the scan fails its rule or the overpacking
        /// came from a selection; when validation returns false the scan is cleared and focus
        /// returns to the Entry.
        /// </summary>
        protected virtual async Task TryToValidate(object obj)
        {
            try
            {
                if (IsScanValid() && !IsOverpackingFromExistingSelection())
                {
                    if (!await TryToValidate())
                    {
                        Scan.Value = string.Empty;
                        SetFocusEntry((Entry)obj);
                    }
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.Error, ex.Message, translations.Common.OK);
            }
        }

        /// <summary>
        /// Returns true once ControlScan passes, whichever page is opened next, and false when it
        /// refuses or any step throws, after showing the message.
        /// </summary>
        protected virtual async Task<bool> TryToValidate()
        {
            try
            {
                if (await ControlScan())
                {
                    await SetInProgressOverpacking();
                    // Packaging is chosen only when the service manages packaging and the scanned
                    // code is not an in-progress pallet; the second check is skipped when the
                    // first is false. Otherwise the existing transaction is opened directly.
                    if (await IsPackagingManaged() && !await IsPalletInProgressOverpackings())
                    {
                        await SelectPackaging();
                    }
                    else
                    {
                        await LoadTransactionAndNavigateToPalletization();
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, translations.Common.OK);
                return false;
            }
        }

        /// <summary>
        /// The double-scan flag is set on the service after the transaction is loaded and its
        /// message shown, and before the service is handed to the palletization page.
        /// </summary>
        protected virtual async Task LoadTransactionAndNavigateToPalletization()
        {
            await LoadPalletizationTransaction();
            await ShowTransactionMessage();
            await SetPalletizationIsDoubleScan();
            await NavigateToPalletization();
        }


        /// <summary>
        /// New pallet: a code is generated and placed in Scan; with managed packaging the user
        /// picks one first, otherwise the generated code goes through the same validation as a
        /// scanned one, whose result is ignored here.
        /// </summary>
        protected virtual async Task TryToStartNewPalletizationAndAndNavigateToPalletization()
        {
            try
            {
                await StartNewPallet();

                if (await IsPackagingManaged())
                {
                    await SelectPackaging();
                }
                else
                {
                    await TryToValidate();
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, translations.Common.OK);
            }
        }

        protected virtual async Task TryToSelectPalletization()
        {
            try
            {
                // Fills the service's in-progress list before navigating, so the list travels on
                // the instance passed to the select page.
                await LoadInProgressOverpackings();

                await NavigateToPalletizationSelect();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync("", ex.Message, translations.Common.OK);
            }
        }

        /// <summary>
        /// Example: a valid code whose overpacking is already validated in overpacking mode returns
        /// the user's answer to the unvalidation prompt; a valid code in any other case returns
        /// true; an empty code returns false without loading.
        /// </summary>
        protected virtual async Task<bool> ControlScan()
        {
            bool controlScan = false;

            if (IsScanValid())
            {
                await LoadOverPacking();
                controlScan = true;

                // The validated check is only queried in overpacking mode, because the condition
                // stops at the first false part.
                if (_PalletizationService.IsOverpackingMode() && await IsOverPackingValidated())
                {
                    controlScan = await CheckForUnvalidation();
                }
            }

            return controlScan;
        }

        protected virtual async Task<bool> IsOverPackingValidated()
        {
            bool isOverPackingValidated = false;
            // The service call runs on a background task and its result is carried out through the
            // captured local.
            await Task.Run(() =>
            {
                isOverPackingValidated = _PalletizationService.IsOverPackingValidated();
            });
            return isOverPackingValidated;
        }

        protected virtual async Task<bool> CheckForUnvalidation()
        {
            // Both resource strings are looked up in the language held in Config.SelectedLanguage
            // and joined on two lines.
            string message = translations.message.ResourceManager.GetString("PalletAlreadyValidated", Config.SelectedLanguage) + Environment.NewLine
                + translations.message.ResourceManager.GetString("DoYouWantToUnvalidatePallet", Config.SelectedLanguage);
            bool isOk = await PageDialogService.DisplayAlertAsync("", message, translations.Common.OK, translations.Common.Cancel);

            // Only confirmation unvalidates the overpacking; cancelling returns false, which makes
            // the entry path clear the scan and refocus.
            if (isOk)
            {
                _PalletizationService.UnvalidateOverPacking();
            }

            return isOk;
        }

        protected virtual async Task StartNewPallet()
        {
            await Task.Run(() =>
            {
                _PalletizationService.GenerateOverpacking();
            });
            // Scan is set after the background generation completes, so it holds the new
            // overpacking's code for the following steps.
            Scan.Value = _PalletizationService.OverPacking.Code;
        }

        protected virtual async Task LoadPalletizationTransaction()
        {
            await Task.Run(() =>
            {
                _PalletizationService.LoadPalletizationTransaction();
            });
        }

        protected virtual bool IsScanValid()
        {
            // Runs the registered rules, here the non-empty rule.
            return Scan.Validate();
        }

        protected virtual bool IsOverpackingFromExistingSelection()
        {
            return _IsOverPackingFromSelection;
        }

        protected virtual async Task LoadOverPacking()
        {
            await Task.Run(() =>
            {
                // Looks the overpacking up by the current scan value; SetInProgressOverpacking may
                // later replace what is loaded here.
                _PalletizationService.LoadOverPacking(Scan.Value);
            });
        }

        protected virtual async Task LoadInProgressOverpackings()
        {
            await Task.Run(() =>
            {
                _PalletizationService.LoadInProgressOverpackings();
            });
        }

        /// <summary>
        /// In overpacking mode the user may first validate pending overpackings; back navigation
        /// follows either way, but any exception shows a generic validation error and the page
        /// stays open.
        /// </summary>
        protected virtual async Task TryToClosePalletizationScan()
        {
            try
            {
                if (_PalletizationService.IsOverpackingMode())
                {
                    await AskToValidateInProgressOverPackings();
                }
                await NavigateBack();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                await PageDialogService.DisplayAlertAsync(translations.Common.Error, translations.message.ValidPalletisationError, translations.Common.OK);
            }
        }

        protected virtual async Task AskToValidateInProgressOverPackings()
        {
            // The prompt appears only when at least one in-progress overpacking exists; answering
            // No still lets the caller navigate back.
            if (await ExistePalettisationEnCours())
            {
                string message = translations.message.ThereIsUnvalidatedOverPackaging + Environment.NewLine + translations.message.DoYouWantToValidateThem;
                bool isOkValidateOverPackaging = await PageDialogService.DisplayAlertAsync(translations.message.UnvalidatedOverPackaging, message, translations.Common.Yes, translations.Common.No);
                if (isOkValidateOverPackaging)
                {
                    await ValidateInProgressOverPackings();
                }
            }
        }

        /// <summary>
        /// Reloads the service's in-progress list as a side effect before counting it, so the list
        /// is current both for the check and for any validation that follows.
        /// </summary>
        protected virtual async Task<bool> ExistePalettisationEnCours()
        {
            bool existePalettisationEnCours = false;
            await Task.Run(() =>
            {
                _PalletizationService.LoadInProgressOverpackings();
                existePalettisationEnCours = _PalletizationService.InProgressOverpackings.Count > 0;
            });
            return existePalettisationEnCours;
        }

        protected virtual async Task ValidateInProgressOverPackings()
        {
            await Task.Run(() =>
            {
                _PalletizationService.ValidateInProgressOverPackings();
            });
        }

        protected virtual async Task SelectPackaging()
        {
            // The packaging list is loaded onto the service before the selection page opens; the
            // page returns its choice through the navigation parameters read in DoInitialize.
            await LoadPackagingList();
            await NavigateToPackagingSelection();
        }

        protected virtual async Task LoadPackagingList()
        {
            await Task.Run(() =>
            {
                // Only packagings of the overpacking type are requested.
                _PalletizationService.LoadPackagingList(PackagingType.Overpacking);
            });
        }

        protected virtual async Task<bool> IsPackagingManaged()
        {
            bool isPackagingManaged = false;
            await Task.Run(() =>
            {
                isPackagingManaged = _PalletizationService.IsPackagingManaged();
            });
            return isPackagingManaged;
        }

        protected virtual async Task<bool> IsPalletInProgressOverpackings()
        {
            bool isScanAnExistingPallet = false;
            await Task.Run(() =>
            {
                // Checks the current scan value against the service's in-progress overpackings.
                isScanAnExistingPallet = _PalletizationService.IsScanExistsInProgressOverpackings(Scan.Value);
            });
            return isScanAnExistingPallet;
        }

        protected virtual async Task SetInProgressOverpacking()
        {
            await Task.Run(() =>
            {
                // When the code matches an in-progress overpacking, that entry replaces the
                // overpacking loaded by LoadOverPacking; the lookup is run twice with the same
                // code.
                if (_PalletizationService.GetOverpackingByCodeInProgressOverpackings(Scan.Value) != null)
                {
                    _PalletizationService.OverPacking = _PalletizationService.GetOverpackingByCodeInProgressOverpackings(Scan.Value);
                }
                // The current packaging then follows the overpacking's own packaging, whichever
                // object was kept.
                if (_PalletizationService.OverPacking != null)
                {
                    _PalletizationService.CurrentPackaging = _PalletizationService.OverPacking.Packaging;
                }
            });
        }

        /// <summary>
        /// Clears both the first and the second scanned code.
        /// </summary>
        protected virtual void ResetScan()
        {
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }

        protected virtual bool IsDoubleScanValid()
        {
            // The service compares the main scan with the second code received from the double
            // scan page.
            return _DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2);
        }

        protected virtual async Task OpenDoubleScan()
        {
            await NavigateToDoubleScan();
        }

        /// <summary>
        /// Outer guard for the entry path: an exception escaping validation is shown with the Error
        /// title and focus goes back to the Entry.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                await TryToValidate(obj);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.Error, ex.Message, translations.Common.OK);
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// Outer guard for the OK and New paths, which have no Entry to refocus.
        /// </summary>
        protected virtual async Task TryToValidateScan()
        {
            try
            {
                await TryToValidate();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.Error, ex.Message, translations.Common.OK);
            }
        }

        /// <summary>
        /// When the code needs a double scan the double scan page is opened and false is returned,
        /// meaning the scan is not complete yet; otherwise true with no navigation.
        /// </summary>
        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            bool isScanCompleted;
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

        protected virtual async Task SetPalletizationIsDoubleScan()
        {
            await Task.Run(() =>
            {
                // The flag is computed from the scanned code and stored on the service that the
                // palletization page receives.
                _PalletizationService.IsDoubleScanManaged = _DoubleScanService.IsDoubleScanManaged(Scan.Value);
            });
        }

        protected virtual string GetTransactionMessage()
        {
            return _PalletizationService.GetTransactionMessage();
        }

        /// <summary>
        /// A transaction message is shown with the Information title only when the service returns
        /// a non-empty text.
        /// </summary>
        protected virtual async Task ShowTransactionMessage()
        {
            string transactionMessage = GetTransactionMessage();

            if (!String.IsNullOrEmpty(transactionMessage))
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.Information, transactionMessage, translations.Common.OK);
            }
        }
        #endregion
    }
}
