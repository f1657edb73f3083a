/*
 * Holds a single static IsLocked flag shared by all code in the process, and it starts false.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public static class LockEvent
    {
        static bool m_IsLocked;
        public static bool IsLocked {
            get { return m_IsLocked; }
            set  {
                m_IsLocked = value;
            }
        }
    }
}
