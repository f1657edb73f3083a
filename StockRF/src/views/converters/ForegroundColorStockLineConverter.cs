using System;
using System.Globalization;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.converters
{
    /// <summary>
    /// Row text colour of a stock line: grey when excluded (true), black otherwise.
    /// </summary>
    public class ForegroundColorStockLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool excluded && excluded ? Color.Gray : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
