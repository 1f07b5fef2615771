/*
 * Runs a batch of data-manipulation steps against the database and reports the change-tracking
 * activity they cause. Execute walks Params in order. For each entry, GetDataManipulator builds a
 * fresh concept-specific IDataManipulator seeded with that entry's scope ids, and
 * ExecuteDataManipulatorAction dispatches each of the entry's actions to Add, Update or Delete
 * with its count. All manipulators share this manager's BR and Logger, so a failure recorded by
 * any step stops the remaining actions and entries. A DataManipulatorManagerCTLogger surrounds the
 * run, capturing the database version before any step and listing the changes made since then
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Robot.DataManipulator;
using Lanlavik.PV.Common.Robot.DataManipulator.Parameter;
using Lanlavik.PV.Core.Robot.Action;
using Lanlavik.PV.Core.Robot.AnimalCategory;
using Lanlavik.PV.Core.Robot.BurryingDelay;
using Lanlavik.PV.Core.Robot.BurryingMode;
using Lanlavik.PV.Core.Robot.Crop;
using Lanlavik.PV.Core.Robot.Equipment;
using Lanlavik.PV.Core.Robot.Ferti;
using Lanlavik.PV.Core.Robot.Fertilizer;
using Lanlavik.PV.Core.Robot.Harvest;
using Lanlavik.PV.Core.Robot.Log;
using Lanlavik.PV.Core.Robot.Map;
using Lanlavik.PV.Core.Robot.Operation;
using Lanlavik.PV.Core.Robot.OtherSupply;
using Lanlavik.PV.Core.Robot.Phyto;
using Lanlavik.PV.Core.Robot.Plot;
using Lanlavik.PV.Core.Robot.SoilAnalysis;

namespace Lanlavik.PV.Core.Robot
{
    /// <summary>
    /// Gestionnaire du robot de manipulation de données.
    /// </summary>
    public sealed class DataManipulatorManager
    {
        /// <summary>
        /// Résultat métier.
        /// </summary>
        public BusinessResult BR { get; set; }

        /// <summary>
        /// Données à manipuler.
        /// </summary>
        public List<DataManipulatorParam> Params { get; } = new List<DataManipulatorParam>();

        /// <summary>
        /// Journal.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Exécute le robot.
        /// </summary>
        public void Execute()
        {
            // The tracking logger receives the same BR, so errors from capturing or listing
            // versions end up in the result returned to the caller.
            var ctLogger = new DataManipulatorManagerCTLogger { BR = BR };
            // Must run before any manipulator touches data, because the version captured here is
            // the lower bound Log uses to list this run's changes.
            ctLogger.PrepareLog();

            // If capturing the version already failed, no manipulation runs, but Log below is
            // still called.
            if (BR.IsSuccess)
            {
                foreach (var param in Params)
                {
                    // A new manipulator per entry means the ids it remembers as added or updated
                    // only span this entry's actions, so exclusions between Add, Update and Delete
                    // do not carry across entries.
                    var dataManipulator = GetDataManipulator(param.Concept, param.Parameter);
                    // Set after construction and before the first action, because the manipulators
                    // hand this same BR to their copiers, updaters and deleters.
                    dataManipulator.BR = BR;
                    dataManipulator.Logger = Logger;

                    // Each action's key is the operation and its value is the count handed to that
                    // operation.
                    foreach (var action in param.Actions)
                    {
                        ExecuteDataManipulatorAction(dataManipulator, action.Key, action.Value);

                        // Stops at the first failed action so later actions do not run on a failed
                        // result.
                        if (!BR.IsSuccess)
                            break;
                    }

                    // Propagates the inner break so that no further entries run either.
                    if (!BR.IsSuccess)
                        break;
                }
            }

            // Runs even after a failure, so the trace shows whatever changes were made before the
            // run stopped.
            ctLogger.Log();
        }

        /// <summary>
        /// Maps one action value to the matching manipulator call; any value other than Add, Update
        /// or Delete throws ArgumentOutOfRangeException instead of being ignored.
        /// </summary>
        private static void ExecuteDataManipulatorAction(IDataManipulator dataManipulator, DataManipulatorAction action, int count)
        {
            switch (action)
            {
                case DataManipulatorAction.Add:
                    dataManipulator.Add(count);
                    break;
                case DataManipulatorAction.Update:
                    dataManipulator.Update(count);
                    break;
                case DataManipulatorAction.Delete:
                    dataManipulator.Delete(count);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action), "Not managed value !");
            }
        }

        /// <summary>
        /// Builds the manipulator for a concept and copies its scope ids from the parameter object.
        /// The parameter must be the concept's own parameter type (for example PlotParameter for
        /// Concept.Plot), or the cast throws InvalidCastException. Concepts such as Phyto,
        /// Operation or Crop ignore the parameter. Ids are copied with AddRange, so later changes
        /// to the parameter's lists do not reach the manipulator.
        /// </summary>
        private static IDataManipulator GetDataManipulator(Concept concept, object parameter)
        {
            IDataManipulator dataManipulator;
            switch (concept)
            {
                case Concept.Action:
                    var actionParameter = (ActionParameter)parameter;
                    dataManipulator = new ActionDataManipulator();
                    ((ActionDataManipulator)dataManipulator).FarmGroupIds.AddRange(actionParameter.FarmGroupIds);
                    break;
                case Concept.Plot:
                    // Plot is scoped by both farm and farm-group ids; PlotDataManipulator uses
                    // farms for Add and Update and both for Delete.
                    var plotParameter = (PlotParameter)parameter;
                    dataManipulator = new PlotDataManipulator();
                    ((PlotDataManipulator)dataManipulator).FarmIds.AddRange(plotParameter.FarmIds);
                    ((PlotDataManipulator)dataManipulator).FarmGroupIds.AddRange(plotParameter.FarmGroupIds);
                    break;
                case Concept.Phyto:
                    dataManipulator = new PhytoDataManipulator();
                    break;
                case Concept.StiEquipment:
                    var equipmentParameter = (EquipmentParameter)parameter;
                    dataManipulator = new EquipmentDataManipulator();
                    ((EquipmentDataManipulator)dataManipulator).FarmGroupIds.AddRange(equipmentParameter.FarmGroupIds);
                    break;
                case Concept.PlotMap:
                    var plotMapParameter = (PlotMapParameter)parameter;
                    dataManipulator = new PlotMapDataManipulator();
                    ((PlotMapDataManipulator)dataManipulator).FarmIds.AddRange(plotMapParameter.FarmIds);
                    ((PlotMapDataManipulator)dataManipulator).FarmGroupIds.AddRange(plotMapParameter.FarmGroupIds);
                    break;
                case Concept.FertiPlot:
                    // FertiPlot also fixes the harvest year on FertiDataManipulator in addition to
                    // the farm ids.
                    var fertiPlotParameter = (FertiPlotParameter)parameter;
                    dataManipulator = new FertiDataManipulator();
                    ((FertiDataManipulator)dataManipulator).FarmIds.AddRange(fertiPlotParameter.FarmIds);
                    ((FertiDataManipulator)dataManipulator).HarvestYearId = fertiPlotParameter.HarvestYearId;
                    break;
                case Concept.Fertilizer:
                    var fertilizerParameter = (FertilizerParameter)parameter;
                    dataManipulator = new FertilizerDataManipulator();
                    ((FertilizerDataManipulator)dataManipulator).FarmGroupIds.AddRange(fertilizerParameter.FarmGroupIds);
                    break;
                case Concept.BurryingDelay:
                    dataManipulator = new BurryingDelayDataManipulator();
                    break;
                case Concept.BurryingMode:
                    dataManipulator = new BurryingModeDataManipulator();
                    break;
                case Concept.Operation:
                    dataManipulator = new OperationDataManipulator();
                    break;
                case Concept.Harvest:
                    dataManipulator = new HarvestDataManipulator();
                    break;
                case Concept.SoilAnalysis:
                    var soilAnalysisParameter = (SoilAnalysisParameter)parameter;
                    dataManipulator = new SoilAnalysisDataManipulator();
                    ((SoilAnalysisDataManipulator)dataManipulator).FarmGroupIds.AddRange(soilAnalysisParameter.FarmGroupIds);
                    break;
                case Concept.OtherSupply:
                    var otherSupplyParameter = (OtherSupplyParameter)parameter;
                    dataManipulator = new OtherSupplyDataManipulator();
                    ((OtherSupplyDataManipulator)dataManipulator).FarmGroupIds.AddRange(otherSupplyParameter.FarmGroupIds);
                    break;
                case Concept.AnimalCategory:
                    dataManipulator = new AnimalCategoryDataManipulator();
                    break;
                case Concept.Crop:
                    dataManipulator = new CropDataManipulator();
                    break;
                // A concept with no case here throws before any action runs for that entry.
                default:
                    throw new ArgumentOutOfRangeException(nameof(concept), "Not managed value !");
            }

            return dataManipulator;
        }
    }
}
