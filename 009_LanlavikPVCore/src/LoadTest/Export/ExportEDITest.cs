/*
 * Exports the production plots of the default filter settings through ExportManager under a fixed
 * task id. Plots are loaded for the single default harvest year and the default farms. Their plot
 * ids are passed to the manager with the Process concept, and Execute is given a null file path.
 * Start, end and exception messages are traced, and exceptions are rethrown.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.UITestUtils;

namespace Lanlavik.PV.Core.LoadTest.Export
{
    /// <summary>
    /// Classe de test de l'export DAP
    /// </summary>
    [TestClass]
    public class ExportEDITest : UnitTestPVBase
    {
        /// <summary>
        /// contructeur
        /// </summary>
        public ExportEDITest()
        {
            // tracer les etapes
            LoadTestHelper.UseTraceMode = true;
        }

        /// <summary>
        /// executr
        /// </summary>
        [TestMethod]
        public void ExecuteExportEDITest()
        {
            // Any exception from loading or exporting is traced and rethrown in the catch below.
            try
            {
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Lancement de ExecuteInternalTest");

                // Fixed task id used for the task instance built further down.
                Guid taskCode = new Guid("F439E077-528C-44F8-A4D4-3DCCD380DC70");

                // recuperer les parcelles
                Common.Parcels.Plot.LookupPlotFilter filter = new Common.Parcels.Plot.LookupPlotFilter() { DataKinds = Common.DataKinds.Reference, InputKind = Common.Lookup.InputKinds.SingleTask, LoadingLevel = Common.LoadingLevel.Minimal, PVPlotKinds = Common.Parcels.Plot.PVPlotKinds.Production, HarvestYearIds = new System.Collections.Generic.List<Guid> { Common.PVContextManager.DefaultFilterSettings.HarvestYearId }, FarmIds = Common.PVContextManager.DefaultFilterSettings.FarmIds };
                Data.BusinessResult businessResult;
                // LoadPlots takes reference production plots at minimal loading for single-task
                // input, restricted to the default harvest year and default farm ids, and returns
                // its BusinessResult through the out parameter.
                var plots = ServiceModel.ServiceProviderHelper<Core.Parcels.ILoadParcelsService>.Instance.LoadPlots(filter, out businessResult);

                // The plot ids drive the export; if no plots match, the list is empty.
                System.Collections.Generic.List<Guid> plotIds = plots.Select(plot => plot.PlotId).ToList();

                // lancer l'export en vague AB
                ExportManager exportManager = new ExportManager(false, plotIds, Common.Concept.Process);

                // The TaskPV carries only the fixed task id.
                TaskPVInstance taskPVInstance = new TaskPVInstance() { TaskPV = new TaskPV() { Id = taskCode } };

                // execution
                exportManager.Execute(taskPVInstance, null, new BusinessResult());
                
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin de ExecuteInternalTest");
            }
            catch (Exception ex)
            {
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception dans ExecuteInternalTest : " + ex.Message);

                // Rethrowing after the trace makes the test fail on any error.
                throw ex;
            }          
        }
    }
}
