// Replacement of Syncfusion.SfProgressBar.XForms (NuGet Syncfusion.Xamarin.SfProgressBar): the linear progress bar, shown as a Forms ProgressBar.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfLinearProgressBar : ContentView
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfLinearProgressBar), 0d, propertyChanged: Update);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfLinearProgressBar), 100d, propertyChanged: Update);
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfLinearProgressBar), 0d, propertyChanged: Update);

        readonly Xamarin.Forms.ProgressBar bar = new Xamarin.Forms.ProgressBar();

        public SfLinearProgressBar()
        {
            Content = bar;
        }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }

        static void Update(BindableObject b, object o, object n)
        {
            var p = (SfLinearProgressBar)b;
            p.bar.Progress = p.Maximum > p.Minimum ? (p.Progress - p.Minimum) / (p.Maximum - p.Minimum) : 0;
        }
    }
}
