/*
 * View model for a page that lists the pallets of a preparation in progress and lets the user pick
 * or print one. On navigation, InitializeAsync runs DoInitialize, which takes the preparation and
 * pallet services from the navigation parameters, fills Lines from the preparation's pallet list
 * and preselects the first pallet. Ok goes back and hands the preparation service and the chosen
 * pallet to the previous page. End goes back with no parameters. Print sends the selected pallet's
 * SSCC to the pallet service and reports the outcome in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class PreparationInProgressListPageViewModel : ViewModelBase
    {

        #region -- Public properties --

        /// <summary>
        /// Filled from the preparation service's PalletsList during initialization and not reloaded
        /// anywhere else in this class.
        /// </summary>
        protected List<Pallet> _Lines;
        public List<Pallet> Lines
        {
            get { return _Lines; }
            set { SetProperty(ref _Lines, value); }
        }

        protected Pallet _SelectedLine;
        public Pallet SelectedLine
        {
            get { return _SelectedLine; }
            set { SetProperty(ref _SelectedLine, value); }
        }

        /// <summary>
        /// Set to 0 together with SelectedLine when the default is chosen; after that, this class
        /// does not keep it in step with SelectedLine.
        /// </summary>
        protected int _SelectedLineIndex;
        public int SelectedLineIndex
        {
            get { return _SelectedLineIndex; }
            set { SetProperty(ref _SelectedLineIndex, value); }
        }

        /// <summary>
        /// Both stay null until DoInitialize finds their keys in the navigation parameters;
        /// printing needs both, and loading the list needs the preparation service.
        /// </summary>
        protected IPreparationService _PreparationService;
        protected IPalletService _PalletService;

        #endregion

        public virtual ICommand OkCommand { get; protected set; }

        public virtual ICommand EndCommand { get; protected set; }

        public virtual ICommand PrintPalletCommand { get; private set; }

        /// <summary>
        /// Each command observes CanNavigate, so the bound controls are enabled or disabled as that
        /// property changes.
        /// </summary>
        public PreparationInProgressListPageViewModel
            (
                INavigationService navigationService,
                IPageDialogService dialogService
            ) : base(navigationService, dialogService)
        {
            // Navigation
            OkCommand = new DelegateCommand(DoOkCommand)
                                .ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand)
                                .ObservesCanExecute(() => CanNavigate);
            PrintPalletCommand = new DelegateCommand(DoPrintPalletCommand)
                                        .ObservesCanExecute(() => CanNavigate);
        }

        #region -- Command methods --

        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToSelectPalletAndNavigateBackToDetails);
        }
        protected virtual async void DoEndCommand()
        {
            await ExecuteTask(NavigateBackToDetails);
        }
        protected virtual async void DoPrintPalletCommand()
        {
            await ExecuteTask(TryToPrintPallet);
        }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Called only after IsSelectedLineValid has passed, so the pallet passed back under
        /// PreparationSelectedPalletKey is never null; the same preparation service instance goes
        /// back with it.
        /// </summary>
        protected virtual async Task NavigateBackToDetailsWithParameters()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(PreparationService.PreparationServiceKey, _PreparationService);
            parameters.Add(PreparationService.PreparationSelectedPalletKey, SelectedLine);
            await NavigationService.GoBackAsync(parameters);
        }
        protected virtual async Task NavigateBackToDetails()
        {
            await NavigationService.GoBackAsync();
        }

        #endregion

        #region -- Interface INavigationAware implementation --

        /// <summary>
        /// A failure in DoInitialize, such as a missing preparation service, is logged and shown as
        /// an alert with the exception text instead of propagating, and the list is left unfilled.
        /// </summary>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await ExecuteTaskWithParameters
                        (
                            DoInitialize,
                            parameters
                        );
            }
            catch (Exception ex)
            {
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync
                                        (
                                            Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
                                            ex.Message,
                                            Common.ResourceManager.GetString("OK", Config.SelectedLanguage)
                                        );
            }
        }

        #endregion

        #region -- Interface IInitialize implementation --

        public virtual async Task DoInitialize(INavigationParameters parameters)
        {
            // The work runs on a thread-pool thread, so Lines and the selection are set off the
            // calling thread.
            await Task.Run(() =>
            {
                if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
                {
                    _PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);
                }
                if (parameters.ContainsKey(PalletService.PalletServiceKey))
                {
                    _PalletService = parameters.GetValue<IPalletService>(PalletService.PalletServiceKey);
                }

                // Must come after the service lookups, because it reads _PreparationService and
                // fails if that service was never supplied.
                SetPropertiesFromPreparationTransaction();
            });
        }
        #endregion

        #region -- Ok part of the screen --

        protected virtual async Task TryToSelectPalletAndNavigateBackToDetails()
        {
            if (IsSelectedLineValid())
            {
                await this.NavigateBackToDetailsWithParameters();
            }
            else
            {
                // The alert has an empty title and only explains that no pallet is selected; the
                // page stays open.
                await PageDialogService.DisplayAlertAsync
                                        (
                                            "",
                                            message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage),
                                            Common.ResourceManager.GetString("OK", Config.SelectedLanguage)
                                        );
            }
        }
        /// <summary>
        /// Only null counts as invalid; any pallet in the list is accepted.
        /// </summary>
        protected virtual bool IsSelectedLineValid()
        {
            return SelectedLine != null;
        }

        #endregion

        #region -- Private helpers --

        protected virtual void SetPropertiesFromPreparationTransaction()
        {
            Lines = _PreparationService.PalletsList;
            SetSelectedLineByDefault();
        }
        protected virtual void SetSelectedLineByDefault()
        {
            // With an empty list, SelectedLine stays as it was (null on first load), so Ok and
            // Print then report that no line is selected.
            if (Lines.Count > 0)
            {
                SelectedLine = Lines.First();
                SelectedLineIndex = 0;
            }
        }

        #endregion

        #region -- Print part of the screen --

        /// <summary>
        /// Every path ends in one alert, whose message is the success text, the exception text if
        /// printing threw, or the no-selection text.
        /// </summary>
        protected virtual async Task TryToPrintPallet()
        {
            string message;
            if (IsSelectedLineValid())
            {
                try
                {
                    await this.PrintPallet();
                    message = Common.ResourceManager.GetString("PrintOK", Config.SelectedLanguage);
                }
                catch (Exception ex)
                {
                    // The raw exception message is shown as is, with no translation.
                    message = ex.Message;
                }
            }
            else
            {
                message = translations.message.ResourceManager.GetString("NoLineSelected", Config.SelectedLanguage);
            }

            await PageDialogService.DisplayAlertAsync
                                        (
                                            "",
                                            message,
                                            Common.ResourceManager.GetString("OK", Config.SelectedLanguage)
                                        );
        }

        protected virtual async Task PrintPallet()
        {
            await Task.Run(() =>
            {
                // The label is printed with the transaction's DefaultEditionNumber, and the whole
                // preparation transaction is passed along with the selected pallet.
                _PalletService.PrintSscc(SelectedLine, _PreparationService.PreparationTransaction.DefaultEditionNumber,
                    _PreparationService.PreparationTransaction);
            });
        }


        #endregion
    }
}
