/*
 * A Xamarin.Forms page whose XAML layout is compiled at build time; its code-behind only loads
 * that markup.
 */
using Xamarin.Forms.Xaml;

using System.Xml.Schema;
using System.Xml.Serialization;
using Xamarin.Forms;


using Prism.Navigation;



using Prism.Services;



using com.jallarel.dotnet.stocksrf.views.controls;

using Xamarin.Essentials;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionDetailLineNewPage : ContentPage
    {
        public InventorySessionDetailLineNewPage()
        {
            // Builds the elements declared in the XAML; any named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
