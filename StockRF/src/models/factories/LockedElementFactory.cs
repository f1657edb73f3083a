/*
 * Creates LockedElement instances from a name and an unlock callback, delegating through a static,
 * replaceable factory instance so a subclass set with ChangeImplementation can override CreateNew;
 * a null replacement throws ArgumentNullException.
 */
using com.jallarel.dotnet.stocksrf.models;
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class LockedElementFactory
    {
        private static LockedElementFactory m_CurrentFactory = new LockedElementFactory();

        public static void ChangeImplementation(LockedElementFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static LockedElement New(string name, Action unlockAction)
        {
            return m_CurrentFactory.CreateNew(name, unlockAction);
        }

        protected virtual LockedElement CreateNew(string name, Action unlockAction)
        {
            return new LockedElement(name, unlockAction);
        }
    }
}
