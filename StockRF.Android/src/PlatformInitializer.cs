/*
 * Registers Android types in the Prism container that the shared App passes in, mapping
 * IFileInstallService to the Android FileService.
 */
using Prism;
using Prism.Ioc;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stockrf.xamarin.android
{
    public class PlatformInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each resolve of IFileInstallService gets the Android FileService type.
            containerRegistry.Register<IFileInstallService,
                    com.jallarel.dotnet.stockrf.xamarin.android.services.FileService>();
        }
    }
}
