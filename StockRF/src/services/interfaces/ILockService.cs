/*
 * Declares how elements are locked and then released, either one by name or all at once.
 */
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface ILockService
    {
        void LockElement(LockedElement element);
        void UnlockElement(string lockedElementName);
        void UnlockAllElements();
    }
}
