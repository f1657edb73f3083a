/*
 * Distributes the width available to star-sized grid columns in proportion to each column's
 * ColumnRatio, while respecting the widths the grid actually applies. Columns are taken one at a
 * time from a working list, and each gets its ratio's share of the width still unassigned. The
 * width the grid really applies is then subtracted from the pool. When that applied width differs
 * from the requested one, the columns already sized in the pass are put back to be sized again, so
 * the remaining columns share whatever width the limited column left.
 */
using System;
using System.Collections.Generic;
using Syncfusion.SfDataGrid.XForms;
using System.Linq;
using System.Reflection;

namespace com.jallarel.dotnet.stocksrf.custom
{
    public class CustomColumnSizer : GridColumnSizer
    {
        public CustomColumnSizer(SfDataGrid grid) : base(grid)
        {
        }

        protected override void SetStarWidthForColumns(double columnsWidth, IEnumerable<GridColumn> columns)
        {
            var _managedArrangedStarColummns = new List<GridColumn>();
            var _starColumns = new List<GridColumn>();

            foreach (var col in columns)
                _starColumns.Add(col);

            double remainingWidth = columnsWidth;
            double _arrangedWidth = 0;

            while (_starColumns.Count > 0)
            {
                double columnWidth;
                var spacedRemovedThisRun = false;
                double actualColumnWidth = 0;
                _arrangedWidth = 0;
                var starColumnRatio = 0;

                foreach (var starColumn in _starColumns)                
                    starColumnRatio += StarSizerRatioHelpers.GetColumnRatio(starColumn);                

                // Example: with 300 available and ratios 1 and 2, the first column gets
                // floor(300/3)*1 = 100, then the second gets floor(200/2)*2 = 200.
                columnWidth = Math.Floor(remainingWidth / starColumnRatio);

                var firstStarColumn = _starColumns.First();
                columnWidth *= StarSizerRatioHelpers.GetColumnRatio(firstStarColumn);


                // Looks up SetColumnWidth by name at runtime and calls it on the grid's column
                // sizer; the result is the width the column really received, which may differ from
                // the one requested.
                actualColumnWidth = (double)DataGrid.GridColumnSizer.GetType().GetRuntimeMethods().FirstOrDefault(x => x.Name == "SetColumnWidth")?.Invoke(DataGrid.GridColumnSizer, new object[] { firstStarColumn, columnWidth });

                if (columnWidth != actualColumnWidth && columnWidth > 0)
                {
                    spacedRemovedThisRun = true;
                    _starColumns.Remove(firstStarColumn);

                    // Columns sized earlier in this pass go back into the queue and their widths
                    // return to the pool, since they were computed from a total that no longer
                    // holds.
                    foreach (var col in _managedArrangedStarColummns)
                    {
                        if (!_starColumns.Contains(col))
                        {
                            _arrangedWidth += col.ActualWidth;
                            _starColumns.Add(col);
                        }
                    }

                    _managedArrangedStarColummns.Clear();
                    remainingWidth = remainingWidth + _arrangedWidth;
                }

                remainingWidth = remainingWidth - actualColumnWidth;

                if (!spacedRemovedThisRun)
                {
                    _starColumns.Remove(firstStarColumn);
                    if (!_managedArrangedStarColummns.Contains(firstStarColumn))
                        _managedArrangedStarColummns.Add(firstStarColumn);
                }
            }
        }
    }
}
