/*
 * Drives a three-button Yes/No/Cancel dialog shown through Prism's dialog service. The constructor
 * sets localized default button labels. OnDialogOpened then fills the title and message from the
 * dialog parameters and replaces any label whose key was supplied. Each button command builds a
 * parameter set holding a single ResultKey entry with the matching Dialog.ResultStatus and raises
 * RequestClose, which is how the result leaves the dialog. The public key constants are the names
 * that callers and this view model share.
 */
using com.jallarel.dotnet.stocksrf.messages;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels.validation;
using com.jallarel.dotnet.stockrf.webservices;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.AppModel;

namespace com.jallarel.dotnet.stocksrf.dialogs.viewmodels
{
    /// <summary>
    /// Implements IDialogAware for the open and close hooks and IPageLifecycleAware for the
    /// appearing and disappearing hooks. The lifecycle hooks only write to the console.
    /// </summary>
    public class YesNoCancelDialogViewModel : BindableBase, IDialogAware, IPageLifecycleAware
    {
        #region Protected fields
        /// <summary>
        /// Backing fields for the bindable properties. Each setter goes through SetProperty, which
        /// raises a change notification only when the value actually changes.
        /// </summary>
        protected string _Title;
        protected string _Designation;
        protected string _ButtonYesText;
        protected string _ButtonNoText;
        protected string _ButtonCancelText;
        #endregion

        #region Public constants
        /// <summary>
        /// The first five keys are read from the parameters passed when opening. ResultKey is the
        /// only key written into the parameters sent back on close.
        /// </summary>
        public const string TitleKey = "TitleKey";
        public const string MessageKey = "MessageKey";
        public const string ButtonYesTextKey = "ButtonYesTextKey";
        public const string ButtonNoTextKey = "ButtonNoTextKey";
        public const string ButtonCancelTextKey = "ButtonCancelTextKey";
        public const string ResultKey = "ResultKey";
        #endregion

        #region Public accessors

        /// <summary>
        /// Title property
        /// </summary>
        public virtual string Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }

        /// <summary>
        /// Designation property
        /// </summary>
        public virtual string Designation
        {
            get => _Designation;
            set => SetProperty(ref _Designation, value);
        }

        /// <summary>
        /// ButtonYesText property
        /// </summary>
        public virtual string ButtonYesText
        {
            get => _ButtonYesText;
            set => SetProperty(ref _ButtonYesText, value);
        }

        /// <summary>
        /// ButtonNoText property
        /// </summary>
        public virtual string ButtonNoText
        {
            get => _ButtonNoText;
            set => SetProperty(ref _ButtonNoText, value);
        }

        /// <summary>
        /// ButtonCancelText property
        /// </summary>
        public virtual string ButtonCancelText
        {
            get => _ButtonCancelText;
            set => SetProperty(ref _ButtonCancelText, value);
        }

        #endregion

        #region Events
        public event Action<IDialogParameters> RequestClose;
        #endregion

        #region Public commands

        /// <summary>
        /// YesCommand command
        /// </summary>
        public virtual ICommand YesCommand { get; private set; }

        /// <summary>
        /// NoCommand command
        /// </summary>
        public virtual ICommand NoCommand { get; private set; }

        /// <summary>
        /// Command Cancel
        /// </summary>
        public virtual ICommand CancelCommand { get; private set; }

        #endregion



        /// <summary>
        /// Constructor
        /// </summary>
        public YesNoCancelDialogViewModel()
        {
            YesCommand = new DelegateCommand(DoYesCommand);
            NoCommand = new DelegateCommand(DoNoCommand);
            CancelCommand = new DelegateCommand(DoCancelCommand);
            // Labels are looked up once, at construction, using the language selected at that
            // moment. They act as defaults that OnDialogOpened may overwrite.
            ButtonYesText = Common.ResourceManager.GetString("Yes", Config.SelectedLanguage);
            ButtonNoText = Common.ResourceManager.GetString("No", Config.SelectedLanguage);
            ButtonCancelText = Common.ResourceManager.GetString("Cancel", Config.SelectedLanguage);
        }

        #region protected character IDialogAware
        /// <summary>
        /// Method called once the window is open or called again, we initialize the Message property
        /// </summary>
        /// <param name="parameters"></param>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Title and message are assigned on every open, whether or not their keys are present.
            // Each button label below is replaced only when its key exists.
            Title = parameters.GetValue<string>(TitleKey);
            Designation = parameters.GetValue<string>(MessageKey);

            // Example: opening with only ButtonYesTextKey set to "Save" shows "Save", alongside
            // the localized No and Cancel labels from the constructor.
            if (parameters.ContainsKey(ButtonYesTextKey))
            {
                ButtonYesText = parameters.GetValue<string>(ButtonYesTextKey);
            }

            if (parameters.ContainsKey(ButtonNoTextKey))
            {
                ButtonNoText = parameters.GetValue<string>(ButtonNoTextKey);
            }

            if (parameters.ContainsKey(ButtonCancelTextKey))
            {
                ButtonCancelText = parameters.GetValue<string>(ButtonCancelTextKey);
            }
        }

        /// <summary>
        /// Method called once the window is closed, nothing to do here
        /// </summary>
        public void OnDialogClosed()
        {
            // Only writes to the console. No fields are reset, so texts from a previous open
            // remain until the next OnDialogOpened.
            System.Console.WriteLine("YesNoCancelDialog has been closed...");
        }

        /// <summary>
        /// Method to determine whether the window can close, always indicates 'True'
        /// </summary>
        /// <returns></returns>
        public bool CanCloseDialog()
        {
            // No condition is checked, so closing is never refused.
            return true;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Method to closed the query dialog box on 'Yes'
        /// </summary>
        protected void YesClosingEvent()
        {
            // The result travels as a Dialog.ResultStatus value under ResultKey. Whoever handles
            // the close must look it up with the same ResultKey constant.
            DialogParameters parameters = new DialogParameters
            {
                { ResultKey, Dialog.ResultStatus.Yes }
            };
            RequestClose(parameters);
        }

        /// <summary>
        /// Method to closed the query dialog box on 'No'
        /// </summary>
        protected void NoClosingEvent()
        {
            // Same shape as the Yes case, carrying ResultStatus.No.
            DialogParameters parameters = new DialogParameters
            {
                { ResultKey, Dialog.ResultStatus.No }
            };
            RequestClose(parameters);
        }

        /// <summary>
        /// Method to closed the query dialog box on 'Cancel'
        /// </summary>
        protected void CancelClosingEvent()
        {
            // Cancel is reported as its own status, distinct from No, so the caller can tell the
            // two buttons apart.
            DialogParameters parameters = new DialogParameters
            {
                { ResultKey, Dialog.ResultStatus.Cancel }
            };
            RequestClose(parameters);
        }
        #endregion

        #region Protected commands
        /// <summary>
        /// DoYesCommand command
        /// </summary>
        protected virtual void DoYesCommand()
        {
            // The commands are virtual and only delegate to the closing helpers, so a subclass can
            // add work before the result is sent.
            YesClosingEvent();
        }

        /// <summary>
        /// DoNoCommand command
        /// </summary>
        protected virtual void DoNoCommand()
        {
            NoClosingEvent();
        }

        /// <summary>
        /// DoCancelCommand command
        /// </summary>
        protected virtual void DoCancelCommand()
        {
            CancelClosingEvent();
        }
        #endregion

        #region Public IPageLifecycleAware methods
        /// <summary>
        /// Both lifecycle hooks only write to the console and change no state.
        /// </summary>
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
