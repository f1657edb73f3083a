using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

/// <summary>
/// Attached properties to use to customize sizing columns.
/// Using an attached property makes it possible to use simple XAML,
/// instead of having to inherit control to add a new property.
/// </summary>
namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// The ratio is set per column in XAML as an attached property; it is read by CustomColumnSizer
    /// to split star width.
    /// </summary>
    public class StarSizerRatioHelpers : BindableObject
    {
        /// <summary>
        /// This added property is used to fine tune columns sizes, when a column's width should be wider or narrower
        /// than other columns.
        /// </summary>
        public static readonly BindableProperty ColumnRatioProperty =
            BindableProperty.CreateAttached(
                "ColumnRatio",
                typeof(int?),
                typeof(StarSizerRatioHelpers),
                defaultValue: null);

        /// <summary>
        /// Returns null when no ratio is set, which makes the sizer fall back to the column's
        /// MaximumWidth, with a minimum of 5.
        /// </summary>
        public static int? GetColumnRatioProperty(BindableObject view)
        {
            return (int?)view.GetValue(ColumnRatioProperty);
        }

        public static void SetColumnRatioProperty(BindableObject view, int? value)
        {
            view.SetValue(ColumnRatioProperty, value);
        }
    }
}
