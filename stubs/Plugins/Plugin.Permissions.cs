// Stand-in for the Plugin.Permissions package: CrossPermissions.Current.CheckPermissionStatusAsync and
// RequestPermissionsAsync for the permissions the app asks for (Camera, Storage). This machine has no
// permission prompts, so every permission is granted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only two of the plugin's permissions are defined here; the real enum also lists location,
    /// contacts, microphone and others.
    /// </summary>
    public enum Permission
    {
        Camera,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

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
        static readonly Lazy<IPermissions> implementation = new Lazy<IPermissions>(() => new GrantedPermissions());

        public static IPermissions Current
        {
            get { return implementation.Value; }
        }
    }

    class GrantedPermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }
    }
}
