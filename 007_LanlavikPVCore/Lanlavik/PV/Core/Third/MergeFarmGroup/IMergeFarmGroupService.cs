/*
 * Declares the merge farm group history operations: loading the histories added between two long
 * sync versions, and adding a sequence of histories. Both report through a returned
 * BusinessResult.
 */
namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Third.MergeFarmGroup;
    using Lanlavik.ServiceModel;
    using System.Collections.Generic;

    /// <summary>Contract of the service MergeFarmGroupService.</summary>
    public interface IMergeFarmGroupService
    {
        BusinessResult<List<MergeFarmGroupHistory>> LoadAddedMergeFarmGroupHistories(long lastSyncVersion, long currentSyncVersion);

        BusinessResult AddMergeFarmGroupHistories(IEnumerable<MergeFarmGroupHistory> mergeFarmGroupHistories);
    }
}
