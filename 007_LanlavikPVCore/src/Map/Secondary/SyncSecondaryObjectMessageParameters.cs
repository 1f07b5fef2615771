/*
 * Sync message parameters for secondary objects, with no additions.
 */
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Secondary
{
    public class SyncSecondaryObjectMessageParameters : SyncMessageParameters
    {
    }
}
