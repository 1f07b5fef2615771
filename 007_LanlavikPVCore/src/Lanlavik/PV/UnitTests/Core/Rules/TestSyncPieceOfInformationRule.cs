/*
 * Checks the piece-of-information sync rules against a real SyncPieceOfInformationService, which
 * sends information types: a context is built, then InitSyncContext prepares it.
 */
using Lanlavik.PV.Common.Map.POI;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.POI;
using NUnit.Framework;

namespace Lanlavik.PV.UnitTests.Core.Rules
{
    /// <summary>Tests TestSyncPieceOfInformation Rules</summary>
    [TestFixture, Category("Rules"), Category("Core"), Category("DbAccess")]
    public class TestSyncPieceOfInformationRule : SyncTestBase
    {
        [Test, Category("SyncAzure")]
        public void TestSyncPieceOfInformationRulesOut()
        {
            SyncContext syncContext = new(null);
            var syncService = new SyncPieceOfInformationService();

            // Preparation comes before the check; UpdateData updates types already present locally
            // and adds the rest.
            InitSyncContext(syncContext, syncService);

            TestPieceOfInformationRule(syncContext, syncService);
        }
    }
}
