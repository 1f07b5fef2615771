using System.Runtime.Serialization;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Harvest
{
    /// <summary>Parameters of a synchronisation message about harvests.</summary>
    [DataContract]
    public sealed class SyncHarvestMessageParameters : SyncMessageParameters
    {
    }
}
