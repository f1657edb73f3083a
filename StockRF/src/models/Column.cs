using System;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// A Column.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the width of the column.
        /// </summary>
        /// <value>The width of the column.</value>
        public Double Width { get; set; }

        /// <summary>
        /// Gets or sets the type of the grid unit.
        /// </summary>
        /// <value>The type of the grid unit.</value>
        public GridUnitType GridUnitType { get; set; }
    }
}
