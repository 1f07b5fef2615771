/*
 * Carries SyncVersions split into two settable lists, those that exist and those that do not.
 */
using System.Collections.Generic;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Sync
{
    public class GetExistingSynchronizationVersionsResult
    {
        public List<SyncVersions> NotExistingSyncVersions { get; set; }

        public List<SyncVersions> ExistingSyncVersions { get; set; }

        /// <summary>
        /// Both lists stay null until a caller assigns them.
        /// </summary>
        public GetExistingSynchronizationVersionsResult()
        {
        }
    }
}
