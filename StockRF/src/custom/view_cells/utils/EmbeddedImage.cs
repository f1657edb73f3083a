/*
 * XAML markup extension that turns an embedded resource id into an image source, returning null
 * when the id is null, empty or whitespace.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace com.jallarel.dotnet.stocksrf.custom.view_cells.utils
{
    [ContentProperty("ResourceId")]
    public class EmbeddedImage : IMarkupExtension
    {
        public string ResourceId { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrWhiteSpace(ResourceId))
            {
                return null;
            }

            return ImageSource.FromResource(ResourceId);
        }
    }
}
