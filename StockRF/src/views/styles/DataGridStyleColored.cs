/*
 * Gives a Syncfusion SfDataGrid a fixed color scheme by overriding each DataGridStyle color getter
 * with a constant: light cyan header, orange selection, white rows, black text and borders.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.styles
{
    class DataGridStyleColored : DataGridStyle
    {
        public override Color GetHeaderBackgroundColor()
        {
            // FromRgb takes 0–255 channel values, so full green and blue with red at 200 gives a
            // pale cyan.
            return Color.FromRgb(200, 255, 255);
        }


        public override Color GetHeaderForegroundColor()
        {
            return Color.Black;
        }

        public override Color GetSelectionBackgroundColor()
        {
            return Color.Orange;
        }

        public override Color GetSelectionForegroundColor()
        {
            return Color.Black;
        }

        public override Color GetRecordBackgroundColor()
        {
            return Color.White;
        }

        public override Color GetRecordForegroundColor()
        {
            return Color.Black;
        }

        public override Color GetBorderColor()
        {
            return Color.Black;
        }

        public override Color GetHeaderBorderColor()
        {
            return Color.Black;
        }

        /// <summary>
        /// This is the same white as GetRecordBackgroundColor, so alternate rows show no striping.
        /// </summary>
        public override Color GetAlternatingRowBackgroundColor()
        {
            return Color.White;
        }
    }
}
