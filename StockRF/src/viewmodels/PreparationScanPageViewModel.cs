/*
 * Drives a scan page where the user enters a preparation sheet number and is then routed to the
 * matching preparation page. A validation passes through several stages: the non-empty rule,
 * loading the transaction through the preparation service, showing the sheet comment once and
 * waiting for a second validation, locking the sheet, and then navigating to the Free or Push page
 * according to the current input mode. One preparation service instance is carried through
 * navigation parameters, so the sheet, locations and current pallet state travel between pages.
 * DoInitialize restores that state both on first navigation and when the user comes back to this
 * page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.utils;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using StockRF;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// View model behind the preparation scan page; every service call that can block is wrapped in
    /// Task.Run and every error is reported with a dialog instead of being rethrown.
    /// </summary>
    public class PreparationScanPageViewModel : ViewModelBase
    {
        #region Champs
        /// <summary>
        /// Created by the factory in the constructor, replaced by any instance received in
        /// navigation parameters, and handed on to every page this view model navigates to.
        /// </summary>
        protected IPreparationService _PreparationService;

        /// <summary>
        /// Holds the typed or scanned sheet number; after a validation fails it is cleared, and
        /// after a successful navigation it is reset.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        protected bool _IsPrepaScanValid;

        protected string _PreparationComment;
        /// <summary>
        /// Two-step gate for the sheet comment: the first valid scan with a non-empty comment only
        /// sets this to true, and the next validation goes on to lock and navigate.
        /// </summary>
        protected bool _IsCommentVisible;

        /// <summary>
        /// When true, GetNavigationPage prefixes the preparation page URIs with
        /// NavigationUris.GoBack1Page.
        /// </summary>
        protected bool _IsNavigationFromPreparationList;
        #endregion

        #region Accès aux champs
        public virtual ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        public virtual string PreparationComment
        {
            get => _PreparationComment;
            set => SetProperty(ref _PreparationComment, value);
        }

        public virtual bool IsCommentVisible
        {
            get => _IsCommentVisible;
            set => SetProperty(ref _IsCommentVisible, value);
        }

        public virtual bool IsNavigationFromPreparationList
        {
            get => _IsNavigationFromPreparationList;
            set => SetProperty(ref _IsNavigationFromPreparationList, value);
        }
        #endregion

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand CancelCommand { get; private set; }
        public virtual ICommand LocationCommand { get; private set; }

        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        public PreparationScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // Initialisation des champs
            Scan = new ValidatableObject<string>(true);
            // This is the only rule, so a null or empty scan makes Validate fail, and
            // TryToValidateScanCompleted then does nothing at all, not even a reset.
            IValidationRule<string> isPrepaScanValid = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(isPrepaScanValid);

            // Creation des commandes
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            // Receives the page Entry as parameter so focus can be given back to it after a
            // rejected scan; ValidateCommand goes through TryToValidateScan, which passes null and
            // so never refocuses.
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            // The three button commands re-evaluate whether they can execute whenever CanNavigate
            // changes.
            ValidateCommand = new DelegateCommand(DoValidateCommand)
                .ObservesCanExecute(() => CanNavigate);
            LocationCommand = new DelegateCommand(DoLocationCommand)
                .ObservesCanExecute(() => CanNavigate);
            CancelCommand = new DelegateCommand(DoCancelCommand)
                .ObservesCanExecute(() => CanNavigate);

            _PreparationService = PreparationServiceFactory.New();
            IsCommentVisible = false;
            PreparationComment = string.Empty;
            IsNavigationFromPreparationList = false;
        }

        /// <summary>
        /// The parameter must be an Entry; any other object makes the cast throw.
        /// </summary>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            ((Entry)obj).Focus();
        }

        protected virtual async void DoScanEntryCompletedCommand(object obj)
            => await ExecuteTaskWithObjectParameters(TryToValidateScanCompleted, obj);

        protected virtual async void DoValidateCommand()
            => await ExecuteTask(TryToValidateScan);

        protected virtual async void DoCancelCommand()
            => await ExecuteTask(async () =>
            {
                await NavigateBack();
            });

        protected virtual async void DoLocationCommand()
            => await ExecuteTask(async () =>
            {
                await LoadLocationsAndNavigateToPreparationLocationList();
            });

        /// <summary>
        /// First navigation to the page: errors from DoInitialize are logged and shown under the
        /// NavigationError title rather than propagated.
        /// </summary>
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

        /// <summary>
        /// Only back navigation re-runs DoInitialize, so values set by the page being left
        /// (service, locations, selected location or sheet) are picked up; forward navigation is
        /// left to InitializeAsync.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.GetNavigationMode().Equals(Prism.Navigation.NavigationMode.Back))
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// Runs on the thread pool. The order matters: the incoming service replaces the current
        /// one first, so every assignment after it targets the shared instance.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
            => await Task.Run(() =>
            {
                if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                    _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);

                // Clears the current pallet, location and overpacking on each initialization, so
                // no scan state from an earlier preparation remains.
                ResetCurrentLocationAndPalletsList();

                if (parameters.ContainsKey(PreparationService.PreparationLocationsListKey))
                    _PreparationService.PreparationLocationsList = parameters.GetValue<List<Location>>(PreparationService.PreparationLocationsListKey);

                // The first location in the list becomes the default, and an explicitly selected
                // location passed in the parameters overrides it just below; with list [A, B] and
                // B selected, B is kept.
                SetPreparationLocation();

                if (parameters.ContainsKey(PreparationService.PreparationNavigationFromList))
                    IsNavigationFromPreparationList = parameters.GetValue<bool>(PreparationService.PreparationNavigationFromList);

                if (parameters.ContainsKey(PreparationService.PreparationSelectedLocationKey))
                    _PreparationService.PreparationLocation = parameters.GetValue<Location>(PreparationService.PreparationSelectedLocationKey);

                // A sheet chosen on another page pre-fills the scan and shows its comment
                // immediately, so one Validate goes straight to locking because IsCommentVisible
                // is already true.
                if (parameters.ContainsKey(PreparationService.PreparationSelectedKey))
                {
                    _PreparationService.PreparationSheet = parameters.GetValue<PreparationSheet>(PreparationService.PreparationSelectedKey);
                    Scan.Value = _PreparationService.PreparationSheet.NumeroBonPreparation;
                    SetPreparationComment();
                    IsCommentVisible = true;
                }
            });

        /// <summary>
        /// The location list page receives only the service; the location it selects comes back
        /// through the parameters read by DoInitialize.
        /// </summary>
        protected virtual async Task NavigateToPreparationLocationList()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationLocationListPage, navigationParameters);
        }

        /// <summary>
        /// Push and Free pages receive the shared service plus the scanned value as origin.
        /// </summary>
        protected virtual async Task NavigateToPreparationPush()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationScanOriginKey, Scan.Value);
            await NavigationService.NavigateAsync(GetNavigationPage(NavigationUris.PreparationPushPage),
                navigationParameters);
        }

        protected virtual async Task NavigateToPreparationFree()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationScanOriginKey, Scan.Value);
            await NavigationService.NavigateAsync(GetNavigationPage(NavigationUris.PreparationFreePage),
                navigationParameters);
        }
        
        /// <summary>
        /// Example: when IsNavigationFromPreparationList is true, the result is
        /// NavigationUris.GoBack1Page followed by the page URI; otherwise the empty prefix leaves
        /// the URI unchanged.
        /// </summary>
        protected virtual string GetNavigationPage(string navigationPage)
        {
            string navigationFromList = string.Empty;

            if (IsNavigationFromPreparationList)
            {
                navigationFromList = NavigationUris.GoBack1Page;
            }

            return $"{navigationFromList}{navigationPage}";
        }

        protected virtual async Task NavigateBack()
            => await NavigationService.GoBackAsync();

        /// <summary>
        /// Failures while loading lines or navigating are shown under the IncorrectScan title and
        /// end here.
        /// </summary>
        protected virtual async Task LoadLocationsAndNavigateToPreparationLocationList()
        {
            try
            {
                await LoadLocationLines();
                await NavigateToPreparationLocationList();
            }
            catch(Exception e)
            {
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// The transaction message alert is awaited before routing, so the user dismisses it first.
        /// The page is cleared afterwards even when RouteToPreparation only showed the invalid mode
        /// alert.
        /// </summary>
        protected virtual async Task NavigateToPreparation()
        {
            await ShowTransactionMessage();

            await RouteToPreparation();

            Scan.Value = string.Empty;
            PreparationComment = string.Empty;
            IsCommentVisible = false;
        }

        /// <summary>
        /// The service methods are synchronous; running them through Task.Run keeps the UI thread
        /// free, and their exceptions come back through the await to the callers' catch blocks.
        /// </summary>
        protected virtual async Task LoadLocationLines()
            => await Task.Run(() =>
            {
                _PreparationService.LoadLocationLines();
            });

        protected virtual async Task ValidateScan()
            => await Task.Run(() =>
            {
                _PreparationService.LoadTransaction(Scan.Value);
            });

        /// <summary>
        /// Builds the comment from the sheet header and an optional footer, both with rich text
        /// formatting removed. Example: header "A" and footer "B" give "A", a newline, the dashed
        /// separator, a blank line, then "B". The caller treats an empty result as "no comment to
        /// show".
        /// </summary>
        protected virtual void SetPreparationComment()
        {
            PreparationComment = RichTextStripper.StripRichTextFormat(_PreparationService.PreparationSheet.Commentaire);
            if (!string.IsNullOrEmpty(_PreparationService.PreparationSheet.CommentairePied))
            {
                PreparationComment += Environment.NewLine;
                PreparationComment += "---------------------" + Environment.NewLine + Environment.NewLine;
                PreparationComment += RichTextStripper.StripRichTextFormat(_PreparationService.PreparationSheet.CommentairePied);
            }
        }

        protected virtual bool IsScanEntryValid()
            => Scan.Validate();

        /// <summary>
        /// Chooses the target page from NavigationManager.CurrentOption.ModeSaisie; any mode other
        /// than Free or Push only shows the InvalidInputMode alert and stays on this page.
        /// </summary>
        protected virtual async Task RouteToPreparation()
        {
            switch (NavigationManager.CurrentOption.ModeSaisie)
            {
                case OptionRF.ModesSaisie.Free:
                    await NavigateToPreparationFree();
                    break;
                case OptionRF.ModesSaisie.Push:
                    await NavigateToPreparationPush();
                    break;
                default:
                    await PageDialogService.DisplayAlertAsync(string.Empty,
                        message.ResourceManager.GetString("InvalidInputMode", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    break;
            }
        }

        protected virtual async Task TryToValidateScan()
            => await TryToValidateScanCompleted(null);

        /// <summary>
        /// Flow on a non-empty scan: load the transaction, then compute the comment. If the comment
        /// is empty or already visible, lock the sheet and navigate. Otherwise only show the
        /// comment and keep the scan for a second validation. A failed load or lock clears the page
        /// and, when an Entry was passed, refocuses it.
        /// </summary>
        protected virtual async Task TryToValidateScanCompleted(object obj)
        {
            try
            {
                bool isScanValid = false;

                if (IsScanEntryValid())
                {
                    isScanValid = await IsScanValid();

                    if (isScanValid)
                    {
                        SetPreparationComment();

                        // IsCommentVisible is true here either after a first pass that displayed
                        // the comment or after DoInitialize received a selected sheet.
                        if (string.IsNullOrEmpty(PreparationComment)
                            || IsCommentVisible)
                        {
                            isScanValid = await TryToLockPreparation();

                            if (isScanValid)
                            {
                                await NavigateToPreparation();
                            }
                        }
                        else
                        {
                            // isScanValid stays true on this branch, so the reset below is skipped
                            // and the scanned value remains for the confirming validation.
                            IsCommentVisible = true;
                        }
                    }

                    if (!isScanValid)
                    {
                        Scan.Value = string.Empty;
                        PreparationComment = string.Empty;
                        IsCommentVisible = false;

                        if (obj != null)
                            SetFocusEntry((Entry)obj);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure is shown under the Error title, any application lock on the
                // current sheet is released through ManageAppUnlock, and the scan and comment are
                // cleared.
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                _PreparationService.ManageAppUnlock(_PreparationService.PreparationSheet);
                Scan.Value = string.Empty;
                PreparationComment = string.Empty;
            }
        }

        /// <summary>
        /// Returns false only when locking throws, after the error has been shown; when there is no
        /// sheet or Params.IsMultiPreparateur is set, nothing is locked and true is returned.
        /// </summary>
        protected virtual async Task<bool> TryToLockPreparation()
        {
            try
            {
                if(_PreparationService.PreparationSheet != null
                    && !Params.IsMultiPreparateur)
                {
                    await Task.Run(() =>
                    {
                        _PreparationService.LockPreparationSheet(_PreparationService.PreparationSheet);
                    });
                }
                return true;
            }
            catch (Exception e)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return false;
            }
        }

        /// <summary>
        /// Any exception from LoadTransaction counts as an inaccessible preparation: its message is
        /// stored in ErrorMessage and shown under the IncorrectScan title, and false is returned.
        /// </summary>
        protected virtual async Task<bool> IsScanValid()
        {
            bool isPreparationAccessible = false;

            try
            {
                await ValidateScan();
                isPreparationAccessible = true;
            }
            catch (Exception e)
            {
                isPreparationAccessible = false;
                ErrorMessage = e.Message;
            }

            if (!isPreparationAccessible)
            {
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), ErrorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            return isPreparationAccessible;
        }

        /// <summary>
        /// Guarded by the null check because DoInitialize can receive no service and keep the one
        /// from the factory.
        /// </summary>
        protected virtual void ResetCurrentLocationAndPalletsList()
        {
            if (_PreparationService != null)
            {
                _PreparationService.ClearCurrentPallet();
                _PreparationService.ClearCurrentLocation();
                _PreparationService.ClearCurrentOverPacking();
            }
        }

        /// <summary>
        /// When the list is empty, PreparationLocation keeps its previous value.
        /// </summary>
        protected virtual void SetPreparationLocation()
        {
            if (!_PreparationService.PreparationLocationsList.Count.Equals(0))
            {
                _PreparationService.PreparationLocation = _PreparationService.PreparationLocationsList[0];
            }
        }

        /// <summary>
        /// The alert is shown only when the service returns a non-empty message, so most scans go
        /// straight to routing.
        /// </summary>
        protected virtual async Task ShowTransactionMessage()
        {
            var message = GetTransactionMessage();
            if (!string.IsNullOrEmpty(message))
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        /// <summary>
        /// The message text comes entirely from the shared service, so it reflects the transaction
        /// loaded by the last successful scan.
        /// </summary>
        protected virtual string GetTransactionMessage()
            => _PreparationService.GetTransactionMessage();
    }
}
