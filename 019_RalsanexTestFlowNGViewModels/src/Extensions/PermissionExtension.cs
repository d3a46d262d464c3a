using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
    public static class PermissionExtension
    {
        /// <summary>
        /// Maps one-to-one onto application permissions; an unlisted value throws so new extension
        /// permissions must be added here.
        /// </summary>
        public static ApplicationPermission ToApplicationPermission(this ExtensionPermission permission)
        {
            switch (permission)
            {
                case ExtensionPermission.Storage:
                    return ApplicationPermission.Storage;
                case ExtensionPermission.Camera:
                    return ApplicationPermission.Camera;
                case ExtensionPermission.CoarseLocation:
                    return ApplicationPermission.CourseLocation;
                case ExtensionPermission.FineLocation:
                    return ApplicationPermission.FineLocation;
                case ExtensionPermission.ExtraLocation:
                        return ApplicationPermission.ExtraLocation;
                case ExtensionPermission.Network:
                    return ApplicationPermission.Network;
                default:
                    throw new ArgumentOutOfRangeException(nameof(permission), permission, null);
            }
        }
    }
}
