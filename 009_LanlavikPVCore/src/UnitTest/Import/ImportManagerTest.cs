/*
 * Runs one shapefile import through ImportManager for a fixed task id and traces the start, the
 * end and any exception message instead of asserting.
 */
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Core.Import;

using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using Lanlavik.ServiceModel;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.UnitTest.Import
{
    [TestClass]
    public class ImportManagerTest : UnitTestPVBase
    {
        /// <summary>
        /// l'id de l'import en cours de test
        /// </summary>
        Guid _importId;

        /// <summary>
        /// This field is passed unchanged to Execute in ExecuteTest.
        /// </summary>
        BusinessResult br;

        /// <summary>
        /// Méthode d'initialisation de l'instance des tests unitaires.
        /// </summary>
        [TestInitialize]
        public void MyTestInitialize()
        {
            // on récuprère l'id de l'import en cours de test
            _importId = Guid.Parse("F11BB8C7-9029-4364-85FD-2CC10C8E1C04");
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public ImportManagerTest()
        {
            LoadTestHelper.UseTraceMode = true;
        }

        [TestMethod]
        public void ExecuteTest()
        {
            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Lancement de ExecuteInternalTest");

                // The manager is built with false as its first argument and the shared default
                // filter settings from PVContextManager.
                ImportManager importManager = new ImportManager(false, Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings);
                // Only the nested TaskPV and its Id are set on the task instance.
                TaskPVInstance taskPVI = new TaskPVInstance();
                taskPVI.TaskPV = new TaskPV();
                taskPVI.TaskPV.Id = Guid.Parse("F530004F-304D-4226-89EA-38F54E7BDC07");

                // Execute receives the task instance, the shapefile path and br.
                importManager.Execute(taskPVI, @"K:\PV\Utils\LoadTests\Files\Import\exportAvecError-polygon.shp", br);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin de ExecuteInternalTest");
            }
            catch (Exception e)
            {
                // Only the exception message is traced. The exception is not rethrown, so the test
                // method ends normally.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception dans ExecuteInternalTest : " + e.Message);
            }
        }

    }
}
