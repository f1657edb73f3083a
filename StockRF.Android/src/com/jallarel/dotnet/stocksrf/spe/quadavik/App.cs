using com.jallarel.dotnet.stockrf.xamarin.android.services;
using com.jallarel.dotnet.stocksrf.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using Prism;
using Prism.Ioc;

namespace com.jallarel.dotnet.stocksrf.spe.quadavik
{
    /// <summary>
    /// The Quadavik application: the shared VerticalApp, plus what the shared code leaves to the head (styles, the
    /// static services, and the Android services the view models ask for).
    /// </summary>
    public class App : VerticalApp
    {
        public App(IPlatformInitializer initializer) : base(initializer)
        {
            Resources.MergedDictionaries.Add(new VerticalStyles());
            VerticalApp.UniqueIdService = new UniqueIdServiceAndroid();
            VerticalApp.FileService = new FileInstallServiceAndroid();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            containerRegistry.Register<IFileAccessService, FileAccessServiceAndroid>();
            containerRegistry.Register<IFileInstallService, FileInstallServiceAndroid>();
            containerRegistry.Register<IFileTransferService, FileTransferService>();
            containerRegistry.Register<IManagedConfigurationService, ManagedConfigurationServiceAndroid>();
        }
    }
}
