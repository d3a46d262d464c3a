/*
 * Mostly read-only device and installation facts: folder paths, platform flags, identity data such
 * as serial, model and build year, firmware and hardware revisions as Version, a language package
 * and a unique Guid. ExeApplicationPath, OtdrConnectorType and LoadFilesPath are the only settable
 * members.
 */
using Ralsanex.Olx.Core.Models;
using System;

namespace Ralsanex.Olx.Core.Services
{
    public interface IEnvironmentService
    {
        string ExeApplicationPath { get; set; }

        string DbFolder { get; }

        string MeasuresFolder { get; }

        string ErrorFolder { get; }

        string UserActivityLog { get; }

        string BadMeasurementsFolder { get; }

        string CacheFolder { get; }

        Boolean IsLinux { get; }

        bool IsSimHost { get; }

        string Serial { get; }

        string Model { get; }

        string Manufacturer { get; }

        int BuildYear { get; }

        string SoftwareVersion { get; }

        Version FirmwareRevision { get; }

        Version HardwareRevision { get; }

        string HardwareVersion { get; }

        string Branch { get; }

        /// <summary>
        /// Typed as long, so byte counts above the int range fit without overflow.
        /// </summary>
        long MinimumRequiredFreeDiskSpaceInBytes { get; }

        string OtdrConnectorType { get; set; }

        string LicenseAgreementFullPath { get; }

        string OpenSourceLicencePath { get; }

        LanguagePackage LanguagePackage { get; }

        Guid UniqueId { get; }

        string LoadFilesPath { get; set; }
        
        bool IsCustomAtt { get; }
    }
}
