using System.Collections.Generic;
using System.IO;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    /// <summary>
    /// Platform file access: the app's internal and external folders, and exports to a shared folder.
    /// </summary>
    public interface IFileAccessService
    {
        bool IsPermissionNeeded();
        string ReadFile(string directory, string filename);
        void WriteFile(string directory, string filename, string content);
        string GetInternalPath();
        string GetExternalPath();
        void ExportFiles(string directory, IEnumerable<FileInfo> files);
        void ExportFile(string directory, FileInfo file);
    }
}
