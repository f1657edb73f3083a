using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer	
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerticalStyles : ResourceDictionary
    {
        public VerticalStyles()
        {
            // Loads the markup-defined styles; skipping it leaves this dictionary empty.
            InitializeComponent();
        }
    }
}
