/*
 * Loads OlmData from a file name or a stream, optionally under an OlmStorage.PartialMode.
 */
using System.IO;

namespace Ralsanex.Olx.Core
{
    public interface IOlmStorage
    {

        Olm.OlmData Load(string fileName);
        Olm.OlmData Load(Stream stream);
        Olm.OlmData Load(Stream stream, Olm.OlmStorage.PartialMode partialMode);
        Olm.OlmData Load(string fileName, Olm.OlmStorage.PartialMode partialMode);
    }
}
