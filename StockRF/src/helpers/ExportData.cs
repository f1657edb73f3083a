/*
 * Exports text to a named file through the IExportService found by the Xamarin.Forms
 * DependencyService, using one shared instance built by ExportDataFactory.
 */
using com.jallarel.dotnet.stocksrf.helpers.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.helpers
{
    public class ExportData
    {
        protected static ExportData _instance;

        public static ExportData Singleton => GetInstance();

        protected static ExportData GetInstance()
        {
            // Created once on first use, so ExportDataFactory.ChangeImplementation only takes
            // effect if it runs before the first Singleton access.
            if (_instance == null)
            {
                _instance = ExportDataFactory.New();
            }

            return _instance;
        }

        public virtual bool ExportDataToFile(string text, string filename)
        {
            return DependencyService.Get<IExportService>().ExportFile(text, filename);
        }
    }
}
