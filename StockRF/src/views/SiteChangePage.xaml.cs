using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    /// <summary>
    ///      The site change page is used to change the site in
    ///      the administration.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteChangePage
    {

        /// <summary>
        ///     Creates a new instance of this SiteChangePage component.
        /// </summary>
        public SiteChangePage()
        {
            // Builds the compiled XAML, so ScanEntry and the Appearing focus behaviour exist only
            // after this call.
            InitializeComponent();
        }

    }
}
