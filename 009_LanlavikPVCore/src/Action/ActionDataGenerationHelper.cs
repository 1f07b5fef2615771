/*
 * Drives an InputActionModule to create, edit, load and duplicate action entities for load tests,
 * setting each field through the module's views the way an input screen would. InitializeFilters
 * replaces the module's business filter, and LoadEntities loads the Common level through that
 * filter. InitializeAddingView reads the farm and harvest-year settings that InitializeFilters
 * puts in DefaultFilterSettings, and uses them to look up plots. InitializeAddingView builds one
 * new action with its plot, third, supply and equipment lines, passing the same think-time state
 * to ApplyThinkTime between steps. InitializeUpdatingView changes an existing action one detail
 * level at a time, as selected by ActionInfoLevels flags. DuplicateEntity runs the module's
 * duplicate command on actions picked at random from the loaded ones.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.TestUtils;
using Lanlavik.PV.Core.UnitTest.Action;
using Lanlavik.PV.Core.UnitTest.Parcels.Plot.Field;
using Lanlavik.PV.Core.UnitTest.Third;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Classe ActionDataGenerationHelper
    /// </summary>
    public class ActionDataGenerationHelper : DataGenerationHelper<InputActionModule, Common.Action.Action, ActionView, ActionDataGenerationParameters>
    {
        /// <summary>
        /// Méthode d'initialisation d'une entité en cours d'ajout
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres de création des entités</param>
        /// <returns>Entité class initialisée</returns>
        public override ActionView InitializeAddingView(ActionDataGenerationParameters dataGenerationParameters)
        {
            // The drench volume per hectare used when the chosen operation asks for one but has no
            // value of its own.
            int maxDrenchVolume = 1000;
            // Every plot line added below gets this worked surface of 1.
            int workedSurface = 1;
            // These three counters count the third, supply and equipment lines that were kept. The
            // closing trace reports them against the requested counts.
            int totalOK = 0;
            int supplyOk = 0;
            int equipOk = 0;
            // These two values are passed by ref to every ApplyThinkTime call. That way the
            // think-time state builds up across all the steps of this one entity.
            int totalTimeInMilliseconds = 0;
            int remainingTime = 0;
            ActionView actionView = null;
            UnitTestBase unitTestBase = dataGenerationParameters.UnitTestBase;
            bool isThinkTimeApplying = dataGenerationParameters.IsThinkTimeApplying;
            int maxPlot = dataGenerationParameters.PlotCount;
            int maxThird = dataGenerationParameters.ThirdCount;
            int maxSupply = dataGenerationParameters.SupplyCount;
            int maxEquip = dataGenerationParameters.EquipmentCount;
            InputActionModule inputActionModule = dataGenerationParameters.Module;
            int currentEntityNumber = dataGenerationParameters.CurrentEntityNumber;
            // Any failure inside the block is traced together with the filter's farm and
            // harvest-year context, then raised again to the caller.
            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "AddActionInternalTest => Avant inputActionModule.CurrentItems.Add()");

                // If Add returns null, the collection's current item is used instead. The plot,
                // third, supply and equipment lines below are added through
                // CurrentItems.CurrentItem, not through actionView, so the new action must stay
                // the current item for the whole method.
                actionView = inputActionModule.CurrentItems.Add();
                if (actionView == null)
                {
                    actionView = inputActionModule.CurrentItems.CurrentItem;
                }
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "AddActionInternalTest => Après inputActionModule.CurrentItems.Add()");

                // The parent view is put into edit mode before its description, and both happen
                // before any field is set.
                actionView.BeginEdit();
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "AddActionInternalTest => Après actionView.BeginEdit()");

                actionView.ActionDescription.BeginEdit();
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "AddActionInternalTest => actionView.ActionDescription.BeginEdit()");

                ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "AddActionInternalTest => Après ActionTestHelper.ApplyThinkTime()");

                // The start date moves back one day per entity number, so entity 3 starts three
                // days before now. The end date copies the start, which gives a one-day action.
                actionView.ActionDescription.StartingDate = System.DateTime.Now.AddDays(-currentEntityNumber);
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie date début OK");

                ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                actionView.ActionDescription.EndingDate = actionView.ActionDescription.StartingDate;
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie date fin OK");

                ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                actionView.ActionDescription.Comment = "Commentaire de l'intervention " + currentEntityNumber;
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie commentaire OK");

                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Avant ActionTestHelper.GetRandomStatusId()");
                // The random status is drawn first and only assigned after the pause and the error
                // analysis. The same pattern (draw, pause, analyse, assign) repeats for each
                // looked-up field below.
                int status = ActionTestHelper.GetRandomStatusId(ActionDescriptionView.ActionStatusIdProperty,
                actionView.ActionDescription, inputActionModule);
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ActionTestHelper.GetRandomStatusId()");

                ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ActionTestHelper.ApplyThinkTime()");

                UILoadTestHelper.AnalyzeErrors(actionView.ActionDescription);
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ActionTestHelper.AnalyzeErrors()");

                actionView.ActionDescription.ActionStatusId = status;
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie du statut OK => " + status);

                // The operation is seeded with the Destruction kind so the loop runs at least
                // once. Kind ids are compared as integers parsed from the enum's string value. A
                // random operation is drawn again each time a draw returns a Destruction
                // operation, and the loop ends on any other kind or on null.
                LookupOperation operation = new LookupOperation();
                operation.OperationKindId = System.Convert.ToInt32(OperationKinds.Destruction.StringValueOf(), CultureInfo.CurrentCulture);
                while (operation != null && operation.OperationKindId == System.Convert.ToInt32(OperationKinds.Destruction.StringValueOf(), CultureInfo.CurrentCulture))
                {
                    operation = ActionTestHelper.GetRandomOperation(ActionDescriptionView.OperationIdProperty, actionView.ActionDescription, inputActionModule);
                }
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "operation != null : " + (operation != null));

                ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                UILoadTestHelper.AnalyzeErrors(actionView.ActionDescription);

                actionView.ActionDescription.OperationId = operation.Id;
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie de l'opération OK => Id : " + operation.Id + " / KindId : " + operation.OperationKindId);

                // A drench volume is written only when the operation's DisplayDrenchVolume flag
                // equals 1. The operation's own volume is used when present, otherwise the 1000
                // fallback.
                if (operation.DisplayDrenchVolume == 1)
                {
                    if (operation.DrenchVolume != null)
                    {
                        actionView.ActionDescription.DrenchVolumeByHa = operation.DrenchVolume.Value;
                    }
                    else
                    {
                        actionView.ActionDescription.DrenchVolumeByHa = maxDrenchVolume;
                    }
                }

                maxPlot = dataGenerationParameters.PlotCount;
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Début saisie de parcelles : " + maxPlot);
                // The plot lookup is restricted to the farms and the single harvest year of the
                // module's default filter settings, and it is loaded at FarmGroup level.
                LookupPlotFilter filterParam = new LookupPlotFilter();
                filterParam.FarmIds = (inputActionModule.ActionFilter as FilterBase).DefaultFilterSettings.FarmIds;
                filterParam.HarvestYearIds = new List<Guid>
                {
                    (inputActionModule.ActionFilter as FilterBase).DefaultFilterSettings.HarvestYearId,
                };
                filterParam.LoadingLevel = LoadingLevel.FarmGroup;
                List<LookupPlot> plotResult = inputActionModule.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filterParam).Value;
                int nbPlotCurrent = 0;
                Random random = new Random();
                // Shuffles the plots by a random key drawn once per plot so each entity draws a
                // different subset.
                List<LookupPlot> listPlot = plotResult.OrderBy(x => random.Next()).ToList();
                // The counter stops the loop after PlotCount plots. With PlotCount 2 and five
                // plots, the third pass reaches 3 > 2 and breaks. With fewer plots than requested,
                // every plot is used. With PlotCount 0, no plot line is added.
                foreach (LookupPlot plot in listPlot)
                {
                    nbPlotCurrent += 1;
                    if (nbPlotCurrent > maxPlot)
                    {
                        break;
                    }
                    // The new line is put into edit mode before it is analysed or given any value.
                    ActionPlotView actionPlotView = inputActionModule.CurrentItems.CurrentItem.ActionPlots.Add();
                    actionPlotView.BeginEdit();
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après LookupPlot");

                    ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ApplyThinkTime de l'après LookupPlot");

                    UILoadTestHelper.AnalyzeErrors(actionPlotView);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ActionTestHelper.AnalyzeErrors(actionPlotView)");

                    actionPlotView.PlotId = plot.PlotId;
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après actionPlotView.PlotId");

                    // Each plot overwrites the description's farm group, so the action ends up
                    // with the farm group of the last plot added.
                    actionView.ActionDescription.FarmGroupId = plot.FarmGroupId;
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après actionView.ActionDescription.FarmGroupId");
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie de la parcelle OK => " + plot.PlotId);

                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Avant ActionTestHelper.GetRandomPlotSurfaceKindId()");
                    // The surface kind is drawn through the plot line's own PlotSurfaceId
                    // property, so the choice is made in the context of that line.
                    Guid surfaceKindID = ActionTestHelper.GetRandomPlotSurfaceKindId(ActionPlotView.PlotSurfaceIdProperty,
                    actionPlotView, inputActionModule);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ActionTestHelper.GetRandomPlotSurfaceKindId()");

                    ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ActionTestHelper.ApplyThinkTime()");

                    UILoadTestHelper.AnalyzeErrors(actionPlotView);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après ActionTestHelper.AnalyzeErrors(actionPlotView)");


                    actionPlotView.SurfaceKindId = surfaceKindID;
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie du type de surface OK => " + surfaceKindID);

                    // Every plot line gets the same worked surface, whatever the plot's real size.
                    actionPlotView.WorkedSurface = workedSurface;
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Avant ActionTestHelper.ApplyThinkTime()");

                    ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie de la surface OK");

                    // A growth stage is drawn for this plot line. The result may be null or empty.
                    Guid? growthStageId = PlotTestHelper.GetRandomGrowthStageId(ActionPlotView.GrowthStageIdProperty, actionPlotView, inputActionModule);
                    ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);

                    UILoadTestHelper.AnalyzeErrors(actionPlotView);

                    // A null or empty growth stage is stored as null rather than as an empty Guid.
                    if (!GuidHelper.IsNullOrEmpty(growthStageId))
                    {
                        actionPlotView.GrowthStageId = growthStageId.Value;
                    }
                    else
                    {
                        actionPlotView.GrowthStageId = null;
                    }
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie du stade OK => " + growthStageId);
                }

                // The motivation follows the same draw, pause, analyse, assign order as the
                // status. An empty result is stored as null.
                Guid? motivationId = ActionTestHelper.GetRandomMotivationId(ActionDescriptionView.MotivationIdProperty, actionView.ActionDescription, inputActionModule);
                ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                UILoadTestHelper.AnalyzeErrors(actionView.ActionDescription);

                if (!GuidHelper.IsNullOrEmpty(motivationId))
                {
                    actionView.ActionDescription.MotivationId = motivationId.Value;
                }
                else
                {
                    actionView.ActionDescription.MotivationId = null;
                }
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie de la motivation OK => " + motivationId);

                ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                // Every generated action gets the same fixed motivation comment.
                actionView.ActionDescription.MotivationComment = "Commentaire de la motivation";
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie du commentaire de la motivation OK");

                // For each of the ThirdCount slots, a line is added first and then removed if no
                // third id could be drawn, so only filled lines remain. Example: with ThirdCount 3
                // and one empty draw, two lines remain and totalOK is 2.
                for (int iCurrentThird = 0; iCurrentThird < maxThird; iCurrentThird++)
                {
                    // The line must exist and be in edit mode before GetRandomThirdId runs,
                    // because the lookup is drawn through the line's ProdFactId property.
                    ActionThirdView actionThirdView = inputActionModule.CurrentItems.CurrentItem.ActionThirds.Add();
                    actionThirdView.BeginEdit();
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Avant LookupThird");

                    Guid? thirdId = ThirdTestHelper.GetRandomThirdId(ActionThirdView.ProdFactIdProperty, actionThirdView, inputActionModule);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après LookupThird");

                    ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                    if (!GuidHelper.IsNullOrEmpty(thirdId))
                    {
                        // Errors are analysed before the id is assigned, only on lines that will
                        // be kept.
                        UILoadTestHelper.AnalyzeErrors(actionThirdView);
                        actionThirdView.ProdFactId = thirdId.Value;
                        UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie de la MO OK => " + thirdId);
                        totalOK += 1;
                    }
                    else
                    {
                        inputActionModule.CurrentItems.CurrentItem.ActionThirds.Remove(actionThirdView);
                    }
                }

                // Supplies use the same add, draw, then keep-or-remove pattern, counted in
                // supplyOk.
                for (int iCurrentSupply = 0; iCurrentSupply < maxSupply; iCurrentSupply++)
                {
                    ActionSupplyView actionSupplyView = inputActionModule.CurrentItems.CurrentItem.ActionSupplies.Add();
                    actionSupplyView.BeginEdit();
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Avant LookupSupply");

                    Guid? supplyId = ActionTestHelper.GetRandomSupplyId(ActionSupplyView.ProdFactIdProperty, actionSupplyView, inputActionModule);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après LookupSupply");

                    ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                    if (!GuidHelper.IsNullOrEmpty(supplyId))
                    {
                        UILoadTestHelper.AnalyzeErrors(actionSupplyView);
                        actionSupplyView.ProdFactId = supplyId.Value;
                        UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie de l'appro OK => " + supplyId);
                        supplyOk += 1;
                    }
                    else
                    {
                        inputActionModule.CurrentItems.CurrentItem.ActionSupplies.Remove(actionSupplyView);
                    }
                }

                // Equipment uses the same pattern, counted in equipOk.
                for (int iCurrentEquip = 0; iCurrentEquip < maxEquip; iCurrentEquip++)
                {
                    ActionEquipmentView actionEquipmentView = inputActionModule.CurrentItems.CurrentItem.ActionEquipments.Add();
                    actionEquipmentView.BeginEdit();
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Avant LookupEquipment");

                    Guid? equipmentId = ActionTestHelper.GetRandomEquipmentId(ActionEquipmentView.ProdFactIdProperty, actionEquipmentView, inputActionModule);
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Après LookupEquipment");

                    ApplyThinkTime(isThinkTimeApplying, ref totalTimeInMilliseconds, ref remainingTime);
                    if (!GuidHelper.IsNullOrEmpty(equipmentId))
                    {
                        UILoadTestHelper.AnalyzeErrors(actionEquipmentView);
                        actionEquipmentView.ProdFactId = equipmentId.Value;
                        UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Saisie du matériel OK => " + equipmentId);
                        equipOk += 1;
                    }
                    else
                    {
                        inputActionModule.CurrentItems.CurrentItem.ActionEquipments.Remove(actionEquipmentView);
                    }
                }

                // The trace shows kept lines against requested lines, for example "MO [2/3]" when
                // one of three third lookups returned nothing.
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, $"Intervention ajoutée : MO [{totalOK}/{maxThird}], Appros [{supplyOk}/{maxSupply}], Matériels [{equipOk}/{maxEquip}]");

            }
            catch (Exception ex)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "Echec initialisation d'une vue en ajout");
                // Each level of the filter is checked before it is read, so writing the diagnostic
                // trace cannot itself fail on a module or filter that was never set up.
                if (inputActionModule != null && inputActionModule.ActionFilter != null && (inputActionModule.ActionFilter as FilterBase).DefaultFilterSettings != null)
                {
                    if ((inputActionModule.ActionFilter as FilterBase).DefaultFilterSettings.FarmIds != null && (inputActionModule.ActionFilter as FilterBase).DefaultFilterSettings.FarmIds.Any())
                    {
                        // The farm ids are joined with " - " into one trace line. The line is
                        // skipped when the list is null or empty.
                        UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "FarmIds : " + string.Join(" - ", (inputActionModule.ActionFilter as FilterBase).DefaultFilterSettings.FarmIds.Select(item => item.ToString()).ToArray()));
                    }
                    UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "HarvestYearId : " + (inputActionModule.ActionFilter as FilterBase).DefaultFilterSettings.HarvestYearId);
                }

                // RAISE.
                throw ex;
            }
            // This is the action built above, left in edit mode with its child lines attached.
            return actionView;
        }

        /// <summary>
        /// Méthode d'initialisation d'une entité en cours de mise à jour
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres de création des entités</param>
        /// <param name="entityView">Entité View à mettre à jour</param>
        /// <returns>Entité class mise à jour</returns>
        public override ActionView InitializeUpdatingView(ActionDataGenerationParameters dataGenerationParameters, ActionView entityView)
        {
            // Added to the first plot's worked surface when the Plot level is selected.
            int workedSurface = 1;
            UnitTestBase unitTestBase = dataGenerationParameters.UnitTestBase;
            UILoadTestHelper.WriteTraceInUnitTestCode(unitTestBase, "[InitializeUpdatingView] : Mise à jour de l'intervention" + entityView.Id);
            ParameterHelper.CheckNullParameter(dataGenerationParameters, "dataGenerationParameters");
            ParameterHelper.CheckNullParameter(dataGenerationParameters.ActionInfoLevels, "ActionInfoLevels");
            entityView.BeginEdit();
            ActionInfoLevels actionInfoLevels = dataGenerationParameters.ActionInfoLevels;
            // The action's details are loaded for the requested levels before anything is changed,
            // with a fresh BusinessResult whose content is not inspected.
            dataGenerationParameters.Module.LoadActionDetail(entityView, dataGenerationParameters.ActionInfoLevels, null, new BusinessResult());
            // The Common level sets a random duration from 0 to 599, because the upper bound of
            // Random.Next is excluded, and a random burying mode.
            if ((actionInfoLevels & ActionInfoLevels.Common) == ActionInfoLevels.Common)
            {
                entityView.ActionDescription.BeginEdit();
                entityView.ActionDescription.Duration = new Random().Next(0, 600);
                entityView.ActionDescription.BurryingModeId = ActionTestHelper.GetRandomBuryingModeId(ActionDescriptionView.BurryingModeIdProperty,
                    entityView.ActionDescription, dataGenerationParameters.Module);
            }

            if ((actionInfoLevels & ActionInfoLevels.Plot) == ActionInfoLevels.Plot)
            {
                // If the plots are not loaded yet, the module loads data for the same levels. The
                // block below runs only if the plots are present afterwards.
                if (entityView.ActionPlots == null)
                {
                    dataGenerationParameters.Module.LoadData(actionInfoLevels);
                }

                if (entityView.ActionPlots != null)
                {
                    if (entityView.ActionEquipments != null)
                    {
                        // At the Plot level, the equipment and third collections, with their
                        // support lines, are also put into edit mode, but none of their values
                        // change here.
                        entityView.ActionEquipments.BeginEdit();
                        foreach (ActionEquipmentView actionEquipmentView in entityView.ActionEquipments)
                        {
                            actionEquipmentView.BeginEdit();
                            foreach (ActionSupportEquipmentView actionSupportEquipmentView in actionEquipmentView.ActionSupportProdFacts)
                            {
                                actionSupportEquipmentView.BeginEdit();
                            }
                        }
                    }

                    if (entityView.ActionThirds != null)
                    {
                        entityView.ActionThirds.BeginEdit();
                        foreach (ActionThirdView actionThirdView in entityView.ActionThirds)
                        {
                            actionThirdView.BeginEdit();
                            foreach (ActionSupportThirdView actionSupportThirdView in actionThirdView.ActionSupportProdFacts)
                            {
                                actionSupportThirdView.BeginEdit();
                            }
                        }
                    }

                    // Only the first plot line changes: its worked surface goes up by one, for
                    // example from 2.5 to 3.5. An empty plot list leaves everything unchanged.
                    entityView.ActionPlots.BeginEdit();
                    if (entityView.ActionPlots.Count > 0)
                    {
                        entityView.ActionPlots[0].BeginEdit();
                        entityView.ActionPlots[0].WorkedSurface += workedSurface;
                    }
                }
            }

            // The Supply level loads supplies if needed, then adds 1 to each supply's
            // TotalActionQuantity.
            if ((actionInfoLevels & ActionInfoLevels.Supply) == ActionInfoLevels.Supply)
            {
                if (entityView.ActionSupplies == null)
                {
                    dataGenerationParameters.Module.LoadData(actionInfoLevels);
                }

                if (entityView.ActionSupplies != null)
                {
                    if (entityView.ActionSupplies != null)
                    {
                        entityView.ActionSupplies.BeginEdit();
                        foreach (ActionSupplyView actionSupplyView in entityView.ActionSupplies)
                        {
                            actionSupplyView.BeginEdit();
                            actionSupplyView.TotalActionQuantity = actionSupplyView.TotalActionQuantity + 1;
                        }
                    }
                }
            }

            // The Equipment level doubles the Quantity of every support line under each equipment.
            // A quantity of 0 stays 0.
            if ((actionInfoLevels & ActionInfoLevels.Equipment) == ActionInfoLevels.Equipment)
            {
                if (entityView.ActionEquipments == null)
                {
                    dataGenerationParameters.Module.LoadData(actionInfoLevels);
                }

                if (entityView.ActionEquipments != null)
                {
                    entityView.ActionEquipments.BeginEdit();
                    foreach (ActionEquipmentView actionEquipmentView in entityView.ActionEquipments)
                    {
                        actionEquipmentView.BeginEdit();
                        foreach (ActionSupportEquipmentView actionSupportEquipmentView in actionEquipmentView.ActionSupportProdFacts)
                        {
                            actionSupportEquipmentView.BeginEdit();
                            actionSupportEquipmentView.Quantity = actionSupportEquipmentView.Quantity * 2;
                        }
                    }
                }
            }

            // The Third level doubles the Quantity of every support line under each third, in the
            // same way as for equipment.
            if ((actionInfoLevels & ActionInfoLevels.Third) == ActionInfoLevels.Third)
            {
                if (entityView.ActionThirds == null)
                {
                    dataGenerationParameters.Module.LoadData(actionInfoLevels);
                }

                if (entityView.ActionThirds != null)
                {
                    entityView.ActionThirds.BeginEdit();
                    foreach (ActionThirdView actionThirdView in entityView.ActionThirds)
                    {
                        actionThirdView.BeginEdit();
                        foreach (ActionSupportThirdView actionSupportThirdView in actionThirdView.ActionSupportProdFacts)
                        {
                            actionSupportThirdView.BeginEdit();
                            actionSupportThirdView.Quantity = actionSupportThirdView.Quantity * 2;
                        }
                    }
                }
            }

            return entityView;
        }

        /// <summary>
        /// Méthode d'initialisation des filtres pour le chargement des entités
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres de création des entités</param>
        public override void InitializeFilters(ActionDataGenerationParameters dataGenerationParameters)
        {
            ParameterHelper.CheckNullParameter(dataGenerationParameters, "dataGenerationParameters");
            ParameterHelper.CheckNullParameter(dataGenerationParameters.Module, "Module");

            // Chargement du filtre métier
            InputActionModule module = dataGenerationParameters.Module;
            // Each call replaces the module's filter with a new ActionFilter, so any settings from
            // earlier calls are lost.
            module.ActionFilter = new ActionFilter();
            // Settings are created only if the new filter did not already create them, so the
            // assignments below always have an object to write to.
            if (module.ActionFilter.ActionFilterSettings == null)
            {
                module.ActionFilter.ActionFilterSettings = new ActionFilterSettings();
            }

            // The filter is limited to the last 700 actions of the current season.
            module.ActionFilter.ActionFilterSettings.LastActions = 700;
            module.ActionFilter.ActionFilterSettings.ActionPeriodKinds = ActionPeriodKinds.CurrentSeason;
            // The default filter settings start empty and are filled by
            // InitializeDefaultFilterSettings. InitializeAddingView later reads the farm ids and
            // harvest year from these settings.
            module.ActionFilter.DefaultFilterSettings = new DefaultFilterSettings();
            this.InitializeDefaultFilterSettings(module.ActionFilter.DefaultFilterSettings, dataGenerationParameters);

            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeFilters] - Chargement du filtre métier OK");
        }

        /// <summary>
        /// Méthode de chargement des entités
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres de création des entités</param>
        public override void LoadEntities(ActionDataGenerationParameters dataGenerationParameters)
        {
            // The module is created only when it is missing, so an existing module and its current
            // items are reused.
            if (dataGenerationParameters.Module == null)
            {
                this.InitializeModule(dataGenerationParameters);
            }

            // Only the Common level is loaded, so detail levels have to be loaded per action
            // later, as InitializeUpdatingView does.
            dataGenerationParameters.Module.LoadData(ActionInfoLevels.Common);
            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[LoadEntities] - Après chargement interventions");

            if (dataGenerationParameters.Module.CurrentItems != null)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[LoadEntities] - " + dataGenerationParameters.Module.CurrentItems.Count + " elements charges");
            }
        }

        /// <summary>
        /// Méthode de la duplication d'intervention
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres de création des entités</param>
        public void DuplicateEntity(ActionDataGenerationParameters dataGenerationParameters)
        {
            // The module is initialised on every call, even when one already exists.
            this.InitializeModule(dataGenerationParameters);
            InputActionModule inputactionModule = dataGenerationParameters.Module;

            // Entities are loaded only when the collection is missing or empty. The check after
            // the load still relies on CurrentItems not being null.
            if (inputactionModule.CurrentItems == null || !inputactionModule.CurrentItems.Any())
            {
                this.LoadEntities(dataGenerationParameters);
            }

            if (inputactionModule.CurrentItems.Any())
            {
                // The items are copied to a list before the loop, so any items added to
                // CurrentItems while duplicating are not picked as sources.
                List<ActionView> actionList = inputactionModule.CurrentItems.ToList();
                for (int i = 0; i < dataGenerationParameters.EntitiesCount; i++)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[DuplicateEntity] - Duplication de l'intervention " + i);
                    // A new Random picks an index from 0 to Count - 1 on each pass. The same
                    // action may be duplicated several times, for EntitiesCount duplicates in
                    // total.
                    ActionView actionView = actionList[new System.Random().Next(0, actionList.Count)];
                    // The chosen action is made current because the duplicate command receives the
                    // module, not the action.
                    inputactionModule.CurrentItems.MoveCurrentTo(actionView);
                    inputactionModule.DuplicateActionCommand.Execute(inputactionModule);
                }
            }
            else
            {
                // Nothing is duplicated when no action could be loaded, and only a trace line
                // records it.
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[DuplicateEntity] - Duplication impossible car pas d'élément dans la saisie");
            }
        }
    }
}
