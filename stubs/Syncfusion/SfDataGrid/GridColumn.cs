// Replacement of Syncfusion.SfDataGrid.XForms (NuGet Syncfusion.Xamarin.SfDataGrid): columns, cells and column sizing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer { None, Auto, Star, SizeToCells, SizeToHeader, LastColumnFill }

    public enum VerticalOverScrollMode { Bounce, None }

    public class Columns : ObservableCollection<GridColumn> { }

    public class VisibleColumn
    {
        public int Index { get; internal set; }
        public GridColumn Column { get; internal set; }
    }

    public class GridColumn : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(GridColumn), null);
        public static readonly BindableProperty IsHiddenProperty = BindableProperty.Create(nameof(IsHidden), typeof(bool), typeof(GridColumn), false);

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool IsHidden { get => (bool)GetValue(IsHiddenProperty); set => SetValue(IsHiddenProperty, value); }
        public string MappingName { get; set; }
        public string Format { get; set; }
        public double Width { get; set; }
        public double MaximumWidth { get; set; } = double.NaN;
        public double ActualWidth { get; internal set; }
        public ColumnSizer ColumnSizer { get; set; } = ColumnSizer.Star;
        [TypeConverter(typeof(FontSizeConverter))]
        public double HeaderCellTextSize { get; set; } = 14;
        [TypeConverter(typeof(FontSizeConverter))]
        public double CellTextSize { get; set; } = 14;
        /// <summary>
        /// Ignored here, where each cell is always a Label; in Syncfusion it chooses whether cells
        /// load a view or have their text drawn.
        /// </summary>
        public bool LoadUIView { get; set; }
        public Style CellStyle { get; set; }
    }

    public class GridTextColumn : GridColumn { }

    /// <summary>One cell: a label showing the row item's value at the column's MappingName.</summary>
    public class GridCell : ContentView
    {
        public static readonly BindableProperty ForegroundProperty = BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(GridCell), Color.Black,
            propertyChanged: (b, o, n) => ((GridCell)b).label.TextColor = (Color)n);

        readonly Label label = new Label { VerticalTextAlignment = TextAlignment.Center, TextColor = Color.Black };

        internal GridCell(GridColumn column, object item)
        {
            label.FontSize = column.CellTextSize;
            label.SetBinding(Label.TextProperty, new Binding(column.MappingName ?? ".", stringFormat: string.IsNullOrEmpty(column.Format) ? null : "{0:" + column.Format + "}"));
            Content = label;
            BindingContext = item;
            if (column.CellStyle != null)
                Style = column.CellStyle;
        }

        public Color Foreground { get => (Color)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
    }

    /// <summary>Shares the grid's width among the visible columns that have no fixed Width.</summary>
    public class GridColumnSizer
    {
        public GridColumnSizer(SfDataGrid dataGrid)
        {
            DataGrid = dataGrid;
        }

        public SfDataGrid DataGrid { get; }

        internal void Refresh(double width)
        {
            // Each column's ColumnSizer is ignored here: every visible column without a Width gets
            // an equal share of what the fixed widths leave. For example, a grid 400 wide with one
            // column fixed at 100 and two others gives those two 150 each. Syncfusion sizes
            // columns by their ColumnSizer.
            var columns = DataGrid.GetVisibleColumns().Select(v => v.Column).ToList();
            foreach (var column in columns.Where(c => c.Width > 0))
                width -= column.ActualWidth = column.Width;
            SetStarWidthForColumns(Math.Max(width, 0), columns.Where(c => c.Width <= 0).ToList());
        }

        protected virtual void SetStarWidthForColumns(double columnsWidth, IEnumerable<GridColumn> columns)
        {
            var headerUnit = CalculateStarHeaderUnitWidth(columnsWidth);
            var cellUnit = CalculateStarCellUnitWidth(columnsWidth);
            foreach (var column in columns)
            {
                var index = DataGrid.Columns.IndexOf(column);
                SetColumnWidth(column, Math.Max(CalculateStarHeaderWidth(index, headerUnit), CalculateStarCellWidth(index, cellUnit)));
            }
        }

        protected virtual double CalculateStarHeaderUnitWidth(double remainingWidth) => CalculateStarCellUnitWidth(remainingWidth);

        protected virtual double CalculateStarHeaderWidth(int index, double unitWidth) => CalculateStarCellWidth(index, unitWidth);

        protected virtual double CalculateStarCellUnitWidth(double remainingWidth) =>
            remainingWidth / Math.Max(1, DataGrid.GetVisibleColumns().Count(v => v.Column.Width <= 0));

        protected virtual double CalculateStarCellWidth(int index, double unitWidth) => unitWidth;

        protected double SetColumnWidth(GridColumn column, double width)
        {
            if (!double.IsNaN(column.MaximumWidth))
                width = Math.Min(width, column.MaximumWidth);
            return column.ActualWidth = width;
        }
    }

    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor() => Color.FromRgb(224, 224, 224);
        public virtual Color GetHeaderForegroundColor() => Color.Black;
        public virtual Color GetSelectionBackgroundColor() => Color.FromRgb(200, 230, 245);
        public virtual Color GetSelectionForegroundColor() => Color.Black;
        public virtual Color GetRecordBackgroundColor() => Color.White;
        public virtual Color GetRecordForegroundColor() => Color.Black;
        public virtual Color GetBorderColor() => Color.LightGray;
        public virtual Color GetHeaderBorderColor() => Color.LightGray;
        public virtual Color GetAlternatingRowBackgroundColor() => Color.White;
    }
}
