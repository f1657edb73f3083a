/*
 * Scales a number to a percentage and back. For example, 0.42 shows as 42.0, and 42 written back
 * becomes 0.42 as a float. Null counts as 0 in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.converters
{
    /// <summary>
    /// Progress fraction (0 to 1) as a progress bar value in percent.
    /// </summary>
    public class ValueProgressBarConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value ?? 0, culture) * 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (float)(System.Convert.ToDouble(value ?? 0, culture) / 100);
        }
    }
}
