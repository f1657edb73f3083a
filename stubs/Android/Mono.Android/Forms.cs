// Stand-in of the Android host: Xamarin.Forms.Platform.Android's Forms.Init and FormsAppCompatActivity,
// giving Forms its platform services on the device's main loop, and the dialogs the device shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StockRF.Device;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Forms.Init makes the calling thread the main loop and installs platform services that post
    /// invoke requests, timers and animation ticks to that loop. LoadApplication then hands the app
    /// to DevicePlatform, which handles its dialogs, focus and page events.
    /// </summary>
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            MainLoop.Attach();
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The screen is fixed at 480 by 800 with scaling 1, unlike a real device, whose
            /// metrics come from its display.
            /// </summary>
            public override Size PixelScreenSize => new Size(480, 800);
            public override Size ScaledScreenSize => new Size(480, 800);
            public override double ScalingFactor => 1;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    resources[key] = new Style(typeof(Label));
                return resources;
            }
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly double[] sizes = { 14, 10, 14, 18, 22, 16, 96, 24, 16, 12 };
            public bool IsInvokeRequired => !MainLoop.IsMainThread;
            /// <summary>
            /// The theme is always Light here, whereas Android reports the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
            public Ticker CreateTicker() => new LoopTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public string GetMD5Hash(string input) => GetHash(input);
            public Color GetNamedColor(string name) => Color.Default;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => sizes[(int)size];
            /// <summary>
            /// Every view measures at most 200 wide and exactly 40 high, with no native control
            /// behind it, where Android measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(Math.Min(widthConstraint, 200), 40));
            /// <summary>
            /// The cancellation token is ignored here.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new WebClient().OpenReadTaskAsync(uri);
            /// <summary>
            /// This throws here, where Android returns an isolated storage file.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Opening a link only records "open" and the URI, where Android starts an activity for
            /// it.
            /// </summary>
            public void OpenUriAction(Uri uri) => DevicePlatform.Record("open " + uri);
            /// <summary>
            /// Quitting only sets DevicePlatform.Quit, where Android finishes the activity.
            /// </summary>
            public void QuitApplication() => DevicePlatform.Quit = true;
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                void Tick() { if (callback()) MainLoop.Post(Tick, (long)interval.TotalMilliseconds); }
                MainLoop.Post(Tick, (long)interval.TotalMilliseconds);
            }
        }

        // Animations run on the loop and finish in one tick.
        class LoopTicker : Ticker
        {
            int run;
            protected override void EnableTimer()
            {
                var mine = ++run;
                void Tick() { if (mine != run) return; SendSignals(1000); MainLoop.Post(Tick, 16); }
                MainLoop.Post(Tick, 16);
            }
            protected override void DisableTimer() => run++;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            DevicePlatform.Attach(application);
            application.SendStart();
        }

        /// <summary>
        /// The result of SendBackButtonPressed is dropped, so an unhandled back press never falls
        /// through to the default Activity behaviour as it does on Android.
        /// </summary>
        public override void OnBackPressed() => application?.MainPage?.SendBackButtonPressed();
    }
}

namespace StockRF.Device
{
    using Xamarin.Forms;

    /// <summary>An alert, action sheet, prompt or dialog on top of the page, waiting for an answer.</summary>
    public class DeviceDialog
    {
        public string Kind, Title, Message, Accept, Cancel;
        public List<string> Choices = new List<string>();
        public Action<string> Answer;
    }

    /// <summary>What the screen shows besides the pages: dialogs, focus, and the lines the device records (intents).</summary>
    public static class DevicePlatform
    {
        static readonly object subscriber = new object();
        public static readonly List<DeviceDialog> Dialogs = new List<DeviceDialog>();
        public static readonly List<string> Records = new List<string>();
        public static VisualElement Focused;
        public static bool Quit;

        public static void Record(string line)
        {
            Records.Add(line);
            Console.Error.WriteLine("[device] " + line);
        }

        internal static void Attach(Application app)
        {
            Dialogs.Clear();
            Focused = null;
            Quit = false;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) => Show(new DeviceDialog
            {
                Kind = "Alert", Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel,
                Answer = w => a.SetResult(w == "accept" || (a.Accept != null && w == a.Accept)),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (p, a) => Show(new DeviceDialog
            {
                Kind = "ActionSheet", Title = a.Title, Cancel = a.Cancel,
                Choices = new[] { a.Destruction }.Concat(a.Buttons).Where(b => b != null).ToList(),
                Answer = w => a.SetResult(w == "cancel" ? a.Cancel : w),
            }));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (p, a) => Show(new DeviceDialog
            {
                Kind = "Prompt", Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel,
                Answer = w => a.SetResult(w == "cancel" ? null : w),
            }));
            app.DescendantAdded += (s, e) => Hook(e.Element);
            app.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(app.MainPage)) app.MainPage?.SendDisappearing(); };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(app.MainPage) || app.MainPage == null) return;
                Hook(app.MainPage);
                app.MainPage.NavigationProxy.Inner = new ModalHost(app.MainPage);
                app.MainPage.SendAppearing();
            };
        }

        /// <summary>What a renderer does for an element: the platform is on, and focus requests are answered.</summary>
        public static void Hook(Element element)
        {
            foreach (var v in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
            {
                v.IsPlatformEnabled = true;
                v.FocusChangeRequested -= OnFocusRequested;
                v.FocusChangeRequested += OnFocusRequested;
                if (!(v is NavigationPage n)) continue;
                n.Pushed -= OnPushed;
                n.Pushed += OnPushed;
                n.Popped -= OnPopped;
                n.Popped += OnPopped;
                n.PoppedToRoot -= OnPopped;
                n.PoppedToRoot += OnPopped;
            }
        }

        // As the navigation page renderer does: the page left disappears, the page shown appears.
        static void OnPushed(object sender, NavigationEventArgs e)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
            e.Page.SendAppearing();
        }

        static void OnPopped(object sender, NavigationEventArgs e)
        {
            foreach (var page in (e as PoppedToRootEventArgs)?.PoppedPages ?? new[] { e.Page }) page.SendDisappearing();
            ((NavigationPage)sender).CurrentPage.SendAppearing();
        }

        static void Show(DeviceDialog dialog)
        {
            var answer = dialog.Answer;
            dialog.Answer = w => { Dialogs.Remove(dialog); answer(w); };
            Dialogs.Add(dialog);
        }

        static void OnFocusRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus && Focused != null && Focused != element) Focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            Focused = e.Focus ? element : Focused == element ? null : Focused;
            e.Result = true;
        }
    }

    /// <summary>The modal stack over the main page, as the Android platform keeps it.</summary>
    class ModalHost : INavigation
    {
        readonly Page root;
        readonly List<Page> modals = new List<Page>();
        public ModalHost(Page root) { this.root = root; }
        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => new Page[0];
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task PushModalAsync(Page page, bool animated)
        {
            (modals.LastOrDefault() ?? root).SendDisappearing();
            DevicePlatform.Hook(page);
            modals.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals.Last();
            modals.Remove(page);
            page.SendDisappearing();
            (modals.LastOrDefault() ?? root).SendAppearing();
            return Task.FromResult(page);
        }

        Exception NoNavigationPage() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();
        public Task<Page> PopAsync() => throw NoNavigationPage();
        public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();
        public Task PopToRootAsync() => throw NoNavigationPage();
        public Task PopToRootAsync(bool animated) => throw NoNavigationPage();
        public Task PushAsync(Page page) => throw NoNavigationPage();
        public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();
        public void RemovePage(Page page) => throw NoNavigationPage();
    }
}
