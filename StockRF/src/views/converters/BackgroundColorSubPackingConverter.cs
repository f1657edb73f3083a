/*
 * One-way converter that picks a row colour from a SubPacking. Writing back does nothing.
 */
using com.jallarel.dotnet.stocksrf.models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.converters
{
    /// <summary>
    /// Row background of a palletization line from its sub-packing: refused by X3, validated, or neither.
    /// </summary>
    public class BackgroundColorSubPackingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SubPacking subPacking = value as SubPacking;
            if (subPacking == null)
            {
                return Color.Transparent;
            }
            // Refusal wins over validation, so a line that is both refused and validated is pink.
            // A value that is not a SubPacking, null included, gives transparent.
            return subPacking.RefuseParX3 ? Color.LightPink : subPacking.IsValidated ? Color.LightGreen : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
