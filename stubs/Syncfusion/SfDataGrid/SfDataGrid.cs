// Replacement of Syncfusion.SfDataGrid.XForms (NuGet Syncfusion.Xamarin.SfDataGrid): the data grid, drawn with plain Forms views
// (a header row of labels, then one row of GridCells per item; a tap selects the row, a second tap on the same row is a double tap).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridDoubleTappedEventArgs : EventArgs
    {
        public GridDoubleTappedEventArgs(object rowData) { RowData = rowData; }
        public object RowData { get; }
    }

    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), null,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ColumnsProperty = BindableProperty.Create(nameof(Columns), typeof(Columns), typeof(SfDataGrid), null,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).OnColumnsChanged((Columns)o, (Columns)n), defaultValueCreator: b => new Columns());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfDataGrid), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).OnSelectedItemChanged());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfDataGrid), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).OnSelectedIndexChanged());
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(double), typeof(SfDataGrid), 40d,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).Rebuild());
        public static readonly BindableProperty HeaderRowHeightProperty = BindableProperty.Create(nameof(HeaderRowHeight), typeof(double), typeof(SfDataGrid), 40d,
            propertyChanged: (b, o, n) => ((SfDataGrid)b).Rebuild());
        public static readonly BindableProperty GridDoubleTappedCommandProperty = BindableProperty.Create(nameof(GridDoubleTappedCommand), typeof(ICommand), typeof(SfDataGrid), null);

        readonly DataGridStyle style = new DataGridStyle();
        readonly StackLayout header = new StackLayout();
        readonly StackLayout body = new StackLayout { Spacing = 0 };
        readonly List<Grid> rows = new List<Grid>();
        List<object> items = new List<object>();
        object lastTapped;
        bool syncing;
        double sizedWidth;

        public SfDataGrid()
        {
            GridColumnSizer = new GridColumnSizer(this);
            OnColumnsChanged(null, Columns);
            Content = new StackLayout { Spacing = 0, Children = { header, new ScrollView { Content = body, VerticalOptions = LayoutOptions.FillAndExpand } } };
        }

        public event EventHandler<GridDoubleTappedEventArgs> GridDoubleTapped;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public Columns Columns { get => (Columns)GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public double RowHeight { get => (double)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public double HeaderRowHeight { get => (double)GetValue(HeaderRowHeightProperty); set => SetValue(HeaderRowHeightProperty, value); }
        public ICommand GridDoubleTappedCommand { get => (ICommand)GetValue(GridDoubleTappedCommandProperty); set => SetValue(GridDoubleTappedCommandProperty, value); }
        /// <summary>
        /// AutoGenerateColumns, SelectionMode, VerticalOverScrollMode, the grid's own ColumnSizer
        /// and the three sorting flags are stored but never read in this stub: no columns are
        /// generated from the items, header taps never sort, and a tap selects its row whatever
        /// SelectionMode holds. In Syncfusion, these settings change how the grid behaves.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public VerticalOverScrollMode VerticalOverScrollMode { get; set; }
        public ColumnSizer ColumnSizer { get; set; }
        public bool AllowSorting { get; set; }
        public bool AllowTriStateSorting { get; set; }
        public bool AllowMultiSorting { get; set; }
        public GridColumnSizer GridColumnSizer { get; set; }

        public List<VisibleColumn> GetVisibleColumns() =>
            Columns.Select((c, i) => new VisibleColumn { Index = i, Column = c }).Where(v => !v.Column.IsHidden).ToList();

        /// <summary>A tap on row <paramref name="index"/>: selects it; the same row tapped twice in a row is a double tap.</summary>
        public void TapRow(int index)
        {
            Rebuild(); // the rows as the list holds them when tapped (a real grid draws them later, on the UI thread)
            var item = items[index];
            var twice = Equals(lastTapped, item);
            lastTapped = item;
            SelectedItem = item; // also when SelectedIndex already holds index (bound before the items came)
            if (twice)
                RaiseGridDoubleTapped(item);
        }

        public void RaiseGridDoubleTapped(object rowData)
        {
            var args = new GridDoubleTappedEventArgs(rowData);
            GridDoubleTapped?.Invoke(this, args);
            if (GridDoubleTappedCommand?.CanExecute(rowData) == true)
                GridDoubleTappedCommand.Execute(rowData);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
                SetInheritedBindingContext(column, BindingContext);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && width != sizedWidth && GridColumnSizer != null)
            {
                sizedWidth = width;
                GridColumnSizer.Refresh(width);
                Rebuild();
            }
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null) oldItems.CollectionChanged -= OnItemsChanged;
            if (newItems != null) newItems.CollectionChanged += OnItemsChanged;
            Rebuild();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void OnColumnsChanged(Columns oldColumns, Columns newColumns)
        {
            if (oldColumns != null) oldColumns.CollectionChanged -= OnColumnListChanged;
            if (newColumns != null) newColumns.CollectionChanged += OnColumnListChanged;
            OnColumnListChanged(null, null);
        }

        void OnColumnListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var column in Columns)
            {
                SetInheritedBindingContext(column, BindingContext);
                column.PropertyChanged -= OnColumnPropertyChanged;
                column.PropertyChanged += OnColumnPropertyChanged;
            }
            Rebuild();
        }

        /// <summary>
        /// Only a change of IsHidden redraws the rows here. A change to a column's Width or
        /// ColumnSizer shows only at the next rebuild, whereas Syncfusion lays the grid out again
        /// when such column properties change.
        /// </summary>
        void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GridColumn.IsHidden))
                Rebuild();
        }

        /// <summary>
        /// Each call throws away and recreates the header and one Grid per item, so every
        /// collection change, size change or tap redraws the whole list. Syncfusion's grid instead
        /// virtualizes its rows and updates only what changed.
        /// </summary>
        void Rebuild()
        {
            if (Columns == null)
                return;
            var columns = GetVisibleColumns();
            items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            header.Children.Clear();
            if (HeaderRowHeight > 0)
                header.Children.Add(MakeRow(columns, null, -1));
            rows.Clear();
            body.Children.Clear();
            for (var i = 0; i < items.Count; i++)
            {
                rows.Add(MakeRow(columns, items[i], i));
                body.Children.Add(rows[i]);
            }
            Highlight();
        }

        Grid MakeRow(List<VisibleColumn> columns, object item, int index)
        {
            var row = new Grid { ColumnSpacing = 0, HeightRequest = item == null ? HeaderRowHeight : RowHeight };
            foreach (var v in columns)
            {
                var column = v.Column;
                row.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = column.Width > 0 ? new GridLength(column.Width) : column.ColumnSizer == ColumnSizer.Auto ? GridLength.Auto
                        : new GridLength(column.ActualWidth > 0 ? column.ActualWidth : 1, GridUnitType.Star)
                });
                View cell;
                if (item == null)
                {
                    var label = new Label { FontSize = column.HeaderCellTextSize, FontAttributes = FontAttributes.Bold, TextColor = style.GetHeaderForegroundColor(), VerticalTextAlignment = TextAlignment.Center };
                    label.SetBinding(Label.TextProperty, new Binding(nameof(GridColumn.HeaderText), source: column));
                    cell = label;
                }
                else
                    cell = new GridCell(column, item);
                Grid.SetColumn(cell, row.ColumnDefinitions.Count - 1);
                row.Children.Add(cell);
            }
            if (item == null)
                row.BackgroundColor = style.GetHeaderBackgroundColor();
            else
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => TapRow(index);
                row.GestureRecognizers.Add(tap);
            }
            return row;
        }

        void OnSelectedItemChanged()
        {
            syncing = true;
            SelectedIndex = items.IndexOf(SelectedItem);
            syncing = false;
            Highlight();
        }

        void OnSelectedIndexChanged()
        {
            if (syncing)
                return;
            SelectedItem = SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex] : null;
            Highlight();
        }

        void Highlight()
        {
            for (var i = 0; i < rows.Count; i++)
                rows[i].BackgroundColor = i == SelectedIndex ? style.GetSelectionBackgroundColor() : style.GetRecordBackgroundColor();
        }
    }
}
