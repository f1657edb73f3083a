using com.jallarel.dotnet.stocksrf.models.interfaces;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// A Column Configuration.
    /// Allow to use ColumnsGenerators.COLUMN_SFDATAGRID to generate columns w/ the standard behavior.
    /// </summary>
    public class ColumnConfig
    {
        #region Constants
        /// <summary>
        /// These are column identifiers looked up elsewhere, so changing the text breaks those
        /// matches.
        /// </summary>
        public static string PickedQuantityColumn = "QTE_PREV";
        public static string PalletizationSSCCColumn = "[F]XPP2";
        public static string PalletizationLinePackagingColumn = "[F]XPCKLIN";
        public static string ReceptionExpectedLineProcessed = "LINE_TRT";
        #endregion Constants

        #region Properties
        /// <summary>
        /// The enumerable list of columns.
        /// </summary>
        public IEnumerable<Column> Columns { get; set; }

        /// <summary>
        /// The dictionnary of columns.
        /// </summary>
        protected Dictionary<string, GridTextColumn> _ColumnsDictionary;

        /// <summary>
        /// The column to replace dictionary
        /// </summary>
        protected Dictionary<string, string> _ColumnsToReplaceDictionary;
        #endregion Properties

        #region Constructor/Destructor
        /// <summary>
        /// Initialize a new instance of the columnConfig class.
        /// </summary>
        public ColumnConfig()
        {
            // The replacement map is filled by SetColumnParameter and must be filled before
            // SetColumns for the replacements to take effect.
            _ColumnsDictionary = new Dictionary<string, GridTextColumn>();
            _ColumnsToReplaceDictionary = new Dictionary<string, string>();
        }

        #endregion Constructor/Destructor

        /// <summary>
        /// Set the columns and return the visual part, based on the columns config.
        /// </summary>
        /// <returns>The columns visual part.</returns>
        public Columns SetColumns()
        {
            return SetColumns(string.Empty);
        }

        /// <summary>
        /// Set the columns and return the visual part, based on the columns config.
        /// </summary>
        /// <param name="PropertyPrefix">The prefix to be added before the columns properties name.</param>
        /// <returns>The columns visual part.</returns>
        public Columns SetColumns(string PropertyPrefix)
        {
            return SetColumns(PropertyPrefix, null);
        }

        /// <summary>
        /// Set the columns and return the visual part, based on the columns config.
        /// </summary>
        /// <param name="styleSetter">The style setter object.</param>
        /// <returns>The columns visual part.</returns>
        public Columns SetColumns(StyleSetter styleSetter)
        {
            return SetColumns(string.Empty, styleSetter);
        }

        /// <summary>
        /// Set the columns and return the visual part, based on the columns config.
        /// </summary>
        /// <param name="PropertyPrefix">The prefix to be added before the columns properties name.</param>
        /// <param name="styleSetter">The style setter object.</param>
        /// <returns>The columns visual part.</returns>
        public Columns SetColumns(string PropertyPrefix, StyleSetter styleSetter)
        {
            Columns columns = new Columns();
            // The lookup is rebuilt on every call, so it only reflects the most recent set of
            // columns.
            _ColumnsDictionary = new Dictionary<string, GridTextColumn>();
            GridTextColumn GridTextColumn;
            // Columns must be assigned before this point, or the loop throws.
            foreach (var column in Columns)
            {
                string result;
                // A replacement mapping takes precedence over the prefix. Its value is used as the
                // full binding path, with no prefix added.
                if (_ColumnsToReplaceDictionary.TryGetValue(column.PropertyName, out result))
                {
                    GridTextColumn = this.GenerateGridTextColumn(column, result, styleSetter);
                }
                else
                {
                    if (string.IsNullOrEmpty(PropertyPrefix))
                    {
                        GridTextColumn = this.GenerateGridTextColumn(column, column.PropertyName, styleSetter);
                    }
                    else
                    {
                        // Example: the prefix "Line" and the property "Qty" bind to "Line.Qty".
                        GridTextColumn = this.GenerateGridTextColumn(column, PropertyPrefix + '.' + column.PropertyName, styleSetter);
                    }
                }
                columns.Add(GridTextColumn);
                // Two columns with the same PropertyName make Add throw. The entry is keyed by the
                // configured name, not by the replaced or prefixed mapping name.
                _ColumnsDictionary.Add(column.PropertyName, GridTextColumn);
            }
            return columns;
        }

        /// <summary>
        /// Generate a GridTextColumn based on a 'model::Column'.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="propertyName">The propery name. Can be different than column one.</param>
        /// <param name="styleSetter">The style setter.</param>
        /// <returns>The GridTextColumn.</returns>
        public GridTextColumn GenerateGridTextColumn(Column column, string propertyName, StyleSetter styleSetter)
        {
            GridTextColumn GridTextColumn = new GridTextColumn();
            GridTextColumn.HeaderText = column.Title;
            GridTextColumn.MappingName = propertyName;
            // Every column gets the same sizer and text sizes. A style is only attached when a
            // style setter is given.
            GridTextColumn.ColumnSizer = ColumnSizer.LastColumnFill;
            GridTextColumn.HeaderCellTextSize = 20;
            GridTextColumn.CellTextSize = 16;
            GridTextColumn.LoadUIView = true;
            if(styleSetter != null)
            {
                Xamarin.Forms.Style style = new Xamarin.Forms.Style(typeof(GridCell));
                foreach (var item in styleSetter.RowStyleSetters)
                {
                    style.Setters.Add(item);
                }
                GridTextColumn.CellStyle = style;
            }

            return GridTextColumn;
        }

        /// <summary>
        /// Gets the line color.
        /// </summary>
        /// <returns>The line color</returns>
        public Xamarin.Forms.Color GetLineColor()
        {
            return Xamarin.Forms.Color.Yellow;
        }

        /// <summary>
        /// Sets the column parameter.
        /// </summary>
        /// <param name="line">The element transaction line.</param>
        /// <param name="valueToReplace">The value to replace.</param>
        /// <param name="resultPropertyName">Name of the result property.</param>
        public void SetColumnParameter(ElementTransactionRF line, string valueToReplace, string resultPropertyName)
        {
            var colString = "Colonne";
            string index;
            // Only the properties Colonne1 to Colonne10 are checked. If the line's type lacks one
            // of them, GetProperty returns null and this throws.
            for (int i = 1; i <= 10; i++)
            {
                index = colString + i.ToString();
                var val = line.GetType().GetProperty(index).GetValue(line);
                // Equals is an object comparison, so a non-string property value never matches the
                // string. The first mapping added for a column is kept, and later calls do not
                // overwrite it.
                if (val != null && val.Equals(valueToReplace) && !_ColumnsToReplaceDictionary.ContainsKey(index))
                        _ColumnsToReplaceDictionary.Add(index, resultPropertyName);
            }
        }
    }
}
