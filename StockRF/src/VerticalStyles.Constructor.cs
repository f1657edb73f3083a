using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;

namespace com.jallarel.dotnet.stocksrf
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer	
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerticalStyles : ResourceDictionary
    {
        public VerticalStyles()
        {
            // Loads the styles declared in the XAML file; without this call the dictionary holds
            // none of them.
            InitializeComponent();
        }
    }
}
