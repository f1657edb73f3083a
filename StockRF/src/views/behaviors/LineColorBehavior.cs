/*
 * Attached properties that copy an entry's LineColor into its TextColor. A change to either
 * property runs OnChanged, which writes the colour only when the object is an Entry with
 * ApplyLineColor true.
 */
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.behaviors
{
    /// <summary>
    /// Attached LineColor of an entry, shown as its text colour while ApplyLineColor is true.
    /// </summary>
    public static class LineColorBehavior
    {
        public static readonly BindableProperty ApplyLineColorProperty =
            BindableProperty.CreateAttached("ApplyLineColor", typeof(bool), typeof(LineColorBehavior), false, propertyChanged: OnChanged);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.CreateAttached("LineColor", typeof(Color), typeof(LineColorBehavior), Color.Default, propertyChanged: OnChanged);

        public static bool GetApplyLineColor(BindableObject view) => (bool)view.GetValue(ApplyLineColorProperty);

        public static void SetApplyLineColor(BindableObject view, bool value) => view.SetValue(ApplyLineColorProperty, value);

        public static Color GetLineColor(BindableObject view) => (Color)view.GetValue(LineColorProperty);

        public static void SetLineColor(BindableObject view, Color value) => view.SetValue(LineColorProperty, value);

        private static void OnChanged(BindableObject view, object oldValue, object newValue)
        {
            // Because both properties trigger this, setting them in either order ends with the
            // colour applied. Turning ApplyLineColor off keeps the last copied TextColor, and
            // views that are not entries are ignored.
            if (view is Entry entry && GetApplyLineColor(entry))
            {
                entry.TextColor = GetLineColor(entry);
            }
        }
    }
}
