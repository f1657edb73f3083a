/*
 * Routes every file-access call to one of two IFileAccessService implementations, chosen once in
 * the constructor from the device OS version reported by Xamarin.Essentials. The chosen delegate
 * is kept in _FileAccessServiceRouter, and each public method forwards its arguments and result
 * unchanged. All behavior differences between Android versions therefore sit in the two delegate
 * classes.
 */
using com.jallarel.dotnet.stocksrf.services.interfaces;

using Xamarin.Essentials;

using System.Collections.Generic;
using System.IO;

namespace com.jallarel.dotnet.stockrf.xamarin.android.services
{
    public class FileAccessServiceAndroid : IFileAccessService
    {
        protected IFileAccessService _FileAccessServiceRouter;

        public FileAccessServiceAndroid()
        {
            _FileAccessServiceRouter = GetFileAccessServiceByVersion(DeviceInfo.Version);
        }

        /// <summary>
        /// Virtual so a subclass can change the selection, but it runs from the base constructor,
        /// before any subclass constructor body. Example: version 9.0 has Major 9 and gets the
        /// API28AndBelow service, while 10.0 or 11.0 get the API29AndOver one.
        /// </summary>
        protected virtual IFileAccessService GetFileAccessServiceByVersion(System.Version version)
        {
            if (version.Major < 10)
                return new FileAccessServiceAndroidAPI28AndBelow();

            return new FileAccessServiceAndroidAPI29AndOver();
        }

        public virtual bool IsPermissionNeeded()
        {
            return _FileAccessServiceRouter.IsPermissionNeeded();
        }

        public virtual string ReadFile(string directory, string filename)
        {
            return _FileAccessServiceRouter.ReadFile(directory, filename);
        }

        public virtual void WriteFile(string directory, string filename, string content)
        {
            _FileAccessServiceRouter.WriteFile(directory, filename, content);
        }

        public virtual string GetInternalPath()
        {
            return _FileAccessServiceRouter.GetInternalPath();
        }


        public virtual string GetExternalPath()
        {
            return _FileAccessServiceRouter.GetExternalPath();
        }

        public virtual void ExportFiles(string directory, IEnumerable<FileInfo> files)
        {
            _FileAccessServiceRouter.ExportFiles(directory, files);
        }

        public void ExportFile(string directory, FileInfo file)
        {
            _FileAccessServiceRouter.ExportFile(directory, file);
        }
    }
}
