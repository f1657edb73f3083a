/*
 * Builds ReceptionExpectedLineStock objects through a replaceable static instance: New forwards to
 * the CreateNew of whichever factory ChangeImplementation last installed, so a subclass overriding
 * CreateNew changes what every caller gets.
 */
namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class ReceptionExpectedLineStockFactory
    {
        public static void ChangeImplementation(ReceptionExpectedLineStockFactory pNewFactory)
        {
            // Null is rejected so New never calls through a null factory.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }
        public static ReceptionExpectedLineStock New(ReceptionExpectedLine receptionExpectedLine, int sequence, StockLine stockLine)
        {
            return m_CurrentFactory.CreateNew(receptionExpectedLine, sequence, stockLine);
        }

        protected virtual ReceptionExpectedLineStock CreateNew(ReceptionExpectedLine receptionExpectedLine, int sequence, StockLine stockLine)
        {
            return new ReceptionExpectedLineStock(receptionExpectedLine, sequence,stockLine);
        }
        private static ReceptionExpectedLineStockFactory m_CurrentFactory = new ReceptionExpectedLineStockFactory();
    }
}
