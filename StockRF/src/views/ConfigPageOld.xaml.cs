/*
 * A Xamarin.Forms content page whose contents are defined in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ConfigPageOld : ContentPage
    {
        public ConfigPageOld()
        {
            // Builds the controls declared in the XAML, so they exist only after this call.
            InitializeComponent();
        }
    }
}
