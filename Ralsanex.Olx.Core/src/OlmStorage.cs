/*
 * Exposes the static Ralsanex.Olm.OlmStorage loaders behind the IOlmStorage interface so callers
 * can receive them as an instance; each method forwards its arguments unchanged. The full
 * namespace is spelled out because this class has the same name.
 */
using System.IO;
using Ralsanex.Olm;

namespace Ralsanex.Olx.Core
{
    public class OlmStorage : IOlmStorage
    {
        public OlmData Load(string fileName)
        {
            return Ralsanex.Olm.OlmStorage.Load(fileName);
        }

        public OlmData Load(Stream stream)
        {
            return Ralsanex.Olm.OlmStorage.Load(stream);
        }

        public OlmData Load(Stream stream, Ralsanex.Olm.OlmStorage.PartialMode partialMode)
        {
            return Ralsanex.Olm.OlmStorage.Load(stream, partialMode);
        }

        public OlmData Load(string fileName, Ralsanex.Olm.OlmStorage.PartialMode partialMode)
        {
            return Ralsanex.Olm.OlmStorage.Load(fileName, partialMode);
        }
    }
}
