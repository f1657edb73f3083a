/*
 * Handles Android package operations for the app: it uninstalls the app, installs an APK without
 * prompting through a root shell, or passes an APK to the system installer through a content URI.
 * Each method starts the operation and returns without reporting how it ended.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Webkit;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using Java.IO;
using Java.Lang;
using Xamarin.Essentials;
using File = Java.IO.File;
using Uri = Android.Net.Uri;
using Context = Android.Content.Context;
using Android.Support.V4.Content;


namespace com.jallarel.dotnet.stockrf.xamarin.android.services
{
    public class FileService : IFileInstallService
    {
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        /// <summary>
        /// Returns the full path where the application files are stored.
        /// </summary>
        public string GetStorageFolderPath() => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "..", "Library");

        /// <summary>
        /// Launches the Android Native Package Uninstall Process.
        /// </summary>
        public void UninstallPackage()
        {
            Context context = Android.App.Application.Context;
            Intent intent = new Intent(Android.Content.Intent.ActionUninstallPackage);
            // Starting an activity from the application context rather than from an activity
            // requires a new task.
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            intent.SetData(Android.Net.Uri.Parse("package:" + AppInfo.PackageName));
            context.StartActivity(intent);
        }

        public void InstallAPK(string filename)
        {

            File file = new File(filename);
            // If the file is missing, nothing happens and no error is raised.
            if (file.Exists())
            {
                // Each single quote becomes '\'' so the whole path stays one quoted shell
                // argument. For example, a'b becomes 'a'\''b'. The -r option replaces the
                // installed package and keeps its data.
                string command = "pm install -r '" + filename.Replace("'", "'\\''") + "'";

                // Runs the command as root via su and blocks the calling thread until that process
                // exits.
                Runtime.GetRuntime().Exec(new[] { "su", "-c", command }).WaitFor();

            }

        }

        /// <summary>
        /// This will install an upgrade and delete this file on exit.
        /// </summary>
        public void InstallUpgrade(string apkFile)
        {
            Context context = Android.App.Application.Context;
            Java.IO.File apkFile_1 = new Java.IO.File(apkFile);
            // The installer is given a content URI instead of a raw file path. The URI's authority
            // is the package name plus ".provider".
            Android.Net.Uri apkUri = FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".provider", apkFile_1);
            Intent installApkIntent = new Intent(Android.Content.Intent.ActionInstallPackage);
            installApkIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
            installApkIntent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
            installApkIntent.AddFlags(ActivityFlags.GrantPersistableUriPermission);
            installApkIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);
            installApkIntent.SetDataAndType(apkUri, "application/vnd.android.package-archive");
            context.StartActivity(installApkIntent);
            // Deletion waits until the runtime exits because the installer reads the file after
            // StartActivity returns.
            apkFile_1.DeleteOnExit();
        }



    }
}
