/*
 * Creates ReceptionExpectedStockLine objects for a reception line and sequence through a static
 * factory instance that ChangeImplementation can replace; New delegates to that instance's virtual
 * CreateNew, whose default builds the object directly.
 */
namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class ReceptionExpectedStockLineFactory
    {
        public static void ChangeImplementation(ReceptionExpectedStockLineFactory pNewFactory)
        {
            // A null replacement throws ArgumentNullException, keeping New from calling a null
            // instance.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }
        public static ReceptionExpectedStockLine New(ReceptionExpectedLine receptionExpectedLine, int sequence)
        {
            return m_CurrentFactory.CreateNew(receptionExpectedLine, sequence);
        }

        protected virtual ReceptionExpectedStockLine CreateNew(ReceptionExpectedLine receptionExpectedLine, int sequence)
        {
            return new ReceptionExpectedStockLine(receptionExpectedLine, sequence);
        }
        private static ReceptionExpectedStockLineFactory m_CurrentFactory = new ReceptionExpectedStockLineFactory();
    }
}
