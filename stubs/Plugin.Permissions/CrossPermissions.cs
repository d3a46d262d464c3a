// Stand-in for the Plugin.Permissions package: on this host every permission is granted, so the
// service the OPM plug-in registers has nothing to ask the system for.
using System;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        private static readonly Lazy<IPermissions> Implementation = new Lazy<IPermissions>(() => new GrantedPermissions());

        public static bool IsSupported => true;

        public static IPermissions Current => Implementation.Value;
    }

    internal class GrantedPermissions : IPermissions
    {
    }
}
