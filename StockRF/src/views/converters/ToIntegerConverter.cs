using System;
using System.Globalization;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.converters
{
    /// <summary>
    /// Integer shown as text; text typed back becomes an int (0 when blank or not a number).
    /// </summary>
    public class ToIntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : System.Convert.ToInt32(value, culture).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int.TryParse(value as string, NumberStyles.Integer, culture, out int result);
            return result;
        }
    }
}
