/*
 * Lets the operator choose a packaging from the list held by the palletization service passed in
 * navigation, either by tapping a row or by scanning a code. Initialization copies the service's
 * Packagings into Lines and preselects the first one, whose code then fills Scan through the
 * SelectedLine setter. OK, double tap and the scan entry's completion all run the same check: Scan
 * must be non-empty and exactly equal to the Code of a listed packaging. A match goes back under
 * PalletizationSelectedPackagingKey, while End goes back with no parameter, so the caller gets no
 * packaging.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Lists the packagings that the service loaded (XPALSELPAC) and returns the one picked or
    /// scanned to the previous palletization page.
    /// </summary>
    public class PalletizationSelectPackagingPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only when the navigation parameters carry it under PalletizationServiceKey, and read
        /// once during initialization for its Packagings.
        /// </summary>
        protected IPalletizationService _PalletizationService;
        protected ValidatableObject<string> _Scan;
        /// <summary>
        /// A new collection filled from the service's Packagings, so adding or removing items here
        /// does not change the service's list.
        /// </summary>
        protected ObservableCollection<Packaging> _Lines;
        protected Packaging _SelectedLine;

        public ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        public ObservableCollection<Packaging> Lines
        {
            get => _Lines;
            set => SetProperty(ref _Lines, value);
        }

        /// <summary>
        /// Picking a line copies its code into Scan, so OK returns the picked line.
        /// </summary>
        public Packaging SelectedLine
        {
            get => _SelectedLine;
            set
            {
                SetProperty(ref _SelectedLine, value);
                // A null selection, for example from an empty list, leaves Scan untouched, so a
                // code typed or scanned by hand stays in place.
                if (value != null)
                {
                    Scan.Value = value.Code;
                }
            }
        }

        public virtual ICommand OkCommand { get; private set; }
        public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand DoubleTappedCommand { get; private set; }
        public virtual ICommand EntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

        public PalletizationSelectPackagingPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Scan = new ValidatableObject<string>(true);
            // This rule is what makes Validate fail on a null or empty scan, so OK does nothing
            // until a code is entered.
            Scan.Validations.Add(new IsNotNullOrEmptyRule<string>());

            // The view passes the entry control as the command parameter; the cast throws if it is
            // anything else.
            EntryFocusedCommand = new DelegateCommand<object>(obj => SetFocusEntry((Entry)obj));
            // Pressing return in the scan entry runs the same OK path, and this command does not
            // observe CanNavigate as the button commands do.
            ScanEntryCompletedCommand = new DelegateCommand<object>(obj => DoOkCommand());
            // OK and double tap share DoOkCommand, and both are enabled only while CanNavigate is
            // true.
            OkCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            DoubleTappedCommand = new DelegateCommand(DoOkCommand).ObservesCanExecute(() => CanNavigate);
            EndCommand = new DelegateCommand(DoEndCommand).ObservesCanExecute(() => CanNavigate);
        }

        protected virtual async void DoOkCommand()
        {
            await ExecuteTask(TryToSelectPackagingAndNavigateBack);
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
            // Without the service key Lines stays null; the null-conditional lookup then finds no
            // packaging and the IncorrectScan error is shown.
            if (parameters.ContainsKey(PalletizationService.PalletizationServiceKey))
            {
                _PalletizationService = parameters.GetValue<IPalletizationService>(PalletizationService.PalletizationServiceKey);
                Lines = new ObservableCollection<Packaging>(_PalletizationService.Packagings);
                // Preselecting the first packaging puts its code into Scan, so an immediate OK
                // returns that packaging; an empty list gives null and leaves Scan empty.
                SelectedLine = Lines.FirstOrDefault();
            }
        }

        /// <summary>
        /// The scanned code must be one of the listed packagings; the match is exact.
        /// </summary>
        protected virtual async Task TryToSelectPackagingAndNavigateBack()
        {
            if (!Scan.Validate())
            {
                return;
            }
            // string.Equals is ordinal and case-sensitive, so a scan of "abc" does not match a
            // packaging coded "ABC".
            Packaging packaging = Lines?.FirstOrDefault(p => p.Code.Equals(Scan.Value));
            if (packaging == null)
            {
                await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("Error", Config.SelectedLanguage), message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                // Clearing Scan readies the entry for a new scan after the error is dismissed.
                Scan.Value = string.Empty;
                return;
            }
            // The previous page reads the chosen Packaging from PalletizationSelectedPackagingKey;
            // this page only returns it and does not change the service.
            await NavigationService.GoBackAsync(new NavigationParameters { { PalletizationService.PalletizationSelectedPackagingKey, packaging } });
        }
    }
}
