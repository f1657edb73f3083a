/*
 * Shows an intersite transfer transaction handed over by the previous page, and lets the user
 * either validate the scan or simply return. InitializeAsync takes the shared intersite transfer
 * service from the navigation parameters and copies its current transaction's scan, labels, text
 * values, column configuration and lines into bindable properties. Validate runs the service's
 * scan processing on a background task before going back, while End goes straight back. Both paths
 * rebuild the transaction from the service's IntersiteTransfer through the factory and return the
 * same service instance to the previous page. Errors on either path are shown in a localized
 * alert.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class IntersiteTransferValidationPageViewModel : ViewModelBase
    {
        protected string _Scan = null;
        protected IIntersiteTransferService _IntersiteTransferService = null;
        protected Location _SelectedLocation = null;        
        protected PreparationSheet _PreparationSheet = null;        

        protected string _Label1 = null;
        protected string _Label2 = null;
        protected string _TextValue1 = null;
        protected string _TextValue2 = null;        

        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns = null;

        /// <summary>
        /// Backing field for Lines, filled with the transaction's LinesTransaction during
        /// initialization.
        /// </summary>
        protected List<ElementTransactionRF> _Lines = null;

        public string Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }
        public List<ElementTransactionRF> LinesToLoad { get; set; }

        public string Label1
        {
            get { return _Label1; }
            set { SetProperty(ref _Label1, value); }
        }

        public string Label2
        {
            get { return _Label2; }
            set { SetProperty(ref _Label2, value); }
        }

        public string TextValue1
        {
            get { return _TextValue1; }
            set { SetProperty(ref _TextValue1, value); }
        }

        public string TextValue2
        {
            get { return _TextValue2; }
            set { SetProperty(ref _TextValue2, value); }
        }

        public ColumnConfig ColumnConfig
        {
            get { return _ColumnConfig; }
            set { this.SetProperty(ref _ColumnConfig, value); }
        }
       
        public List<ElementTransactionRF> Lines
        {
            get { return _Lines; }
            set { SetProperty(ref _Lines, value); }
        }

        public Columns Columns
        {
            get { return _Columns; }
            set { SetProperty(ref _Columns, value); }
        }

        public ICommand ValidateCommand { get; private set; }
        public ICommand EndCommand { get; private set; }

        public IntersiteTransferValidationPageViewModel(INavigationService navigationService,
                                                        IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // The title is resolved once, with the language selected at construction time.
            Title = Menu.ResourceManager.GetString("InterSiteTransfer", Config.SelectedLanguage);

            // Assigned to the field directly, so no change notification is raised; initialization
            // replaces it through the Columns property.
            _Columns = new Columns();

            // ObservesCanExecute makes both commands re-query their enabled state whenever
            // CanNavigate changes.
            ValidateCommand = new DelegateCommand(DoValidateCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        /// <summary>
        /// async void lets the command start the task without returning it; failures are handled
        /// inside the Try methods it runs.
        /// </summary>
        protected async void DoValidateCommand()
        {
            await ExecuteTask(TryToValidateIntersiteTransferScanAndNavigateBackToList);
        }

        protected async void DoEndCommand()
        {
            await ExecuteTask(TryToNavigateBackToList);
        }

        /// <summary>
        /// An exception from validation skips NavigateBackToList, so the page stays open and the
        /// user sees the message in an alert.
        /// </summary>
        protected async Task TryToValidateIntersiteTransferScanAndNavigateBackToList()
        {
            try
            {
                await ValidateIntersiteTransferScan();
                await NavigateBackToList();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected async Task TryToNavigateBackToList()
        {
            try
            {
                await NavigateBackToList();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected async Task ValidateIntersiteTransferScan()
        {
            // The processing runs on a thread-pool thread, and any exception it throws propagates
            // through the await to the caller's catch.
            await Task.Run(() =>
            {
                _IntersiteTransferService.ProcessIntersiteTransferScan();
            });
        }

        protected async Task NavigateBackToList()
        {
            // The transaction is rebuilt from the service's current IntersiteTransfer, so the
            // previous page receives state that reflects any processing just done.
            await Task.Run(() =>
            {
                _IntersiteTransferService.IntersiteTransferTransaction = IntersiteTransferTransactionFactory.GetIntersiteTransferTransaction(_IntersiteTransferService.IntersiteTransfer);
            });

            NavigationParameters parameters = new NavigationParameters();
            // Passing the service under its key lets the previous page pick up the same instance.
            parameters.Add(IntersiteTransferService.IntersiteTransferServiceKey, _IntersiteTransferService);

            await NavigationService.GoBackAsync(parameters);
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Without the key, the field keeps its earlier value; on a first visit that is
                    // null, so the next call throws and the catch below reports it as a navigation
                    // error.
                    if (parameters.ContainsKey(IntersiteTransferService.IntersiteTransferServiceKey))
                    {
                        _IntersiteTransferService = parameters.GetValue<IIntersiteTransferService>(IntersiteTransferService.IntersiteTransferServiceKey);
                    }

                    SetPropertiesFromIntersiteTransferTransaction();
                });
            }
            catch (Exception e)
            {
                // The exception is logged before the alert, both under the same localized title.
                this.LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected void SetPropertiesFromIntersiteTransferTransaction()
        {            
            Scan = _IntersiteTransferService.IntersiteTransferTransaction.Scan;
            Label1 = _IntersiteTransferService.IntersiteTransferTransaction.Label1;
            Label2 = _IntersiteTransferService.IntersiteTransferTransaction.Label2;
            TextValue1 = _IntersiteTransferService.IntersiteTransferTransaction.TextValue1;
            TextValue2 = _IntersiteTransferService.IntersiteTransferTransaction.TextValue2;
            ColumnConfig = _IntersiteTransferService.IntersiteTransferTransaction.ColumnConfig;
            // Built from the ColumnConfig set on the line above, so that assignment must come
            // first.
            Columns = ColumnConfig.SetColumns();
            Lines = _IntersiteTransferService.IntersiteTransferTransaction.LinesTransaction;
        }
    }
}
