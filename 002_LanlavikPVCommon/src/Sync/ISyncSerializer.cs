using System.IO;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// SynchSerializer interface
    /// </summary>
    public interface ISyncSerializer
    {
        /// <summary>
        /// Serialize a data object (IBasicModel collection) to the given stream.
        /// </summary>
        void Serialize(object data, Stream stream);

        /// <summary>
        /// Deserialize a synch object from stream to data
        /// </summary>
        T Deserialize<T>(Stream stream) where T : new();
    }
}
