using System;
using System.Globalization;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.converters
{
    /// <summary>
    /// Decimal text kept as text: the typed text goes back unchanged when it reads as a number or is
    /// blank, otherwise the binding keeps its value.
    /// </summary>
    public class ToDecimalTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            return string.IsNullOrWhiteSpace(text) || decimal.TryParse(text, NumberStyles.Number, culture, out _) ? text : Binding.DoNothing;
        }
    }
}
