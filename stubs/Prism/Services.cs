// StockRF replacement of Prism (Forms): page dialog service (Forms' own alerts) and dialog service (registered views shown modally).
using System;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Common;
using Prism.Ioc;
using Prism.Logging;
using Unity;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Services.Dialogs")]

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            PageUtilities.GetCurrentPage().DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            PageUtilities.GetCurrentPage().DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) =>
            PageUtilities.GetCurrentPage().DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters : IParameters { }

    public class DialogParameters : ParametersBase, IDialogParameters { }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }
    }

    class DialogResult : IDialogResult
    {
        public IDialogParameters Parameters { get; set; }
    }

    public interface IDialogAware
    {
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
        event Action<IDialogParameters> RequestClose;
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback = null);
    }

    public static class IDialogServiceExtensions
    {
        public static Task<IDialogResult> ShowDialogAsync(this IDialogService dialogService, string name, IDialogParameters parameters = null)
        {
            var done = new TaskCompletionSource<IDialogResult>();
            dialogService.ShowDialog(name, parameters, done.SetResult);
            return done.Task;
        }
    }

    public static class DialogLayout
    {
        public static readonly BindableProperty RelativeWidthRequestProperty =
            BindableProperty.CreateAttached("RelativeWidthRequest", typeof(double), typeof(DialogLayout), 0d);
        public static readonly BindableProperty RelativeHeightRequestProperty =
            BindableProperty.CreateAttached("RelativeHeightRequest", typeof(double), typeof(DialogLayout), 0d);

        public static double GetRelativeWidthRequest(BindableObject view) => (double)view.GetValue(RelativeWidthRequestProperty);
        public static void SetRelativeWidthRequest(BindableObject view, double value) => view.SetValue(RelativeWidthRequestProperty, value);
        public static double GetRelativeHeightRequest(BindableObject view) => (double)view.GetValue(RelativeHeightRequestProperty);
        public static void SetRelativeHeightRequest(BindableObject view, double value) => view.SetValue(RelativeHeightRequestProperty, value);
    }

    // Shows the dialog view registered under the name as a modal page over the current one (a page view is pushed as it is).
    class DialogService : IDialogService
    {
        readonly ContainerRegistry _registry;

        internal DialogService(ContainerRegistry registry) => _registry = registry;

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback = null) =>
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Show(name, parameters ?? new DialogParameters(), callback);
                }
                catch (Exception ex)
                {
                    ConsoleLog.Error("dialog " + name, ex);
                    // Failures reach the callback only as a result with empty parameters; Prism's
                    // IDialogResult also carries the Exception.
                    callback?.Invoke(new DialogResult { Parameters = new DialogParameters() });
                }
            });

        async Task Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var (viewType, modelType) = _registry.Dialogs[name];
            var view = (VisualElement)Activator.CreateInstance(viewType);
            var vm = (IDialogAware)_registry.Unity.Resolve(modelType);
            var page = view as Page;
            if (page == null)
            {
                var content = (View)view;
                page = new ContentPage { Content = content, BackgroundColor = Color.FromRgba(0, 0, 0, 0.5) };
                content.HorizontalOptions = content.VerticalOptions = LayoutOptions.Center;
                page.SizeChanged += (s, e) =>
                {
                    double width = DialogLayout.GetRelativeWidthRequest(view), height = DialogLayout.GetRelativeHeightRequest(view);
                    if (width > 0) content.WidthRequest = page.Width * width;
                    if (height > 0) content.HeightRequest = page.Height * height;
                };
            }
            page.BindingContext = vm;
            PageUtilities.HookLifecycle(page);

            async void Close(IDialogParameters result)
            {
                if (!vm.CanCloseDialog()) return;
                vm.RequestClose -= Close;
                await Application.Current.MainPage.Navigation.PopModalAsync();
                vm.OnDialogClosed();
                callback?.Invoke(new DialogResult { Parameters = result ?? new DialogParameters() });
            }
            vm.RequestClose += Close;
            vm.OnDialogOpened(parameters);
            await PageUtilities.GetCurrentPage().Navigation.PushModalAsync(page);
        }
    }
}
