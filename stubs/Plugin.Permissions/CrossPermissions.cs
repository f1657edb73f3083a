// Replacement of Plugin.Permissions (NuGet Plugin.Permissions): answers as a terminal where every permission is granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        /// <summary>
        /// Always Granted here; Plugin.Permissions checks the platform and may prompt.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() => Task.FromResult(PermissionStatus.Granted);
    }

    public class StoragePermission { }
}

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Unknown, Denied, Granted }
}
