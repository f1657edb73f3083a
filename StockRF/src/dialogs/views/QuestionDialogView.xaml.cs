/*
 * A Grid subclass whose layout is defined in XAML and compiled at build time.
 */
namespace com.jallarel.dotnet.stocksrf.dialogs.views {
    using System.CodeDom.Compiler;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class QuestionDialogView : Grid {
        
        public QuestionDialogView() {
            // Builds the children declared in the paired markup.
            this.InitializeComponent();
        }
    }
}
