using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.services
{
    /// <summary>
    /// Second scan of a code, asked when the current option has the double-scan flag (XTFFLGDBLSCA).
    /// </summary>
    public class DoubleScanService : IDoubleScanService
    {
        /// <summary>
        /// Navigation key carrying the second scan to and from DoubleScanPage; "" means cancelled.
        /// </summary>
        public static string DoubleScanCode = "DoubleScanCode";

        /// <summary>
        /// The two codes joined by "|" into one XSCAN value (so the server can tell them apart); without a second scan, the first one alone.
        /// </summary>
        public static string GetScanConcatenated(string scan, string scan2)
        {
            return string.IsNullOrEmpty(scan2) ? scan : scan + "|" + scan2;
        }

        public virtual bool IsDoubleScanManaged(string scan)
        {
            return !string.IsNullOrEmpty(scan) && NavigationManager.CurrentOption.IsDoubleScanManaged;
        }

        public virtual bool IsDoubleScanValid(string scan, string scan2)
        {
            return !string.IsNullOrEmpty(scan2) && IsDoubleScanManaged(scan);
        }
    }
}
