/*
 * Runs a Prism page that lists the stock lines of a stock consultation transaction and checks a
 * scanned code against them. Navigation parameters supply the services, the preparation line and
 * the item, and the grid columns and lines are then taken from the stock consultation service's
 * transaction. Scanning or pressing validate checks the code. A non-empty code equal to some
 * line's pallet or location code goes back with the service, a return flag and the scanned value;
 * any other code shows an alert. The scan field is emptied after every attempt, and the end
 * command goes back with only the return flag.
 */
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using message = com.jallarel.dotnet.stocksrf.translations.message;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
	public class PreparationStockPageViewModel : ViewModelBase
	{
		#region ---------------- Attributs ----------------
		/// <summary>
		/// Set only from navigation parameters in InitializeAsync; SetPropertiesFromTransaction
		/// dereferences it, so the StockConsultationServiceKey parameter must be present.
		/// </summary>
		protected IStockConsultationService _StockConsultationService;
		protected IPreparationService _PreparationService;
		/// <summary>
		/// Scanned code; reset to an empty string after every validation attempt.
		/// </summary>
		protected ValidatableObject<string> _Scan;
        protected Item _Item;
	    protected PreparationSheetLine _PreparationSheetLine;
        /// <summary>
        /// Searched by ScanIsPalletCode and ScanIsLocationCode; null until
        /// SetPropertiesFromTransaction runs.
        /// </summary>
        protected List<ElementTransactionRF> _Lines;
        protected ElementTransactionRF _SelectedLine;
        protected ColumnConfig _ColumnConfig;
        protected Columns _Columns;
		#endregion

		#region ------------- Accesseurs -------------
		public ValidatableObject<string> Scan
		{
			get => _Scan;
			set => SetProperty(ref _Scan, value);
		}
        public Item Item
        {
            get => _Item;
            set => SetProperty(ref _Item, value);
        }
		public PreparationSheetLine PreparationSheetLine
		{
			get => _PreparationSheetLine;
			set => SetProperty(ref _PreparationSheetLine, value);
		}
        public ColumnConfig ColumnConfig
        {
            get => _ColumnConfig;
            set => SetProperty(ref _ColumnConfig, value);
        }
        public ElementTransactionRF SelectedLine
        {
            get => _SelectedLine;
            set => SetProperty(ref _SelectedLine, value);
        }
        public List<ElementTransactionRF> Lines
        {
            get => _Lines;
            set => SetProperty(ref _Lines, value);
        }
        public Columns Columns
        {
            get => _Columns;
            set => SetProperty(ref _Columns, value);
        }
		public virtual ICommand ValidateCommand { get; private set; }
		public virtual ICommand EndCommand { get; private set; }
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }

		#endregion

		#region --------------- Constructeur ---------------
		public PreparationStockPageViewModel(INavigationService navigationService,
			IPageDialogService dialogService) :base (navigationService, dialogService)
		{
            Scan = new ValidatableObject<string>(true);
		    // This single rule rejects null or empty input, so Validate fails before the line
		    // lookups run on an empty scan.
		    IValidationRule<string> _ = new IsNotNullOrEmptyRule<string>();
			Scan.Validations.Add(_);

            _Columns = new Columns();
			// Both commands can execute only while CanNavigate is true, and are re-evaluated when
			// that property changes.
			ValidateCommand = new DelegateCommand(DoValidateCommand)
				.ObservesCanExecute(() => CanNavigate);
			EndCommand = new DelegateCommand(DoEndCommand)
				.ObservesCanExecute(() => CanNavigate);
            // The command parameter is the Entry control itself; DoScanEntryFocusedCommand casts
            // it, so any other type throws InvalidCastException.
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
		}
		#endregion

		#region -------------- Methodes --------------
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            Entry scanEntry = (Entry)obj;
            scanEntry.Focus();
        }

        /// <summary>
        /// Completing an empty entry does nothing; otherwise it takes the same path as the validate
        /// button.
        /// </summary>
        protected virtual void DoScanEntryCompletedCommand(object obj)
        {
            if(!string.IsNullOrEmpty(Scan.Value))
            {
                DoValidateCommand();
            }
        }

		/// <summary>
		/// async void because command delegates return void; the work runs inside the base class's
		/// ExecuteTask.
		/// </summary>
		protected virtual async void DoValidateCommand()
		{
			await ExecuteTask(TryToReturnItemStockLine);
		}

		protected virtual async void DoEndCommand()
		{
			await ExecuteTask(NavigateBack);
		}

		/// <summary>
		/// Each parameter is read only when its key is present, inside a thread-pool task, and then
		/// columns and lines are built. Without the stock consultation service key,
		/// SetPropertiesFromTransaction throws, and the exception is logged and shown as a
		/// navigation error alert.
		/// </summary>
		public async override Task InitializeAsync(INavigationParameters parameters)
		{
			try
			{
				await Task.Run(() =>
				{
					if (parameters.ContainsKey(PreparationService.PreparationServiceKey))
					{
						_PreparationService = parameters.GetValue<IPreparationService>(PreparationService.PreparationServiceKey);
					}
					if (parameters.ContainsKey(PreparationService.PreparationLineKey))
					{
						_PreparationSheetLine = parameters.GetValue<PreparationSheetLine>(PreparationService.PreparationLineKey);
					}
					if (parameters.ContainsKey(StockConsultationService.StockConsultationServiceKey))
					{
						_StockConsultationService = parameters.GetValue<IStockConsultationService>(StockConsultationService.StockConsultationServiceKey);
					}
					if (parameters.ContainsKey(StockConsultationService.StockConsultationItemKey))
                    {
                        Item = parameters.GetValue<Item>(StockConsultationService.StockConsultationItemKey);
					}
					SetPropertiesFromTransaction();
				});

			}
			catch (Exception ex)
			{
                LogException(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage), ex);
				await PageDialogService.DisplayAlertAsync(Common.ResourceManager.GetString("NavigationError", Config.SelectedLanguage),
					ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
		}

		/// <summary>
		/// Reads Scan.Value while building the parameters, which happens before
		/// TryToReturnItemStockLine's finally block empties it, because this call is awaited.
		/// </summary>
		protected virtual async Task NavigateBackWithParameters()
		{
			NavigationParameters navigationParams = new NavigationParameters();

			navigationParams.Add(StockConsultationService.StockConsultationServiceKey, _StockConsultationService);
            navigationParams.Add(StockConsultationService.StockConsultationReturnKey, true);
            navigationParams.Add(StockConsultationService.StockConsultationScanOriginKey, Scan.Value);

            await NavigationService.GoBackAsync(navigationParams);
		}

		/// <summary>
		/// Used by the end command: sends only the return flag, with no service or scanned value.
		/// </summary>
		protected virtual async Task NavigateBack()
		{
			NavigationParameters navigationParams = new NavigationParameters();

			navigationParams.Add(StockConsultationService.StockConsultationReturnKey, true);

			await NavigationService.GoBackAsync(navigationParams);
		}

		/// <summary>
		/// Lines holds the transaction's own list rather than a copy, and Columns is rebuilt from
		/// the transaction's column config.
		/// </summary>
		protected virtual void SetPropertiesFromTransaction()
		{
            ColumnConfig = _StockConsultationService.StockConsultationTransaction.ColumnConfig;
            Columns = ColumnConfig.SetColumns();
            Lines = _StockConsultationService.StockConsultationTransaction.LinesTransaction;
		}

        /// <summary>
        /// Exceptions from the check or the navigation appear in an untitled alert. The finally
        /// block empties the scan whether the code matched, was rejected or threw.
        /// </summary>
        protected virtual async Task TryToReturnItemStockLine()
		{
			try
			{
                await ControlScan();
			}
			catch (Exception ex)
			{
				await PageDialogService.DisplayAlertAsync("", ex.Message, Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
			}
            finally
            {
                Scan.Value = string.Empty;
            }
		}

        protected virtual async Task ControlScan()
		{
            if(IsScanValid())
            {
                await NavigateBackWithParameters();
            }
            else
            {
                // The alert text comes from ErrorMessage in the base class.
                await PageDialogService.DisplayAlertAsync(message.ResourceManager.GetString("IncorrectScan", Config.SelectedLanguage), 
                                                          ErrorMessage, 
                                                          Common.ResourceManager.GetString("OK", Config.SelectedLanguage));
                Scan.Value = string.Empty;
            }
		}

        /// <summary>
        /// The non-empty check short-circuits before any lookup, and pallet codes are tried before
        /// location codes. Example: a scan equal only to one line's CodeEmplacement fails the
        /// pallet check, passes the location check and returns true.
        /// </summary>
        protected virtual bool IsScanValid()
        {
            return Scan.Validate() && (ScanIsPalletCode(Scan.Value) || ScanIsLocationCode(Scan.Value));
        }

        protected virtual bool ScanIsPalletCode(string scan)
		{
            // Uses string.Equals, an exact case-sensitive ordinal match; a line with a null
            // CodePalette throws, and that exception ends in TryToReturnItemStockLine's alert.
            return Lines.Exists(x => x.LigneStock.CodePalette.Equals(scan));
		}

        protected virtual bool ScanIsLocationCode(string scan)
        {
            // Reached only when no pallet code matched; the same exact-match and null rules apply
            // to CodeEmplacement.
            return Lines.Exists(x => x.LigneStock.CodeEmplacement.Equals(scan));
        }
		#endregion
	}
}
