/*
 * Lets the user pick one in-progress overpacking, either from a list or by scanning its code, and
 * returns it to the previous page. InitializeAsync takes the palletization service from the
 * navigation parameters, copies its in-progress overpackings into Overpackings and preselects the
 * first one. The SelectedOverpacking setter and the scan lookup keep Scan.Value and the selection
 * in step. Ok and double-tap validate the scan, look up the matching overpacking and go back with
 * it as parameters. End goes back without passing anything.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class PalletizationSelectPageViewModel : ViewModelBase
    {
        protected IPalletizationService _PalletizationService;
        /// <summary>
        /// Holds the scanned or selected overpacking code; it is created in the constructor with a
        /// rule that rejects null or empty values.
        /// </summary>
        protected ValidatableObject<string> _Scan;
        protected ObservableCollection<OverPacking> _Overpackings;
        protected OverPacking _SelectedOverpacking;

        public ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        public ObservableCollection<OverPacking> Overpackings
        {
            get => _Overpackings;
            set => SetProperty(ref _Overpackings, value);
        }

        public OverPacking SelectedOverpacking
        {
            get => _SelectedOverpacking;
            // Each assignment also writes the new overpacking's Code into Scan, so the value
            // should be non-null.
            set
            {
                SetProperty(ref _SelectedOverpacking, value);
                SetScanValueWithSelectedOverpacking();
            }
        }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand DoubleTappedCommand { get; private set; }
        public virtual ICommand ScanFocusedCommand { get; private set; }
        public virtual ICommand ScanUnfocusedCommand { get; private set; }

        public PalletizationSelectPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Scan = new ValidatableObject<string>(true);
            var scanRulesValidator = new IsNotNullOrEmptyRule<string>();
            Scan.Validations.Add(scanRulesValidator);

            ScanFocusedCommand = new DelegateCommand<object>(new Action<object>(DoScanFocusedCommand));
            ScanUnfocusedCommand = new DelegateCommand<object>(new Action<object>(DoScanUnfocusedCommand));
            // Ok, End and double-tap re-evaluate their CanExecute whenever CanNavigate raises a
            // change.
            OkCommand = new DelegateCommand(new Action(DoOkCommand)).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(new Action(DoEndCommand)).ObservesCanExecute(() => CanNavigate);
            DoubleTappedCommand = new DelegateCommand(new Action(DoDoubleTappedCommand)).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual void DoScanFocusedCommand(object obj)
        {
            // The command parameter must be an Entry; any other type makes the cast throw
            // InvalidCastException.
            SetFocusEntry((Entry)obj);
        }

        protected virtual void DoScanUnfocusedCommand(object obj)
        {
        }

        public virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToControlSelectedSsccAndNavigateBack);
        }

        public virtual async void DoEndCommand()
        {
            await ExecuteTask(TryToNavigateBack);
        }

        /// <summary>
        /// Runs the same check-and-return flow as the Ok command.
        /// </summary>
        protected virtual async void DoDoubleTappedCommand()
        {
            await ExecuteTask(TryToControlSelectedSsccAndNavigateBack);
        }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // The lookup and copy run on a worker thread.
                await Task.Run(() =>
                {
                    // Without the service key the service stays unset, and the list and selection
                    // keep their previous values.
                    if (parameters.ContainsKey(services.PalletizationService.PalletizationServiceKey))
                    {
                        _PalletizationService = parameters.GetValue<IPalletizationService>(services.PalletizationService.PalletizationServiceKey);

                        SetPropertiesFromStockPalletizationTransaction();
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures while reading parameters are logged and shown to the user instead of
                // propagating out of InitializeAsync.
                LogException(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }

        protected virtual async Task NavigateBackWithParameters()
        {
            var navParams = new NavigationParameters();

            // The caller receives both the overpacking and its Packaging under separate keys.
            navParams.Add(services.PalletizationService.PalletizationSelectedOverpackingKey, SelectedOverpacking);
            navParams.Add(services.PalletizationService.PalletizationSelectedPackagingKey, SelectedOverpacking.Packaging);
            await NavigationService.GoBackAsync(navParams);
        }

        protected virtual void SetPropertiesFromStockPalletizationTransaction()
        {
            Overpackings = new ObservableCollection<OverPacking>(_PalletizationService.InProgressOverpackings);
            // With an empty list nothing is selected, so Scan keeps its previous value.
            if (Overpackings.Count > 0)
            {
                SelectedOverpacking = Overpackings.FirstOrDefault();
            }
        }

        protected virtual async Task TryToNavigateBack()
        {
            try
            {
                await NavigateBack();
            }
            catch (Exception ex)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), ex.Message, translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
            }
        }

        protected virtual async Task<bool> TryToControlSelectedSsccAndNavigateBack()
        {
            try
            {
                // Returns true only when the scan passes validation and matches an overpacking,
                // after navigating back.
                if(await ControlScanExistInOverpackingList())
                {
                    await NavigateBackWithParameters();
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                await PageDialogService.DisplayAlertAsync(translations.Common.ResourceManager.GetString("Error", Config.SelectedLanguage), translations.message.ResourceManager.GetString("IncorrectPallet", Config.SelectedLanguage), translations.Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                return false;
            }
        }

        protected virtual async Task<bool> ControlScanExistInOverpackingList ()
        {
            bool isOverpackingSelected = false;

            // An empty scan fails validation, so the lookup is skipped and the result is false.
            if (IsScanValid())
            {
                await SelectOverPackingFromScan();

                if (SelectedOverpacking != null)
                {
                    isOverpackingSelected = true;
                }
            }

            return isOverpackingSelected;
        }

        protected virtual bool IsScanValid()
        {
            return Scan.Validate();
        }

        protected virtual async Task SelectOverPackingFromScan()
        {
            await Task.Run(() =>
            {
                // First throws InvalidOperationException when no Code equals the scan. For
                // example, scanning a code absent from Overpackings raises that exception, which
                // TryToControlSelectedSsccAndNavigateBack catches. On a match, the setter writes
                // the same code back into Scan.
                SelectedOverpacking = Overpackings.ToList().First(S => S.Code.Equals(Scan.Value));
            });
        }

        protected virtual void SetScanValueWithSelectedOverpacking()
        {
            // Reads Code directly, so this runs only with a non-null selection.
            Scan.Value = SelectedOverpacking.Code;
        }
    }
}
