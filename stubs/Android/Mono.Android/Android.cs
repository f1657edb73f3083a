// Stand-in of the Android host (Mono.Android and AndroidX): the types and members StockRF's head calls,
// over the device data folder (StockRF.Device.DeviceFolder). Intents are recorded and printed, not run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StockRF.Device;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Annotation
{
    public class TargetApiAttribute : Attribute { public int Value { get; set; } }
}

namespace Android.Runtime
{
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public string GetString(string key) => Values.TryGetValue(key, out var value) ? value : null;
    }

    public enum BuildVersionCodes { Q = 29 }

    public static class Build
    {
        /// <summary>
        /// The API level comes from sdk_int in the device data folder, 28 when that is absent,
        /// rather than from the running system.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(DeviceFolder.Read("sdk_int", "28")); }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(DeviceFolder.Folder("sdcard"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(DeviceFolder.Folder("sdcard", type));
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Writes to standard error and returns 0, where Android writes to logcat and returns the
        /// number of bytes written.
        /// </summary>
        public static int Error(string tag, string msg) { Console.Error.WriteLine("E/" + tag + ": " + msg); return 0; }
    }
}

namespace Android.Views
{
    public enum Keycode { Back = 4, Enter = 66, F1 = 131, F2 = 132, F3 = 133, F4 = 134 }
    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        internal string File;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public Builder BuildUpon() => new Builder(text);
        public override string ToString() => text;

        public class Builder
        {
            string text;
            internal Builder(string text) { this.text = text; }
            public Builder AppendPath(string segment) { text = text.TrimEnd('/') + "/" + segment; return this; }
            public Uri Build() => Parse(text);
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int GetColumnIndexOrThrow(string columnName);
        bool MoveToNext();
        bool MoveToFirst();
        long GetLong(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Webkit
{
    public class DownloadEventArgs : EventArgs { }

    public class MimeTypeMap
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        /// <summary>
        /// Only these four extensions are known, and any other gives null, where Android consults
        /// its full system table.
        /// </summary>
        static readonly Dictionary<string, string> types = new Dictionary<string, string> { ["txt"] = "text/plain", ["xml"] = "text/xml", ["json"] = "application/json", ["apk"] = "application/vnd.android.package-archive" };
        public string GetMimeTypeFromExtension(string extension) => types.TryGetValue(extension ?? "", out var type) ? type : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// The setting is read from the device data folder under its name, with a fixed
            /// fallback, and the resolver is ignored.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => DeviceFolder.Read(name, "5f3c1a9e2b7d4c60");
        }
    }

    public static class MediaStore
    {
        public static class Downloads
        {
            public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/downloads");

            public static class InterfaceConsts
            {
                public const string Id = "_id", DisplayName = "_display_name", DateAdded = "date_added", Title = "title",
                    RelativePath = "relative_path", MimeType = "mime_type", Size = "_size";
            }
        }
    }
}

namespace Android.Content
{
    using Android.Provider;
    using Uri = Android.Net.Uri;

