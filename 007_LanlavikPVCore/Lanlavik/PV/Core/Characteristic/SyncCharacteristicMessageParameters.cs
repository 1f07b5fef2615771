using System.Runtime.Serialization;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>Parameters of a synchronisation message about characteristics.</summary>
    [DataContract]
    public sealed class SyncCharacteristicMessageParameters : SyncMessageParameters
    {
    }
}
