using System;
using System.Linq;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    /// <summary>
    /// Renders star columns with custom sizer.
    /// </summary>
    public class CustomColumnSizer : GridColumnSizer
    {
        public CustomColumnSizer(SfDataGrid dataGrid)
            : base(dataGrid)
        {
        }

        /// <summary>
        /// Header widths use the same ratio split as cell widths, so headers stay aligned with
        /// their columns.
        /// </summary>
        protected override double CalculateStarHeaderUnitWidth(double remainingWidth)
        {
            // Calculate the total width of all star sizer columns, first by counting star sizer columns
            // and than determining where the header width is bigger than the cell width.
            var starColumns = DataGrid.GetVisibleColumns().Where(
                i => DataGrid.Columns[i.Index].Width == 0 &&
                (DataGrid.Columns[i.Index].ColumnSizer == ColumnSizer.Star ||
                DataGrid.Columns[i.Index].ColumnSizer == ColumnSizer.SizeToCells ||
                DataGrid.Columns[i.Index].ColumnSizer == ColumnSizer.SizeToHeader)).
                ToList();

            // Each counted column adds its ratio, or the larger of its MaximumWidth and 5 when no
            // ratio is set; with ratios 2 and 5 the total is 7.
            double totalStarWidth = starColumns.Sum(i => StarSizerRatioHelpers.GetColumnRatioProperty(i.Column)
                    ?? (double)Math.Max(DataGrid.Columns[i.Index].MaximumWidth, 5.0));

            // Determine the header unit width of * width column.
            return (remainingWidth - totalStarWidth) / totalStarWidth;
        }

        protected override double CalculateStarHeaderWidth(int index, double unitValue)
        {
            // Calculate the width of a star column based on the ratio customized in the attached property.
            var columnSize = StarSizerRatioHelpers.GetColumnRatioProperty(DataGrid.Columns[index])
                ?? (double)Math.Max(DataGrid.Columns[index].MaximumWidth, 5.0);

            // The result equals columnSize * remainingWidth / totalStarWidth, so columns keep
            // their ratio exactly; with 350 remaining, 2 * 50 = 100 and 5 * 50 = 250.
            return columnSize * (1 + unitValue);
        }

        /// <summary>
        /// Returns remainingWidth / total - 1; with 350 remaining and ratios 2 and 5 this gives 49.
        /// </summary>
        protected override double CalculateStarCellUnitWidth(double remainingWidth)
        {
            // Calculate the total width of all star sizer columns, first by counting star sizer columns
            // and than determining where the header width is bigger than the cell width.
            var starColumns = DataGrid.GetVisibleColumns().Where(
                i => DataGrid.Columns[i.Index].Width == 0 &&
                (DataGrid.Columns[i.Index].ColumnSizer == ColumnSizer.Star ||
                DataGrid.Columns[i.Index].ColumnSizer == ColumnSizer.SizeToCells ||
                DataGrid.Columns[i.Index].ColumnSizer == ColumnSizer.SizeToHeader)).
                ToList();

            // Only columns with Width 0 and a Star, SizeToCells or SizeToHeader sizer are counted;
            // a total of zero makes the division below non-finite.
            double totalStarWidth = starColumns.Sum(i => StarSizerRatioHelpers.GetColumnRatioProperty(i.Column)
                    ?? (double)Math.Max(DataGrid.Columns[i.Index].MaximumWidth, 5.0));

            // Calculate the unit width of a * width column.
            var unitValue = (remainingWidth - totalStarWidth) / totalStarWidth;

            return unitValue;
        }

        /// <summary>
        /// The fallback here must match the one used for the total, or the widths no longer add up
        /// to remainingWidth.
        /// </summary>
        protected override double CalculateStarCellWidth(int index, double unitValue)
        {
            // Calculate the width of a star column based on the ratio customized in the attached property.
            var columnSize = StarSizerRatioHelpers.GetColumnRatioProperty(DataGrid.Columns[index])
                ?? (double)Math.Max(DataGrid.Columns[index].MaximumWidth, 5.0);

            return columnSize * (1 + unitValue);
        }
    }
}
