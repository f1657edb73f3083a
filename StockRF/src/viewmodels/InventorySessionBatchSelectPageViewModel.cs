/*
 * Lets the user pick one batch from the inventory session service's item batch list and hands that
 * choice back to the previous page. DoInitialize takes the service from the navigation parameters
 * and copies its ItemBatchList into BatchLines. It also sets IsSubBatchHidden according to whether
 * any batch has a SousLot value. It runs both on initialization and when this page is returned to.
 * OK and double-tap share one path: with no selection an alert is shown, otherwise the page goes
 * back passing the service and the selected batch. End goes back without parameters.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class InventorySessionBatchSelectPageViewModel : ViewModelBase
    {
        protected Batch _SelectedBatch = null;
        protected List<Batch> _BatchLines = null;
        /// <summary>
        /// -1 is the starting index before any row is selected.
        /// </summary>
        protected int _SelectedBatchIndex = -1;

        protected IInventorySessionService _InventorySessionService;

        protected bool _IsSubBatchHidden;
        public Batch SelectedBatch
        {
            get { return _SelectedBatch; }
            set { SetProperty(ref _SelectedBatch, value); }
        }

        public List<Batch> BatchLines
        {
            get { return _BatchLines; }
            set { SetProperty(ref _BatchLines, value); }
        }

        public int SelectedBatchIndex
        {
            get { return _SelectedBatchIndex; }
            set { SetProperty(ref _SelectedBatchIndex, value); }
        }

        public bool IsSubBatchHidden
        {
            get { return _IsSubBatchHidden; }
            set { SetProperty(ref _IsSubBatchHidden, value); }
        }

        public ICommand OkCommand { get; private set; }
        public ICommand EndCommand { get; private set; }
        /// <summary>
        /// Virtual, with a virtual handler, so a derived view model can replace the double-tap
        /// behaviour.
        /// </summary>
        public virtual ICommand DoubleTappedCommand { get; private set; }

        public InventorySessionBatchSelectPageViewModel(INavigationService navigationService,
                                                        IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            DoubleTappedCommand = new DelegateCommand(DoDoubleTappedCommand).ObservesCanExecute(() => CanNavigate);

            // Starts with an empty list so the binding has a non-null source before
            // initialization.
            BatchLines = new List<Batch>();
        }

        protected async void DoOkCommand()
        {
            await ExecuteTask(VerifySelectedBatchAndNavigateBack);
        }

        protected async void DoEndCommand()
        {
            await ExecuteTask(NavigateBack);
        }

        protected virtual async void DoDoubleTappedCommand()
        {
            await ExecuteTask(VerifySelectedBatchAndNavigateBack);
        }

        protected async Task NavigateBack()
        {
            // No parameters are passed, so the previous page receives neither a batch nor the
            // service.
            await NavigationService.GoBackAsync();
        }

        protected async Task VerifySelectedBatchAndNavigateBack()
        {
            // With nothing selected, an alert with an empty title is shown and the page stays
            // open.
            if (SelectedBatch == null)
            {
                await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoLot", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
            else
            {
                // Not awaited because NavigateBackWithParameters is async void, so this method
                // completes before the back navigation finishes.
                NavigateBackWithParameters();
            }
        }

        protected async void NavigateBackWithParameters()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(InventorySessionService.InventorySessionServiceKey, _InventorySessionService);
            // The previous page reads the batch under its own key, separate from the service key.
            parameters.Add(InventorySessionService.InventorySessionSelectedBatchKey, SelectedBatch);
            await NavigationService.GoBackAsync(parameters);
        }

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

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                var navigationMode = parameters.GetNavigationMode();
                // Any mode other than Back returns early, leaving the first load to
                // InitializeAsync.
                if (!navigationMode.Equals(NavigationMode.Back))
                {
                    return;
                }

                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception e)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), e.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                // If the key is absent, the previously held service is kept.
                if (parameters.ContainsKey(InventorySessionService.InventorySessionServiceKey))
                {
                    _InventorySessionService = parameters.GetValue<IInventorySessionService>(InventorySessionService.InventorySessionServiceKey);
                }

                SetPropertiesFromInventorySessionService();
            });
        }

        protected void SetPropertiesFromInventorySessionService()
        {
            if (_InventorySessionService.ItemBatchList != null && _InventorySessionService.ItemBatchList.Count > 0)
            {
                // For batches with SousLot null, "" and "A", the third is found and
                // IsSubBatchHidden becomes false; if every SousLot were null or empty, it would
                // become true.
                var itemBatch = _InventorySessionService.ItemBatchList.FirstOrDefault(t => !string.IsNullOrEmpty(t.SousLot));
                if (itemBatch == null)
                {
                    IsSubBatchHidden = true;
                }
                else
                {
                    IsSubBatchHidden = false;
                }
            }

            // Assigned even when the list is null or empty, in which case IsSubBatchHidden keeps
            // its previous value.
            BatchLines = _InventorySessionService.ItemBatchList;
        }
    }
}
