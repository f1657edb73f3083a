// StockRF replacement of Prism (Core, Forms): navigation by URI, parameters and view-model lifecycle interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Logging;
using Xamarin.Forms;

namespace Prism.Common
{
    public interface IParameters
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
    }

    public abstract class ParametersBase : IParameters, IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// A second Add of the same key throws here; Prism's parameters keep both entries, read
        /// back with GetValues.
        /// </summary>
        public void Add(string key, object value) => _values.Add(key, value);
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        /// <summary>
        /// A stored value of another type throws InvalidCastException here; Prism converts it, for
        /// example a string to an int or an enum.
        /// </summary>
        public T GetValue<T>(string key) => _values.TryGetValue(key, out var value) ? (T)value : default;
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Navigation
{
    public enum NavigationMode { Back, New }

    public interface INavigationParameters : IParameters { }

    public class NavigationParameters : ParametersBase, INavigationParameters
    {
        internal NavigationMode Mode;
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) => ((NavigationParameters)parameters).Mode;
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);
    }

    // One per page (page is null for the application's own service, which sets MainPage).
    class PageNavigationService : INavigationService
    {
        readonly ContainerRegistry _registry;
        readonly Page _page;

        internal PageNavigationService(ContainerRegistry registry, Page page)
        {
            _registry = registry;
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null) =>
            Run(name, () => Navigate(name, (NavigationParameters)parameters ?? new NavigationParameters()));

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null) =>
            Run("GoBack", () => GoBack(1, (NavigationParameters)parameters ?? new NavigationParameters()));

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null) =>
            Run("GoBackToRoot", () => GoBack(_page.Navigation.NavigationStack.Count - 1, (NavigationParameters)parameters ?? new NavigationParameters()));

        static async Task<INavigationResult> Run(string what, Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                ConsoleLog.Error("navigation " + what, ex);
                return new NavigationResult { Exception = ex };
            }
        }

        // "A/B" from the application: new MainPage; "B" pushes; "../" pops; "../B" replaces the current page by B.
        async Task Navigate(string uri, NavigationParameters parameters)
        {
            // Query strings such as "B?id=3" are not parsed here, so that name is looked up whole
            // and fails; Prism passes them as parameters.
            var segments = uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int back = segments.TakeWhile(s => s == "..").Count();
            var names = segments.Skip(back).ToList();
            if (names.Count == 0)
            {
                await GoBack(back, parameters);
                return;
            }
            parameters.Mode = NavigationMode.New;
            var pushed = new List<Page>();
            if (_page == null || uri.StartsWith("/"))
            {
                Page root = await _registry.CreatePage(names[0], parameters);
                pushed.Add(root);
                foreach (var name in names.Skip(1))
                {
                    var page = await _registry.CreatePage(name, parameters);
                    await root.Navigation.PushAsync(page);
                    pushed.Add(page);
                }
                Application.Current.MainPage = root;
            }
            else
            {
                var navigation = _page.Navigation;
                var from = navigation.NavigationStack.LastOrDefault() ?? _page;
                var removed = navigation.NavigationStack.Reverse().Take(back).ToList();
                foreach (var name in names)
                {
                    var page = await _registry.CreatePage(name, parameters);
                    await navigation.PushAsync(page);
                    pushed.Add(page);
                }
                PageUtilities.NavigatedFrom(from, parameters);
                foreach (var page in removed)
                {
                    navigation.RemovePage(page);
                    PageUtilities.Destroy(page);
                }
            }
            foreach (var page in pushed)
                PageUtilities.NavigatedTo(page, parameters);
        }

        // Takes the top count pages off; the last pop goes through Forms so that its Popped event runs the Prism calls.
        async Task GoBack(int count, NavigationParameters parameters)
        {
            // Only the NavigationStack is used, so a modal page is not closed; Prism's GoBackAsync
            // pops a modal page.
            var navigation = _page.Navigation;
            var stack = navigation.NavigationStack.ToList();
            if (count < 1 || stack.Count <= count) throw new InvalidOperationException($"cannot go back {count} page(s) from {stack.Count}");
            foreach (var page in stack.Skip(stack.Count - count).Take(count - 1))
            {
                navigation.RemovePage(page);
                PageUtilities.Destroy(page);
            }
            _registry.PendingBack = parameters;
            await navigation.PopAsync();
        }
    }
}
