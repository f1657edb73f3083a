/*
 * Code-behind for a XAML page compiled at build time; the constructor only loads its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.jallarel.dotnet.stocksrf.views.converters;

namespace com.jallarel.dotnet.stocksrf.views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatePage : ContentPage {
        public UpdatePage() {
            InitializeComponent();
        }
    }
}
