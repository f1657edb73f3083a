using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.controls
{
    /// <summary>
    /// Entry whose whole text is selected when it gets the focus, so a new scan replaces it.
    /// </summary>
    public class SelectableEntry : Entry
    {
        public SelectableEntry()
        {
            Focused += (sender, e) =>
            {
                CursorPosition = 0;
                SelectionLength = Text?.Length ?? 0;
            };
        }
    }
}
