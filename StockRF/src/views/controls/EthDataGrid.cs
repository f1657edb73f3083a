/*
 * A Syncfusion data grid that turns its double-tap event into a bindable command, hiding the base
 * grid's members of the same name. The handler added in the constructor passes the tapped row's
 * data to that command.
 */
using Syncfusion.SfDataGrid.XForms;
using System.Windows.Input;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.controls
{
    /// <summary>
    /// Data grid that runs GridDoubleTappedCommand, with the row's data, when a row is double tapped.
    /// </summary>
    public class EthDataGrid : SfDataGrid
    {
        public static new readonly BindableProperty GridDoubleTappedCommandProperty =
            BindableProperty.Create(nameof(GridDoubleTappedCommand), typeof(ICommand), typeof(EthDataGrid));

        public new ICommand GridDoubleTappedCommand
        {
            get => (ICommand)GetValue(GridDoubleTappedCommandProperty);
            set => SetValue(GridDoubleTappedCommandProperty, value);
        }

        public EthDataGrid()
        {
            GridDoubleTapped += (sender, e) =>
            {
                // Nothing runs when no command is bound or when CanExecute refuses this row's
                // data.
                if (GridDoubleTappedCommand?.CanExecute(e.RowData) == true)
                {
                    GridDoubleTappedCommand.Execute(e.RowData);
                }
            };
        }
    }
}
