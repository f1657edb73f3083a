/*
 * Settable record grouping item, batch, expiry, serial, pallet, unit and quantity; an unset
 * Quantity reads 0 and an unset ExpirationDate reads null.
 */
using System;
namespace com.jallarel.dotnet.stocksrf.models
{
    public class GS1StockData
    {
        public Item Item { get; set; }
        public Batch Batch { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public String Serial { get; set; }
        public Pallet Pallet { get; set; }
        public String Identifiant2 { get; set; }
        public Unit Unit { get; set; }
        public Decimal Quantity { get; set; }
    }
}
