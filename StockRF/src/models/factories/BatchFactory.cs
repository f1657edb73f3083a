/*
 * Creates Batch objects through a replaceable static factory. The public New overloads forward to
 * the protected virtual CreateNew of the instance held in m_CurrentFactory. A subclass installed
 * with ChangeImplementation therefore changes how every later batch is built. The default
 * CreateNew versions return null instead of a batch when the lot number is null or empty.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	public class BatchFactory
    {
        private static BatchFactory m_CurrentFactory = new BatchFactory();
        
        /// <summary>
        /// A null argument is rejected with ArgumentNullException, so m_CurrentFactory always holds
        /// an instance.
        /// </summary>
        public static void ChangeImplementation(BatchFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                BatchFactory.m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        public static Batch New(string pNumeroLot, string pSousLot, DateTime? pDatePeremption, Item pArticle)
        {
            return m_CurrentFactory.CreateNew(pNumeroLot, pSousLot, pDatePeremption, pArticle);
        }

        public static Batch New(string pNumeroLot, string pSousLot, Item pArticle)
        {
            return m_CurrentFactory.CreateNew(pNumeroLot, pSousLot, pArticle);
        }

        public static Batch New(string pNumeroLot, Item pArticle)
        {
            return m_CurrentFactory.CreateNew(pNumeroLot, pArticle);
        }

        protected virtual Batch CreateNew(string pNumeroLot, string pSousLot, DateTime? pDatePeremption, Item pArticle)
        {
            // Callers must handle a null result: for example, an empty lot number with a valid
            // item and expiry date still produces no batch.
            if (String.IsNullOrEmpty(pNumeroLot))
                return null;

            return new Batch(pNumeroLot, pSousLot, pDatePeremption, pArticle);
        }

        protected virtual Batch CreateNew(string pNumeroLot, string pSousLot, Item pArticle)
        {
            if (String.IsNullOrEmpty(pNumeroLot))
                return null;

            return new Batch(pNumeroLot, pSousLot, pArticle);
        }

        protected virtual Batch CreateNew(string pNumeroLot, Item pArticle)
        {
            if (String.IsNullOrEmpty(pNumeroLot))
                return null;
            
            return new Batch(pNumeroLot, pArticle);
        }
	}
}
