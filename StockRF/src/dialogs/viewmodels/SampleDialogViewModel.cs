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
    public class SampleDialogViewModel : BindableBase, IDialogAware, IPageLifecycleAware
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
                // The focus message goes out on every assignment, even when SetProperty finds the
                // value unchanged, because SendMessageFocus runs regardless of SetProperty's
                // result.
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
        public SampleDialogViewModel()
        {
            // Scan must exist before the rule is added. The rule list belongs to this instance
            // only.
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
            // A missing "message" key gives null here. Setting Designation also sends the focus
            // message, so every open broadcasts focus.
            Designation = parameters.GetValue<string>("message");
            // This is set true on every open, and nothing in this class sets it back to false.
            IsEntryFocused = true;
        }

        /// <summary>
        /// Send a message saying the Entry fields have focus
        /// </summary>
        public virtual void SendMessageFocus()
        {
            // The sender is the runtime type name, so a subclass sends under its own name.
            // Subscribers filtering on sender must use the concrete class name.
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
            // Validate and Cancel send the same two keys. A caller always finds "Scan", with
            // "IsValidated" telling the two apart.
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
            // The parameter is cast directly, so the binding must pass the Entry itself. Any other
            // type throws InvalidCastException, and null fails on Focus.
            Entry entry = (Entry)obj;
            entry.Focus();
        }

        /// <summary>
        /// DoScanEntryCompletedCommand command
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void DoScanEntryCompletedCommand(object obj)
        {
            // Completing the entry closes the dialog as validated, just like the Validate button.
            // The command parameter is ignored.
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
            // Cancel still returns the current scan text alongside "IsValidated" = false.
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
