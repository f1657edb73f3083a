/*
 * Confirmation step of pallet loading, opened by the list page with the truck loading service and
 * the scanned code. Initialization copies the two label and value pairs, the column layout and the
 * lines from the service's current transaction, which the list page set for this scan. Validate
 * loads the pallet through the service and goes back whatever the result, showing the exception
 * message first on failure. End goes back without loading, and in both cases the list page's
 * OnNavigatedTo reloads the lines on return.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Shows the stock of the scanned pallet when the transaction validates by button. Validate
    /// loads it on the truck (XCHGCAMI) or shows why the pallet is refused; both buttons go back
    /// to the list page, which reloads.
    /// </summary>
    public class TruckLoadingValidationPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Same instance as the list page's; its current transaction is the one set for the scanned
        /// pallet.
        /// </summary>
        protected ITruckLoadingService _TruckLoadingService;
        /// <summary>
        /// Scanned code received from the list page; it is only displayed here.
        /// </summary>
        protected string _Scan;
        protected string _Label1;
        protected string _Label2;
        protected string _TextValue1;
        protected string _TextValue2;
        protected Columns _Columns;
        protected List<ElementTransactionRF> _Lines;

        public virtual string Scan { get => _Scan; set => SetProperty(ref _Scan, value); }
        public virtual string Label1 { get => _Label1; set => SetProperty(ref _Label1, value); }
        public virtual string Label2 { get => _Label2; set => SetProperty(ref _Label2, value); }
        public virtual string TextValue1 { get => _TextValue1; set => SetProperty(ref _TextValue1, value); }
        public virtual string TextValue2 { get => _TextValue2; set => SetProperty(ref _TextValue2, value); }
        public virtual Columns Columns { get => _Columns; set => SetProperty(ref _Columns, value); }
        public virtual List<ElementTransactionRF> Lines { get => _Lines; set => SetProperty(ref _Lines, value); }

        public virtual ICommand ValidateCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }

        public TruckLoadingValidationPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // Columns starts empty rather than null until DoInitialize replaces it with the
            // transaction's layout.
            _Columns = new Columns();
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual async void DoValidateCommand()
        {
            await ExecuteTask(LoadPalletAndNavigateBack);
        }

        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(async () => await NavigationService.GoBackAsync());
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await ExecuteTaskWithParameters(DoInitialize, parameters);
        }

        protected virtual async Task DoInitialize(INavigationParameters parameters)
        {
            // Both keys are read without ContainsKey checks; the list page sends both when it
            // opens this page.
            _TruckLoadingService = parameters.GetValue<ITruckLoadingService>(TruckLoadingService.TruckLoadingServiceKey);
            Scan = parameters.GetValue<string>(TruckLoadingService.TruckLoadingScanKey);
            TruckLoadingTransaction transaction = _TruckLoadingService.TruckLoadingTransaction;
            Label1 = transaction.Label1;
            Label2 = transaction.Label2;
            TextValue1 = transaction.TextValue1;
            TextValue2 = transaction.TextValue2;
            // Builds the grid columns from the transaction's column configuration, as the list
            // page does for its own grid.
            Columns = transaction.ColumnConfig.SetColumns();
            Lines = transaction.LinesTransaction;
        }

        protected virtual async Task LoadPalletAndNavigateBack()
        {
            try
            {
                await Task.Run(() => _TruckLoadingService.RealiseChargementCamion());
            }
            catch (Exception e)
            {
                // A refused load is reported under the IncorrectScan title with the exception
                // message, and no retry is offered on this page.
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            // Reached after success or after a caught error, so the list page reloads its lines
            // either way.
            await NavigationService.GoBackAsync();
        }
    }
}
