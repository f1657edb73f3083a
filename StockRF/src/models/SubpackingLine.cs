/*
 * Pairs a sub-packing with one RF transaction element through two settable auto-properties that
 * start as null.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class SubpackingLine
    {
        protected SubPacking _Subpacking;
        protected ElementTransactionRF _ElementTransactionRf;

        public SubPacking Subpacking { get; set; }
        public ElementTransactionRF ElementTransactionRF { get; set; }
        public SubpackingLine()
        {
        }

    }
}
