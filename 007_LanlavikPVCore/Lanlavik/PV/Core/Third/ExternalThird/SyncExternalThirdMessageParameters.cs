using System.Runtime.Serialization;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>Parameters of a synchronisation message about external thirds.</summary>
    [DataContract]
    public sealed class SyncExternalThirdMessageParameters : SyncMessageParameters
    {
    }
}
