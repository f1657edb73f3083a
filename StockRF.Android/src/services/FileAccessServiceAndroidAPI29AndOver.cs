/*
 * Reads and writes text files under scoped storage through the MediaStore Downloads collection,
 * using the current activity's ContentResolver instead of file paths. Directory arguments are
 * therefore content URI strings, such as the one GetExternalPath returns. ReadFile and WriteFile's
 * existence check both query rows whose display name equals the filename, using the protected
 * GetDownloads* helpers that subclasses may override. WriteFile reuses the first matching row or
 * inserts a new one, then truncates and writes the text. ReadFile streams the first matching row
 * and decodes it as UTF-8. ReadFile and WriteFile swallow errors, while ExportFile rethrows them.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Uri = Android.Net.Uri;

namespace com.jallarel.dotnet.stockrf.xamarin.android.services
{
    public class FileAccessServiceAndroidAPI29AndOver : IFileAccessService
    {
        public bool IsPermissionNeeded()
        {
            return false;
        }

        public string ReadFile(string directory, string filename)
        {
            var readText = string.Empty;
            try
            {
                var downloadsContentResolver = CrossCurrentActivity.Current.AppContext.ContentResolver;
                // The directory string is parsed as-is. Unlike WriteFile and ReadFileBackup, no
                // default is applied here when it is empty.
                var downloadsUri = GetUriFromPath(directory);
                var downloadsCursor = GetDownloadsCursor(downloadsContentResolver, downloadsUri, filename);
                // A null cursor or zero matching rows leaves the result as the empty string.
                if ((downloadsCursor != null) && (downloadsCursor.Count > 0))
                {
                    var idColumn = downloadsCursor.GetColumnIndexOrThrow(MediaStore.Downloads.InterfaceConsts.Id);
                    var displayNameColumn = downloadsCursor.GetColumnIndexOrThrow(MediaStore.Downloads.InterfaceConsts.DisplayName);

                    while (downloadsCursor.MoveToNext())
                    {
                        var id = downloadsCursor.GetLong(idColumn);
                        var name = downloadsCursor.GetString(displayNameColumn);

                        // Only the first matching row is read. The break means later rows with the
                        // same display name are ignored.
                        readText = GetFileContent(downloadsContentResolver, downloadsUri, id);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the query or while streaming the content yields the same empty
                // string as a file that was not found.
                readText = string.Empty;
            }

            return readText;
        }

        public string ReadFileBackup(string directory, string filename)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = GetExternalPath();
            }

            string readText = string.Empty;
            var justFilename = Path.ChangeExtension(filename, null);

            ContentValues values = new ContentValues();

            var downloadsContentResolver = CrossCurrentActivity.Current.AppContext.ContentResolver;

            var extension = Path.GetExtension(filename);
            var mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);

            var projection = new List<string>()
            {
                MediaStore.Downloads.InterfaceConsts.Id,
                MediaStore.Downloads.InterfaceConsts.DisplayName,
                MediaStore.Downloads.InterfaceConsts.DateAdded,
                MediaStore.Downloads.InterfaceConsts.Title,
                MediaStore.Downloads.InterfaceConsts.RelativePath,
                MediaStore.Downloads.InterfaceConsts.MimeType
            }.ToArray();

            var extensionsList = new List<string>() { "text/plain" };
            // The query has no selection, so every row of the collection at directory is returned
            // and filtered by hand below.
            Uri collection = Uri.Parse(directory);
            ICursor cursor = downloadsContentResolver.Query(collection,
                                projection,
                                null, null,
                                null
                                );

            if ((cursor != null) && (cursor.Count > 0))
            {
                var idColumn = cursor.GetColumnIndexOrThrow(MediaStore.Downloads.InterfaceConsts.Id);
                var displayNameColumn = cursor.GetColumnIndexOrThrow(MediaStore.Downloads.InterfaceConsts.DisplayName);

                cursor.MoveToFirst();
                do
                {
                    var id = cursor.GetLong(idColumn);
                    // The display name is compared with the full filename exactly, and the scan
                    // stops at the first match.
                    if (cursor.GetString(displayNameColumn).Equals(filename))
                    {
                        var deleteUri = collection.BuildUpon().AppendPath(id.ToString()).Build().ToString();
                        break;
                    }
                } while (cursor.MoveToNext());

                cursor.Close();
                cursor.Dispose();
            }

            return readText;
        }

        /// <summary>
        /// The directory argument is not used. Lookup and insertion always target the Downloads
        /// collection's external content URI.
        /// </summary>
        public void WriteFile(string directory, string filename, string content)
        {
            // The display name drops the extension, so "stock.txt" becomes "stock".
            var justFilename = Path.ChangeExtension(filename, null);
            // The recorded size is the string's character count.
            int fileSize = content.Length;

            ContentValues values = new ContentValues();

            var downloadsContentResolver = CrossCurrentActivity.Current.AppContext.ContentResolver;

            var extension = Path.GetExtension(filename);
            var mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
            values.Put(MediaStore.Downloads.InterfaceConsts.Title, filename);
            values.Put(MediaStore.Downloads.InterfaceConsts.MimeType, mimeType);
            values.Put(MediaStore.Downloads.InterfaceConsts.Size, fileSize);

            // For Android 29 use this to avoid random file name selected by Android when name is remove from display_name
            values.Put(MediaStore.Downloads.InterfaceConsts.DisplayName, justFilename);

            Uri uri;

            try
            {
                // An existing file with the same name is reused and overwritten; otherwise a new
                // row is inserted. A failed lookup or insert leaves nothing written.
                using (var existingCursor = GetDownloadsCursor(downloadsContentResolver, MediaStore.Downloads.ExternalContentUri, filename))
                {
                    if ((existingCursor != null) && existingCursor.MoveToFirst())
                    {
                        var existingId = existingCursor.GetLong(existingCursor.GetColumnIndexOrThrow(MediaStore.Downloads.InterfaceConsts.Id));
                        // The row URI is the collection URI with the row id appended; for example,
                        // id 42 gives .../downloads/42.
                        uri = ContentUris.WithAppendedId(MediaStore.Downloads.ExternalContentUri, existingId);
                    }
                    else
                    {
                        // If Insert returns null, opening the stream below throws and the second
                        // catch leaves nothing written.
                        uri = downloadsContentResolver.Insert(MediaStore.Downloads.ExternalContentUri, values);
                    }
                }
            }
            catch (Exception)
            {
                // A failed lookup or insert exits before any stream is opened.
                return;
            }

            try
            {
                // Mode "wt" truncates the target, so older content longer than the new text is not
                // left behind in a reused row.
                using (var streamWriter = new StreamWriter(downloadsContentResolver.OpenOutputStream(uri, "wt")))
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

        public string GetInternalPath()
        {
            Uri downloadsUri = MediaStore.Downloads.ExternalContentUri;
            return downloadsUri.ToString();
        }

        /// <summary>
        /// GetInternalPath and GetExternalPath both return this same Downloads URI string, which
        /// ReadFile later parses back through GetUriFromPath.
        /// </summary>
        public string GetExternalPath()
        {
            return MediaStore.Downloads.ExternalContentUri.ToString();
        }

        public virtual void ExportFiles(string directory, IEnumerable<FileInfo> files)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = GetExternalPath();
            }
            // Files are exported in order, and the first exception from ExportFile stops the rest.
            foreach (var file in files)
            {
                this.ExportFile(directory, file);
            }
        }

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
                Console.WriteLine(text);

                // WriteFile ignores the directory argument, so the export always lands in the
                // Downloads collection.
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

        protected virtual Android.Net.Uri GetUriFromPath(string directory)
        {
            var uri = Android.Net.Uri.Parse(directory);

            return uri;
        }
        
        protected virtual string[] GetDownloadsProjection()
        {
            return new[]{
                MediaStore.Downloads.InterfaceConsts.Id,
                MediaStore.Downloads.InterfaceConsts.DisplayName,
                MediaStore.Downloads.InterfaceConsts.DateAdded,
                MediaStore.Downloads.InterfaceConsts.Title,
                MediaStore.Downloads.InterfaceConsts.RelativePath,
                MediaStore.Downloads.InterfaceConsts.MimeType
            };
        }

        protected virtual string GetDownloadsSelection()
        {
            // The ? placeholder is bound to GetDownloadsSelectionArguments, so the filename is
            // passed as an argument rather than spliced into the query text. For example,
            // "stock.txt" gives a selection on the display-name column with the argument
            // ["stock.txt"].
            return $"{MediaStore.Downloads.InterfaceConsts.DisplayName} = ?";
        }

        protected virtual string[] GetDownloadsSelectionArguments(string filename)
        {
            return new[] { filename };
        }

        /// <summary>
        /// A null sort order leaves row order to the provider, so which row counts as the "first"
        /// match depends on it.
        /// </summary>
        protected virtual ICursor GetDownloadsCursor(ContentResolver contentResolver, Uri uri, string filename)
        {
            return contentResolver.Query(
                uri,
                GetDownloadsProjection(),
                GetDownloadsSelection(),
                GetDownloadsSelectionArguments(filename),
                null
                );
        }

        /// <summary>
        /// Appends the id to the collection URI and copies the stream into memory in chunks. The
        /// whole buffer is then decoded as UTF-8 at once, so multibyte characters split across
        /// chunk boundaries still decode correctly.
        /// </summary>
        protected virtual string GetFileContent(ContentResolver contentResolver, Uri uri, long fileId)
        {
            string readText = string.Empty;

            byte[] BUFFER = new byte[1024];

            Android.Net.Uri fileUri = ContentUris.WithAppendedId(uri, fileId);
            using (Stream stream = contentResolver.OpenInputStream(fileUri))
            using (var memoryStream = new MemoryStream())
            {
                int num;

                // Each Read returns how many bytes it filled, up to 1024. Only that many bytes are
                // copied, and a return of 0 ends the loop.
                while ((num = stream.Read(BUFFER, 0, 1024)) > 0)
                {
                    memoryStream.Write(BUFFER, 0, num);
                }

                readText = Encoding.UTF8.GetString(memoryStream.ToArray());
            }

            return readText;
        }
    }
}
