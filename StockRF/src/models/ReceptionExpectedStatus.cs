/*
 * Expected-reception statuses: each static property calls ReceptionExpectedStatusFactory.Get on
 * every read with code 1, 2 or 3, so the instance returned depends on that factory.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ReceptionExpectedStatus : MenuLocal
    {
        public static ReceptionExpectedStatus ToBeProcessed => ReceptionExpectedStatusFactory.Get(1);
        public static ReceptionExpectedStatus ProcessedBySRF => ReceptionExpectedStatusFactory.Get(2);
        public static ReceptionExpectedStatus ReceivedByX3 => ReceptionExpectedStatusFactory.Get(3);

        /// <summary>
        /// Passes code and name unchanged to MenuLocal.
        /// </summary>
        public ReceptionExpectedStatus(int code, string name) : base(code, name)
        {
        }
    }
}
