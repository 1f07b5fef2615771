/*
 * Runs the import manager once on a shapefile deployed with the test, under a task instance that
 * carries only a fixed task id. The start, the end and any exception message go to the unit-test
 * trace, and exceptions are rethrown so the test fails.
 */
using System;
using Lanlavik.Data;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.TestUtils;
using Rights = Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.UITestUtils;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Classe de test du gestionnaire d'import d'objets secondaires
    /// </summary>
    [TestClass]
    public class ImportSecondaryObjectTest : UnitTestPVBase
    {
        /// <summary>
        /// contructeur
        /// </summary>
        public ImportSecondaryObjectTest()
        {
            // tracer les etapes
            LoadTestHelper.UseTraceMode = true;
        }

        /// <summary>
        /// DeploymentItem copies Test.shp into the test deployment folder, which is why Execute
        /// receives the bare file name.
        /// </summary>
        [TestMethod]
        [DeploymentItem(@"C:\Applications\PV\FileImportTest\ImportSecondaryObject\Test.shp")]
        public void ExecuteImportSecondaryObjectTest()
        {
            try
            {
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Lancement de ExecuteInternalTest");

                // creation du gestionnaire d'import
                ImportManager importManager = new ImportManager();

                // Only the Id of the TaskPV is set; the manager receives no other task data.
                TaskPVInstance taskPVInstance = new TaskPVInstance() { TaskPV = new TaskPV(){Id = new Guid("807454C1-A43E-4F9B-993F-05077335B5DF")} };

                // execution
                importManager.Execute(taskPVInstance, "Test.shp", new BusinessResult());

                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin de ExecuteInternalTest");
            }
            catch (Exception ex)
            {
                // tracer
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception dans ExecuteInternalTest : " + ex.Message);

                // The exception is rethrown after tracing, so the test is reported as failed.
                throw ex;
            }          
        }
    }
}
