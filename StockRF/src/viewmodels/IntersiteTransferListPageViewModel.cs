/*
 * Lists intersite transfers held by a shared IIntersiteTransferService and lets the user create,
 * open or delete one, or return to the menu. On first initialization and on every back navigation,
 * DoInitialize adopts the service passed in the navigation parameters, if there is one, then
 * copies its list into Lines and selects the first line. Each command runs its work through
 * ExecuteTask and is enabled through CanNavigate. Creating or opening a transfer writes
 * IntersiteTransfer and IntersiteTransferTransaction on the shared service, then passes that same
 * service object to the next page. Deleting a transfer reloads the service's list and resets the
 * selection.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class IntersiteTransferListPageViewModel : ViewModelBase
    {         
        /// <summary>
        /// Starts as a factory-made instance but is replaced by the instance found in the
        /// navigation parameters whenever DoInitialize sees the service key.
        /// </summary>
        protected IIntersiteTransferService _IntersiteTransferService;
        protected List<IntersiteTransfer> _Lines;
        protected IntersiteTransfer _SelectedLine;
        protected int _SelectedLineIndex;                
        public List<IntersiteTransfer> Lines { get => _Lines; set => SetProperty(ref _Lines, value); }        
        public IntersiteTransfer SelectedLine { get => _SelectedLine; set => SetProperty(ref _SelectedLine, value); }        
        public int SelectedLineIndex { get => _SelectedLineIndex; set => SetProperty(ref _SelectedLineIndex, value); }
        public virtual ICommand NewCommand { get; protected set; }
        public virtual ICommand DetailCommand { get; protected set; }
        public virtual ICommand DeleteCommand { get; protected set; }
        public virtual ICommand EndCommand { get; protected set; }
        /// <summary>
        /// Has a private setter, unlike the other commands, and runs the same work as
        /// DetailCommand.
        /// </summary>
        public virtual ICommand DoubleTappedCommand { get; private set; }

        /// <summary>
        /// Every command observes CanNavigate, so the page's buttons are enabled and disabled
        /// together.
        /// </summary>
        public IntersiteTransferListPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        { 
            _IntersiteTransferService = IntersiteTransferServiceFactory.New();
            NewCommand = new DelegateCommand(DoNewCommand).ObservesCanExecute(() => CanNavigate); ;
            DetailCommand = new DelegateCommand(DoDetailCommand).ObservesCanExecute(() => CanNavigate);
            DeleteCommand = new DelegateCommand(DoDeleteCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
            DoubleTappedCommand = new DelegateCommand(DoDoubleTappedCommand).ObservesCanExecute(() => CanNavigate);
        }
               
        /// <summary>
        /// These handlers are async void because DelegateCommand takes an Action; each one awaits
        /// its task through ExecuteTask.
        /// </summary>
        protected virtual async void DoNewCommand()
        {
            await ExecuteTask(TryToCreateNewAndNavigateToDetail);            
        }
        protected virtual async void DoDetailCommand()
        {
            await ExecuteTask(TryToLoadAndNavigateToDetail);
        }
        protected virtual async void DoDeleteCommand()
        {
            await ExecuteTask(TryToDeleteIntersiteTransfer);
        }
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBackToMenu);            
        }
        protected virtual async void DoDoubleTappedCommand()
        {                        
            await ExecuteTask(TryToLoadAndNavigateToDetail);            
        }

        /// <summary>
        /// Records on the shared service that the list is one page back, then hands the service to
        /// the detail page under IntersiteTransferServiceKey.
        /// </summary>
        protected virtual async Task NavigateToDetailWithParameters()
        {            
            _IntersiteTransferService.NavigationDetailToList = navigation.NavigationUris.GoBack1Page;
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(IntersiteTransferService.IntersiteTransferServiceKey, _IntersiteTransferService);
            await NavigationService.NavigateAsync(navigation.NavigationUris.IntersiteTransferDetailPage, navigationParameters);            
        }
        /// <summary>
        /// Records two pages back instead of one, because in this flow the destination-site page
        /// comes before the detail page.
        /// </summary>
        protected virtual async Task NavigateToDestinationSitesWithParameters()
        {
            _IntersiteTransferService.NavigationDetailToList = navigation.NavigationUris.GoBack2Pages;
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(IntersiteTransferService.IntersiteTransferServiceKey, _IntersiteTransferService);
            await NavigationService.NavigateAsync(navigation.NavigationUris.IntersiteTransferDestinationSitesPage, navigationParameters);
        }

        protected virtual async Task NavigateBackToMenu()
        {           
            await NavigationService.GoBackAsync();            
        }                
        /// <summary>
        /// A failure during first initialization is logged and shown in a NavigationError alert
        /// instead of being thrown to the navigation framework.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {                
                // Only back navigation reloads here, so the list and selection are refreshed after
                // returning from the detail pages. The first arrival is handled by
                // InitializeAsync.
                if (parameters.GetNavigationMode().Equals(NavigationMode.Back))
                {
                    await ExecuteTaskWithParameters(DoInitialize, parameters);
                }
            }
            catch (Exception ex)
            {                
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Runs inside Task.Run. When the parameters lack the service key, the current service is
        /// kept and its list is copied into Lines again.
        /// </summary>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() => 
            {                                
                if (parameters.ContainsKey(IntersiteTransferService.IntersiteTransferServiceKey))
                {
                    _IntersiteTransferService = parameters.GetValue<IIntersiteTransferService>(IntersiteTransferService.IntersiteTransferServiceKey);
                }

                SetPropertiesFromIntersiteTransferService();
            });
        }
        protected virtual async Task TryToCreateNewAndNavigateToDetail()
        {
            try
            {                
                // An empty destination code leads to a transfer with no destination site and sends
                // the user to the destination-site page to pick one first.
                if (_IntersiteTransferService.IntersiteTransferTransaction.IntersiteTransferDestinationSite == "")
                {
                    await CreateNewIntersiteTransfer(null);
                    await NavigateToDestinationSitesWithParameters();
                }
                else
                {
                    // Drops the user's own site before the lookup. For example, with current site
                    // A, destinations A, B and C, and transaction destination B, the transfer is
                    // created for B and the detail page opens. With transaction destination A, no
                    // match remains and the NoDestinationFacility alert is shown.
                    List<Site> allSitesMinusCurrenSite = SiteFactory.ListeDestinations;                    
                    allSitesMinusCurrenSite.RemoveAll(site => site.Code == User.Current.Site.Code);
                    if (allSitesMinusCurrenSite.Exists(Site => Site.Code == _IntersiteTransferService.IntersiteTransferTransaction.IntersiteTransferDestinationSite))
                    {
                        await CreateNewIntersiteTransfer(allSitesMinusCurrenSite.Find(Site => Site.Code == _IntersiteTransferService.IntersiteTransferTransaction.IntersiteTransferDestinationSite));
                        await NavigateToDetailWithParameters();
                    }
                    else
                    {
                        await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoDestinationFacility", Config.SelectedLanguage), Common.ResourceManager.GetString("Error", Config.SelectedLanguage));
                    }
                }
            }
            catch (Exception exception)
            {                                                
                // Any failure while creating or navigating ends here as an Error alert, and the
                // page stays on the list.
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), exception.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
                
        /// <summary>
        /// Builds a fresh transfer for the current user and sets its destination, which is null on
        /// the no-destination path. The transaction is then replaced with one built without a
        /// transfer.
        /// </summary>
        protected virtual async Task CreateNewIntersiteTransfer(Site pDestinationSite)
        {
            await Task.Run(() => { _IntersiteTransferService.IntersiteTransfer = IntersiteTransferFactory.New(User.Current); _IntersiteTransferService.IntersiteTransfer.SiteDestination = pDestinationSite; });            
            await ReloadIntersiteTransaction();            
        }
        protected virtual async Task ReloadIntersiteTransaction()
        {            
            await Task.Run(() => { _IntersiteTransferService.IntersiteTransferTransaction = IntersiteTransferTransactionFactory.GetIntersiteTransferTransaction(null); });
        }
        protected virtual async Task TryToLoadAndNavigateToDetail()
        {                    
            // These locals carry the outcome out of Task.Run, so the exception is caught on the
            // worker and the alert is shown only after the await.
            bool isIntersiteTransferDetailsAccessible = false;
            string errorMessage = string.Empty;

            if (IsSelectedLineValid())
            {
                await Task.Run(() => 
                { 
                    try 
                    { 
                        // Sets the transaction and the transfer on the service before navigation,
                        // because the detail page receives that same service.
                        LoadIntersiteTransfer(SelectedLine);
                        isIntersiteTransferDetailsAccessible = true;
                    }
                    catch(Exception ex)
                    {
                        isIntersiteTransferDetailsAccessible = false;
                        errorMessage = ex.Message;
                    }
                });

                if (isIntersiteTransferDetailsAccessible)
                {
                    await NavigateToDetailWithParameters();
                }
                else
                {
                    // A load failure shows the exception message under the IncorrectScan title,
                    // and no navigation happens.
                    await PageDialogService.DisplayAlertAsync(translations.message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), errorMessage, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                }
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        protected virtual async Task TryToDeleteIntersiteTransfer()
        {
            try
            {
                // When nothing is selected, the delete does nothing and no message is shown.
                if (IsSelectedLineValid())
                {
                    await Task.Run(() => { DeleteIntersiteTransfer(); });
                    // Refreshes the list from the service, filtered by the transaction's
                    // destination site code, and then selects the first remaining line.
                    _IntersiteTransferService.IntersiteTransferList = _IntersiteTransferService.DoGetIntersiteTransferList(_IntersiteTransferService.IntersiteTransferTransaction.IntersiteTransferDestinationSite);
                    SetPropertiesFromIntersiteTransferService();
                }
            }
            catch (Exception ex)
            {                                
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual bool IsSelectedLineValid()
        {
            // Checks only for null. The selected transfer is not checked against Lines.
            return (SelectedLine != null);
        }
        protected virtual void SetPropertiesFromIntersiteTransferService()
        {
            // Assigns the service's list object itself, so Lines and the service list are the same
            // object.
            Lines = _IntersiteTransferService.IntersiteTransferList;            
            SelectLineByDefault();
        }
        protected virtual void SelectLineByDefault()
        {
            // On an empty list SelectedLine is cleared.
            if (!Lines.Count.Equals(0))
            {
                // After a load or a delete, the first line becomes the selection, so Detail and
                // Delete act on it unless the user picks another line.
                SelectedLine = Lines.First();
            }
            else
            {
                SelectedLine = null;
            }
        }
        /// <summary>
        /// Builds the transaction from the transfer before storing the transfer, so both describe
        /// the same selected line.
        /// </summary>
        protected virtual void LoadIntersiteTransfer(IntersiteTransfer pIntersiteTransfer)
        {
            _IntersiteTransferService.IntersiteTransferTransaction = IntersiteTransferTransactionFactory.GetIntersiteTransferTransaction(pIntersiteTransfer);
            _IntersiteTransferService.IntersiteTransfer = pIntersiteTransfer;
        }
        protected virtual void DeleteIntersiteTransfer()
        {
            // Deletes by the selected line's Numero. TryToDeleteIntersiteTransfer checks
            // SelectedLine before calling this.
            _IntersiteTransferService.DeleteIntersiteTransfer(SelectedLine.Numero);
        }        
    }
}
