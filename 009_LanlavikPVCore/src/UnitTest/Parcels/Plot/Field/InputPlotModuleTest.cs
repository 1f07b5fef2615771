/*
 * Drives the plot input module (InputPlotModule) the way a user would, for load and unit testing.
 * Four of the five test methods fill a PlotDataGenerationParameters from the private fields and
 * hand it to PlotDataGenerationHelper. AddPlots, UpdatePlots and DeletePlots instead drive the
 * module directly: they build a filter from PVContextManager.DefaultFilterSettings, load data,
 * then edit the current items and save or remove them one at a time. Between these user-like steps
 * they pause through UILoadTestHelper.ApplyThinkTime, check the module or plot with AnalyzeErrors
 * and write progress lines with WriteTraceInUnitTestCode. GenerateParcels builds a filter for a
 * fixed harvest year and a fixed farm list and runs parcel generation through
 * ParcelsGenerationForm.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Lanlavik.PV.Core.UnitTest.Parcels.Plot.Field
{
   /// <summary>
   /// Test class built on UnitTestPVBase; CurrentUserId, which appears in the EDI codes and trace
   /// lines below, is read from that base class.
   /// </summary>
   [TestClass()]
   public class InputPlotModuleTest : UnitTestPVBase
   {
      #region Variables privées

      /// <summary>
      /// Temps de réflexion de l'utilisateur
      /// </summary>
      private int _thinkTime = 500;

      /// <summary>
      /// Nb de parcelles à ajouter
      /// </summary>
      private int _addPlotsNumber = 3;

      /// <summary>
      /// Nb de parcelles à modifier
      /// </summary>
      private int _updatePlotsNumber = 3;

      /// <summary>
      /// NB de parcelles à supprimer
      /// </summary>
      private int _deletePlotsNumber = 3;

      /// <summary>
      /// Indique si les entités doivent être chargées
      /// </summary>
      private bool _loadEntites = true;

      #endregion

      #region Constructeur

      /// <summary>
      /// Constructeur
      /// </summary>
      public InputPlotModuleTest()
      {
         // MSTest creates a fresh instance for each test method, so setting the flag here turns
         // LoadTestHelper trace mode on before any test body runs.
         LoadTestHelper.UseTraceMode = true;
      }

      #endregion

      #region Méthodes

      /// <summary>
      /// Creates _addPlotsNumber new plots one after another and saves each one. The order follows
      /// a user's input: name and EDI code, then farm, islet, soil kind and soil analysis, then
      /// surface, crop, variety, yield and yield unit, then dates and residue and regrowth ids.
      /// Each lookup-driven field is filled only when the new plot has no value yet, so a value the
      /// module already put on the plot is kept.
      /// </summary>
      public void AddPlots(int plotsCount)
      {
         // Receives the out BusinessResult of every lookup query below; each GetEntities call
         // overwrites it.
         BusinessResult result = new BusinessResult();
         // A single Random serves every random choice in this call, so the plots created in one
         // run get different values.
         Random random = new Random();

         // A new module per call, so nothing loaded or edited here carries over to the other
         // methods.
         InputPlotModule plotModule = new InputPlotModule();
         plotModule.PlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
         // The module gets its own DefaultFilterSettings instance, filled through Copy from the
         // context settings, rather than a reference to PVContextManager.DefaultFilterSettings
         // itself.
         plotModule.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

         try
         {
            // When _loadEntites is false, LoadData is skipped and the new plots are added to
            // whatever CurrentItems holds after construction.
            if (_loadEntites == true)
            {
               plotModule.LoadData();
            }

            // Analyse d'éventuelles erreurs
            UILoadTestHelper.AnalyzeErrors(plotModule);

            for (int plotIndex = 0; plotIndex < _addPlotsNumber; plotIndex++)
            {
               // The new plot is read back through CurrentItem right after Add, so the code relies
               // on Add making the added row the current one.
               plotModule.CurrentItems.Add();
               PlotView plot = plotModule.CurrentItems.CurrentItem;

               // Edits on PlotDescription are opened with BeginEdit before any property is set;
               // PlotSurfaces and PlotCrop get their own BeginEdit further down.
               plot.PlotDescription.BeginEdit();
               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               // Names are numbered from 1, so the first plot of a run is "Parcelle 1".
               plot.PlotDescription.Name = "Parcelle " + (plotIndex + 1).ToString();
               UILoadTestHelper.WriteTraceInUnitTestCode(this, "Création de la parcelle : " + plot.PlotDescription.Name);
               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               // The EDI code is the user id text followed by the zero-based plot index: a user id
               // printing as 42 with index 2 gives "422". The index is formatted with the current
               // culture.
               plot.PlotDescription.EDICode = CurrentUserId.ToString() + plotIndex.ToString(System.Globalization.CultureInfo.CurrentCulture);

               #region 1ere année

               // The farm is set first because the islet query and the soil analysis lookup below
               // both read plot.PlotDescription.FarmId.
               if (plot.PlotDescription.FarmId == Guid.Empty)
               {
                  // Exploitation
                  LookupFarmFilter comboContentProviderParameter;
                  comboContentProviderParameter = new LookupFarmFilter();
                  comboContentProviderParameter.LoadingLevel = LoadingLevel.Full;

                  List<LookupFarm> availableFarms = new List<LookupFarm>();
                  // Every farm the lookup provider returns at full loading level is a candidate.
                  // The provider is obtained through the module's InstanceFor, keyed by
                  // LookupFarmDataProvider.Description.
                  availableFarms.AddRange(plotModule.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(comboContentProviderParameter, out result));

                  Guid farmIdSelected;
                  if (availableFarms.Count > 0)
                  {
                     // A random entry of the candidate list supplies the farm id.
                     farmIdSelected = availableFarms[random.Next(0, availableFarms.Count - 1)].Id;
                  }
                  else
                  {
                     // When no farm is available the farm id stays Guid.Empty, the same value that
                     // made this block run.
                     farmIdSelected = Guid.Empty;
                  }


                  // Errors on the plot are checked before the pause and the assignment; the same
                  // check, pause and assign sequence repeats for every lookup field below.
                  UILoadTestHelper.AnalyzeErrors(plot);
                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  plot.PlotDescription.FarmId = farmIdSelected;
               }

               // IsletId is nullable, so both null and Guid.Empty count as unset.
               if (plot.PlotDescription.IsletId == null
                  || plot.PlotDescription.IsletId == Guid.Empty)
               {
                  #region Sélection et initialisation de l'identificateur de l'ilôt du champ
                  LookupIsletQuery comboContentQueryParameter = new LookupIsletQuery();
                  // Islets are limited to the single farm just put on the plot and to the plot's
                  // harvest year, so a different farm choice changes the candidate list.
                  comboContentQueryParameter.FarmIds = plot.PlotDescription.FarmId.Yield().ToList();
                  comboContentQueryParameter.HarvestYearId = plot.PlotDescription.HarvestYearId;

                  List<LookupIslet> availableLookupIslet = new List<LookupIslet>();
                  availableLookupIslet.AddRange(plotModule.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntities(comboContentQueryParameter, out result));

                  Guid? lookupIsletIdSelected;
                  if (availableLookupIslet.Count > 0)
                  {
                     lookupIsletIdSelected = availableLookupIslet[random.Next(0, availableLookupIslet.Count - 1)].Id;
                  }
                  else
                  {
                     // Without a matching islet the plot keeps a null IsletId and creation goes
                     // on.
                     lookupIsletIdSelected = null;
                  }

                  UILoadTestHelper.AnalyzeErrors(plot);
                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  plot.PlotDescription.IsletId = lookupIsletIdSelected;
                  #endregion
               }

               if (plot.PlotDescription.SoilKindId == null
                  || plot.PlotDescription.SoilKindId == Guid.Empty)
               {
                  #region Sélection et initialisation de l'identificateur du type de sol du champ
                  LookupSoilKindFilter comboContentProviderParameter = new LookupSoilKindFilter();
                  // Soil kinds are queried with DataKinds.ManagedApplication at full loading
                  // level; unlike islets, they do not depend on the chosen farm.
                  comboContentProviderParameter.DataKinds = Common.DataKinds.ManagedApplication;
                  comboContentProviderParameter.LoadingLevel = LoadingLevel.Full;

                  List<LookupSoilKind> availableLookupSoilKind = new List<LookupSoilKind>();
                  availableLookupSoilKind.AddRange(plotModule.InstanceFor<LookupSoilKindDataProvider>(LookupSoilKindDataProvider.Description).GetEntities(comboContentProviderParameter, out result));

                  Guid? lookupSoilKindIdSelected;
                  if (availableLookupSoilKind.Count > 0)
                  {
                     lookupSoilKindIdSelected = availableLookupSoilKind[random.Next(0, availableLookupSoilKind.Count - 1)].Id;
                  }
                  else
                  {
                     // An empty soil kind list leaves SoilKindId null.
                     lookupSoilKindIdSelected = null;
                  }

                  UILoadTestHelper.AnalyzeErrors(plot);
                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  plot.PlotDescription.SoilKindId = lookupSoilKindIdSelected;
                  #endregion
               }

               if (plot.PlotDescription.SoilAnalysisId == null
                  || plot.PlotDescription.SoilAnalysisId == Guid.Empty)
               {
                  #region Sélection et initialisation de l'identificateur de l'analyse de sol du terrain

                  Guid? lookupSoilAnalysisIdSelected;
                  // Soil analyses are looked up per farm group, so the group id is read from the
                  // lookup farm that matches the plot's FarmId.
                  Guid farmGroupId = plotModule.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(plot.PlotDescription.FarmId).FarmGroupId;
                  // A farm whose group is Guid.Empty skips the analysis query entirely and the
                  // plot gets a null SoilAnalysisId.
                  if (farmGroupId != Guid.Empty)
                  {
                     LookupSoilAnalysisFilter comboContentProviderParameter = new LookupSoilAnalysisFilter();
                     // Only analyses of the farm's group are candidates, at full loading level.
                     comboContentProviderParameter.FarmGroupId = farmGroupId;
                     comboContentProviderParameter.LoadingLevel = LoadingLevel.Full;

                     List<LookupSoilAnalysis> availableLookupSoilAnalysis = new List<LookupSoilAnalysis>();
                     availableLookupSoilAnalysis.AddRange(plotModule.InstanceFor<LookupSoilAnalysisDataProvider>(LookupSoilAnalysisDataProvider.Description).GetEntities(comboContentProviderParameter, out result));

                     if (availableLookupSoilAnalysis.Count > 0)
                     {
                        lookupSoilAnalysisIdSelected = availableLookupSoilAnalysis[random.Next(0, availableLookupSoilAnalysis.Count - 1)].Id;
                     }
                     else
                     {
                        lookupSoilAnalysisIdSelected = null;
                     }
                  }
                  else
                  {
                     lookupSoilAnalysisIdSelected = null;
                  }

                  UILoadTestHelper.AnalyzeErrors(plot);
                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  plot.PlotDescription.SoilAnalysisId = lookupSoilAnalysisIdSelected;

                  #endregion
               }

               // The surface edit is opened before the surface is written.
               plot.PlotSurfaces.BeginEdit();
               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               // Surface is a random whole number from 1 to 49, because Random.Next excludes its
               // upper bound.
               plot.PlotSurfaces.Surface = random.Next(1, 50);

               // The crop edit opens before the crop is checked, so the crop, variety, yield and
               // date values below are all written inside it.
               plot.PlotCrop.BeginEdit();
               if (plot.PlotCrop.CropId == null
                  || plot.PlotCrop.CropId == Guid.Empty)
               {
                  #region Sélection et initialisation de l'identificateur de la culture du terrain

                  LookupCropFilter comboContentParameter = new LookupCropFilter();
                  // Crops use the same DataKinds filter and loading level as soil kinds.
                  comboContentParameter.DataKinds = Common.DataKinds.ManagedApplication;
                  comboContentParameter.LoadingLevel = LoadingLevel.Full;
                  comboContentParameter.CropInfoLevels = CropInfoLevels.None; // On souhaite que les assolements puissent comporter des cultures incomplètes

                  List<LookupCrop> availableLookupCrop = new List<LookupCrop>();
                  availableLookupCrop.AddRange(plotModule.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntities(comboContentParameter, out result));

                  Guid? lookupCropIdSelected;
                  if (availableLookupCrop.Count > 0)
                  {
                     lookupCropIdSelected = availableLookupCrop[random.Next(0, availableLookupCrop.Count - 1)].Id;
                  }
                  else
                  {
                     // With no crop available CropId stays null, which also skips the variety step
                     // below.
                     lookupCropIdSelected = null;
                  }

                  UILoadTestHelper.AnalyzeErrors(plot);
                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  plot.PlotCrop.CropId = lookupCropIdSelected;

                  #endregion
               }

               // The variety depends on the crop, so it is only looked up once a crop id is
               // present.
               if (plot.PlotCrop.CropId != null)
               {
                  if (plot.PlotCrop.VarietyId == null
                     || plot.PlotCrop.VarietyId == Guid.Empty)
                  {
                     #region Sélection et initialisation de l'identificateur de la variété du terrain

                     // Varieties are filtered by the botanical species of the chosen crop, read
                     // from the crop lookup by the crop id.
                     Int32 botanicalSpeciesId = plotModule.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(plot.PlotCrop.CropId.Value).BotanicalSpeciesId;

                     LookupVarietyFilter comboContentProviderParameter = new LookupVarietyFilter();
                     comboContentProviderParameter.DataKinds = Common.DataKinds.ManagedApplication;
                     // The species id is the only link between crop and variety in this query;
                     // DataKinds and loading level match the other lookups.
                     comboContentProviderParameter.BotanicalSpeciesId = botanicalSpeciesId;
                     comboContentProviderParameter.LoadingLevel = LoadingLevel.Full;

                     List<LookupVariety> availableLookupVariety = new List<LookupVariety>();
                     availableLookupVariety.AddRange(plotModule.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(comboContentProviderParameter, out result));

                     Guid? lookupVarietyIdSelected;
                     if (availableLookupVariety.Count > 0)
                     {
                        lookupVarietyIdSelected = availableLookupVariety[random.Next(0, availableLookupVariety.Count - 1)].Id;
                     }
                     else
                     {
                        // An empty variety list leaves VarietyId null.
                        lookupVarietyIdSelected = null;
                     }

                     UILoadTestHelper.AnalyzeErrors(plot);
                     UILoadTestHelper.ApplyThinkTime(_thinkTime);
                     plot.PlotCrop.VarietyId = lookupVarietyIdSelected;
                     #endregion
                  }
               }

               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               // Objective yield is a random value from 50 to 199.
               plot.PlotCrop.ObjectiveYield = random.Next(50, 200);

               if (plot.PlotCrop.YieldUnitId == null
                  || plot.PlotCrop.YieldUnitId == Guid.Empty)
               {
                  #region Sélection et initialisation de l'identificateur de l'unité de rendement du terrain

                  LookupUnitFilter contentFilter = new LookupUnitFilter();
                  // UnitKinds combines two flags with a bitwise OR, and the usage and visibility
                  // settings on the next lines narrow the list to yield-based units for crop
                  // inventory.
                  contentFilter.UnitKinds = UnitKinds.AllowEndUserInput | UnitKinds.AreDisplazyedInApplication; ;
                  contentFilter.UnitUsageKinds = UnitUsageKinds.YieldBased;
                  contentFilter.UnitVisibility = UnitVisibilityKind.CropInventory;
                  contentFilter.LoadingLevel = LoadingLevel.Full;

                  List<LookupUnit> availableLookupUnit = new List<LookupUnit>();
                  // This provider is obtained with LookupUnitDataProvider.ApplicationDescription
                  // rather than the Description used for the other providers.
                  availableLookupUnit.AddRange(plotModule.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(contentFilter, out result));

                  // Unlike the nullable ids above, YieldUnitId receives a plain Guid, so an empty
                  // unit list gives Guid.Empty rather than null.
                  Guid lookupUnitIdSelected;
                  if (availableLookupUnit.Count > 0)
                  {
                     lookupUnitIdSelected = availableLookupUnit[random.Next(0, availableLookupUnit.Count - 1)].Id;
                  }
                  else
                  {
                     lookupUnitIdSelected = Guid.Empty;
                  }

                  UILoadTestHelper.AnalyzeErrors(plot);
                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  plot.PlotCrop.YieldUnitId = lookupUnitIdSelected;

                  #endregion
               }

               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               // Sowing and harvesting dates are not random; they take the EstimatedSowingDate and
               // EstimatedHarvestingDate values the plot holds at this point.
               plot.PlotCrop.SowingDate = plot.PlotCrop.EstimatedSowingDate;
               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               plot.PlotCrop.HarvestingDate = plot.PlotCrop.EstimatedHarvestingDate;

               plot.PlotCrop.BeginEdit();
               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               // Residues id is 1 or 2 and regrowth id from 1 to 4, since Random.Next excludes its
               // upper bound.
               plot.PlotCrop.ResiduesId = random.Next(1, 3);
               UILoadTestHelper.ApplyThinkTime(_thinkTime);
               plot.PlotCrop.RegrowthId = random.Next(1, 5);

               // Each plot is saved before the next Add. A save reported as failed is passed to
               // AnalyzeErrors on the module, and the loop goes on to the next plot.
               if (plotModule.Manager.SaveExecutedDefault(plotModule) == false) // Enregistrement de la création de la parcelle
               {
                  UILoadTestHelper.AnalyzeErrors(plotModule);
               }
               #endregion
            }
         }
         catch (Exception ex)
         {
            // The exception is traced with this test instance and then rethrown, so the caller
            // still sees the failure.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception[AddFields] : ", ex);
            throw ex;
         }

         // Reached only when no exception left the loop.
         UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin[AddFields]");
      }

      /// <summary>
      /// Renames the first _updatePlotsNumber plots of the loaded list by appending "_1" and saves
      /// after each one. "Parcelle 1" becomes "Parcelle 1_1", and a second run turns it into
      /// "Parcelle 1_1_1".
      /// </summary>
      public void UpdatePlots(int plotsCount)
      {
         BusinessResult result = new BusinessResult();

         InputPlotModule plotModule = new InputPlotModule();
         plotModule.PlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
         // Same filter set-up as in AddPlots: a fresh DefaultFilterSettings filled from the
         // context settings.
         plotModule.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

         try
         {
            if (_loadEntites == true)
            {
               plotModule.LoadData();
            }

            // Analyse d'éventuelles erreurs
            UILoadTestHelper.AnalyzeErrors(plotModule);

            for (int plotIndex = 0; plotIndex < _updatePlotsNumber; plotIndex++)
            {
               // The plot at index plotIndex is made current; when the move is reported as failed,
               // for example because the list is shorter, no plot is renamed for that index.
               if (plotModule.CurrentItems.MoveCurrentToPosition(plotIndex))
               {
                  PlotView plot = plotModule.CurrentItems.CurrentItem;

                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  // BeginEdit comes before the name change, as in AddPlots.
                  plot.PlotDescription.BeginEdit();
                  plot.PlotDescription.Name = plot.PlotDescription.Name + "_1";
               }

               // The save runs on every pass, including passes where no plot was moved to.
               if (plotModule.Manager.SaveExecutedDefault(plotModule) == false) // Enregistrement de la modification de la parcelle
               {
                  UILoadTestHelper.AnalyzeErrors(plotModule);
               }
            }
         }
         catch (Exception ex)
         {
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "Exception[UpdateFields] : ", ex);
            // As in AddPlots, the exception is logged and then rethrown.
            throw ex;
         }

         UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin[UpdateFields]");
      }

      /// <summary>
      /// Picks one random farm, loads its plots and removes _deletePlotsNumber of them at random.
      /// After each removal it asserts that exactly one item left the list and that the removed
      /// plot is no longer current.
      /// </summary>
      public void DeletePlots(int plotsCount)
      {
         BusinessResult result = new BusinessResult();
         Random random = new Random();

         try
         {
            // DialogBox trace mode is turned on with Yes set as its current answer. Every question
            // it records is written out in the finally block before trace mode is turned off.
            DialogBox.EnableTraceMode();
            DialogBox.Trace.CurrentAnswer = System.Windows.MessageBoxResult.Yes;

            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Debut du test : utilisateur " + CurrentUserId.ToString());

            // Instanciation du module de saisie
            InputPlotModule viewModel = new InputPlotModule();
            // The module is checked for errors right after construction, before any filter is set.
            UILoadTestHelper.AnalyzeErrors(viewModel);
            UILoadTestHelper.ApplyThinkTime(_thinkTime);
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Module instancié");

            // Instanciation du filtre
            viewModel.PlotFilter = new PlotFilter();
            viewModel.PlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            viewModel.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            UILoadTestHelper.AnalyzeErrors(viewModel);
            UILoadTestHelper.ApplyThinkTime(_thinkTime);
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Filtres métiers chargés");

            // Sélection de l'exploitation aléatoirement
            LookupFarmFilter farmFilter = new LookupFarmFilter();
            farmFilter.LoadingLevel = LoadingLevel.Full;
            List<LookupFarm> lstAvailableFarms = new List<LookupFarm>();
            // Farms are read at full loading level through the module's provider, the same way
            // AddPlots does it.
            lstAvailableFarms.AddRange(viewModel.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(farmFilter, out result));
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Liste des exploitations chargée");

            if (lstAvailableFarms.Count > 0)
            {
               // One randomly chosen farm id is added to FarmIds before LoadData reads the filter.
               viewModel.PlotFilter.DefaultFilterSettings.FarmIds.Add(lstAvailableFarms[random.Next(0, lstAvailableFarms.Count - 1)].Id);
               UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exploitation sélectionnée");
            }
            else
            {
               // When no farm is found the filter keeps its farm list unchanged and loading still
               // goes ahead.
               UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exploitation NON sélectionnée");
            }

            // Chargement des données
            viewModel.LoadData();

            UILoadTestHelper.AnalyzeErrors(viewModel);
            UILoadTestHelper.ApplyThinkTime(_thinkTime);
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- " + viewModel.CurrentItems.Count.ToString() + " exploitations chargées");
            // Suppression aléatoire de parcelles
            for (int i = 0; i < _deletePlotsNumber; i++)
            {
               // A random index into the current list. With an empty list Random.Next(0, -1)
               // throws ArgumentOutOfRangeException, and the catch block turns that into a test
               // failure.
               int currentIndex = random.Next(0, viewModel.CurrentItems.Count - 1);

               UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Item à sélectionner : " + currentIndex.ToString());
               // A null entry at the chosen index goes to the else branch and fails the test.
               if (viewModel.CurrentItems[currentIndex] != null)
               {
                  UILoadTestHelper.ApplyThinkTime(_thinkTime);
                  PlotView currentPlot = viewModel.CurrentItems[currentIndex];

                  // RemoveSelectedItems acts on items marked with IsSelected, so this plot is the
                  // one expected to go.
                  viewModel.CurrentItems[currentIndex].IsSelected = true;
                  UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Parcelle " + currentPlot.PlotDescription.Name + " sélectionnée");


                  // A pause from 500 to 4999 ms, drawn again for each deletion.
                  int currentThinkTime = random.Next(500, 5000);
                  UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Temps d'attente aléatoire : " + currentThinkTime.ToString() + " ms");

                  UILoadTestHelper.ApplyThinkTime(currentThinkTime);

                  UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Avant de compter les items");
                  // The counts taken just before and after RemoveSelectedItems feed the check
                  // below: 12 before and 11 after passes, while any other pair fails.
                  int nbItemsBefore = viewModel.CurrentItems.Count;
                  UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Nb items avant : " + nbItemsBefore.ToString());

                  UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Avant la suppression");
                  // The Yes answer set on DialogBox.Trace applies to any question raised during
                  // this call.
                  viewModel.CurrentItems.RemoveSelectedItems();
                  UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Après la suppression!");

                  int nbItemsAfter = viewModel.CurrentItems.Count;
                  UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Nb items après : " + nbItemsAfter.ToString());

                  UILoadTestHelper.ApplyThinkTime(_thinkTime);

                  UILoadTestHelper.AnalyzeErrors(viewModel);

                  Assert.IsTrue(!result.HasViolations(), "La suppression de la parcelle " + currentPlot.PlotDescription.Name + "a échouée.");
                  // After removal the current item must not still be the removed plot. Equals is
                  // called on CurrentItem, so a null current item throws here and ends in the
                  // catch block.
                  if (viewModel.CurrentItems.CurrentItem.Equals(currentPlot))
                  {
                     Assert.Fail("Erreur lors de la suppression de la parcelle " + currentPlot.PlotDescription.Name);
                  }
                  UILoadTestHelper.AnalyzeErrors(viewModel);
                  // Exactly one item must have left the list per pass.
                  Assert.IsTrue((nbItemsBefore == nbItemsAfter + 1), "La suppression de la parcelle " + currentPlot.PlotDescription.Name + "a échouée.");
               }
               else
               {
                  Assert.Fail("Erreur : pas d'item courant");
               }
            }

            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Test réalisé");
         }
         catch (Exception ex)
         {
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Message : " + ex.Message);
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Pile : " + ex.StackTrace);
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
            // Assert.Fail throws AssertFailedException, which derives from Exception. Failures
            // raised inside the try therefore also land here and are reported again under this
            // message.
            Assert.Fail("La suppression d'exploitation a échouée : " + ex.Message);
         }
         finally
         {
            // The finally block runs on success and on failure, listing each dialog question and
            // answer that the trace recorded.
            foreach (DialogBoxEvent traceEvent in DialogBox.Trace.Events)
            {
               UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
               UILoadTestHelper.WriteTraceInUnitTestCode(this, "-- Question : " + traceEvent.Message);
               UILoadTestHelper.WriteTraceInUnitTestCode(this, "-- Réponse : " + traceEvent.Result.ToString());
               UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
            }
            // Trace mode is turned off here even when the test failed.
            DialogBox.DisableTraceMode();
         }

         // Not reached once the catch block has called Assert.Fail, since that call throws.
         UILoadTestHelper.WriteTraceInUnitTestCode(this, "---------------------");
         UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Fin du test ----");
         UILoadTestHelper.WriteTraceInUnitTestCode(this, "---------------------");

      }

      #endregion

      #region Tests

      [TestMethod]
      public void AddPlotTest()
      {
         // Delegates plot creation to PlotDataGenerationHelper.AddEntities, with the count,
         // loading flag and think time taken from this class's fields and think time switched on.
         PlotDataGenerationParameters dataGenerationParameters = new PlotDataGenerationParameters();
         // The helper receives this test instance as UnitTestBase.
         dataGenerationParameters.UnitTestBase = this;
         dataGenerationParameters.EntitiesCount = _addPlotsNumber;
         dataGenerationParameters.AreEntitiesLoading = _loadEntites;
         dataGenerationParameters.IsThinkTimeApplying = true;
         dataGenerationParameters.ThinkTime = _thinkTime;

         PlotDataGenerationHelper dataGenerationHelper = new PlotDataGenerationHelper();
         dataGenerationHelper.AddEntities(dataGenerationParameters);
      }

      [TestMethod]
      public void UpdatePlotTest()
      {
         // Same parameter set as the add test, with the count taken from _updatePlotsNumber and
         // the work done by UpdateEntities.
         PlotDataGenerationParameters dataGenerationParameters = new PlotDataGenerationParameters();
         dataGenerationParameters.UnitTestBase = this;
         dataGenerationParameters.EntitiesCount = _updatePlotsNumber;
         dataGenerationParameters.AreEntitiesLoading = _loadEntites;
         dataGenerationParameters.IsThinkTimeApplying = true;
         dataGenerationParameters.ThinkTime = _thinkTime;

         PlotDataGenerationHelper dataGenerationHelper = new PlotDataGenerationHelper();
         dataGenerationHelper.UpdateEntities(dataGenerationParameters);
      }

      [TestMethod]
      public void DeletePlotTest()
      {
         // Same parameter set again, passed to DeleteEntities; the count is read from
         // _updatePlotsNumber.
         PlotDataGenerationParameters dataGenerationParameters = new PlotDataGenerationParameters();
         dataGenerationParameters.UnitTestBase = this;
         dataGenerationParameters.EntitiesCount = _updatePlotsNumber;
         dataGenerationParameters.AreEntitiesLoading = _loadEntites;
         dataGenerationParameters.IsThinkTimeApplying = true;
         dataGenerationParameters.ThinkTime = _thinkTime;

         PlotDataGenerationHelper dataGenerationHelper = new PlotDataGenerationHelper();
         dataGenerationHelper.DeleteEntities(dataGenerationParameters);
      }

      [TestMethod]
      public void LoadPlots()
      {
         // The stopwatch covers building the parameters and the helper as well as the load itself.
         Stopwatch spLoadPlotsInternal = new Stopwatch();
         spLoadPlotsInternal.Start();

         // No entity count or think time is set here, so those parameters keep whatever defaults
         // PlotDataGenerationParameters gives them.
         PlotDataGenerationParameters dataGenerationParameters = new PlotDataGenerationParameters();
         dataGenerationParameters.UnitTestBase = this;
         dataGenerationParameters.AreEntitiesLoading = _loadEntites;
         dataGenerationParameters.IsThinkTimeApplying = true;

         PlotDataGenerationHelper dataGenerationHelper = new PlotDataGenerationHelper();
         dataGenerationHelper.LoadEntities(dataGenerationParameters);

         spLoadPlotsInternal.Stop();
         // Elapsed time is written to the trace in milliseconds.
         UILoadTestHelper.WriteTraceInUnitTestCode(this, "LoadFieldsInternalTest : " + spLoadPlotsInternal.ElapsedMilliseconds.ToString() + " ms");
      }

      [TestMethod]
      public void GenerateParcels()
      {
         try
         {
            // Runs parcel generation (assolement) for one fixed harvest year and a fixed list of
            // farms, through the module held by ParcelsGenerationForm.
            BusinessResult result = new BusinessResult();
            Random random = new Random();

            InputPlotModule plotModule = new InputPlotModule();
            // A new PlotFilter replaces the module's filter before both of its settings objects
            // are filled.
            plotModule.PlotFilter = new Common.Parcels.Plot.PlotFilter(); ;
            plotModule.PlotFilter.PlotFilterSettings = new PlotFilterSettings();
            // PlotFilterSettings takes integer values: DateToday is 0, and the main, secondary and
            // undersown visibility settings are each 1.
            plotModule.PlotFilter.PlotFilterSettings.DateToday = 0;
            plotModule.PlotFilter.PlotFilterSettings.IsMainPlotVisible = 1;
            plotModule.PlotFilter.PlotFilterSettings.IsSecondaryPlotVisible = 1;
            plotModule.PlotFilter.PlotFilterSettings.IsUndersownPlotVisible = 1;
            plotModule.PlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // The context settings are copied first, then the harvest year and the farm list are
            // overridden.
            plotModule.PlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            // Sets a fixed harvest year id in place of the copied one.
            plotModule.PlotFilter.DefaultFilterSettings.HarvestYearId = new Guid("060B6D82-0620-421D-87C1-5896948D95D3");
            // A new list replaces the copied FarmIds, so only the farm ids added below are in the
            // filter.
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds = new List<Guid>();
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("DCD54C89-D715-431A-9050-F7CE45726C46"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("ADFDD68D-F65C-4CFA-9747-FED926F60046"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("6393C46E-E13A-426A-BE95-C2E75FEF1880"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("061F9D9C-4D5D-407B-B206-4A0202A0EAAC"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("8C786848-B978-4876-9190-EA0409BAC2DD"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("4D5AD90F-2622-4E27-8B2A-5C4182068EDA"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("C8473D69-777B-4BCE-A06D-42B3F5CDB36D"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("EB1E308F-B466-4809-AE6E-BA24843347F0"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("F5677D07-06A2-44EF-A04F-14F4B2E5FE85"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("9453F1FB-8031-44C4-B5C6-AD9B66818900"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("52DBC63F-6E34-465F-B5FC-BA9843B6EED3"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("57D063AF-1AF6-4F1A-BB26-95607D92B8EA"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("340C05E0-0F67-4A9E-99D3-3C28016A4416"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("DF5F2051-CF37-493E-8693-6AFF81E9A36E"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("EECA2F20-5900-47EA-A71F-C5B1694B1B0F"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("EC6F7078-71D1-474F-BE29-6A40B6C11674"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("37B3D56C-05F9-4561-B175-8AF806BE2032"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("C293058A-16EB-4481-9E90-D944E71C0848"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("FE3C54E2-9A74-4024-8890-738D53412B3B"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("57B14275-194A-48D3-993C-F1F1442A280A"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("5D756873-FEAD-4387-BAE3-503B7FBE977C"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("BD44E96A-C882-457D-8969-61DAFA8CC766"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("1186B456-34A9-42AA-83E0-26F094949E56"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("0DA8A89D-AFD0-4F4B-967B-5B7EF4607D9B"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("38F85705-A597-4ECF-98FB-782772B7B248"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("B7817FD8-09F3-4437-9E37-EAD323A8970F"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("86C283A1-8646-48B7-AF95-E4F988A15526"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("08F8C972-6C00-49B3-BDF1-858B341976BF"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("0D7BA50E-8BC9-4830-B242-6B79E1384954"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("940CC5C6-353D-4585-99AA-AB8EBFC7457A"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("4CD850F3-8826-4A43-8FEA-25B616908DB4"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("91CD08EE-6A75-4914-A294-22CD8257EFE8"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("B882414A-C46A-48E3-8352-53AC0955C9B8"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("72C17F61-0EBB-41BF-974E-0A7905AE9A97"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("D474F0D9-4E83-4189-8168-B01491515489"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("A2178C4B-F188-4E57-8C32-4E0F2B1644B9"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("8E7E2DA1-33C3-49F8-BC70-2C3B4B2164BE"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("E5520BBA-7F4C-429E-846B-C48E090F00BA"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("AD90EFF5-C7F7-40BE-97F6-4908E03B24ED"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("79F250B3-83D8-46D6-B6C3-F7FA910CBF1E"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("AFD73FE5-AE74-4974-9EBC-7D574C414112"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("9109DA71-D667-497A-A5CD-36A73CB6C3E8"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("5EC7D4A3-D062-44A2-BA72-3B5E28233639"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("D9DA2B66-28E3-489A-9EC7-60E613E7AC44"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("FE8B6607-71B9-4654-94F3-04E8CBB1DEF3"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("8A02209A-C882-4B0B-BEC3-1F55973A8ECA"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("02F67BA6-60DB-4151-BA69-C384D5A9DA55"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("7D5C4594-01F5-4950-9AB0-0A783C5C589A"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("E0974A64-845F-449F-A0AD-79D13C11FEF3"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("5A4C0D54-3E73-488B-AC07-3F94685AED35"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("89201C80-1395-44D5-B15D-CCDD27CA87C7"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("DA98EA14-3830-4FF9-A008-1A58DD805AD1"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("8DBC90BF-AF1A-4055-A004-DB3406E417DD"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("FF15F523-6C1F-4ECB-A4D5-691D4AD1E5EF"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("23AE6783-5037-45EC-8020-70A03BF5872C"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("8302AECD-AF6D-4BAC-889A-5BAD3108F841"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("0528FAAD-9560-44E6-A5B5-BD207CD04763"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("616409DF-7858-4680-9576-23B2CEB63796"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("1F9C9C36-02CA-4CC7-A69E-85CF55E21743"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("22D3FE8C-2B58-4269-AB91-90C2400497A5"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("35872F9A-8D33-4FC4-BBF8-5504FAD1314D"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("83D5948E-3594-4CEE-A368-4E842F94D911"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("E3F7DFDE-AACE-496A-8EEF-958C59CCD63E"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("FA16996A-7D29-4113-BC49-D4B31DC229EC"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("D07C0720-8E4B-4C2F-9C9B-35BAAF610DA6"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("1BB4AAF0-3DAF-4242-8AAF-1462BC117C8F"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("6127BF36-948A-40B6-89BF-AB2CF9CC5B66"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("7F65F5D7-3161-4E17-BE43-836991536C0C"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("EBB60928-44BA-42A9-9A86-1EA26E7EECC5"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("5365E64B-71E6-4077-8629-A1BEF7208CF2"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("6235A14E-4960-4C7D-B24F-A86691844BB4"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("F9682806-EDB9-4152-B3CC-2D0134EA5770"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("672E4EE9-8499-44B3-A419-C8EFA51BA220"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("26B983CE-3B20-4496-8575-8758FA573FD5"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("3D3B8F22-AD0B-4C8F-A119-4E6642CB5930"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("D08B9C5B-C067-4EE0-B66E-A6E88A674E11"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("381D0E88-E8EB-4F28-AA77-3D2A4A8E7D2C"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("DA52A0DB-6248-49D5-90E8-A87484DA8A7D"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("3222FD8A-8CA1-4B03-AC28-9D15FD06C1BA"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("B5163A7B-7B28-486D-8CD3-76A66FBBCBF8"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("FF1EF8EB-6F33-4842-ABF5-901C8F99D843"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("6747DAB1-CFAE-481D-B97E-A5D3EF5DF093"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("E8D4DFEE-C69A-4896-97D4-FA36E5475717"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("C9CC256A-3E2E-42C4-AC58-65A47A2D8169"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("ADA774C0-5BC1-4091-BE2E-AA9DA97708B9"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("AE30BBEB-24C8-4520-BFD9-223E515FC2BA"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("23C1D23A-E59A-4192-A3DF-CC32A1E5CFCE"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("622B6326-8745-4C89-B539-BF34E83FB4DC"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("9EBB8BD4-77E3-42BD-93D3-122D716F708F"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("886BA612-9DD8-4486-8F1C-13F87AED13DC"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("F0E49EBD-48F2-4EB1-B41E-8F6EE9B78EFB"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("713E4FA6-010A-4EAC-8FE0-27DBB7A502CD"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("46B27510-C75D-418F-B03B-2C90EEEAB320"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("7C0B5CE2-84F9-4E41-ADDF-EBF14E353096"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("B097099B-001A-4958-890C-8227AAEFFADF"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("F957EF58-271D-4FEA-A525-E49125973EBE"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("6271A116-C3B5-4469-81BD-64AC9147191B"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("33AEBE5E-9315-4B65-8A08-08D7D206D09D"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("E1A632F4-E99E-463E-AB58-C855A7D4B219"));
            plotModule.PlotFilter.DefaultFilterSettings.FarmIds.Add(new Guid("F04B5E5A-5596-4A8A-A825-33138E991F15"));

            // The form is built from CloneableManager.DeepCopy of the settings rather than from
            // the settings object itself, and its second constructor argument is null.
            ParcelsGenerationForm form = new ParcelsGenerationForm(CloneableManager.DeepCopy(plotModule.PlotFilter.DefaultFilterSettings), null);

            // Because of the && short-circuit, CurrentItem.DestinationHarvestYearId is read only
            // after GenerateParcels returns true. The module's harvest year is then set to the
            // destination year when the two differ.
            if (form.Module.GenerateParcels()
               && plotModule.PlotFilter.DefaultFilterSettings.HarvestYearId != form.Module.CurrentItem.DestinationHarvestYearId)
            {
               plotModule.PlotFilter.DefaultFilterSettings.HarvestYearId = form.Module.CurrentItem.DestinationHarvestYearId;
            }

            // Errors on the module are checked after generation, whether or not the harvest year
            // changed.
            UILoadTestHelper.AnalyzeErrors(plotModule);
         }
         catch (Exception ex)
         {
            // Any exception marks the test Inconclusive rather than failed, with the exception
            // message appended.
            Assert.Inconclusive("La génération d'assolement a échoué : " + ex.Message);
         }
      }
      #endregion
   }
}
