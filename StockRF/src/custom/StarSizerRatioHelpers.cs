/*
 * Defines an attachable integer ColumnRatio, defaulting to 1, that star-sized columns carry to
 * state their relative share of width; the custom column sizer reads it through GetColumnRatio.
 */
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.custom
{
    public static class StarSizerRatioHelpers
    {
        public static readonly BindableProperty ColumnRatioProperty =
            BindableProperty.Create(
                propertyName: "ColumnRatio",
                returnType: typeof(int),
                declaringType: typeof(StarSizerRatioHelpers),
                defaultValue: 1,
                defaultBindingMode: BindingMode.TwoWay
                );

        /// <summary>
        /// Casts the stored value to int; any column without an explicit ratio yields the default
        /// of 1.
        /// </summary>
        public static int GetColumnRatio(BindableObject obj)
        {
            return (int)obj.GetValue(ColumnRatioProperty);
        }

        public static void SetColumnRatio(BindableObject obj, int value)
        {
            obj.SetValue(ColumnRatioProperty, value);
        }

        public static void OnColumnSizerChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
    }
}
