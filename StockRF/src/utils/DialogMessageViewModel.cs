/*
 * Holds the text and the button and icon visibility flags that a modal message dialog binds to,
 * and closes that dialog when any of its buttons is pressed. The full constructor first runs the
 * parameterless one to build the four click commands. It then stores the message, title and
 * duration, and maps a button type and a logo type onto the visibility flags. Each command calls
 * its own virtual handler, and by default every handler pops the top modal page. A subclass can
 * therefore override a handler to act on the user's answer before closing, or instead of closing.
 */
using com.jallarel.dotnet.stocksrf.utils.factories;
using Prism.Mvvm;
using Prism.Navigation;
using System.Threading;
using Xamarin.Forms;
using static com.jallarel.dotnet.stocksrf.utils.factories.DialogMessageFactory;

namespace com.jallarel.dotnet.stocksrf.utils
{
    /// <summary>
    /// Every property is a virtual pass-through over its protected field and raises no change
    /// notification, so a bound view sees only the values present when it reads them.
    /// </summary>
    public class DialogMessageViewModel
    {

        protected string m_Title;
        protected string m_Message;
        protected bool m_IsButtonOkVisible;
        protected bool m_IsButtonCancelVisible;
        protected bool m_IsButtonYesVisible;
        protected bool m_IsButtonNoVisible;
        protected int m_Duration;
        protected bool m_IsLogoInformationVisible;
        protected bool m_IsLogoWarningVisible;
        protected bool m_IsLogoErrorVisible;
        protected CancellationToken m_CancellationToken;

        public virtual string Title
        {
            get
            {
                return m_Title;
            }

            set
            {
                m_Title = value;
            }
        }

        public virtual string Message
        {
            get
            {
                return m_Message;
            }

            set
            {
                m_Message = value;
            }
        }

        public virtual int Duration
        {
            get
            {
                return m_Duration;
            }

            set
            {
                m_Duration = value;
            }
        }

        public virtual bool IsButtonOkVisible
        {
            get
            {
                return m_IsButtonOkVisible;
            }

            set
            {
                m_IsButtonOkVisible = value;
            }
        }

        public virtual bool IsButtonCancelVisible
        {
            get
            {
                return m_IsButtonCancelVisible;
            }

            set
            {
                m_IsButtonCancelVisible = value;
            }
        }
        public virtual bool IsButtonYesVisible
        {
            get
            {
                return m_IsButtonYesVisible;
            }

            set
            {
                m_IsButtonYesVisible = value;
            }
        }

        public virtual bool IsButtonNoVisible
        {
            get
            {
                return m_IsButtonNoVisible;
            }

            set
            {
                m_IsButtonNoVisible = value;
            }
        }

        public virtual bool IsLogoInformationVisible
        {
            get
            {
                return m_IsLogoInformationVisible;
            }

            set
            {
                m_IsLogoInformationVisible = value;
            }
        }

        public virtual bool IsLogoWarningVisible
        {
            get
            {
                return m_IsLogoWarningVisible;
            }

            set
            {
                m_IsLogoWarningVisible = value;
            }
        }

        public virtual bool IsLogoErrorVisible
        {
            get
            {
                return m_IsLogoErrorVisible;
            }

            set
            {
                m_IsLogoErrorVisible = value;
            }
        }

        /// <summary>
        /// These are assigned once, in the parameterless constructor, and the private setters stop
        /// a view or caller from replacing them.
        /// </summary>
        public System.Windows.Input.ICommand ClickOk { get; private set; }
        public System.Windows.Input.ICommand ClickCancel { get; private set; }
        public System.Windows.Input.ICommand ClickYes { get; private set; }
        public System.Windows.Input.ICommand ClickNo { get; private set; }


        /// <summary>
        /// The other constructors chain here first, so the commands exist before any property or
        /// flag is set.
        /// </summary>
        public DialogMessageViewModel()
        {
            this.ClickOk = new Command(this.DoClickOk);
            this.ClickCancel = new Command(this.DoClickCancel);
            this.ClickYes = new Command(this.DoClickYes);
            this.ClickNo = new Command(this.DoClickNo);
        }

        /// <summary>
        /// Short form: it chains with an empty title and a duration of 0. For example, ("Saved",
        /// ButtonType.Ok, LogoType.Information) leaves only the Ok button and the information logo
        /// visible.
        /// </summary>
        public DialogMessageViewModel(string pMessage, ButtonType pButtonType, LogoType pLogoType) : this(pMessage, string.Empty, pButtonType, pLogoType, 0)
        {
           
        }

        /// <summary>
        /// Chains to the parameterless constructor for the commands, then fills the values that the
        /// dialog view reads.
        /// </summary>
        public DialogMessageViewModel(string pMessage, string pTitle, ButtonType pButtonType, LogoType pLogoType, int pDuration) : this()
        {
            
            this.Message = pMessage;
            this.Title = pTitle;
            this.Duration = pDuration;

            // Each listed button type sets all four button flags explicitly. Any other value falls
            // to default and leaves the flags untouched, which on a new instance means all false,
            // so the dialog shows no button.
            switch (pButtonType)
            {
                case ButtonType.Ok:
                    this.IsButtonOkVisible = true;
                    this.IsButtonYesVisible = false;
                    this.IsButtonNoVisible = false;
                    this.IsButtonCancelVisible = false;
                    break;
                case ButtonType.YesNo:
                    this.IsButtonOkVisible = false;
                    this.IsButtonYesVisible = true;
                    this.IsButtonNoVisible = true;
                    this.IsButtonCancelVisible = false;
                    break;
                case ButtonType.YesNoCancel:
                    this.IsButtonOkVisible = false;
                    this.IsButtonYesVisible = true;
                    this.IsButtonNoVisible = true;
                    this.IsButtonCancelVisible = true;
                    break;
                default:
                    break;
            }

            // Follows the same pattern for the icon: exactly one logo flag is true for the three
            // listed types, and none is true for any other value.
            switch (pLogoType)
            {
                case LogoType.Information:
                    this.IsLogoInformationVisible = true;
                    this.IsLogoWarningVisible = false;
                    this.IsLogoErrorVisible = false;
                    break;
                case LogoType.Warning:
                    this.IsLogoInformationVisible = false;
                    this.IsLogoWarningVisible = true;
                    this.IsLogoErrorVisible = false;
                    break;
                case LogoType.Error:
                    this.IsLogoInformationVisible = false;
                    this.IsLogoWarningVisible = false;
                    this.IsLogoErrorVisible = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The handlers are virtual so a subclass can react to the chosen answer. By default all
        /// four do the same thing and just close the dialog.
        /// </summary>
        protected virtual void DoClickOk()
        {
            this.CloseDialogMessage();
        }

        protected virtual void DoClickCancel()
        {
            this.CloseDialogMessage();
        }

        protected virtual void DoClickYes()
        {
            this.CloseDialogMessage();
        }

        protected virtual void DoClickNo()
        {
            this.CloseDialogMessage();
        }

        /// <summary>
        /// Removes the top modal page from the current main page's navigation stack. The returned
        /// task is not awaited, so the handler returns before the pop completes.
        /// </summary>
        protected virtual void CloseDialogMessage()
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
