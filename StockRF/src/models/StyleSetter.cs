/*
 * Bundles a list of Xamarin.Forms setters for a row with a font attribute, starting as an empty
 * list and FontAttributes.None.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class StyleSetter
    {
        public List<Setter> RowStyleSetters { get; set; }
        public FontAttributes FontAttribute { get; set; }

        public StyleSetter ()
        {
            RowStyleSetters = new List<Setter>();
            FontAttribute = FontAttributes.None;
        }
    }
}
