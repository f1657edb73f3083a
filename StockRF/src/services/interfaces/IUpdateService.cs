/*
 * Declares application updates. It holds the current and last application files and the server
 * URL, checks whether a file is a newer version, downloads with progress reporting and installs.
 * DownloadFileAsync reports float progress and takes a CancellationToken, while DownloadUpdate
 * reports DownloadBytesProgress and returns an int.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IUpdateService
    {
        Task DownloadFileAsync(string url, IProgress<float> progress, CancellationToken token);
        bool IsNewVersionAvailable(ApplicationFile applicationFile);
        Task<int> DownloadUpdate(IProgress<DownloadBytesProgress> progressReporter);
        Task InstallUpdate();
        ApplicationFile CurrentApplicationFile { get; set; }
        ApplicationFile LastApplicationFile { get; set; }
        string UpdateServerUrl { get; set; }
    }
}
