namespace com.jallarel.dotnet.stocksrf.interfaces
{
    public interface IUniqueIdService
    {
        /// <summary>
        /// The device's own identifier, sent to the server as XNXID / XID.
        /// </summary>
        string GetUniqueId();
    }
}
