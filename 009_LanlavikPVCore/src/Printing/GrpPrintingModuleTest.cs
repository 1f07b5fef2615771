/*
 * Runs the group PDF printing task once per farm and reports through trace lines which of the
 * expected PDF files then exist in the module's output folder. Old PDFs for the current user and
 * category are deleted first. Document categories, optionally narrowed to one name, supply the
 * document ids. Plot ids from the default filter are spread over the default farms to build one
 * farm-id plus plot-id selection per farm. For each farm the shared parameter object is refilled,
 * its surface and plot count are computed, and TaskPVLauncherManager.ExecuteTaskPV is called;
 * every outcome, including exceptions, is only traced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Printing.Group;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Engine.Printing;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Core.Initialization;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.ServiceModel;
using static Lanlavik.PV.Common.UITestUtils.UILoadTestHelper;

namespace Lanlavik.PV.Core.Printing
{
    [TestClass]
    public class GrpPrintingModuleTest : UnitTestPVBase
    {
        private const string _allCategories = "Toutes";
        /// <summary>
        /// Fixed identifier copied into PrintingTaskPVParameters.TaskPVId, which is the id passed
        /// to TaskPVLauncherManager.ExecuteTaskPV for every farm.
        /// </summary>
        private Guid taskId;

        public GrpPrintingModuleTest()
        {
            taskId = new Guid("9BCC0157-2EC0-4F2E-8231-F3831D21ECFE");
            // The default CategoryName is the all-categories value, so unless Parameters is
            // changed the test prints every category.
            Parameters = new Dictionary<string, string>
            {
                { "CategoryName", _allCategories },
            };
        }

        [TestMethod]
        public void LaunchGroupingTest()
        {
            var grpPrintingModule = new GrpPrintingModule();
            try
            {
                // The same folder is used for deleting stale files before printing and for
                // checking the generated files afterwards.
                var pdfPath = grpPrintingModule.PDFPath;

                BusinessResult businessResult;
                // The user is only used for its Login in the trace. The out businessResult is
                // overwritten by the next service call.
                User user = ServiceProviderHelper<IInitializationService>.Instance.GetUser(new Guid(ClientContext.Current.UserId), out businessResult);
                WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- START -- Login : " + user.Login);

                String categoryName = Parameters["CategoryName"];
                WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- CategoryName : " + categoryName);

                String[] files = Directory.GetFiles(pdfPath, CurrentUserId + "_*_" + categoryName + ".pdf");
                List<String> fileNames = new List<String>();

                for (int i = 0; i < files.Length; i++)
                {
                    File.Delete(files[i]);
                }

                // This businessResult is the one that receives the plot-id result through Merge
                // below.
                DocumentCategoryCollection documentCategories = ServiceProviderHelper<IInputGroupPrintingService>.Instance.LoadDocumentCategories(out businessResult);

                var filter = new PlotFilter();
                filter.DefaultFilterSettings = PVContextManager.DefaultFilterSettings;
                // Flag combination: plot ids of any of these four kinds are loaded.
                PVPlotKinds plotKinds = PVPlotKinds.BaseParcel | PVPlotKinds.OrganicMixParcel | PVPlotKinds.Parcel | PVPlotKinds.PastoralPlotParcel;
                var plotIdResult = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlotIds(filter, plotKinds);
                // The HashSet drops repeated ids before they are used as IdsToLoad.
                HashSet<Guid> fieldIdsLoaded = new HashSet<Guid>(plotIdResult.Value);
                businessResult.Merge(plotIdResult);

                WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- fields : " + fieldIdsLoaded.Count());

                if (StringHelper.IsNullOrEmpty(categoryName) == false && categoryName != _allCategories)
                {
                    // Keeps only categories whose name equals categoryName under the current
                    // culture, ignoring diacritics but not case. For example, "Eté" and "Ete"
                    // compare equal, while "ete" and "Ete" do not.
                    documentCategories.RemoveAll(item => string.Compare(item.Name, categoryName, CultureInfo.CurrentCulture, CompareOptions.IgnoreNonSpace) != 0);
                }

                if (documentCategories.Count() > 0)
                {
                    WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- documentCategories : " + documentCategories.Count());
                    // Documents are flattened across all kept categories. Distinct ensures that a
                    // document listed in two categories is printed once.
                    var documentIds = (from item in new DocumentCollection(documentCategories.SelectMany(item => item.Documents)) select item.Id).Distinct().ToList();
                    if (documentIds.Count() > 0)
                    {
                        WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- documentIds : " + documentIds.Count());

                        PrintingTaskPVParameters printingTaskPVParameters = new PrintingTaskPVParameters();
                        printingTaskPVParameters.PrintingKind = PrintingKinds.Group;
                        printingTaskPVParameters.TaskPVId = taskId;

                        // SelectedConceptDictionary starts empty and is replaced per farm in the
                        // execution loop. SelectedConceptDictionaryByGroupingId holds one concept
                        // dictionary per farm id.
                        var documentParameters = new DocumentParametersBase()
                        {
                            DataContext = null,
                            DefaultFilterSettings = PVContextManager.DefaultFilterSettings,
                            SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>(),
                            SelectedConceptDictionaryByGroupingId = new Dictionary<Guid, Dictionary<ReportConceptKinds, SelectedConceptParameters>>()
                        };

                        // One lookup loads all filtered plots, limited to the default farms and
                        // the single default harvest year, so each plot's FarmId can be used to
                        // split them by farm.
                        var filterLookupPlot = new LookupPlotFilter
                        {
                            PlotInfoLevels = PlotInfoLevels.DisplayName
                        };
                        filterLookupPlot.LoadingLevel = LoadingLevel.Slot2;
                        filterLookupPlot.IdsToLoad = fieldIdsLoaded;
                        // RespectThreshold false asks for every id in IdsToLoad rather than a
                        // capped set.
                        filterLookupPlot.RespectThreshold = false;
                        filterLookupPlot.FarmIds = documentParameters.DefaultFilterSettings.FarmIds;
                        filterLookupPlot.HarvestYearIds = new List<Guid> { documentParameters.DefaultFilterSettings.HarvestYearId };

                        // This list is used only to assign plots to farms in the next loop; it is
                        // replaced by per-farm lookups later.
                        var plots = grpPrintingModule.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filterLookupPlot, out businessResult).ToList();

                        WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- FarmIds : " + documentParameters.DefaultFilterSettings.FarmIds.Count());
                        // Each farm gets a SingleFarmId entry with just its own id and a PlotId
                        // entry with the plots whose FarmId matches. A farm with no plots still
                        // gets an entry with an empty id list.
                        foreach (var farmId in documentParameters.DefaultFilterSettings.FarmIds)
                        {
                            Dictionary<ReportConceptKinds, SelectedConceptParameters> selectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();

                            SelectedConceptParameters selectedConceptSingleParameters = new SelectedConceptParameters()
                            {
                                ReportConceptKind = ReportConceptKinds.SingleFarmId,
                                SelectedIds = new List<Guid>() { farmId },
                                SortedColumns = null
                            };
                            selectedConceptDictionary.Add(ReportConceptKinds.SingleFarmId, selectedConceptSingleParameters);

                            SelectedConceptParameters selectedConceptPlotKindParameters = new SelectedConceptParameters()
                            {
                                ReportConceptKind = ReportConceptKinds.PlotId,
                                SelectedIds = new List<Guid>(),
                                SortedColumns = null
                            };

                            foreach (var plot in plots)
                            {
                                if (plot.FarmId == farmId)
                                {
                                    selectedConceptPlotKindParameters.SelectedIds.Add(plot.PlotId);
                                }
                            }

                            selectedConceptDictionary.Add(ReportConceptKinds.PlotId, selectedConceptPlotKindParameters);

                            // Dictionary.Add throws on a repeated key, so a farm id listed twice
                            // in FarmIds ends the test in the catch block below.
                            documentParameters.SelectedConceptDictionaryByGroupingId.Add(farmId, selectedConceptDictionary);
                        }

                        printingTaskPVParameters.DocumentParameters = documentParameters;
                        printingTaskPVParameters.DocumentParameters.DocumentIds = documentIds;
                        // Called once, after the document ids and per-farm selections are
                        // attached. The loop below then writes farm-specific values into
                        // DocumentParameters.UniqueFieldsParameters.
                        UniqueFieldsUIHelper.InitCommonUniqueParameters(printingTaskPVParameters, ((IObjectProviderOwner)grpPrintingModule).Context, true, true);

                        // This timer spans every farm; the per-farm timer runs inside it.
                        StartChrono("ExecuteTaskPV-Full");

                        // The same printingTaskPVParameters object is mutated for each farm. The
                        // selection, surface, plot count and file name set here replace the
                        // previous farm's values before each execution.
                        foreach (var farmId in printingTaskPVParameters.DocumentParameters.SelectedConceptDictionaryByGroupingId.Keys)
                        {
                            // The farm is fetched only for its Name, which becomes part of the
                            // output file name.
                            var farm = grpPrintingModule.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);
                            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = printingTaskPVParameters.DocumentParameters.SelectedConceptDictionaryByGroupingId[farmId];
                            SelectedConceptParameters selectedConceptPlotKindParameters;

                            if (printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary != null && printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.PlotId, out selectedConceptPlotKindParameters))
                            {
                                Dictionary<Guid, List<LookupPlot>> plotDictionary = new Dictionary<Guid, List<LookupPlot>>();

                                decimal sauSelectionSurface = 0;
                                int selectedPlotNumber = 0;
                                // Reloads just this farm's plots by id, without the farm and
                                // harvest-year restriction used for the first lookup.
                                filterLookupPlot = new LookupPlotFilter
                                {
                                    LoadingLevel = LoadingLevel.Slot2,
                                    IdsToLoad = new HashSet<Guid>(selectedConceptPlotKindParameters.SelectedIds)
                                };

                                BusinessResult plotsResult;
                                plots = grpPrintingModule.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filterLookupPlot, out plotsResult).ToList();

                                if (plots != null)
                                {
                                    // The plot count counts sub-plots. The surface below counts
                                    // each main plot once.
                                    selectedPlotNumber = plots.Count();

                                    foreach (var plot in plots)
                                    {
                                        // Plots are grouped by their main plot so that a main plot
                                        // shared by several selected plots contributes its surface
                                        // only once.
                                        Guid mainplotId = plot.MainPlotId;

                                        if (plotDictionary.ContainsKey(mainplotId) == false)
                                        {
                                            plotDictionary.Add(mainplotId, new List<LookupPlot> { plot });
                                        }
                                        else
                                        {
                                            plotDictionary[mainplotId].Add(plot);
                                        }
                                    }

                                    // Sums the main-plot surface of the first plot in each group.
                                    // Example: plots A and B under main plot M (surface 10) and C
                                    // under N (surface 4) give a count of 3 and a surface of 14.
                                    foreach (var plotList in plotDictionary.Values)
                                    {
                                        sauSelectionSurface += plotList[0].MainPlotSurface;
                                    }
                                }

                                // When the lookup returns null, the surface stays 0 and the plot
                                // count stays 0.
                                printingTaskPVParameters.DocumentParameters.UniqueFieldsParameters.SauSelectionSurface = sauSelectionSurface;
                                printingTaskPVParameters.DocumentParameters.UniqueFieldsParameters.SelectedPlotNumber = selectedPlotNumber;
                            }

                            // The file name follows the user_farm_category.pdf pattern deleted at
                            // the start. It is also recorded in fileNames for the existence check.
                            printingTaskPVParameters.FileName = CurrentUserId + "_" + farm.Name + "_" + categoryName + ".pdf";
                            fileNames.Add(printingTaskPVParameters.FileName);
                            StartChrono("ExecuteTaskPV");
                            WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- ExecuteTaskPV -- start : " + printingTaskPVParameters.FileName);
                            // The task result replaces businessResult. A failure does not stop the
                            // loop: its violations are only traced, and the next farm is still
                            // printed.
                            businessResult = TaskPVLauncherManager.ExecuteTaskPV(printingTaskPVParameters.TaskPVId, printingTaskPVParameters);
                            if (businessResult.IsSuccess == false && businessResult.HasViolations())
                            {
                                foreach (var businessViolation in businessResult.AllViolations())
                                {
                                    WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- businessResult.AllViolations() : " + businessViolation.Message);
                                }
                            }

                            var timeExecuteTaskPV = StopChrono("ExecuteTaskPV");
                            WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- ExecuteTaskPV -- end                   (" + timeExecuteTaskPV + ")");
                            // The per-farm timer is removed after each farm so that the next
                            // iteration starts a new one under the same name.
                            RemoveChrono("ExecuteTaskPV");
                        }

                        var timeExecuteTaskPVFull = StopChrono("ExecuteTaskPV-Full");
                        WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- TIME                    (" + timeExecuteTaskPVFull + ")");

                        List<String> pathfileCreated = new List<String>();
                        List<String> pathfileNotExist = new List<String>();
                        // If the folder does not exist, both lists stay empty and the traces below
                        // report zero created and zero missing files.
                        if (Directory.Exists(pdfPath) == true)
                        {
                            WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- Path : " + pdfPath);

                            foreach (string file in fileNames)
                            {
                                string absoluteFilePath = pdfPath + "\\" + file;
                                if (File.Exists(absoluteFilePath) == true)
                                {
                                    pathfileCreated.Add(absoluteFilePath);
                                }
                                else
                                {
                                    pathfileNotExist.Add(absoluteFilePath);
                                }
                            }
                        }

                        // Created and missing files are only written to the trace; no assertion
                        // checks them.
                        WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- Created Files : " + pathfileCreated.Count);
                        foreach (string fileCreated in pathfileCreated)
                        {
                            WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- Created Files > " + fileCreated);
                        }

                        WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- NOT Created Files : " + pathfileNotExist.Count);
                        foreach (string fileCreated in pathfileNotExist)
                        {
                            WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- NOT Created Files > " + fileCreated);
                        }

                        WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- END");
                    }
                    else
                    {
                        // Reached when the kept categories contain no documents, so no farm is
                        // printed.
                        WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- documentIds empty ");
                    }
                }
                else
                {
                    // Reached when no category is loaded, or none matches categoryName, so nothing
                    // is printed.
                    WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- documentCategories empty ");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the setup steps, is traced with its message
                // and not rethrown, so the test method returns normally.
                WriteTraceInUnitTestCode(this, DateTime.Now + " : LaunchGroupingTest -- Exception dans LaunchGroupingTest : " + ex.Message);
            }
        }
    }
}
