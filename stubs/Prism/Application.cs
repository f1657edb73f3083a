// StockRF replacement of Prism (Core, Forms, Unity.Forms): application, container registry over Unity.Container, page helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;
        void RegisterForNavigation<TView>() where TView : Page;
        void RegisterForNavigation<TView, TViewModel>() where TView : Page;
        void RegisterDialog<TView, TViewModel>(string name) where TViewModel : IDialogAware;
    }

    internal class ContainerRegistry : IContainerRegistry
    {
        internal readonly IUnityContainer Unity = new UnityContainer();
        internal readonly Dictionary<string, (Type View, Type Model)> Pages = new Dictionary<string, (Type, Type)>();
        internal readonly Dictionary<string, (Type View, Type Model)> Dialogs = new Dictionary<string, (Type, Type)>();
        // Parameters of the Back navigation under way, read when the NavigationPage reports the pop.
        internal NavigationParameters PendingBack;

        public void Register<TFrom, TTo>() where TTo : TFrom => Unity.RegisterType<TFrom, TTo>();
        public void RegisterForNavigation<TView>() where TView : Page => Pages[typeof(TView).Name] = (typeof(TView), null);
        public void RegisterForNavigation<TView, TViewModel>() where TView : Page => Pages[typeof(TView).Name] = (typeof(TView), typeof(TViewModel));
        public void RegisterDialog<TView, TViewModel>(string name) where TViewModel : IDialogAware => Dialogs[name] = (typeof(TView), typeof(TViewModel));

        internal async Task<Page> CreatePage(string name, NavigationParameters parameters)
        {
            var (view, model) = Pages[name];
            var page = (Page)Activator.CreateInstance(view);
            if (page is NavigationPage navigationPage)
                navigationPage.Popped += (s, e) => OnPopped(e.Page, navigationPage);
            // A page registered without a view model is returned bare here, with no BindingContext
            // or lifecycle hooks; Prism's ViewModelLocator would autowire one by naming
            // convention.
            if (model == null) return page;
            var vm = Unity.Resolve(model, new DependencyOverride<INavigationService>(new PageNavigationService(this, page)));
            page.BindingContext = vm;
            Common.PageUtilities.HookLifecycle(page);
            if (vm is IInitializeAsync initialize) await initialize.InitializeAsync(parameters);
            return page;
        }

        // Every pop of a NavigationPage (GoBackAsync or Forms' own pop, e.g. the Back key) runs the Prism calls.
        void OnPopped(Page popped, NavigationPage navigationPage)
        {
            var parameters = PendingBack ?? new NavigationParameters();
            PendingBack = null;
            parameters.Mode = NavigationMode.Back;
            Common.PageUtilities.NavigatedFrom(popped, parameters);
            Common.PageUtilities.Destroy(popped);
            Common.PageUtilities.NavigatedTo(navigationPage.CurrentPage, parameters);
        }
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer)
        {
            var registry = new ContainerRegistry();
            registry.Unity.RegisterInstance<IPageDialogService>(new PageDialogService());
            registry.Unity.RegisterInstance<IDialogService>(new DialogService(registry));
            initializer?.RegisterTypes(registry);
            RegisterTypes(registry);
            NavigationService = new PageNavigationService(registry, null);
            OnInitialized();
        }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.AppModel
{
    public interface IPageLifecycleAware
    {
        void OnAppearing();
        void OnDisappearing();
    }
}

namespace Prism.Common
{
    public static class PageUtilities
    {
        // The page the user sees: top of the modal stack, else top of MainPage's navigation stack.
        internal static Page GetCurrentPage()
        {
            var main = Application.Current.MainPage;
            // Tabbed and flyout pages are not looked into here; Prism's lookup descends into their
            // current or detail page.
            return main.Navigation.ModalStack.LastOrDefault() ?? main.Navigation.NavigationStack.LastOrDefault() ?? main;
        }

        internal static void HookLifecycle(Page page)
        {
            page.Appearing += (s, e) => (page.BindingContext as IPageLifecycleAware)?.OnAppearing();
            page.Disappearing += (s, e) => (page.BindingContext as IPageLifecycleAware)?.OnDisappearing();
        }

        internal static void NavigatedFrom(Page page, INavigationParameters parameters) => (page?.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);

        internal static void NavigatedTo(Page page, INavigationParameters parameters) => (page?.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);

        internal static void Destroy(Page page) => (page.BindingContext as IDestructible)?.Destroy();
    }
}

namespace Prism.Logging
{
    public static class ConsoleLog
    {
        internal static void Error(string what, Exception ex) => Console.Error.WriteLine($"Prism: {what} failed: {ex}");
    }
}
