using System;
using System.Globalization;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.converters
{
    /// <summary>
    /// Upper-cases a text both ways (entries bound TwoWay to scans and codes).
    /// </summary>
    public class ToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.ToUpper();
        }
    }
}
