/*
 * Chooses a ListView row template by the item's index in the ItemsSource, so odd and even rows can
 * look different.
 */
using Xamarin.Forms;
using System.Collections;

namespace com.jallarel.dotnet.stocksrf.views.templates
{
    public class AlternateColorDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate OddTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Needs a ListView with an IList ItemsSource; duplicate items use the first match's
            // index, and an absent item (index -1) gets OddTemplate.
            if (((IList)((ListView)container).ItemsSource).IndexOf(item) % 2 != 0)
            {
                return OddTemplate;
            }
            return EvenTemplate;
        }
    }
}
