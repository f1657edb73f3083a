/*
 * Drives the preparation screen, which shows one line of a preparation sheet at a time and acts on
 * it. The IPreparationService and its sheet arrive as navigation parameters in DoInitialize. The
 * same method runs again on back navigation and copies values returned by other pages into fields:
 * the stock selection result, a chosen overpacking, a selected stock line and a second scan code.
 * RouteOnInitialize then decides whether preparation goes on. A scan typed in the entry first goes
 * through the double scan service, which may send the user to the double scan page; the second
 * code comes back through DoInitialize into _Scan2. Once the pair is valid, stock lines are loaded
 * for it and the detail page opens. The other commands browse lines, open stock consultation, mark
 * a line as not found, print SSCC labels, or unlock the sheet and leave.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.navigation;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Page to preparate materials.
    /// </summary>
    public class PreparationPushPageViewModel : ViewModelBase
    {
        #region Fields       

        /// <summary>
        /// Preparation transaction
        /// </summary>
        protected IPreparationService _PreparationService;

        /// <summary>
        /// Pallets transaction
        /// </summary>
        protected IPalletService _PalletService;

        /// <summary>
        /// Built by its factory in the constructor. It decides whether a scanned code needs a
        /// second scan and whether the first and second codes form a valid pair.
        /// </summary>
        protected IDoubleScanService _DoubleScanService;

        /// <summary>
        /// First scanned code. It carries an auto-validated rule that the value is not empty, and
        /// it is sent as the scan origin to the detail page.
        /// </summary>
        protected ValidatableObject<string> _Scan;

        /// <summary>
        /// Second code, returned by the double scan page under DoubleScanService.DoubleScanCode. It
        /// is passed with Scan.Value to the pair check and to stock line loading, and ResetScan
        /// clears it to an empty string.
        /// </summary>
        protected string _Scan2;

        /// <summary>
        /// Copied from the service in SetPropertiesFromTransaction, then passed to the unlock call
        /// and to stock line loading.
        /// </summary>
        protected PreparationSheet _PreparationSheet;

        /// <summary>
        /// The line being displayed, always read from PreparationTransaction.PreparationSheetLines
        /// at _PreparationSheetLineIndex.
        /// </summary>
        protected PreparationSheetLine _PreparationSheetLine;

        /// <summary>
        /// Position of the displayed line in PreparationTransaction.PreparationSheetLines.
        /// SetPreparationSheetLine sets it back to 0 when asked for an index past the end.
        /// </summary>
        protected int _PreparationSheetLineIndex;

        /// <summary>
        /// Recomputed by SetNotFoundCommandAccess each time the displayed line changes.
        /// </summary>
        protected bool _IsNotFoundCommandEnabled;

        /// <summary>
        /// Recomputed by SetStockCommandAccess each time the displayed line changes.
        /// </summary>
        protected bool _IsStockCommandEnabled;

        /// <summary>
        /// Set from the displayed line: each of these three flags is true only when its matching
        /// field is not null or empty.
        /// </summary>
        protected bool _IsBatchVisible;

        protected bool _IsSubBatchVisible;

        protected bool _IsSerialVisible;

        /// <summary>
        /// Set to true when the page comes back with the stock consultation return key.
        /// ResetNavigationVariables clears it at the start of every DoInitialize, so it only
        /// describes the latest navigation.
        /// </summary>
        protected bool _IsNavigateBackFromStockSelection;

        #endregion

        #region Properties

        /// <summary>
        /// SetProperty raises change notification, so bound views follow each property below when
        /// it is replaced.
        /// </summary>
        public ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        public PreparationSheet PreparationSheet
        {
            get => _PreparationSheet;
            set => SetProperty(ref _PreparationSheet, value);
        }

        public PreparationSheetLine PreparationSheetLine
        {
            get => _PreparationSheetLine;
            set => SetProperty(ref _PreparationSheetLine, value);
        }

        public bool IsNotFoundCommandEnabled
        {
            get => _IsNotFoundCommandEnabled;
            set => SetProperty(ref _IsNotFoundCommandEnabled, value);
        }

        public bool IsStockCommandEnabled
        {
            get => _IsStockCommandEnabled;
            set => SetProperty(ref _IsStockCommandEnabled, value);
        }

        public virtual bool IsBatchVisible
        {
            get => _IsBatchVisible;
            set => SetProperty(ref _IsBatchVisible, value);
        }

        public virtual bool IsSubBatchVisible
        {
            get => _IsSubBatchVisible;
            set => SetProperty(ref _IsSubBatchVisible, value);
        }

        public virtual bool IsSerialVisible
        {
            get => _IsSerialVisible;
            set => SetProperty(ref _IsSerialVisible, value);
        }

        /// <summary>
        /// Bound from the view; each one is assigned once in the constructor and delegates to a
        /// matching Do method.
        /// </summary>
        public virtual ICommand StockCommand { get; protected set; }

        public virtual ICommand NextLineCommand { get; protected set; }

        public virtual ICommand NotFoundCommand { get; protected set; }

        public virtual ICommand StartSsccCommand { get; protected set; }

        public virtual ICommand EndSsccCommand { get; protected set; }

        public virtual ICommand EndCommand { get; protected set; }

        public virtual ICommand ScanEntryFocusedCommand { get; protected set; }

        public virtual ICommand ScanEntryCompletedCommand { get; protected set; }

        #endregion

        /// <summary>
        /// _PreparationService is not assigned here; it only arrives in DoInitialize. Any call
        /// below that goes through it depends on that initialization having run first.
        /// </summary>
        public PreparationPushPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _PalletService = PalletServiceFactory.New();
            _DoubleScanService = DoubleScanServiceFactory.New();

            // Both buttons start disabled until a line is loaded and the access checks run.
            IsNotFoundCommandEnabled = false;
            IsStockCommandEnabled = false;

            // The empty check comes from the added rule, run on each change of the value (autoValidation).
            Scan = new ValidatableObject<string>(true);
            var isTextNotEmptyRule = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(isTextNotEmptyRule);

            // ObservesCanExecute ties each command's CanExecute to the CanNavigate property, so
            // these commands can only run while it is true and are re-evaluated when it changes.
            StockCommand = new DelegateCommand(DoStockCommand).ObservesCanExecute(() => CanNavigate);
            NotFoundCommand = new DelegateCommand(DoNotFoundCommand).ObservesCanExecute(() => CanNavigate);
            NextLineCommand = new DelegateCommand(DoNextLineCommand).ObservesCanExecute(() => CanNavigate);
            StartSsccCommand = new DelegateCommand(DoStartSsccCommand).ObservesCanExecute(() => CanNavigate);
            EndSsccCommand = new DelegateCommand(DoEndSsccCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            // The focus command has no can-execute condition, so it runs whatever the value of
            // CanNavigate.
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand).ObservesCanExecute(() => CanNavigate);

            // Starts on the first line. SetPropertiesFromTransaction sets the index to 0 again
            // once the service arrives.
            _PreparationSheetLineIndex = 0;

            ResetScan();
            ResetNavigationVariables();
        }

        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            // The command parameter must be the Entry control; any other object makes the cast
            // throw.
            SetFocusEntry((Entry)obj);
        }

        protected virtual async void DoScanEntryCompletedCommand(object obj)
        {
            // Passes the entry on so that focus can be put back on it when validation or
            // preparation fails.
            await ExecuteTaskWithObjectParameters(TryToValidateScan, obj);
        }

        /// <remarks>Allow user to start preparation process for the selected line.</remarks>
        public virtual async void DoStockCommand()
        {
            // Loads stock consultation data for the displayed line, then opens the stock page.
            await ExecuteTask(TryToLoadStockAndNavigateToPreparationStock);
        }

        /// <remarks>
        /// ✎ The first command line is selected and displayed at the creation of the page.
        /// </remarks>
        public virtual async void DoNextLineCommand()
        {
            // Moves to the next line and wraps to the first line after the last.
            await ExecuteTask(TryToLoadNextPreparationLine);
        }

        public virtual async void DoNotFoundCommand()
        {
            // Asks for confirmation, reallocates the line, then redraws it.
            await ExecuteTask(TryToReallocateSelectedLine);
        }

        protected virtual async void DoStartSsccCommand()
        {
            // Prints the end label of the current SSCC, generates a new start SSCC and prints its
            // start label, in that order.
            await ExecuteTask(TryToPrintAndGenerateNewSscc);
        }

        protected virtual async void DoEndSsccCommand()
        {
            // Prints the end label, then may open the palletization page to choose an overpacking.
            await ExecuteTask(TryToSelectAndPrintSscc);
        }

        protected virtual async void DoEndCommand()
        {
            // Unlocks the sheet and goes back; the page goes back even when the unlock fails.
            await ExecuteTask(TryToUnlockAndNavigateBack);
        }

        #region Inits

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            // Runs on the first arrival at the page. Later arrivals go through OnNavigatedTo.
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only back navigation reinitializes, so that first navigation is not handled twice
            // alongside InitializeAsync.
            if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
        }

        /// <summary>
        /// Each parameter key is optional and handled on its own. All parameter reading runs in
        /// Task.Run, and RouteOnInitialize is awaited only after that work is done. Any exception
        /// is logged and shown as an alert, not rethrown.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Clears the previous navigation's flag before this navigation's keys are
                    // read.
                    ResetNavigationVariables();

                    if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                    {
                        // A newly passed service replaces the current one, and the display goes
                        // back to the first line of its transaction.
                        _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);
                        SetPropertiesFromTransaction();
                    }

                    if (parameters.ContainsKey(StockConsultationService.StockConsultationReturnKey))
                    {
                        // Coming back from stock consultation clears both codes. This block comes
                        // before the selected stock line key, so a line code passed in the same
                        // navigation is not wiped.
                        _IsNavigateBackFromStockSelection = true;
                        ResetScan();
                    }

                    if (parameters.ContainsKey(PreparationService.PreparationSelectedOverpackingKey))
                    {
                        // Writes into the current service, so a service must already be set,
                        // either by this navigation or by an earlier one.
                        _PreparationService.CurrentOverPacking = parameters.GetValue<OverPacking>(PreparationService.PreparationSelectedOverpackingKey);
                    }

                    if (parameters.ContainsKey(PreparationService.PreparationSelectedStockLineKey))
                    {
                        // The selected stock line code becomes the first scan, as if the user had
                        // scanned it.
                        Scan.Value = parameters.GetValue<string>(PreparationService.PreparationSelectedStockLineKey);
                    }

                    if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
                    {
                        // Second code coming back from the double scan page.
                        _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                    }
                });

                // With both codes now set, for example after returning from the double scan page,
                // a valid pair makes the preparation continue without another user action.
                await RouteOnInitialize();
            }
            catch (Exception ex)
            {
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        #endregion

        #region Navigations

        /// <summary>
        /// The stock page gets the preparation service, the displayed line and a stock consultation
        /// service that was already loaded by LoadStockLines.
        /// </summary>
        protected virtual async Task NavigateToPreparationStock(IStockConsultationService stockConsultationService)
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationLineKey, PreparationSheetLine);
            navigationParameters.Add(StockConsultationService.StockConsultationServiceKey, stockConsultationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationStockPage, navigationParameters);
        }

        protected virtual async Task NavigateToPreparationPalletizationPage()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            await NavigationService.NavigateAsync(NavigationUris.PreparationPalletizationPage, navigationParameters);
        }

        /// <summary>
        /// The detail page gets the service, the displayed line and the first scanned code as the
        /// scan origin.
        /// </summary>
        protected virtual async Task NavigateToPreparationDetailToPrepare()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationLineKey, PreparationSheetLine);
            navigationParameters.Add(PreparationService.PreparationScanOriginKey, Scan.Value);
            await NavigationService.NavigateAsync(NavigationUris.PreparationDetailPage, navigationParameters);
        }

        /// <summary>
        /// Opens the same detail page as NavigateToPreparationDetailToPrepare, but without the scan
        /// origin key.
        /// </summary>
        protected virtual async Task NavigateToPreparationDetailToCancelPallet()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            navigationParameters.Add(PreparationService.PreparationLineKey, PreparationSheetLine);
            await NavigationService.NavigateAsync(NavigationUris.PreparationDetailPage, navigationParameters);
        }

        protected virtual async Task TryToUnlockAndNavigateBack()
        {
            try
            {
                // Unlock errors are shown here and not rethrown, so NavigateBack below always
                // runs.
                await UnlockPreparationSheet(PreparationSheet);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            await NavigateBack();
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateToDoubleScan()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            // Sends the current second code, which is an empty string after ResetScan.
            navigationParameters.Add(DoubleScanService.DoubleScanCode, _Scan2);
            await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, navigationParameters);
        }

        #endregion

        #region RouteAndDoSomething

        protected virtual async Task RouteOnInitialize()
        {
            // When both codes form a valid pair, the preparation runs through the overload that
            // takes no entry, so no entry gets focus on failure.
            if (IsDoubleScanValid())
            {
                await TryToDoPreparation();
            }
        }

        protected virtual async Task UnlockPreparationSheet(PreparationSheet preparationSheet)
        {
            // The service call runs off the calling thread; any exception surfaces at the await
            // and reaches the caller's catch.
            await Task.Run(() =>
            {
                _PreparationService.UnlockPreparationSheet(preparationSheet);
            });
        }

        protected virtual void ResetNavigationVariables()
        {
            _IsNavigateBackFromStockSelection = false;
        }

        #endregion

        #region Validations

        #region Tests

        protected virtual bool IsLineSelected()
        {
            return PreparationSheetLine != null;
        }

        protected virtual bool LineContainsPreparationSheetLine()
        {
            // Both parts test the same null check, so the result is the same as IsLineSelected.
            return IsLineSelected() && PreparationSheetLine != null;
        }

        protected virtual bool IsLineWithPallet()
        {
            // Reads the line without a null check, so a line must be selected first.
            return !string.IsNullOrEmpty(PreparationSheetLine.CodePalette);
        }

        #endregion

        #region Preparation.SheetLine

        /// <summary>
        /// The sheet comes from the service's PreparationSheet, while the lines come from its
        /// PreparationTransaction.
        /// </summary>
        protected virtual void SetPropertiesFromTransaction()
        {
            PreparationSheet = _PreparationService.PreparationSheet;
            _PreparationSheetLineIndex = 0;
            SetPreparationSheetLine(_PreparationSheetLineIndex);
        }

        /// <summary>
        /// Out-of-range indexes fall back to 0. With 3 lines, index 2 is kept and index 3 becomes
        /// 0. With no lines, the index stays 0 and the indexer is still called.
        /// </summary>
        protected virtual void SetPreparationSheetLine(int index)
        {
            if (_PreparationService.PreparationTransaction.PreparationSheetLines.Count > index)
            {
                _PreparationSheetLineIndex = index;
            }
            else
            {
                _PreparationSheetLineIndex = 0;
            }

            PreparationSheetLine = _PreparationService.PreparationTransaction.PreparationSheetLines[_PreparationSheetLineIndex];
            // These three calls must follow the assignment because each one reads the new
            // PreparationSheetLine.
            SetLabelVisibility();
            SetStockCommandAccess();
            SetNotFoundCommandAccess();
        }

        public void SetLabelVisibility()
        {
            // Each label shows only when its value is not null or empty. For example, a line with
            // NumeroLot "A1" and an empty SousLot shows the batch label and hides the sub-batch
            // label.
            IsBatchVisible = !string.IsNullOrEmpty(PreparationSheetLine.NumeroLot);
            IsSubBatchVisible = !string.IsNullOrEmpty(PreparationSheetLine.SousLot);
            IsSerialVisible = !string.IsNullOrEmpty(PreparationSheetLine.NumeroSerie);
        }

        protected virtual void SetStockCommandAccess()
        {
            // Stock consultation is offered only for lines without detailed allocation, and Not
            // Found only for lines with it, so the two buttons are never enabled together.
            IsStockCommandEnabled = IsSelectedLineValid() && !IsSelectedLineDetailledAllocated();
        }

        protected virtual void SetNotFoundCommandAccess()
        {
            // Besides a detailed allocated line, Not Found also needs the current user to be
            // authorized for the NotFoundButton function.
            IsNotFoundCommandEnabled = IsSelectedLineValid() && IsSelectedLineDetailledAllocated() && User.Current.IsFunctionAuthorized(User.FunctionName.NotFoundButton);
        }

        protected virtual bool IsSelectedLineValid()
        {
            return PreparationSheetLine != null;
        }

        protected virtual bool IsSelectedLineDetailledAllocated()
        {
            // Reads the line without a null check; the callers put IsSelectedLineValid first so
            // that && short-circuits on a null line.
            return PreparationSheetLine.AllocationDetaillee;
        }

        protected virtual bool IsSelectedLineItemValid()
        {
            // The line's item must exist and have a non-empty code before stock can be consulted.
            return PreparationSheetLine.Article != null && !string.IsNullOrEmpty(PreparationSheetLine.Article.Code);
        }

        #endregion

        #region TryPreparationDetailToPrepare

        /// <summary>
        /// Runs the Scan validation rules in Task.Run. An exception is copied into ErrorMessage and
        /// counts as invalid, and it is not rethrown.
        /// </summary>
        protected virtual async Task<bool> IsScanDestinationValid()
        {
            var isScanDestinationControled = false;

            try
            {
                await Task.Run(() =>
                {
                    if (IsScanValid())
                    {
                        isScanDestinationControled = true;
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                isScanDestinationControled = false;
            }

            return isScanDestinationControled;
        }

        protected virtual bool IsScanDestinationEmpty()
        {
            return string.IsNullOrEmpty(Scan.Value);
        }

        /// <summary>
        /// Overload for the entry path. When the preparation does not go through, focus goes back
        /// to the entry so the user can scan again.
        /// </summary>
        protected virtual async Task TryToDoPreparation(object obj)
        {
            if (!await TryToDoPreparation())
            {
                SetFocusEntry((Entry)obj);
            }
        }

        /// <summary>
        /// An empty scan returns true without doing anything, so a valid pair that ends with an
        /// empty Scan.Value is a no-op. A scan that fails validation shows the missingScan alert
        /// and returns false. An exception shows an alert and also returns false.
        /// </summary>
        protected virtual async Task<bool> TryToDoPreparation()
        {
            try
            {
                if (!IsScanDestinationEmpty())
                {
                    if (await IsScanDestinationValid())
                    {
                        await LoadAndNavigateToPreparationDetailToPrepare();
                        // Clears both codes after opening the detail page, so returning to this
                        // page starts with an empty scan.
                        ResetScan();
                        return true;
                    }
                    else
                    {
                        await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("missingScan", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }

            return false;
        }

        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }

        protected virtual async Task LoadAndNavigateToPreparationDetailToPrepare()
        {
            // Without a line, the PTLineNotFound alert is shown instead of loading.
            if (LineContainsPreparationSheetLine())
            {
                try
                {
                    await LoadStockLinesToPrepare();
                }
                catch (Exception)
                {
                    // The load is tried a second time after any failure. If the retry throws, the
                    // exception reaches TryToDoPreparation's catch and the page is not opened.
                    await LoadStockLinesToPrepare();
                }

                await NavigateToPreparationDetailToPrepare();
            }
            else
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("PTLineNotFound", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LoadStockLinesToPrepare()
        {
            await Task.Run(() =>
            {
                // Stock lines are chosen from both codes and the sheet; the service keeps the
                // result.
                _PreparationService.LoadStockLinesToPrepare(Scan.Value, _Scan2, PreparationSheet);
            });
        }

        #endregion

        #region TryReallocateSelectedLine

        protected virtual async Task TryToReallocateSelectedLine()
        {
            try
            {
                // Nothing changes unless the user picks the confirm button.
                if (await IsNotFoundActionConfirmed())
                {
                    await ReallocatePreparationSheetLine();
                    // Shows the same index again so that the line and both command flags reflect
                    // its new allocation.
                    await RefreshLines();
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task<bool> IsNotFoundActionConfirmed()
        {
            var confirmLabel = translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage);
            // The OK label is passed as the destructive button of the action sheet. The result is
            // true only when the returned button text equals that same label.
            return (await PageDialogService.DisplayActionSheetAsync(translations.message.ResourceManager.GetString("ConfirmStockNotFound", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("Cancel", Config.SelectedLanguage), confirmLabel)).Equals(confirmLabel);
        }

        protected virtual async Task ReallocatePreparationSheetLine()
        {
            await Task.Run(() =>
            {
                // The same line conditions as the Not Found flag are checked again before the
                // service is called; the user authorization is not checked here.
                if (IsSelectedLineValid() && IsSelectedLineDetailledAllocated())
                {
                    _PreparationService.ReallocatePreparationSheetLine(PreparationSheetLine);
                }
            });
        }

        protected virtual async Task RefreshLines()
        {
            await Task.Run(() =>
            {
                SetPreparationSheetLine(_PreparationSheetLineIndex);
            });
        }

        #endregion

        #region TryLoadAndNavigateToPreparationStock

        protected virtual async Task TryToLoadStockAndNavigateToPreparationStock()
        {
            try
            {
                // A new stock consultation service is created for each request and handed to the
                // stock page after it is loaded.
                var stockConsultationService = StockConsultationServiceFactory.New();
                await LoadStockLines(stockConsultationService);
                await NavigateToPreparationStock(stockConsultationService);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LoadStockLines(IStockConsultationService stockConsultationService)
        {
            // The missing-line and missing-item cases only show an alert and do not throw, so the
            // caller still goes on to NavigateToPreparationStock.
            if (IsSelectedLineValid())
            {
                if (IsSelectedLineItemValid())
                {
                    await LoadStockConsultationTransaction(stockConsultationService);
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("ItemNotDefined", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task LoadStockConsultationTransaction(IStockConsultationService stockConsultationService)
        {
            await Task.Run(() =>
            {
                // Loads the consultation data from the displayed line as its source document.
                stockConsultationService.LoadTransactionFromDocument(PreparationSheetLine);
            });
        }

        #endregion

        #region TrySelectPallet

        protected virtual async Task TryToSelectAndPrintSscc()
        {
            try
            {
                // The end label is printed before any overpacking is offered, so a failed print
                // skips the palletization step.
                await PrintSsccEnd();
                await SelectOverpackingFromPalletization();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task SelectOverpackingFromPalletization()
        {
            // Runs only when the transaction has a palletization option, no overpacking is chosen
            // yet, and a line is displayed.
            if (IsPalletizationManaging() && PreparationSheetLine != null)
            {
                await LoadOverPackingList(PreparationSheetLine);

                // The palletization page opens only when the loaded list has at least one
                // overpacking.
                if (IsOverPackingListNotEmpty())
                {
                    await NavigateToPreparationPalletizationPage();
                }
            }
        }

        protected virtual bool IsPalletizationManaging()
        {
            // Once an overpacking comes back through DoInitialize, this returns false and the
            // selection is not offered again.
            return !string.IsNullOrEmpty(_PreparationService.PreparationTransaction.OptionPalettisation) && _PreparationService.CurrentOverPacking == null;
        }

        protected virtual bool IsOverPackingListNotEmpty()
        {
            return !_PreparationService.OverPackingsList.Count.Equals(0);
        }

        protected virtual async Task LoadOverPackingList(PreparationSheetLine preparationSheetLine)
        {
            await Task.Run(() =>
            {
                _PreparationService.LoadOverPackingList(preparationSheetLine);
            });
        }

        #endregion

        #region TryGenerateNewSscc

        protected virtual async Task TryToPrintAndGenerateNewSscc()
        {
            try
            {
                // The order matters: the current SSCC is closed before a new one is generated, and
                // the new start label is printed only after generation. The first failure stops
                // the steps that follow.
                await PrintSsccEnd();
                await GenerateNewStartSscc();
                await PrintSsccStart();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task PrintSsccStart()
        {
            await Task.Run(() =>
            {
                _PreparationService.PrintSsccStart(_PalletService);
            });
        }

        protected virtual async Task PrintSsccEnd()
        {
            await Task.Run(() =>
            {
                _PreparationService.PrintSsccEnd(_PalletService);
            });
        }

        protected virtual async Task GenerateNewStartSscc()
        {
            await Task.Run(() =>
            {
                _PreparationService.GenerateNewSsccStart();
            });
        }

        #endregion

        #region TryLoadAndNavigateToPreparationPalletization

        protected virtual async Task TryToLoadNextPreparationLine()
        {
            try
            {
                // With 4 lines and the last one shown (index 3), asking for index 4 wraps back to
                // index 0.
                SetPreparationSheetLine(_PreparationSheetLineIndex + 1);
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual void ResetScan()
        {
            // Writing Scan.Value triggers its auto validation, and the second code is cleared with
            // it.
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
        }
        #endregion

        #region Double scan

        protected virtual bool IsDoubleScanValid()
        {
            // The service decides whether the first and second codes together allow preparation.
            return _DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2);
        }

        protected virtual async Task OpenDoubleScan()
        {
            await NavigateToDoubleScan();
        }

        /// <summary>
        /// Entry overload: errors show an alert and put focus back on the entry.
        /// </summary>
        protected virtual async Task TryToValidateScan(object obj)
        {
            try
            {
                // When a second scan is needed, this returns false and nothing more happens here;
                // the flow continues in DoInitialize when the double scan page returns.
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToDoPreparation(obj);
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                SetFocusEntry((Entry)obj);
            }
        }

        protected virtual async Task TryToValidateScan()
        {
            try
            {
                // Same path as the entry overload, but a failure gives no focus change.
                if (await IsScanCompleted(Scan.Value))
                {
                    await TryToDoPreparation();
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task<bool> IsScanCompleted(string scan)
        {
            // A code that needs a double scan opens the double scan page. Returning false stops
            // the current attempt until the second code comes back.
            if (_DoubleScanService.IsDoubleScanManaged(scan))
            {
                await OpenDoubleScan();
                return false;
            }

            return true;
        }

        #endregion
        #endregion
    }
}
