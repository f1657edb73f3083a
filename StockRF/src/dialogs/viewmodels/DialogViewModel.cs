using System;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Windows.Input;
using Prism.Commands;

namespace com.jallarel.dotnet.stocksrf.dialogs.viewmodels
{
    /// <summary>
    /// ViewModel with dialog presenter (...)
    /// </summary>
    public class DialogViewModel : BindableBase, IDialogAware
    {
        #region Protected fields
        protected string _title;
        protected string _message;
        #endregion

        #region Public properties
        /// <summary>
        /// Title
        /// </summary>
        public string Title { get => _title; set => SetProperty(ref _title, value); }
        /// <summary>
        /// Message 
        /// </summary>
        public string Message { get => _message; set => SetProperty(ref _message, value); }
        #endregion

        #region Public commands
        /// <summary>
        /// Command executed when OK button is clicked
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Command executed when Cancel button is clicked
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Command executed when Yes button is clicked
        /// </summary>
        public ICommand YesCommand { get; private set; }

        /// <summary>
        /// Command executed when No button is clicked
        /// </summary>
        public ICommand NoCommand { get; private set; }
        #endregion

        #region Events
        public event Action<IDialogParameters> RequestClose;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DialogViewModel()
        {
            // All four commands are always created, whichever buttons a view actually binds.
            OkCommand = new DelegateCommand(DoOkCommand);
            CancelCommand = new DelegateCommand(DoCancelCommand);
            YesCommand = new DelegateCommand(DoYesCommand);
            NoCommand = new DelegateCommand(DoNoCommand);
        }

        #region Protected character IDialogAware
        /// <summary>
        /// Method to determine whether the window can close, always indicates 'True'
        /// </summary>
        /// <returns></returns>
        public bool CanCloseDialog()
        {
            // Returning true means this dialog never blocks a close request.
            return true;
        }

        /// <summary>
        /// Method called once the window is closed, nothing to do here
        /// </summary>
        public void OnDialogClosed()
        {
            
        }

        /// <summary>
        /// Method called once the window is open or called again, nothing to do here
        /// </summary>
        /// <param name="parameters"></param>
        public void OnDialogOpened(IDialogParameters parameters)
        {
        }
        #endregion

        #region Protected Commands
        /// <summary>
        /// Command associated with the "OK" Button
        /// </summary>
        protected virtual void DoOkCommand()
        {
            // OK and Yes both report confirmed = true, while Cancel and No both report false.
            ConfirmQuestionDialog(true, Results.Ok);
        }

        /// <summary>
        /// Command associated with the "Cancel" Button
        /// </summary>
        protected virtual void DoCancelCommand()
        {
            ConfirmQuestionDialog(false, Results.Cancel);
        }

        /// <summary>
        /// Command associated with the "Yes" Button
        /// </summary>
        protected virtual void DoYesCommand()
        {
            ConfirmQuestionDialog(true, Results.Yes);
        }

        /// <summary>
        /// Command associated with the "No" Button
        /// </summary>
        protected virtual void DoNoCommand()
        {
            ConfirmQuestionDialog(false, Results.No);
        }
        #endregion

        #region Protected event methods
        /// <summary>
        /// Method to close the query dialog box, sending the confirmation flag and the Result
        /// </summary>
        /// <param name="confirmed"></param>
        /// <param name="resultButton"></param>
        protected virtual void ConfirmQuestionDialog(bool confirmed, Results resultButton)
        {
            // The parameters carry both a flag and the exact button. A caller can branch on
            // "confirmed" alone, or read "result" to tell OK from Yes and Cancel from No. The keys
            // are plain strings, so renaming one changes what a lookup finds.
            DialogParameters parameters = new DialogParameters
            {
                { "confirmed", confirmed },
                { "result", resultButton }
            };
            // Raising RequestClose asks the Prism dialog service to close this dialog and pass the
            // parameters on to the caller's close callback.
            RequestClose(parameters);
        }

        #endregion

        #region Enumerations
        /// <summary>
        /// Enum representing a Result
        /// </summary>
        public enum Results
        {
            /// <summary>
            /// The order gives Ok = 0, Yes = 1, No = 2, Cancel = 3. Reordering the members changes
            /// their underlying values.
            /// </summary>
            Ok,
            Yes,
            No,
            Cancel
        }
        #endregion
    }
}
