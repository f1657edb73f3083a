/*
 * Drives the pallet-by-pallet loading of a truck, using the truck loading service handed over by
 * the detail page. A scan must first be non-empty; if the double-scan service manages that code,
 * the double-scan page collects a second code, which OnNavigatedTo checks before loading, and
 * otherwise the pallet is loaded directly. Loading sets the service's transaction from the scan
 * pair, shows any transaction message, then either opens the validation page or loads the pallet
 * at once. After a direct load the lines are reloaded right away, and after the validation page
 * they are reloaded on return. An empty reload or the End command closes the loading, unlocks the
 * documents and navigates back two pages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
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
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Lines still to load on the truck. A scanned pallet (XTRANSACRF) is loaded at once
    /// (XCHGCAMI), or after the validation page when the transaction validates by button. When no
    /// line is left, or on End, the loading is closed (XFINCHARG), the documents are unlocked and
    /// the scan page comes back.
    /// </summary>
    public class TruckLoadingListPageViewModel : ViewModelBase
    {
        protected ITruckLoadingService _TruckLoadingService;
        /// <summary>
        /// Created by its factory in the constructor rather than passed in navigation; it decides
        /// whether a scan needs a second code and checks the pair.
        /// </summary>
        protected IDoubleScanService _DoubleScanService;
        /// <summary>
        /// First scan code; it stays set while the double-scan page is open so the pair can be
        /// checked on return.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Second scan code; it is empty until the double-scan page returns one, and it is cleared
        /// again when a pallet load is attempted.
        /// </summary>
        protected string _Scan2;
        protected Columns _Columns;
        protected List<ElementTransactionRF> _Lines;
        protected ElementTransactionRF _SelectedLine;
        protected int _SelectedLineIndex;
        protected string _GroupingCriteria;
        protected string _CustomerCode;
        protected string _DocumentCode;
        protected string _DocumentTypeLabel;
        protected Location _SelectedLocation;

        public virtual ValidatableObject<string> Scan { get => _Scan; set => SetProperty(ref _Scan, value); }
        public virtual Columns Columns { get => _Columns; set => SetProperty(ref _Columns, value); }
        public virtual List<ElementTransactionRF> Lines { get => _Lines; set => SetProperty(ref _Lines, value); }
        public virtual ElementTransactionRF SelectedLine { get => _SelectedLine; set => SetProperty(ref _SelectedLine, value); }
        public virtual int SelectedLineIndex { get => _SelectedLineIndex; set => SetProperty(ref _SelectedLineIndex, value); }
        public virtual string GroupingCriteria { get => _GroupingCriteria; set => SetProperty(ref _GroupingCriteria, value); }
        public virtual string CustomerCode { get => _CustomerCode; set => SetProperty(ref _CustomerCode, value); }
        public virtual string DocumentCode { get => _DocumentCode; set => SetProperty(ref _DocumentCode, value); }
        public virtual string DocumentTypeLabel { get => _DocumentTypeLabel; set => SetProperty(ref _DocumentTypeLabel, value); }
        public virtual Location SelectedLocation { get => _SelectedLocation; set => SetProperty(ref _SelectedLocation, value); }

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        public TruckLoadingListPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _Columns = new Columns();
            _DoubleScanService = DoubleScanServiceFactory.New();
            Scan = new ValidatableObject<string>(true);
            Scan.Validations.Add(new IsNotNullOrEmptyRule<string>());
            _Scan2 = string.Empty;

            ScanEntryFocusedCommand = new DelegateCommand<object>(obj => SetFocusEntry((Entry)obj));
            // Completing the scan entry runs the same validation as the Validate button.
            ScanEntryCompletedCommand = new DelegateCommand<object>(obj => DoValidateCommand());
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(TryToValidateScan);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(EndLoading);
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            // The service is read without a ContainsKey check; SetProperties then reads the
            // transaction that the detail page loaded before navigating here.
            _TruckLoadingService = parameters.GetValue<ITruckLoadingService>(TruckLoadingService.TruckLoadingServiceKey);
            SetProperties();
        }

        /// <summary>
        /// Back from the second-scan page the pallet scan goes on; back from the validation page
        /// with the service, the pallet has been loaded and the lines are reloaded.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The first arrival is handled by InitializeAsync, so only returns from a pushed page
            // do work here.
            if (!parameters.GetNavigationMode().Equals(NavigationMode.Back))
            {
                return;
            }
            if (parameters.ContainsKey(DoubleScanService.DoubleScanCode))
            {
                _Scan2 = parameters.GetValue<string>(DoubleScanService.DoubleScanCode);
                // When the pair is not valid, nothing is loaded and both codes stay as they are.
                if (_DoubleScanService.IsDoubleScanValid(Scan.Value, _Scan2))
                {
                    await ExecuteTask(TryToLoadPallet);
                }
            }
            else
            {
                // Any return without a second code ends here, including a return through the
                // validation page's End button, so the list matches the server after either button
                // there.
                await ExecuteTask(RefreshLines);
            }
        }

        protected virtual void SetProperties()
        {
            TruckLoadingTransaction transaction = _TruckLoadingService.TruckLoadingTransaction;
            // The label is "ShortPickingList" for a picking-list sheet and "Document" otherwise,
            // including when the service has no current preparation sheet.
            DocumentTypeLabel = TranslateCommon(_TruckLoadingService.PreparationSheet?.TypeDocument == PreparationSheet.DocumentTypes.PickingList ? "ShortPickingList" : "Document");
            DocumentCode = _TruckLoadingService.TruckLoadingHeader.DocumentCode;
            CustomerCode = _TruckLoadingService.TruckLoadingHeader.CustomerCode;
            GroupingCriteria = _TruckLoadingService.GroupingCriteria;
            SelectedLocation = _TruckLoadingService.SelectedLocation;
            // Columns and Lines come from the service's current transaction, so calling this after
            // a reload shows the new lines.
            Columns = transaction.ColumnConfig.SetColumns();
            Lines = transaction.LinesTransaction;
        }

        protected virtual async Task TryToValidateScan()
        {
            if (!Scan.Validate())
            {
                return;
            }
            // The double-scan page receives the held second code, which is empty at first and
            // keeps the last returned code when an earlier pair was not valid.
            if (_DoubleScanService.IsDoubleScanManaged(Scan.Value))
            {
                await NavigationService.NavigateAsync(NavigationUris.DoubleScanPage, new NavigationParameters { { DoubleScanService.DoubleScanCode, _Scan2 } });
            }
            else
            {
                // Codes without double scanning go straight to loading.
                await TryToLoadPallet();
            }
        }

        /// <summary>
        /// The scanned pallet's transaction replaces the service's one until the lines are
        /// reloaded. A refused scan shows the IncorrectScan alert.
        /// </summary>
        protected virtual async Task TryToLoadPallet()
        {
            // Both codes are copied and then cleared before the service call, so the entry is
            // empty whatever the outcome.
            string scan = Scan.Value;
            string scan2 = _Scan2;
            Scan.Value = string.Empty;
            _Scan2 = string.Empty;
            try
            {
                // Sets the transaction for this scan pair; a refused scan throws and is handled by
                // the catch below.
                await Task.Run(() => _TruckLoadingService.SetTruckLoadingTransaction(scan, scan2));
                string transactionMessage = _TruckLoadingService.GetTransactionMessage();
                if (!string.IsNullOrEmpty(transactionMessage))
                {
                    await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Information", Config.SelectedLanguage), transactionMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
                // With validation by button, the validation page does the loading; the early
                // return skips the reload here, and OnNavigatedTo reloads once that page goes
                // back.
                if (_TruckLoadingService.IsValidationByButton())
                {
                    NavigationParameters parameters = new NavigationParameters
                    {
                        { TruckLoadingService.TruckLoadingServiceKey, _TruckLoadingService },
                        { TruckLoadingService.TruckLoadingScanKey, scan }
                    };
                    await NavigationService.NavigateAsync(NavigationUris.TruckLoadingValidationPage, parameters);
                    return;
                }
                // Loads the pallet at once when no confirmation is needed.
                await Task.Run(() => _TruckLoadingService.RealiseChargementCamion());
            }
            catch (Exception e)
            {
                // The exception's message is shown under the IncorrectScan title, and the lines
                // are still reloaded afterwards.
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            // Reached after a direct load or a caught error, but not after opening the validation
            // page.
            await RefreshLines();
        }

        protected virtual async Task RefreshLines()
        {
            // Reloads the remaining lines from the server before SetProperties copies them.
            await Task.Run(() => _TruckLoadingService.LoadTruckLoadingTransactionRf());
            SetProperties();
            // When no line is left, the loading is closed without waiting for End.
            if (Lines.Count.Equals(0))
            {
                await EndLoading();
            }
        }

        protected virtual async Task EndLoading()
        {
            // Both calls run in order on a worker thread; if CheckIfLoadingCompleted throws,
            // neither the unlock nor the navigation runs.
            await Task.Run(() =>
            {
                _TruckLoadingService.CheckIfLoadingCompleted();
                _TruckLoadingService.UnLockTruckLoading();
            });
            // Going back two pages passes over the detail page and returns to the scan page, whose
            // OnNavigatedTo reads the service's location again.
            await NavigationService.NavigateAsync(NavigationUris.GoBack2Pages);
        }
    }
}
