/*
 * Checks the excluded-area sync rules against a real SyncExcludedAreaService: builds a context,
 * prepares it with InitSyncContext, then hands both to the shared base test.
 */
using Lanlavik.PV.Common.Map.POI;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using NUnit.Framework;

namespace Lanlavik.PV.UnitTests.Core.Rules
{
    /// <summary>Tests TestSyncExcludedAreaRule Rules</summary>
    [TestFixture, Category("Rules"), Category("Core"), Category("DbAccess")]
    public class TestSyncExcludedAreaRule : SyncTestBase
    {
        [Test, Category("SyncAzure")]
        public void TestSyncExcludedAreaRulesOut()
        {
            SyncContext syncContext = new(null);
            var syncService = new SyncExcludedAreaService();

            // This must run first, because the service's LoadData skips its queries while the
            // context's last-id markers are null.
            InitSyncContext(syncContext, syncService);

            TestPlotExcludedAreaRule(syncContext, syncService);
        }
    }
}
