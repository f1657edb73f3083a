/*
 * Creates OptionRF objects from a code, a label and their RoleRF, delegating to a static factory
 * instance; ChangeImplementation swaps that instance for a subclass, and because CreateNew is
 * public it can also be called on an instance directly.
 */
using StockRF.models;
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class OptionRfFactory
    {
        private static OptionRfFactory m_CurrentFactory = new OptionRfFactory();

        public static void ChangeImplementation(OptionRfFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static OptionRF New(string pCode, string pLibelle, RoleRF pRole)
        {
            return m_CurrentFactory.CreateNew(pCode, pLibelle, pRole);
        }

        public virtual OptionRF CreateNew(string pCode, string pLibelle, RoleRF pRole)
        {
            return new OptionRF(pCode, pLibelle, pRole);
        }
    }
}
