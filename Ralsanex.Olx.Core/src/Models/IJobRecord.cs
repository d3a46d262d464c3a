/*
 * Stored job record holding the job's ids, the user-entered name, two notification flags, a hash,
 * a byte blob and a Job object. It also holds a list of measurement configurations, one of which
 * is set as current. IsDefault is read-only.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models.TestFlow;

namespace Ralsanex.Olx.Core.Models
{
    public interface IJobRecord
    {
        int Id { get; set; }
        String JobId { get; set; }
        String JobName { get; set; }         // Job Name entered by the user
        Boolean DisplayFullResultsNotifications { get; set; }
        Boolean DisplayLightResultsNotifications { get; set; }
        byte[] JobHashCode { get; set; }
        byte[] JobBlob { get; set; }
        Job Job { get; set; }
        OlmMeasurement CurrentConfiguration { get; set; }
        List<OlmMeasurement> Configurations { get; }
        bool IsDefault { get; }
    }

}
