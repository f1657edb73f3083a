/*
 * Handles Android app-lifecycle operations for this package. It can open the system uninstall
 * screen, install an APK silently through a root shell, or hand an APK to the system installer
 * through a FileProvider content URI. UninstallPackage and InstallUpgrade start activities from
 * the application context rather than an activity. GetStorageFolderPath builds a "Library" path
 * one level above the personal folder.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using System;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using static Android.Content.ClipData;
using Android.Net;
using Android.Webkit;
using Java.IO;

namespace com.jallarel.dotnet.stockrf.xamarin.android.services
{
    public class FileInstallServiceAndroid : IFileInstallService
    {
        public event EventHandler<Android.Webkit.DownloadEventArgs> OnFileDownloaded;

        public string GetStorageFolderPath()
        {
            var Path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "..", "Library");
            return Path;
        }

        public void UninstallPackage()
        {
            Context context = Android.App.Application.Context;

            Intent intent = new Intent("android.intent.action.UNINSTALL_PACKAGE");
            // The "package:" scheme with this app's package name makes the uninstall screen target
            // this app.
            intent.SetData(Android.Net.Uri.Parse("package:" + AppInfo.PackageName));
            // Starting an activity from a non-activity context requires NewTask.
            intent.AddFlags(ActivityFlags.NewTask);

            context.StartActivity(intent);
        }

        public void InstallAPK(string filename)
        {
            var file = new Java.IO.File(filename);
            // A missing file returns silently without running any command.
            if (file.Exists() == false) return;

            // The path is wrapped in single quotes, and each embedded ' becomes '\'' so the path
            // stays one argument to pm. The -r option replaces an existing install.
            var command = "pm install -r '" + filename.Replace("'", "'\\''") + "'";
            // WaitFor blocks the calling thread until the su process exits.
            Java.Lang.Runtime.GetRuntime().Exec(new[] { "su", "-c", command }).WaitFor();
        }

        public void InstallUpgrade(string apkFile)
        {
            var context = Android.App.Application.Context;

            var file = new Java.IO.File(apkFile);
            // GetUriForFile requires a FileProvider registered under this authority whose
            // configured paths cover the file.
            var apkUri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".provider", file);

            // Grant temporary read permission to the content URI
            var intent = new Intent("android.intent.action.INSTALL_PACKAGE");
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
            intent.AddFlags(ActivityFlags.GrantPersistableUriPermission);

            intent.AddFlags(ActivityFlags.NewTask); // FLAG_ACTIVITY_NEW_TASK = $10000000

            intent.SetDataAndType(apkUri, "application/vnd.android.package-archive");
            context.StartActivity(intent);

            file.DeleteOnExit();
        }

    }
}
