/*
 * A view model for a pallet-selection page in a preparation flow. It receives the preparation
 * service through navigation parameters and lists that preparation's overpackings as lines. The
 * user can scan or pick a pallet code, generate a new pallet, or leave. Picking a line copies its
 * code into the scan field. OK checks the scan first against the preparation's list and then
 * against stock; on success it goes back with the service and the chosen overpacking. The
 * OverPacking property is shared state: lookups, stock checks and new-pallet generation all
 * overwrite it, and navigation sends whatever it holds.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using com.jallarel.dotnet.stocksrf.translations;
using System.Linq.Expressions;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class PreparationPalletizationPageViewModel : ViewModelBase
    {
        #region -- Members --
        /// <summary>
        /// Arrives through navigation parameters in DoInitialize rather than from a factory, so it
        /// stays null until initialization has run.
        /// </summary>
        protected IPreparationService _PreparationService;
        protected IOverPackingService _OverPackingService;
        protected IPalletizationService _PalletizationService;

        protected ObservableCollection<OverPacking> _Lines;
        protected int _SelectedLineIndex;
        protected OverPacking _SelectedLine;
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// Current candidate pallet. It can be set to null by a list lookup miss, replaced by an
        /// overpacking built for a stock check, or set by new-pallet generation.
        /// </summary>
        protected OverPacking _OverPacking;
        #endregion
        #region -- Public properties --
        public ObservableCollection<OverPacking> Lines
        {
            get { return _Lines; }
            set { SetProperty(ref _Lines, value); }
        }

        public OverPacking SelectedLine
        {
            get { return _SelectedLine; }
            // Picking a row works like scanning it, because the code is copied into Scan; a null
            // selection leaves the scan unchanged.
            set { SetProperty(ref _SelectedLine, value);
                SetScanValueFromSelectedLine();
            }
        }
        public int SelectedLineIndex
        {
            get { return _SelectedLineIndex; }
            set { SetProperty(ref _SelectedLineIndex, value); }
        }
        public ValidatableObject<string> Scan
        {
            get { return _Scan; }
            set { SetProperty(ref _Scan, value); }
        }

        public OverPacking OverPacking
        {
            get { return _OverPacking; }
            set { SetProperty(ref _OverPacking, value); }
        }
        #endregion
        #region -- Public virtual properties --
        public virtual ICommand OkCommand { get; protected set; }
        public virtual ICommand NewPalletCommand { get; protected set; }
        public virtual ICommand EndCommand { get; protected set; }
        #endregion
        #region -- Constructors --
        public PreparationPalletizationPageViewModel(INavigationService navigationService, IPageDialogService dialogService) :
            base(navigationService, dialogService)
        {
            //initialize public properties
            Scan = new ValidatableObject<string>(true);
            // The scan counts as valid only when it is non-empty.
            IValidationRule<string> rule1 = new IsNotNullOrEmptyRule<string> ();
            Scan.Validations.Add(rule1);

            //initialize services
            _OverPackingService = OverPackingServiceFactory.New();
            _PalletizationService = PalletizationServiceFactory.New();

            // initialize commands
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            NewPalletCommand = new DelegateCommand(DoNewPalletCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }
        #endregion
        #region - Commands -
        /// <summary>
        /// Controls the scan and goes back to details with the selected pallet
        /// </summary>
        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToControlScanAndNavigateToDetails);
        }
        protected virtual async void DoNewPalletCommand()
        {
            await ExecuteTask(TryToPrintAndSelectNewPallet);
        }
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBackToDetails);
        }
        #endregion
        #region - Lifecycle -
        /// <summary>
        /// Initializes the page with navigation parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            //do not call base class intializeASync to be sure that command execution is not taking place before initialization
            try
            {
                // Initialization failures are logged and shown in a navigation-error alert instead
                // of propagating to the caller.
                await ExecuteTaskWithParameters(DoInitialize, parameters);
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Initializes page with asynchronous navigation parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            await Task.Run(() =>
            {
                // If the key is absent, any previously held service is kept.
                if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                {
                    _PreparationService = parameters.GetValue<PreparationService>(PreparationService.PreparationServiceKey);
                }

                //Set public properties
                SetPropertiesFromPreparationTransaction();
            });
        }
        #endregion
        #region - Utilities -
        protected virtual async Task NavigateBackToDetailsWithParameters(OverPacking overPacking)
        {
            NavigationParameters parameters = new NavigationParameters();
            // The previous page gets back both the preparation service and the chosen overpacking
            // under the service's keys.
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            parameters.Add(PreparationService.PreparationSelectedOverpackingKey, overPacking);
            await NavigationService.GoBackAsync(parameters);
         }
        protected virtual async Task NavigateBackToDetails()
        {            
            // Goes back with no parameters, so ending the page returns no pallet.
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task TryToControlScanAndNavigateToDetails()
        {
            try
            {
                // A rejected scan clears the field so the user can rescan; errors from lookups or
                // navigation are shown in an alert instead.
                if (await ControlScanValid(Scan.Value))
                {
                    await NavigateBackToDetailsWithParameters(OverPacking);
                }
                else
                {
                    Scan.Value = string.Empty;
                }
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        /// <summary>
        /// Determines if scan is valid
        /// </summary>
        /// <param name="scan"></param>
        /// <returns></returns>
        protected virtual async Task<bool> ControlScanValid(string scan)
        {
            // A code found in the preparation's list is accepted without a stock query. A code
            // missing from the list but present in stock shows PalletAlreadyInUse and is rejected.
            // A code found in neither is accepted as a new pallet. An empty scan is rejected
            // without a message.
            if (!string.IsNullOrEmpty(scan))
            {
                if (await IsSsccInOverPackingsList(scan)) return true;
                else if (await IsOverPackingExistInStock(scan))
                {
                    await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), Common.ResourceManager.GetString("PalletAlreadyInUse", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                    return false;
                }
                else return true;
            }
            else return false;
        }
        protected virtual async Task<bool> IsSsccInOverPackingsList(string scan)
        {
            await GetOverPackingInOverPackingsList(scan);
            // The answer rests on OverPacking, which the lookup has just set; a miss leaves it
            // null.
            if (OverPacking != null) return true;
            else return false;
        }
        protected virtual async Task GetOverPackingInOverPackingsList(string scan)
        {
            await Task.Run(() =>
            {
                // List.Find returns the first overpacking whose Code equals the scan exactly
                // (ordinal, case-sensitive), or null if none matches.
                OverPacking = _PreparationService.OverPackingsList.Find(S => S.Code.Equals(scan));
            });
        }
        /// <summary>
        /// Determines if an overpacking with the scanned code already exists in stock
        /// </summary>
        /// <param name="scan"></param>
        /// <returns></returns>
        protected virtual async Task<bool> IsOverPackingExistInStock(string scan)
        {
            if(!string.IsNullOrEmpty(scan))
            {
                // The candidate built from the scanned code stays in OverPacking, so an accepted
                // new code is what OK sends back.
                OverPacking = OverPackingFactory.New(scan, false, null);
                if (await IsOverPackingExistInStock(OverPacking)) return true;
                else return false;
            }
            return false;
        }
        protected virtual async Task <bool> IsOverPackingExistInStock(OverPacking overPacking)
        {
            bool isOverPackingExistInStock = false;
            await Task.Run(() =>
            {
                // The query reads the OverPacking property rather than the parameter; both point
                // to the same object here because the caller passes the property.
                isOverPackingExistInStock = _OverPackingService.IsOverPackingExistInStock(OverPacking);
            });
            return isOverPackingExistInStock;
        }

        protected virtual bool IsSelectedLineValid()
        {
            return SelectedLine != null;
        }
        protected virtual void SetPropertiesFromPreparationTransaction()
        {
            // The ObservableCollection copies the items at initialization, so later changes to
            // OverPackingsList do not show in Lines.
            Lines = new ObservableCollection<OverPacking>(_PreparationService.OverPackingsList);
        }

        protected virtual async Task TryToPrintAndSelectNewPallet()
        {
            try
            {
                await StartNewPallet();
            }
            catch (Exception ex)
            {
                // Generation errors are shown with an empty title.
                await PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }
        protected virtual void SetScanValueFromSelectedLine()
        {
            if(IsSelectedLineValid())
            {
                Scan.Value = SelectedLine.Code;
            }
        }
        protected virtual async Task StartNewPallet()
        {
            await Task.Run(() =>
            {
                // Runs off the UI thread. Afterwards the new overpacking is read from the service
                // and its code is placed in the scan field, ready to confirm with OK.
                _PalletizationService.GenerateOverpacking();
            });
            OverPacking = _PalletizationService.OverPacking;
            Scan.Value = OverPacking.Code;
        }
        #endregion
    }
}
