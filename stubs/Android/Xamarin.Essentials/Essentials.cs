// Android stand-in, Xamarin.Essentials part: replaces the NuGet Xamarin.Essentials reference assembly (which throws off-device)
// with the members StockRF calls, kept in the device data folder (DeviceFolder.Root).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StockRF.AndroidStandIn;

namespace StockRF.AndroidStandIn
{
    public static class DeviceFolder
    {
        /// <summary>$STOCKRF_DEVICE_DIR, else stockrf-device in the system temp folder; created on first use.</summary>
        public static string Root => Folder(Environment.GetEnvironmentVariable("STOCKRF_DEVICE_DIR") ?? Path.Combine(Path.GetTempPath(), "stockrf-device"));

        internal static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A device setting: the trimmed text of the file of that name in the device folder, else otherwise.</summary>
        public static string Read(string name, string otherwise)
        {
            var file = Path.Combine(Root, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : otherwise;
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FilePath => Path.Combine(DeviceFolder.Root, "preferences.txt");

        public static bool ContainsKey(string key) => Load().ContainsKey(key);

        public static string Get(string key, string defaultValue) => Load().TryGetValue(key, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) => Load().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;

        public static void Set(string key, string value) => Change(d => { if (value == null) d.Remove(key); else d[key] = value; });

        public static void Set(string key, bool value) => Set(key, value.ToString());

        public static void Clear() => Change(d => d.Clear());

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        static void Change(Action<Dictionary<string, string>> change)
        {
            var values = Load();
            change(values);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => DeviceFolder.Folder(Path.Combine(DeviceFolder.Root, "files"));

        public static string CacheDirectory => DeviceFolder.Folder(Path.Combine(DeviceFolder.Root, "cache"));
    }

    public static class AppInfo
    {
        public static string PackageName => "com.jallarel.dotnet.stocksrf.spe.quadavik";
    }

    public static class DeviceInfo
    {
        static readonly string[] Versions = { "5.0", "5.1", "6.0", "7.0", "7.1", "8.0", "8.1", "9.0", "10.0", "11.0", "12.0", "12.1", "13.0", "14.0", "15.0" };

        /// <summary>The Android version of the device's API level, the same setting as Build.VERSION.SdkInt (the file sdk_int
        /// in the device folder; 28, Android 9, when absent): below 10, FileAccessServiceAndroid uses its plain-path implementation.</summary>
        public static Version Version
        {
            get
            {
                int api = int.Parse(DeviceFolder.Read("sdk_int", "28"));
                return Version.Parse(Versions[Math.Max(0, Math.Min(api - 21, Versions.Length - 1))]);
            }
        }
    }
}
