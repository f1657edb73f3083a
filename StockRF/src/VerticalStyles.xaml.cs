using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf
{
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
