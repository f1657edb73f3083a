/*
 * Checks an update server for a newer build of the application, then downloads and installs it.
 * IsNewVersionAvailable must run first: it stores the current file, asks the SOAP service for the
 * latest version text and keeps the parsed result in LastApplicationFile. DownloadUpdate builds a
 * URL and a Documents path from that file and writes the content there, while DownloadFileAsync
 * writes a given URL into the install service's storage folder. Both set DestinationFile, which
 * InstallUpdate hands to the IFileInstallService. An empty Config.UpdateServer turns the check
 * off.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.IO;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stockrf.webservices;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading.Tasks;
using com.jallarel.dotnet.lib.update.deploy;
using System.Net.NetworkInformation;
using System.Threading;
using System.Reflection;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class UpdateService : IUpdateService
    {
        #region Constants
        public static string UpdateServiceKey = nameof(UpdateServiceKey);
        public static string ApplicationKey = nameof(ApplicationKey);

        /// <summary>
        /// Relative paths that GetWebserviceUrl and GetFilesUrl append to Config.UpdateServer.
        /// </summary>
        private const string WEBSERVICE_PATH = "app/UpdateInfoApp.asmx";
        private const string FILES_PATH = "app/files";
        #endregion
        #region Variables
        /// <summary>
        /// One HttpClient kept for the service's lifetime and used only by DownloadFileAsync;
        /// DownloadUpdate opens its own WebClient.
        /// </summary>
        private HttpClient _client;

        private readonly IFileInstallService _fileService;

        private static string fullAppName = Assembly.GetCallingAssembly().GetName().CodeBase;
        private static string fullAppPath = Path.GetDirectoryName(fullAppName);
        private static string filePath = fullAppPath + Path.DirectorySeparatorChar + "LoginInfo";

        /// <summary>
        /// Shared between the download methods and InstallUpdate as the last URL read and the last
        /// local file written, so InstallUpdate installs whichever download ran last.
        /// </summary>
        protected string FileToDownload;
        protected string DestinationFile;
        #endregion
        #region Properties
        public ApplicationFile CurrentApplicationFile { get; set; }
        public ApplicationFile LastApplicationFile { get; set; }
        public string UpdateServerUrl { get; set; }
        #endregion
        #region Constructors
        public UpdateService(IFileInstallService fileService)
        {
            this._client = new HttpClient();
            this._fileService = fileService;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Used as the read buffer size in DownloadFileAsync and as the FileStream buffer size in
        /// OpenStream.
        /// </summary>
        private int bufferSize = 4095;

        /// <summary>
        /// Streams the response body to a file in chunks and checks the token before each read and
        /// during it. The loop ends when a read returns 0 bytes.
        /// </summary>
        public virtual async Task DownloadFileAsync(string url, IProgress<float> progress, CancellationToken token)
	    {
            try
            {
                FileToDownload = url;

                // ResponseHeadersRead returns as soon as the headers arrive, so the body is read
                // as a stream instead of being buffered first.
                var request = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);

                if (!request.IsSuccessStatusCode)
                {
                    throw new Exception(string.Format("The request returned with HTTP status code {0}", request.StatusCode));
                }

                // Path.GetFileName drops any directory part of the Content-Disposition name. An
                // empty, "." or ".." name falls back to tmp.zip.
                var fileName = Path.GetFileName(request.Content.Headers?.ContentDisposition?.FileName ?? string.Empty);
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                {
                    fileName = "tmp.zip";
                }
                var totalData = request.Content.Headers.ContentLength ?? -1L;

                // Progress is reported only when the Content-Length header is present and a
                // reporter is given. Example: 2048 of 8192 bytes read reports 25.
                var canSendProgress = totalData != -1 && progress != null;

                var path = Path.Combine(_fileService.GetStorageFolderPath(), fileName);
                DestinationFile = path;

                using (var fileStream = OpenStream(path))
                {
                    using (var stream = await request.Content.ReadAsStreamAsync())
                    {
                        var totalRead = 0;
                        byte[] buffer = new byte[bufferSize];
                        var isMoreDataToRead = true;

                        do
                        {
                            token.ThrowIfCancellationRequested();

                            var read = await stream.ReadAsync(buffer, 0, buffer.Length, token);

                            if (read == 0)
                            {
                                isMoreDataToRead = false;
                            }
                            else
                            {
                                await fileStream.WriteAsync(buffer, 0, read);

                                totalRead += read;

                                if (canSendProgress)
                                {
                                    progress.Report(((float)totalRead / totalData) * 100);
                                }
                            }
                        }
                        while (isMoreDataToRead);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            } 
        }

        /// <summary>
        /// FileMode.Create truncates an existing file with the same name, and FileShare.None keeps
        /// other opens out while the download writes.
        /// </summary>
        protected virtual System.IO.Stream OpenStream(string path)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize);
        }

        /// <summary>
        /// Needs LastApplicationFile from IsNewVersionAvailable, and returns the number of bytes
        /// written. Int32.Parse throws when the response carries no Content-Length header.
        /// </summary>
        public virtual async Task<int> DownloadUpdate(IProgress<DownloadBytesProgress> progressReporter)
        {
            //Get Files URL and Update File Path
            FileToDownload = GetFilesUrl(LastApplicationFile);
            DestinationFile = GetUpdateFilePath(LastApplicationFile);

            var receivedBytes = 0;
            var totalBytes = 0;

            var client = new WebClient();

            using (var fileStream = OpenStream(this.DestinationFile))
            {
                using (var stream = await client.OpenReadTaskAsync(this.FileToDownload))
                {
                    var buffer = new byte[4096];
                    totalBytes = Int32.Parse(client.ResponseHeaders[HttpResponseHeader.ContentLength]);
                    var isMoreDataToRead = true;

                    do
                    {
                        var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                       
                        // A zero-byte read marks the end of the stream. The continue statement
                        // then reaches the loop test, which ends the loop.
                        if (bytesRead == 0)
                        {
                            await Task.Yield();
                            isMoreDataToRead = false;
                            continue;
                        }

                        await fileStream.WriteAsync(buffer, 0, bytesRead);

                        receivedBytes += bytesRead;
                        if (progressReporter != null)
                        {
                            // Each chunk reports the URL with cumulative and total bytes. For
                            // example, after two 4096-byte chunks of a 10000-byte file, it reports
                            // 8192 of 10000.
                            DownloadBytesProgress args = new DownloadBytesProgress(this.FileToDownload, receivedBytes, totalBytes);
                            progressReporter.Report(args);
                        }
                    }
                    while (isMoreDataToRead);
                }
            }

            return receivedBytes;
        }

        /// <summary>
        /// Runs the install on a thread-pool thread with the last DestinationFile.
        /// </summary>
        public virtual async Task InstallUpdate()
        {
            await Task.Run(() => this._fileService.InstallUpgrade(this.DestinationFile));
        }

        /// <summary>
        /// Is new version available
        /// </summary>
        /// <returns><c>true</c>, if new version available was ised, <c>false</c> otherwise.</returns>
        public virtual bool IsNewVersionAvailable(ApplicationFile currentApplicationFile)
        {
            if(String.IsNullOrEmpty(Config.UpdateServer))
            {
                return false;
            }

            // CurrentApplicationFile is stored before the server call, because
            // GetLastApplicationFile and the parser both read its type and names.
            this.CurrentApplicationFile = currentApplicationFile;
            this.LastApplicationFile = GetLastApplicationFile();

            return IsNewVersionToInstall(CurrentApplicationFile, LastApplicationFile);
        }

        protected virtual string GetWebserviceUrl()
        {         
            return Config.UpdateServer + System.IO.Path.DirectorySeparatorChar + WEBSERVICE_PATH;
        }

        /// <summary>
        /// Joins the server, the files path, the vertical name, the folder, the type and the full
        /// file name with the platform's directory separator.
        /// </summary>
        protected virtual string GetFilesUrl(ApplicationFile app)
        {
            return Config.UpdateServer + System.IO.Path.DirectorySeparatorChar
                + FILES_PATH + System.IO.Path.DirectorySeparatorChar
                + app.VerticalName + System.IO.Path.DirectorySeparatorChar
                + app.FolderName + System.IO.Path.DirectorySeparatorChar
                + app.TypeString + System.IO.Path.DirectorySeparatorChar
                + app.FullName;
        }

        /// <summary>
        /// Places the update in the user's Documents folder under the file's full name.
        /// </summary>
        protected virtual string GetUpdateFilePath(ApplicationFile app)
        {
            return Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + app.FullName;
        }

        /// <summary>
        /// Sends the current file's type, vertical, specific and folder names to the SOAP endpoint
        /// at GetWebserviceUrl, then parses the returned version text.
        /// </summary>
        protected virtual ApplicationFile GetLastApplicationFile()
        {
            string response;
            using (UpdateInfoAppSoapClient update = new UpdateInfoAppSoapClient(UpdateInfoAppSoapClient.EndpointConfiguration.UpdateInfoAppSoap, this.GetWebserviceUrl()))
            {
                response = update.GetUpdateInfoByType(this.CurrentApplicationFile.TypeString, this.CurrentApplicationFile.VerticalName, this.CurrentApplicationFile.SpecificName, this.CurrentApplicationFile.FolderName);
            }
            return this.GetApplicationFileFromRawVersion(response);
        }

        /// <summary>
        /// Async form of the same request, returning the raw response object without parsing it.
        /// </summary>
        protected virtual async Task<GetUpdateInfoByTypeResponse> GetUpdateInfosAsync()
        {
            using(UpdateInfoAppSoapClient update = new UpdateInfoAppSoapClient(UpdateInfoAppSoapClient.EndpointConfiguration.UpdateInfoAppSoap, this.GetWebserviceUrl()))
            {
                return await update.GetUpdateInfoByTypeAsync(this.CurrentApplicationFile.TypeString, this.CurrentApplicationFile.VerticalName, this.CurrentApplicationFile.SpecificName, this.CurrentApplicationFile.FolderName);
            }
        }

        /// <summary>
        /// Gets the application file from raw version.
        /// </summary>
        /// <returns>The application file from raw version.</returns>
        /// <param name="response">Response.</param>
        protected virtual ApplicationFile GetApplicationFileFromRawVersion(string response)
        {
            // Starts from a new ApplicationFile with the current file's type and names, so only
            // the version fields come from the server.
            ApplicationFile fileResult = ApplicationFileFactory.New(this.CurrentApplicationFile.Type, this.CurrentApplicationFile.VerticalName, this.CurrentApplicationFile.SpecificName, this.CurrentApplicationFile.FolderName);

            if(this.IsResponseVersionValid(response))
            {
                string[] versions = response.Split('+');
                fileResult.VerticalVersion = new System.Version(versions[0]);
                if(fileResult.IsSpecificVersion)
                {
                    fileResult.SpecificVersion = new System.Version(versions[1]);
                }
            }
            else
            {
                // An empty or malformed response sets HasError, which IsNewVersionToInstall treats
                // as no update.
                fileResult.HasError = true;
            }

            return fileResult;
        }

        /// <summary>
        /// Versions are compared for equality only, so a server version that differs in either
        /// direction returns true. A latest major version of 0 counts as no update. The specific
        /// version matters only when the vertical versions match and the current file is specific.
        /// </summary>
        protected virtual bool IsNewVersionToInstall(ApplicationFile currentApplicationFile, ApplicationFile lastApplicationFile)
        {
            if(lastApplicationFile.HasError)
            {
                return false;
            }

            if(lastApplicationFile.VerticalVersion.Major.Equals(0))
            {
                return false;
            }

            if(currentApplicationFile.VerticalVersion.Equals(lastApplicationFile.VerticalVersion))
            {
                if(!currentApplicationFile.IsSpecificVersion || currentApplicationFile.SpecificVersion.Equals(lastApplicationFile.SpecificVersion))
                {
                    return false;
                }
            }

            return true;
        }

        protected virtual bool IsResponseVersionValid(string response)
        {
            // Accepts four dot-separated numbers, optionally followed by "+" and four more.
            // Anything else, including null or empty text, is invalid.
            if(!String.IsNullOrEmpty(response) && new Regex(@"^\d+\.\d+\.\d+\.\d+(\+\d+\.\d+\.\d+\.\d+)?$").IsMatch(response))
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
