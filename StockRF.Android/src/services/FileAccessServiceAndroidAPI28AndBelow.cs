/*
 * Reads, writes and exports text files through direct filesystem paths. A null or empty directory
 * falls back to the public Downloads folder. ReadFile and WriteFile swallow I/O errors, returning
 * an empty string or writing nothing. ExportFile copies a file's text through WriteFile and
 * rethrows failures wrapped in a new exception. IsPermissionNeeded reports true for this
 * implementation.
 */
using Android.OS;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace com.jallarel.dotnet.stockrf.xamarin.android.services
{
    public class FileAccessServiceAndroidAPI28AndBelow : IFileAccessService
    {
        [Android.Annotation.TargetApi(Value = 28)]
        public bool IsPermissionNeeded()
        {
            return true;
        }

        [Android.Annotation.TargetApi(Value = 28)]
        public string ReadFile(string directory, string filename)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = GetExternalPath();
            }
            var readText = string.Empty;

            var path = Path.Combine(directory, filename);
            // A missing file returns the empty string without opening a reader. Read errors are
            // swallowed too, so callers cannot tell a missing, unreadable or empty file apart.
            if (new FileInfo(path).Exists)
            {
                try
                {
                    using (var streamReader = new StreamReader(path))
                    {
                        readText = streamReader.ReadToEnd();
                        streamReader.Close();
                        streamReader.Dispose();
                    }
                }
                catch (Exception)
                {

                }
            }

            return readText;
        }

        [Android.Annotation.TargetApi(Value = 28)]
        public void WriteFile(string directory, string filename, string content)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = GetExternalPath();
            }
            var path = Path.Combine(directory, filename);
            var fileInfo = new FileInfo(path);
            // If deleting the old file fails, the error is ignored and the write below is still
            // attempted.
            if (fileInfo.Exists)
            {
                try
                {
                    fileInfo.Delete();
                }
                catch (Exception)
                {

                }
            }
            // Errors while opening or writing the file are swallowed, so the caller gets no signal
            // that nothing was written.
            try
            {
                using (var streamWriter = new StreamWriter(path))
                {
                    streamWriter.Write(content);
                    streamWriter.Close();
                    streamWriter.Dispose();
                }
            }
            catch (Exception)
            {

            }
        }

        [Android.Annotation.TargetApi(Value = 28)]
        public string GetInternalPath()
        {
            return PCLAppConfig.ConfigurationManager.AppSettings["ConfigDirectory"];
        }

        [Android.Annotation.TargetApi(Value = 28)]
        public string GetExternalPath()
        {
            // This is the device-wide public Downloads directory, not an app-private folder.
            var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            return path.AbsolutePath;
        }

        [Android.Annotation.TargetApi(Value = 28)]
        public virtual void ExportFiles(string directory, IEnumerable<FileInfo> files)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = GetExternalPath();
            }
            // Files are exported in order. Because ExportFile rethrows, the first failing file
            // stops the remaining ones.
            foreach (var file in files)
            {
                this.ExportFile(directory, file);
            }
        }

        [Android.Annotation.TargetApi(Value = 28)]
        public void ExportFile(string directory, FileInfo file)
        {
            try
            {
                if (string.IsNullOrEmpty(directory))
                {
                    directory = GetExternalPath();
                }
                var text = string.Empty;
                using (var reader = file.OpenText())
                {
                    text = reader.ReadToEnd();
                }
                // The full file contents are echoed to console output before being written.
                Console.WriteLine(text);

                this.WriteFile(directory, file.Name, text);
            }
            catch (Exception exc)
            {
                // WriteFile swallows its own errors, so exceptions reaching here come mainly from
                // opening or reading the source file.
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(exc.Message);
                throw new Exception("The file could not be read:", exc);
            }
        }
    }
}
