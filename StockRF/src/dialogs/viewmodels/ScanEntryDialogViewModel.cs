using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using Prism.Commands;
using System.Windows.Input;
using Xamarin.Forms;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stocksrf.messages;
using Prism.AppModel;

namespace com.jallarel.dotnet.stocksrf.dialogs.viewmodels
{
    /// <summary>
    /// ViewModel for demonstration displays
    /// </summary>
    public class ScanEntryDialogViewModel : BindableBase, IDialogAware, IPageLifecycleAware
    {
        #region Protected fields
        protected string _Designation;
        protected bool _IsEntryFocused;
        protected ValidatableObject<string> _Scan;
        #endregion

        #region Public accessors

        /// <summary>
        /// Scan property
        /// </summary>
        public virtual ValidatableObject<string> Scan
        {
            get => _Scan;
            set => SetProperty(ref _Scan, value);
        }

        /// <summary>
        /// Designation property
        /// </summary>
        public virtual string Designation
        {
            get => _Designation;
            set {
                SetProperty(ref _Designation, value);
                SendMessageFocus();
            }
        }

        /// <summary>
        /// IsEntryFocused property
        /// </summary>
        public virtual bool IsEntryFocused
        {
            get => _IsEntryFocused;
            set => SetProperty(ref _IsEntryFocused, value);
        }
        #endregion

        #region Events
        public event Action<IDialogParameters> RequestClose;
        #endregion

        #region Public commands

        /// <summary>
        /// ValidateCommand command
        /// </summary>
        public virtual ICommand ValidateCommand { get; private set; }

        /// <summary>
        /// Command Cancel
        /// </summary>
        public virtual ICommand CancelCommand { get; private set; }

        /// <summary>
        /// ScanEntryFocusedCommand command
        /// </summary>
        public virtual ICommand ScanEntryFocusedCommand { get; private set; }

        /// <summary>
        /// ScanEntryCompletedCommand command
        /// </summary>
        public virtual ICommand ScanEntryCompletedCommand { get; private set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ScanEntryDialogViewModel()
        {
            // Scan is created before its rule is attached. Each instance has its own validation
            // list.
            Scan = new ValidatableObject<string>(true);
            IValidationRule<string> is_scan_validated_rule = new IsNotNullOrEmptyRule<string>();
            this.Scan.Validations.Add(is_scan_validated_rule);
            ScanEntryFocusedCommand = new DelegateCommand<object>(DoScanEntryFocusedCommand);
            ScanEntryCompletedCommand = new DelegateCommand<object>(DoScanEntryCompletedCommand);
            ValidateCommand = new DelegateCommand(DoValidateCommand);
            CancelCommand = new DelegateCommand(DoCancelCommand);
        }

        #region protected character IDialogAware
        /// <summary>
        /// Method called once the window is closed, nothing to do here
        /// </summary>
        public void OnDialogClosed()
        {
            System.Console.WriteLine("The Demo Dialog has been closed...");
        }

        /// <summary>
        /// Method called once the window is open or called again, we initialize the Message property
        /// </summary>
        /// <param name="parameters"></param>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            System.Console.WriteLine("Dialog open");
            // A missing "message" key yields null. The Designation setter also broadcasts the
            // focus message, so each open sends one.
            Designation = parameters.GetValue<string>("message");
            // This is set true on every open, and no code in this class resets it to false.
            IsEntryFocused = true;
        }

        /// <summary>
        /// Send a message saying the Entry fields have focus
        /// </summary>
        public virtual void SendMessageFocus()
        {
            // The sender is GetType().Name, so subclasses send their own class name. Subscribers
            // that filter by sender must match the concrete type.
            MessagingCenter.Send<string>(GetType().Name, MessageNames.Focus);
        }

        /// <summary>
        /// Method to determine whether the window can close, always indicates 'True'
        /// </summary>
        /// <returns></returns>
        public bool CanCloseDialog()
        {
            return true;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Method to closed the query dialog box
        /// </summary>
        protected void ValidateClosingEvent()
        {
            // Both closing paths send "IsValidated" and "Scan". Only the flag differs between
            // Validate and Cancel.
            DialogParameters parameters = new DialogParameters
            {
                { "IsValidated", true },
                { "Scan", Scan.Value }
            };
            RequestClose(parameters);
        }

        /// <summary>
        /// Method to closed the query dialog box
        /// </summary>
        protected void CancelClosingEvent()
        {
            DialogParameters parameters = new DialogParameters
            {
                { "IsValidated", false },
                { "Scan", Scan.Value }
            };
            RequestClose(parameters);
        }
        #endregion

        #region Protected commands
        /// <summary>
        /// DoScanEntryFocusedCommand command
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void DoScanEntryFocusedCommand(object obj)
        {
            // A direct cast, so the command parameter must be the Entry itself. Another type
            // throws InvalidCastException, and null fails on Focus.
            Entry entry = (Entry)obj;
            entry.Focus();
        }

        /// <summary>
        /// DoScanEntryCompletedCommand command
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void DoScanEntryCompletedCommand(object obj)
        {
            // Finishing input in the entry closes as validated, the same as the Validate button.
            // The parameter is not used.
            ValidateClosingEvent();
        }

        /// <summary>
        /// DoValidateCommand command
        /// </summary>
        protected virtual void DoValidateCommand()
        {
            ValidateClosingEvent();
        }

        /// <summary>
        /// DoCancelCommand command
        /// </summary>
        protected virtual void DoCancelCommand()
        {
            // Cancel also returns whatever text Scan currently holds.
            CancelClosingEvent();
        }
        #endregion

        #region Public IPageLifecycleAware methods
        public void OnAppearing()
        {
            System.Console.WriteLine("We are appearing");
        }

        public void OnDisappearing()
        {
            System.Console.WriteLine("We are disappearing");
        }
        #endregion
    }
}
