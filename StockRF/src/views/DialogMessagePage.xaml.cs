/*
 * Shows a message dialog whose content is bound to a DialogMessageViewModel built from the
 * constructor arguments.
 */
using com.jallarel.dotnet.stocksrf.utils.factories;
using com.jallarel.dotnet.stocksrf.utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static com.jallarel.dotnet.stocksrf.utils.factories.DialogMessageFactory;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessagePage : ContentPage
    {
        public DialogMessagePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the view model
        /// becomes the binding context; this overload also passes a title and duration.
        /// </summary>
        public DialogMessagePage(string pMessage, string pTitle, ButtonType pButtonType, LogoType pLogoType, int pDuration) : this()
        { 
            DialogMessageViewModel lVM = new DialogMessageViewModel(pMessage, pTitle, pButtonType, pLogoType, pDuration);

            BindingContext = lVM;
        }

        /// <summary>
        /// Same binding as above, but without a title or duration.
        /// </summary>
        public DialogMessagePage(string pMessage, ButtonType pButtonType, LogoType pLogoType) : this()
        {
            DialogMessageViewModel lVM = new DialogMessageViewModel(pMessage, pButtonType, pLogoType);

            BindingContext = lVM;
        }
    }
}
