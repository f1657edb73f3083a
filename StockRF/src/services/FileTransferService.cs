/*
 * Lists, deletes and uploads files. Uploads go to the server as a series of text chunks, one web
 * service call per chunk. SendFile and SendFiles both go through SendFileContent, which splits the
 * file into segments and hands each one to SendFileSegment while reporting progress through the
 * optional reporter. Every member is virtual, so a subclass can replace any single step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class FileTransferService : IFileTransferService
    {
        public virtual string[] GetFilePaths(string path, string searchPattern)
        {
            // Gets every matching full path at once, while GetFileList yields FileInfo objects
            // lazily.
            return Directory.GetFiles(path, searchPattern);
        }

        public virtual IEnumerable<FileInfo> GetFileList(string path, string searchPattern)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            return directoryInfo.EnumerateFiles(searchPattern);
        }

        public virtual void DeleteFile(FileInfo file)
        {
            file.Delete();
        }

        public virtual void DeleteFiles(IEnumerable<FileInfo> files)
        {
            foreach (FileInfo file in files)
            {
                // Goes through the virtual DeleteFile so an override applies to each file in the
                // batch.
                DeleteFile(file);
            }
        }

        public virtual void SendFile(FileInfo file, string destinationDirectory, IProgress<DownloadBytesProgress> progressReporter)
        {
            SendFileContent(file, destinationDirectory, progressReporter);
        }

        public virtual void SendFiles(IEnumerable<FileInfo> files, string destinationDirectory, IProgress<DownloadBytesProgress> progressReporter)
        {
            foreach (FileInfo file in files)
            {
                // Files are sent one after another, and each one restarts its segment numbering at
                // 1.
                SendFileContent(file, destinationDirectory, progressReporter);
            }
        }

        protected virtual void SendFileContent(FileInfo file, string destinationDirectory, IProgress<DownloadBytesProgress> progressReporter)
        {
            // 512Kb buffer per file part 
            int bufferSize = 1024 * 512;
            // Numbered from 1: it is incremented before the first segment is sent.
            int fileSegmentNumber = 0;

            int length;
            char[] buffer = new char[bufferSize];

            using (StreamReader streamReader = file.OpenText())
            {
                // An empty file never enters the loop, because Peek returns -1 at once, so this
                // initial 0-of-1 report is the only effect and no segment is sent.
                ReportProgress(progressReporter, file.Name, 0, 1);

                while (streamReader.Peek() >= 0)
                {
                    // ReadBlock fills the whole buffer unless the end of the file is reached. A
                    // file of 1,200,000 chars becomes segments of 524288, 524288 and 151424 chars.
                    length = streamReader.ReadBlock(buffer, 0, bufferSize);
                    fileSegmentNumber++;

                    // Only the chars read in this pass are copied. Otherwise the shorter last
                    // segment would carry leftover chars from the previous block.
                    SendFileSegment(file, destinationDirectory, fileSegmentNumber, buffer.Take(length).ToArray());

                    ReportProgress(progressReporter, file.Name, (int)streamReader.BaseStream.Position, (int)streamReader.BaseStream.Length);
                }
            }
        }

        protected virtual void ReportProgress(IProgress<DownloadBytesProgress> progressReporter, string message, int startPosition = 0, int endPosition = 1)
        {
            // A null reporter is allowed and simply skips progress reporting.
            if (progressReporter != null)
            {
                DownloadBytesProgress progressValue = new DownloadBytesProgress(message, startPosition, endPosition);
                progressReporter.Report(progressValue);
            }
        }

        protected virtual void SendFileSegment(FileInfo file, string destinationDirectory, int fileSegmentNumber, char[] fileContent)
        {
            SubProgSimpleParams subProgParams = new SubProgSimpleParams();

            subProgParams.Set("XUSER", User.Current.Code);
            subProgParams.Set("XSITE", User.Current.Site.Code);
            // A new unique id is requested for every segment, not once per file.
            subProgParams.Set("XID", GetMaterialId());
            subProgParams.Set("XFICREP", destinationDirectory);
            subProgParams.Set("XFICNAM", GetFileNameWithoutExtension(file));
            subProgParams.Set("XFICEXT", file.Extension);
            subProgParams.Set("XFICIND", fileSegmentNumber);
            // The chunk travels with its directory, base name, extension and segment index, so the
            // receiver can reassemble it in order.
            subProgParams.Set("XFICCLB", fileContent);

            WebService ws = new WebService("XSKRFSFIL", subProgParams);
            // Runs through the non-logging execute path, unlike the calls in the intersite
            // transfer service.
            VerticalApp.WebServiceServerManager.ExecuteWithoutLog(ws);
        }

        public virtual string GetFileNameWithoutExtension(FileInfo file)
        {
            return Path.GetFileNameWithoutExtension(file.Name);
        }

        public virtual string GetMaterialId()
        {
            return VerticalApp.UniqueIdService.GetUniqueId();
        }
    }
}
