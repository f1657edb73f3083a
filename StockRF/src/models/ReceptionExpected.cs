/*
 * Holds an expected reception's header. Only Code is fixed at construction; every other property
 * is set afterwards and starts as null or zero.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Header of an expected reception (XX1HTCTLAR).
    /// </summary>
    public class ReceptionExpected
    {
        public string Code { get; }
        public ReceptionExpectedStatus Status { get; set; }
        public Site Site { get; set; }
        public string Receptionist { get; set; }
        public Supplier Supplier { get; set; }
        public Carrier Carrier { get; set; }
        public Location ReceivingLocation { get; set; }
        public int NumberOfLines { get; set; }
        public int NumberOfLinesProcessed { get; set; }

        /// <summary>
        /// "processed/total", shown before the line label.
        /// </summary>
        public string NumberOfLinesLabel => $"{NumberOfLinesProcessed}/{NumberOfLines}";

        /// <summary>
        /// The line counts start at 0, so a new header's NumberOfLinesLabel reads "0/0".
        /// </summary>
        public ReceptionExpected(string code)
        {
            Code = code;
        }
    }
}
