/*
 * Exposes the list of OlmData configurations and the current one.
 */
using Ralsanex.Olm;
using System.Collections.Generic;

namespace Ralsanex.Olx.Core.Services
{
    public interface ITestConfigService
    {
        List<OlmData> ConfigList { get; }

        OlmData CurrentConfig { get; }
    }
}
