/*
 * Persists a whole Configuration object in one call.
 */
using com.jallarel.dotnet.stockrf.config;

namespace com.jallarel.dotnet.stocksrf.config.interfaces
{
    public interface IConfigurationSaver
    {
        void SaveConfiguration(Configuration configuration);
    }
}
