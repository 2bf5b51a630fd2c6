// Small replacement for the Plugin.Permissions package (no registry serves it): only the members the app calls.
// The platform answers the permission requests, as a phone does: it sets CrossPermissions.Current.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    /// <summary>The platform's permission service.</summary>
    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        /// <summary>The platform's permission service; until a platform sets it, nothing is granted.</summary>
        public static IPermissions Current { get; set; } = new NoPermissions();

        private class NoPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Unknown);

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var result = new Dictionary<Permission, PermissionStatus>();
                foreach (var permission in permissions)
                    result[permission] = PermissionStatus.Denied;
                return Task.FromResult(result);
            }
        }
    }
}
