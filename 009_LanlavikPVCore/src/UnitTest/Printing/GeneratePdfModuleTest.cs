/*
 * Drives a load scenario for server-side PDF report generation. The test fetches plot ids through
 * the plot input service, keeps the first ten, and builds one set of document parameters for a
 * plot manure recap report. It then asks the reporting service for the document four times. Each
 * run works on a copy of the parameters and keeps calling the service while a response hands back
 * a data context, passing that context into the next call. Exceptions are only written to the
 * trace, and the test asserts nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UnitTest.Parcels.Plot;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common;


namespace Lanlavik.PV.Core.UnitTest.Printing
{
    /// <summary>
    /// Tests unitaires permettant de tester la génération d'un PDF
    /// </summary>
    [TestClass()]
    public class GeneratePdfModuleTest:UnitTestPVBase
    {
        /// <summary>
        /// How many plot ids are kept from the loaded list for the document.
        /// </summary>
        private int _plotNumber = 10;

        /// <summary>
        /// Number of document generations; the loop runs j from 1 to this value inclusive.
        /// </summary>
        private int _launchNumber = 4;


        public GeneratePdfModuleTest()
        {
            // Sets the static trace flag on LoadTestHelper to false before any test in this class
            // runs.
            LoadTestHelper.UseTraceMode = false;
        }
        public override void TestInitialize()
        {
            base.TestInitialize();
           
            Lanlavik.Windows.LogServiceProviderCalls logger = new Windows.LogServiceProviderCalls("DallaLio", @"C:\Applications\TestFiles\DallaLio" + Guid.NewGuid().ToString() + ".log");
            ServiceProvider.Instance.RegisterCallingEvents(logger);
            ServiceProvider.Instance.UnRegisterCallingEvents(logger);    
        }

        #region Méthode de test de charge d'une édition
        [TestMethod]
        public void GenerateITKTest()
        {
            List<Guid> loSelectedIds = new List<Guid>();
            DocumentParametersBase printingParametersBase;
            DocumentParametersBase printingParametersBaseClone;

            SelectedConceptParameters pair;
            String fileName;
            #region Récupération de la liste des parcelles
            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Lancement de GenerateITKInternalTest");
                BusinessResult loDataLoadingBR = new BusinessResult();

                PlotFilter _filter = new PlotFilter();
                _filter.DefaultFilterSettings = PVContextManager.DefaultFilterSettings;

                // The plot kind is a flag combination, so plots of both kinds are requested in a
                // single call.
                PVPlotKinds _plotKind = PVPlotKinds.Culture | PVPlotKinds.WithoutCrop;

 
                BusinessResult<List<Guid>> brSelectedIds = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlotIds(_filter, _plotKind);

                loSelectedIds = brSelectedIds.Value;

                loDataLoadingBR.Merge(brSelectedIds);

                // GetRange(0, 10) throws when fewer than ten ids come back. The catch below only
                // traces the exception, so the run continues with the full list assigned above. If
                // LoadPlotIds itself throws, the run continues with the empty list created at the
                // start.
                loSelectedIds = loSelectedIds.GetRange(0, _plotNumber);
            }
            catch (Exception ex)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception dans GenerateITKInternalTest : " + ex.Message);
            }
            #endregion

            PrintingTaskPVParameters printingParameters = new PrintingTaskPVParameters();

            printingParametersBase = new DocumentParametersBase();

            //L'application est DallaLio
            printingParametersBase.UniqueFieldsParameters = new UniqueFieldsParameters();
            printingParametersBase.UniqueFieldsParameters.ApplicationName = "DallaLio";
            printingParametersBase.UniqueFieldsParameters.DateDemand = DateTime.Now;
            printingParametersBase.UniqueFieldsParameters.PlotUnit = "ha";
            printingParametersBase.UniqueFieldsParameters.UnitConversion = 10000;
            // Standard .NET custom format: at least one integer digit and up to four decimals, so
            // 2.5 prints "2.5" and 0.12345 prints "0.1235".
            printingParametersBase.UniqueFieldsParameters.PlotSurfaceFormatString = "##0.####";
            printingParametersBase.UniqueFieldsParameters.DrenchVolumeUnit = "L";
            printingParametersBase.UniqueFieldsParameters.DrenchVolumeUnitConversion = 1;
            printingParametersBase.UniqueFieldsParameters.HarvestYear = 2012;
            printingParametersBase.UniqueFieldsParameters.IsRightHarvest = 1;
            printingParametersBase.UniqueFieldsParameters.IsRightIslet = 1;
            printingParametersBase.UniqueFieldsParameters.IsRightSupply = 1;
            printingParametersBase.UniqueFieldsParameters.IsFromTMCLaunched = 1;

            //On met le DataContext à null parce qu'on veut recommencer le 1er appel
            printingParametersBase.DataContext = null;

            //identifiant de l'usage de culture (à voir de manière plus précise)
            Guid usageId = new Guid("d570eb1e-8fc3-40fc-a7fa-71a848bec07e");

            //On créé notre tableau de sélection
            pair = new SelectedConceptParameters();

            //On met les paramètres généraux au niveau de l'élément sélectionné
            pair.ReportConceptKind = ReportConceptKinds.RecapPlotManure;

            // The selected plot ids travel inside the single dictionary entry, which is keyed by
            // the same report kind as the pair.
            pair.SelectedIds = loSelectedIds;
            pair.SortedColumns = null;

            printingParametersBase.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            printingParametersBase.SelectedConceptDictionary.Add(ReportConceptKinds.RecapPlotManure, pair);

            printingParametersBase.DefaultFilterSettings = new DefaultFilterSettings();
            printingParametersBase.DefaultFilterSettings.HarvestYearId=PVContextManager.DefaultFilterSettings.HarvestYearId;
            // A yyyyMMdd stamp plus a new Guid gives each run a distinct name. That name, with
            // ".pdf" appended, also becomes both FileName and DocumentName.
            printingParametersBase.UniqueFieldsParameters.ImportName = "ITK_" + DateTime.Now.ToString("yyyyMMdd") + Guid.NewGuid().ToString();
            fileName = printingParametersBase.UniqueFieldsParameters.ImportName;
            printingParameters.FileName = printingParametersBase.UniqueFieldsParameters.ImportName + ".pdf";
            printingParameters.DocumentParameters = printingParametersBase;
            printingParameters.DocumentName = fileName + ".pdf";
            printingParameters.PrintingKind = PrintingKinds.PDF;

            BusinessResult Br = new BusinessResult();
            try
            {
                // With _launchNumber at 4, j takes the values 1, 2, 3 and 4; j is used only to
                // number the trace lines.
                for (Int32 j = 1; j < _launchNumber + 1; j++)
                {
                    DocumentReponseBase printingResponse = null;

                    // The resume loop writes DataContext only into this copy.
                    // printingParametersBase therefore keeps its null context, and each generation
                    // starts from a first call again.
                    printingParametersBaseClone = CloneableManager.DeepCopy(printingParametersBase);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Début de génération de l'édition N°" + j);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Nombre de parcelles à imprimer = " + loSelectedIds.Count);

                    printingResponse = ServiceProviderHelper<IReportingService>.Instance.GetDocumentData(printingParametersBaseClone);
                    Int32 i = 0;
                    Boolean retry = false;
                    // Only the first violation is traced. An error does not stop the generation,
                    // and the resume loop still runs if a context came back.
                    if (printingResponse.Br.HasViolations(BusinessViolationLevel.Error))
                    {
                        UILoadTestHelper.WriteTraceInUnitTestCode(this, "On est en erreur :" + printingResponse.Br.Violations[0].Message);
                    }

                    printingResponse.Dispose();

                    // A non-null DataContext in the response means the server has more to do. It
                    // is fed back until a response carries none, and i counts these resumes for
                    // the trace.
                    while (printingResponse.DataContext != null || retry)
                    {
                        i++;
                        retry = false;

                        //On repasse le datacontext au serveur pour qu'il ait l'historique des calls

                        if (printingResponse.DataContext != null)
                        {
                            // NewSelectedIds in the returned context holds the plots still left to
                            // print at this resume.
                            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Lancement de la reprise :" + i + " : nb de parcelles à imprimer = " + printingResponse.DataContext.PrintingContextData.NewSelectedIds.Count);
                        }
                        // The clone carries the returned context into the next call so the server
                        // receives the history of earlier calls.
                        printingParametersBaseClone.DataContext = printingResponse.DataContext;
                        printingResponse = ServiceProviderHelper<IReportingService>.Instance.GetDocumentData(printingParametersBaseClone);
                        printingResponse.Dispose();
                    }

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Fin de génération de l'édition N°" + j);

                }
            }
            catch (Exception ex)
            {
                // Because the catch sits outside the for loop, an exception ends all remaining
                // generations and is only traced.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Exception :" + ex.Message);
            }

            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Fin de GenerateITKInternalTest");

        }
        #endregion
    }
    #region classe helper de la classe de test

    /// <summary>
    /// Adds no members. The static helpers inherited from UILoadTestHelper can be reached through
    /// this name.
    /// </summary>
    public class PrintingTestHelper : UILoadTestHelper
    {
    }
    #endregion
}
