using com.jallarel.dotnet.stocksrf.models;
using System;

namespace com.jallarel.dotnet.stocksrf.entities.factories
{
    /// <summary>
    /// Fabrique de Transporteur.
    /// </summary>
    public class CarrierFactory
    {
        /// <summary>
        /// Factory to use.
        /// </summary>
        private static CarrierFactory m_CurrentFactory = new CarrierFactory();

        /// <summary>
        /// Change implementation of the factory
        /// </summary>
        /// <param name="pNewFactory">New implementation of the gestion</param>
        public static void ChangeImplementation(CarrierFactory pNewFactory)
        {
            // A null factory is refused, so New always has an instance to call.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Always routes through the current factory so an installed subclass decides how carriers
        /// are built.
        /// </summary>
        public static Carrier New(String pCode,
            String pName)
        {
            return
                m_CurrentFactory.CreateNew(
                    pCode, pName);
        }

        #region Created Methods.
        /// <summary>
        /// Protected Method, Create a new carrier.
        /// </summary>
        /// <returns></returns>
        protected virtual Carrier CreateNew(String pCode,
            String pName)
        {
            return new Carrier(pCode, pName);
        }
        #endregion
    }
}
