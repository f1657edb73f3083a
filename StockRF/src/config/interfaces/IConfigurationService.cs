/*
 * Combines loading and saving of the Configuration behind one interface.
 */
using com.jallarel.dotnet.stockrf.config;

namespace com.jallarel.dotnet.stocksrf.config.interfaces
{
    public interface IConfigurationService
    {
        Configuration LoadConfiguration();
        void SaveConfiguration(Configuration configuration);
    }
}
