/*
 * Imports one fixed .dap file through an ImportManager built with the default filter settings,
 * under a task instance holding a fixed task id. The start, end and exception messages are traced,
 * and any exception is rethrown.
 */
using System;
using Lanlavik.Data;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.UITestUtils;

namespace Lanlavik.PV.Core.LoadTest.Import
{
    /// <summary>
    /// Classe de test du gestionnaire d'import de RDV
    /// </summary>
    [TestClass]
    public class ImportEDITest : UnitTestPVBase
    {
        /// <summary>
        /// contructeur
        /// </summary>
        public ImportEDITest()
        {
            // tracer les etapes
            LoadTestHelper.UseTraceMode = true;
        }

        /// <summary>
        /// executr
        /// </summary>
        [TestMethod]
        public void ExecuteImportEDITest()
        {
            // Everything between the two trace lines runs under one try, so any failure is traced
            // before the test fails.
            try
            {
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Lancement de ExecuteInternalTest");

                // creation du gestionnaire d'import
                ImportManager importManager = new ImportManager(false, Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings);

                // Only the Id of the TaskPV is set for the import run.
                TaskPVInstance taskPVInstance = new TaskPVInstance() { TaskPV = new TaskPV() { Id = new Guid("CCA3DA3E-3765-4AE7-8988-9A358D977C50") } };

                // execution
                importManager.Execute(taskPVInstance, @"\\192.168.1.200\e\Applications\PV\unittest_rdv\00000000000034_20190116130937.dap", new BusinessResult());
                
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin de ExecuteInternalTest");
            }
            catch (Exception ex)
            {
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception dans ExecuteInternalTest : " + ex.Message);

                // Rethrown after tracing so the test is marked as failed.
                throw ex;
            }          
        }
    }
}
