using Lanlavik.PV.Common.Sync;
using Lanlavik.Data;


namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// SyncReferencePointMessageParameters class
    /// </summary>
    public class SyncReferencePointMessageParameters : SyncMessageParameters
    {
    }
}
