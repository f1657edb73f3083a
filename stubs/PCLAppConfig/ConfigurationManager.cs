// Replacement of PCLAppConfig (NuGet PCLAppConfig): app settings read from the <appSettings> of the app's App.config.
using System.Collections.Specialized;
using System.IO;
using System.Xml.Linq;

namespace PCLAppConfig
{
    public static class ConfigurationManager
    {
        public static NameValueCollection AppSettings { get; } = new NameValueCollection();

        public static void Initialise(Stream configStream)
        {
            using (configStream)
                foreach (var add in XDocument.Load(configStream).Root.Element("appSettings").Elements("add"))
                    AppSettings[(string)add.Attribute("key")] = (string)add.Attribute("value");
        }
    }
}

namespace PCLAppConfig.FileSystemStream
{
    public static class PortableStream
    {
        /// <summary>The file App.config in the application's base directory.</summary>
        public static Stream Current => File.OpenRead(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App.config"));
    }
}
