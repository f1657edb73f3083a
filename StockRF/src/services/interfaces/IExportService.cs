namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IExportService
    {
        /// <summary>
        /// Writes the text to the named file; returns whether it was written.
        /// </summary>
        bool ExportFile(string text, string filename);
    }
}