    public class Context
    {
        public const string RestrictionsService = "restrictions";
        public object GetSystemService(string name) => name == RestrictionsService ? new RestrictionsManager() : null;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Android.App.Application.PackageName;
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Records the intent instead of starting anything. Nothing runs, and there is no error for
        /// an intent no app handles.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            DevicePlatform.Record("intent " + intent.Action + (intent.Data == null ? "" : " " + intent.Data) + (intent.Type == null ? "" : " " + intent.Type)
                + (intent.Data?.File == null ? "" : " file " + intent.Data.File));
        }
    }

    public static class ClipData { }

    /// <summary>App restrictions as a management console pushes them: restrictions.txt in the device data folder, key=value lines.</summary>
    public class RestrictionsManager
    {
        /// <summary>
        /// Reread from restrictions.txt on each access. Text before the first = is the key and the
        /// rest is the value. Lines without = are skipped, and a repeated key keeps its last value.
        /// </summary>
        public Android.OS.Bundle ApplicationRestrictions
        {
            get
            {
                var bundle = new Android.OS.Bundle();
                foreach (var line in DeviceFolder.Read("restrictions.txt", "").Split('\n').Where(l => l.Contains("=")))
                    bundle.Values[line.Split('=')[0].Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                return bundle;
            }
        }
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, GrantPersistableUriPermission = 64, NewTask = 268435456 }

    public class Intent
    {
        public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
        public const string ActionUninstallPackage = "android.intent.action.UNINSTALL_PACKAGE";
        public Intent(string action) { Action = action; }
        public string Action { get; }
        public Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
        public Intent SetData(Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
    }

    public abstract class BroadcastReceiver : Context
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class ContentValues
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, long value) => Values[key] = value;
    }

    public static class ContentUris
    {
        public static Uri WithAppendedId(Uri contentUri, long id) => contentUri.BuildUpon().AppendPath(id.ToString()).Build();
    }

    /// <summary>The media store's Downloads collection: the files of sdcard/Download, their id being their rank by name.</summary>
    public class ContentResolver
    {
        static string Downloads => Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
        static List<string> Files() => Directory.GetFiles(Downloads).OrderBy(f => f, StringComparer.Ordinal).ToList();
        /// <summary>
        /// Ids are ranks in ordinal name order, so adding or removing a file renumbers the others.
        /// Android's media store keeps stable row ids.
        /// </summary>
        static string FileOf(Uri uri) => Files()[int.Parse(uri.ToString().Split('/').Last()) - 1];

        /// <summary>
        /// Only a selection compared for equality with the first argument is honoured. The uri and
        /// sortOrder are ignored, and rows come in name order.
        /// </summary>
        public Android.Database.ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var files = Files();
            var rows = files.Select((f, i) => new Dictionary<string, object>
            {
                [MediaStore.Downloads.InterfaceConsts.Id] = (long)(i + 1),
                [MediaStore.Downloads.InterfaceConsts.DisplayName] = Path.GetFileName(f),
                [MediaStore.Downloads.InterfaceConsts.Title] = Path.GetFileNameWithoutExtension(f),
                [MediaStore.Downloads.InterfaceConsts.DateAdded] = new DateTimeOffset(File.GetCreationTimeUtc(f)).ToUnixTimeSeconds(),
                [MediaStore.Downloads.InterfaceConsts.RelativePath] = "Download/",
                [MediaStore.Downloads.InterfaceConsts.MimeType] = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(f).TrimStart('.')),
            }).Where(r => selection == null || Equals(r[selection.Split(' ')[0]], selectionArgs[0])).ToList();
            return new Cursor(projection, rows);
        }

        public Uri Insert(Uri uri, ContentValues values)
        {
            values.Values.TryGetValue(MediaStore.Downloads.InterfaceConsts.Title, out var title);
            var file = Path.Combine(Downloads, (string)title ?? (string)values.Values[MediaStore.Downloads.InterfaceConsts.DisplayName]);
            File.WriteAllText(file, "");
            return ContentUris.WithAppendedId(uri, Files().IndexOf(file) + 1);
        }

        public Stream OpenInputStream(Uri uri) => File.OpenRead(FileOf(uri));
        public Stream OpenOutputStream(Uri uri) => File.Create(FileOf(uri));
        /// <summary>
        /// Only mode wt is accepted. Other modes Android takes, such as w or wa, throw here.
        /// </summary>
        public Stream OpenOutputStream(Uri uri, string mode) => mode == "wt" ? File.Create(FileOf(uri)) : throw new NotSupportedException(mode);

        class Cursor : Android.Database.ICursor
        {
            readonly string[] columns;
            readonly List<Dictionary<string, object>> rows;
            int position = -1;
            public Cursor(string[] columns, List<Dictionary<string, object>> rows) { this.columns = columns; this.rows = rows; }
            public int Count => rows.Count;
            public int GetColumnIndexOrThrow(string columnName) => Array.IndexOf(columns, columnName) is int i && i >= 0 ? i : throw new ArgumentException(columnName);
            public bool MoveToNext() => ++position < rows.Count;
            public bool MoveToFirst() => (position = 0) < rows.Count;
            public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columns[columnIndex]]);
            public string GetString(int columnIndex) => Convert.ToString(rows[position][columns[columnIndex]]);
            public void Close() { }
            public void Dispose() { }
        }
    }
}

namespace Android.App
{
    using Android.Content;

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
        public static new string PackageName => Xamarin.Essentials.AppInfo.PackageName;
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        public virtual void OnBackPressed() { }
        public virtual bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent e) => false;
    }

    public abstract class IntentService : Context
    {
        protected abstract void OnHandleIntent(Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
    }

    public class DialogClickEventArgs : EventArgs { }

    public class AlertDialog
    {
        public class Builder
        {
            readonly DeviceDialog dialog = new DeviceDialog { Kind = "Dialog" };
            EventHandler<DialogClickEventArgs> positive, negative;
            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Accept = text; positive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Cancel = text; negative = handler; return this; }
            public AlertDialog Show()
            {
                dialog.Answer = w => { DevicePlatform.Dialogs.Remove(dialog); (w == "accept" || w == dialog.Accept ? positive : negative)?.Invoke(this, new DialogClickEventArgs()); };
                DevicePlatform.Dialogs.Add(dialog);
                return new AlertDialog();
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Always Granted, with no check of what the app declared or was given.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) => Android.Content.PM.Permission.Granted;
    }

    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) => AndroidX.Core.Content.FileProvider.GetUriForFile(context, authority, file);
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Content URIs for the files the manifest's provider shares (Resources/xml/provider_paths.xml: the whole external storage).</summary>
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            // Builds the URI from the file name alone and keeps the full path in File. AndroidX
            // instead maps the path through the provider's configured roots.
            var uri = Android.Net.Uri.Parse("content://" + authority + "/external_files/" + Path.GetFileName(file.AbsolutePath));
            uri.File = file.AbsolutePath;
            return uri;
        }
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    public class LocalBroadcastManager
    {
        public static LocalBroadcastManager GetInstance(Android.Content.Context context) => new LocalBroadcastManager();
        /// <summary>
        /// Only records the action and returns false, as if no receiver were registered, and no
        /// receiver is called.
        /// </summary>
        public bool SendBroadcast(Android.Content.Intent intent) { DevicePlatform.Record("broadcast " + intent.Action); return false; }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname) { AbsolutePath = Path.GetFullPath(pathname); }
        public string AbsolutePath { get; }
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        public void DeleteOnExit() => AppDomain.CurrentDomain.ProcessExit += (s, e) => System.IO.File.Delete(AbsolutePath);
        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Lang
{
    public class Runtime
    {
        public static Runtime GetRuntime() => new Runtime();
        /// <summary>Records the command (no root shell on this device).</summary>
        public Process Exec(string[] progArray) { DevicePlatform.Record("exec " + string.Join(" ", progArray)); return new Process(); }
    }

    public class Process
    {
        /// <summary>
        /// Always 1 whatever was run, where Java returns the process's exit code.
        /// </summary>
        public int WaitFor() => 1;
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Android.Content.Context AppContext => Android.App.Application.Context;
    }
}
