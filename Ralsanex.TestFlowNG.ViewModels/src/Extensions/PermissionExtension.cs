/*
 * Converts a permission declared by an extension into the application permission the host works
 * with, through one extension method whose switch maps each listed value to a fixed counterpart.
 */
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
                case ExtensionPermission.ExternalStorage:
                    return ApplicationPermission.Storage;
                case ExtensionPermission.Camera:
                    return ApplicationPermission.Camera;
                case ExtensionPermission.CoarseLocation:
                    return ApplicationPermission.CourseLocation;
                // GeoLocation is requested as fine location, while CoarseLocation above maps to
                // the coarse counterpart.
                case ExtensionPermission.GeoLocation:
                    return ApplicationPermission.FineLocation;
                case ExtensionPermission.ExtraLocation:
                        return ApplicationPermission.ExtraLocation;
                case ExtensionPermission.ChangeNetwork:
                    return ApplicationPermission.Network;
                case ExtensionPermission.Bluetooth:
                    return ApplicationPermission.Bluetooth;
                default:
                    // The unmatched value is passed as the exception's actual value, so the
                    // message shows which permission had no mapping.
                    throw new ArgumentOutOfRangeException(nameof(permission), permission, null);
            }
        }
    }
}
