/*
 * Backs the page where the user picks the destination site of an inter-site transfer. Prism calls
 * InitializeAsync with navigation parameters that carry the transfer service. The destination list
 * then comes from the site factory, minus the current user's own site. Confirming a selection, by
 * the OK button or a double tap, creates a fresh transfer for the current user, stores the chosen
 * site on it, and opens the detail page. If nothing is selected, an alert is shown instead. The
 * End command goes back. Both routes pass the same service instance under the same key, so it is
 * the state carried between pages.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class IntersiteTransferDestinationSitesPageViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Site destination selectionné dans la liste
        /// </summary>
        protected com.jallarel.dotnet.stocksrf.models.Site _SelectedDestinationSite;
        public com.jallarel.dotnet.stocksrf.models.Site SelectedDestinationSite
        {
            get { return _SelectedDestinationSite; }
            set { SetProperty(ref _SelectedDestinationSite, value); }
        }

        /// <summary>
        /// Site destination pour l'inter-site transfer
        /// </summary>
        protected List<com.jallarel.dotnet.stocksrf.models.Site> _DestinationSiteLines;
        public List<com.jallarel.dotnet.stocksrf.models.Site> DestinationSiteLines
        {
            get { return _DestinationSiteLines; }
            set { SetProperty(ref _DestinationSiteLines, value); }
        }

        /// <summary>
        /// Index du site destination selectionné dans la liste
        /// </summary>
        protected int _SelectedDestinationSiteIndex;
        public int SelectedDestinationSiteIndex
        {
            get { return _SelectedDestinationSiteIndex; }
            set { SetProperty(ref _SelectedDestinationSiteIndex, value); }
        }

        #endregion

        #region Web services & services

        /// <summary>
        /// Assigned only in InitializeAsync, and only when the parameters contain the service key.
        /// Creating a transfer relies on it having been received there.
        /// </summary>
        protected com.jallarel.dotnet.stocksrf.services.interfaces.IIntersiteTransferService _IntersiteTransferService;

        #endregion

        #region Commands

        public ICommand OkCommand { get; private set; }

        public ICommand EndCommand { get; private set; }

        public ICommand DoubleTappedCommand { get; private set; }

        #endregion

        #region Constructeur

        /// <summary>
        /// The title is looked up in the menu resources for the language held in the web service
        /// configuration.
        /// </summary>
        public IntersiteTransferDestinationSitesPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            this.Title = translations.Menu.ResourceManager.GetString("InterSiteTransferSelectDestinationSite", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage);

            // ObservesCanExecute makes Prism re-evaluate CanExecute whenever CanNavigate raises a
            // change, so each command is enabled only while CanNavigate is true.
            this.OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => this.CanNavigate);
            this.EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => this.CanNavigate);
            // A double tap on a line runs the same path as the OK button.
            this.DoubleTappedCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => this.CanNavigate);
            // Starts with an empty list so bindings have a non-null source before InitializeAsync
            // loads the destinations.
            this.DestinationSiteLines = new List<com.jallarel.dotnet.stocksrf.models.Site>();
        }

        #endregion

        #region Methodes privees

        /// <summary>
        /// Valide la selection du site destination et navigue ver la page suivante
        /// </summary>
        protected async void DoOkCommand()
        {
            // The check, the creation and the navigation run through the base class ExecuteTask
            // wrapper.
            await ExecuteTask(VerifySelectedDestinationSiteAndNavigateToDetail);
        }

        /// <summary>
        /// Retourne a la page precedente
        /// </summary>
        protected async void DoEndCommand()
        {
            // Goes back through the same ExecuteTask wrapper used by the OK path.
            await ExecuteTask(NavigateBackWithParameters);
        }

        /// <summary>
        /// Verifie si un site destination est selectionne
        /// </summary>
        protected async Task VerifySelectedDestinationSiteAndNavigateToDetail()
        {
            //Navigue que si un site destination est selectionne
            if (this.SelectedDestinationSite == null)
            {
                // The alert has an empty title, the localized no-selection message and an OK
                // button. Nothing is created and the page stays open.
                await PageDialogService.DisplayAlertAsync("", translations.message.ResourceManager.GetString("NoLineSelected", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", com.jallarel.dotnet.stockrf.webservices.Config.SelectedLanguage));
            }

            else
            {
                // The transfer is created first so that the service handed to the detail page
                // already holds the new transfer with its destination set.
                await CreateNewIntersiteTransfer();
                await NavigateToDetailWithParameters();
            }
        }

        /// <summary>
        /// Creer un nouvel inter-site transfer
        /// </summary>
        protected async Task CreateNewIntersiteTransfer()
        {
            await Task.Run(() =>
            {
                // Any transfer already held by the service is replaced by a new one built for the
                // current user.
                _IntersiteTransferService.IntersiteTransfer = com.jallarel.dotnet.stocksrf.models.factories.IntersiteTransferFactory.New(com.jallarel.dotnet.stocksrf.models.User.Current);
                // The destination is assigned on the service's transfer after the factory call
                // that creates it.
                _IntersiteTransferService.IntersiteTransfer.SiteDestination = SelectedDestinationSite;
            });
        }

        /// <summary>
        /// Navigue vers la page precedente avec parametres
        /// </summary>
        protected async Task NavigateBackWithParameters()
        {
            var Parameters = new NavigationParameters();
            // The service is handed back to the previous page, so whatever it holds at this point
            // is what that page receives.
            Parameters.Add(services.IntersiteTransferService.IntersiteTransferServiceKey, this._IntersiteTransferService);

            await this.NavigationService.GoBackAsync(Parameters);
        }

        /// <summary>
        /// Navigue ver la page du detail de l'inter site transfer
        /// </summary>
        protected async Task NavigateToDetailWithParameters()
        {
            var Parameters = new NavigationParameters();
            Parameters.Add(services.IntersiteTransferService.IntersiteTransferServiceKey, this._IntersiteTransferService);

            // Uses the same service key as the back route, so the detail page reads it the same
            // way this page does in InitializeAsync.
            await this.NavigationService.NavigateAsync(navigation.NavigationUris.IntersiteTransferDetailPage, Parameters);
        }

        #endregion

        #region Prism Methodes

        /// <summary>
        /// Initialise la page avec les parametres de la navigation
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                if (parameters.ContainsKey(services.IntersiteTransferService.IntersiteTransferServiceKey))
                {
                    this._IntersiteTransferService = parameters.GetValue<services.interfaces.IIntersiteTransferService>(services.IntersiteTransferService.IntersiteTransferServiceKey);
                }

                // Runs whether or not the key was present, because the destination list does not
                // depend on the service.
                SetPropertiesFromIntersiteTransferService();
            });
        }

        /// <summary>
        /// Assigne les proprietes de la page a partir de l'inter-site transfer
        /// </summary>
        protected virtual void SetPropertiesFromIntersiteTransferService()
        {
            // The filter below runs in place on whatever list object this property returns.
            this.DestinationSiteLines = models.factories.SiteFactory.ListeDestinations;
            // Excludes the user's own site by code. For example, if the destinations are A, B and
            // C and the current user's site code is B, the list keeps A and C.
            this.DestinationSiteLines.RemoveAll(Site => { return Site.Code == models.User.Current.Site.Code; });
        }

        #endregion
    }
}
