/*
 * Idle timer contract: restart it, stop it, and ask whether the idle time ran out.
 */
namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IIdleService
    {
        void Restart();
        void Stop();
        bool IsIdleTimeExceeded();
    }
}
