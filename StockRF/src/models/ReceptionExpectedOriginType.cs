/*
 * Expected-reception origin types: each static property calls
 * ReceptionExpectedOriginTypeFactory.Get on every read, with code 1, 2 or 3.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ReceptionExpectedOriginType : MenuLocal
    {
        public static ReceptionExpectedOriginType PurchaseOrder => ReceptionExpectedOriginTypeFactory.Get(1);
        public static ReceptionExpectedOriginType Delivery => ReceptionExpectedOriginTypeFactory.Get(2);
        public static ReceptionExpectedOriginType Receipt => ReceptionExpectedOriginTypeFactory.Get(3);

        /// <summary>
        /// Code and name are passed unchanged to the MenuLocal base constructor.
        /// </summary>
        public ReceptionExpectedOriginType(int code, string name) : base(code, name)
        {
        }
    }
}
