/*
 * Declares an updater that exposes a server address and a version, and calls to check for, decide
 * on and fetch an update.
 */
namespace com.jallarel.dotnet.stocksrf.update.interfaces
{
    public interface IUpdater
    {
        string UpdateServer { get; }
        string Version { get; }
        void CheckUpdate();
        bool IsUpdateNeeded();
        void GetUpdate();
    }
}
