/*
 * Checks the trafficability sync rules against a real SyncTrafficabilityService: builds a context,
 * prepares it with InitSyncContext, then hands both to the shared base test.
 */
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using NUnit.Framework;

namespace Lanlavik.PV.UnitTests.Core.Rules
{
    /// <summary>Tests TestSyncTrafficabilityRule Rules</summary>
    [TestFixture, Category("Rules"), Category("Core"), Category("DbAccess")]
    public class TestSyncTrafficabilityRule : SyncTestBase
    {
        [Test, Category("SyncAzure")]
        public void TestSyncTrafficabilityRulesOut()
        {
            SyncContext syncContext = new(null);
            var syncService = new SyncTrafficabilityService();

            InitSyncContext(syncContext, syncService);

            // On update, areas whose ids already exist locally are dropped, as are plots missing
            // locally.
            TestPlotTrafficabilityRule(syncContext, syncService);
        }
    }
}
