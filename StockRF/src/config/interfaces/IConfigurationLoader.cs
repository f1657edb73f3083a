/*
 * Reports whether a stored configuration exists, and loads it.
 */
using com.jallarel.dotnet.stockrf.config;

namespace com.jallarel.dotnet.stocksrf.config.interfaces
{
    public interface IConfigurationLoader
    {
        bool IsConfigurationExists();
        Configuration LoadConfiguration();
    }
}
