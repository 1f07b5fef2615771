using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>Sync message parameters specific to varieties.</summary>
    public class SyncVarietyMessageParameters : SyncMessageParameters
    {
    }
}
