/*
 * Declares a single call that returns a Site from a scan and an active flag.
 */
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface ISiteChangeService
    {
        Site SiteChange(string scan, bool isActive);
    }
}
