using System;
using System.Collections.Generic;
using System.IO;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IFileTransferService
    {
        IEnumerable<FileInfo> GetFileList(string path, string searchPattern);
        void DeleteFiles(IEnumerable<FileInfo> files);
        /// <summary>
        /// Sends the file to the server in segments, reporting progress after each one.
        /// </summary>
        void SendFile(FileInfo file, string destinationDirectory, IProgress<DownloadBytesProgress> progressReporter);
    }
}
