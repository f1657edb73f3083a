namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IDoubleScanService
    {
        /// <summary>
        /// Whether this scan must be completed by a second scan.
        /// </summary>
        bool IsDoubleScanManaged(string scan);
        /// <summary>
        /// Whether both scans are there, so the pair can be processed.
        /// </summary>
        bool IsDoubleScanValid(string scan, string scan2);
    }
}
