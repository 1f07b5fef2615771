/*
 * Plot synchronization test built on SyncUnitTestPVBase. One test method passes a new
 * BusinessResult to the base PrepareData. The other passes a list holding a single fixed plot Guid
 * to the base LaunchSynchro. The central-data override generates plots through
 * PlotDataGenerationHelper.
 */
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Synchro;
using Lanlavik.PV.Core.TestUtils;
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    [TestClass]
    public class SyncPlotTest : SyncUnitTestPVBase
    {
        /// <summary>
        /// This value is passed as ThinkTime when the central plots are generated.
        /// </summary>
        int _thinkTime = 500;

        public SyncPlotTest()
        {
            // Setting this in the constructor turns trace mode on before any test method runs.
            LoadTestHelper.UseTraceMode = true;
        }

        protected override void PrepareCentralData(BusinessResult businessResult)
        {
            PlotDataGenerationHelper dataGenerationHelper = new PlotDataGenerationHelper();
            PlotDataGenerationParameters plotDataGenerationParameters = new PlotDataGenerationParameters();
            plotDataGenerationParameters.IsThinkTimeApplying = true;
            plotDataGenerationParameters.UnitTestBase = this;
            // Asks the helper to add 5000 plots to the central data.
            plotDataGenerationParameters.EntitiesCount = 5000;
            plotDataGenerationParameters.AreEntitiesLoading = true;
            // This later assignment overrides the true set above, so false is the value in effect
            // when AddEntities runs.
            plotDataGenerationParameters.IsThinkTimeApplying = false;
            plotDataGenerationParameters.ThinkTime = _thinkTime;
            dataGenerationHelper.AddEntities(plotDataGenerationParameters);
        }

        protected override void PrepareLocalData(BusinessResult businessResult)
        {
            PlotDataGenerationHelper dataGenerationHelper = new PlotDataGenerationHelper();
            PlotDataGenerationParameters plotDataGenerationParameters = new PlotDataGenerationParameters();
        }

        [TestMethod]
        public void PrepareSyncPlotData()
        {
            BusinessResult businessResult = new BusinessResult();
            base.PrepareData(businessResult);
        }

        [TestMethod]
        public void LaunchSyncPlotTest()
        {
            BusinessResult businessResult = new BusinessResult();
            List<Guid> plotGuids = new List<Guid>();
            // Synchronization is started for this single fixed plot identifier only.
            plotGuids.Add(new Guid("A77450E7-2343-4BC4-ABC5-F28D0D48158D"));
            base.LaunchSynchro(plotGuids, businessResult);
        }
    }
}
