/*
 * Merges several selected spreading units into a single new unit. CheckMergeGeoConstraints runs
 * the map union tool and records a business error when the union is refused.
 * CreateMergedSpreadingUnit then adds a unit bound to the union geometry and copies the values all
 * sources agree on. It sums surfaces, falls back to a geometry-based city lookup, and finally
 * removes the source units from CurrentItems. InitEvents wires the property, command, save and
 * collection handlers, and Manager_PreviewCommandCanExecute gates the append and delete commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Module UIEntityForm des unités d'épandage
    /// </summary>
    public partial class InputSpreadingUnitModule : PVModule<SpreadingUnit, SpreadingUnitView>
    {
        #region Private

        /// <summary>
        /// mergingViews must not be empty, since First() and Max() are called on it; the sources
        /// are read throughout and only removed at the end.
        /// </summary>
        private SpreadingUnitView CreateMergedSpreadingUnit(List<SpreadingUnitView> mergingViews,
                                                            Guid mergeGeometryId)
        {
            // Creation de l'unité fusionnée
            SpreadingUnitView mergedSU = CurrentItems.Add();
            // Defaults are applied first, using the farm of the first source unit, so the copied
            // values below overwrite them.
            SpreadingUnitRule.InitializeDefaultValues(mergedSU.Entity, mergingViews.First().FarmId);
            // Both the view and the entity map object ids point at the geometry produced by the
            // union.
            mergedSU.MapObjectId = mergedSU.MapObjectIdOnEntity = mergeGeometryId;
            mergedSU.ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;

            // Surface and PlanSurface are added with +=, so they add to whatever
            // InitializeDefaultValues left in the new unit.
            InitializeMergedSpreadingUnit(mergingViews, mergedSU);

            // Si l'unité n'a pas de commune, on l'affecte via la géographie
            if (string.IsNullOrEmpty(mergedSU.CityId))
            {
                // CityId stays empty here when the sources had differing cities, so the city is
                // resolved from the merged geometry instead.
                string cityId = CityHelper.GetCityId(ToolManager.IO.GetGeometry(ActiveSheetId, mergedSU.MapObjectId),
                                                      InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription));

                // An empty Guid rendered as text is treated like no result and leaves CityId
                // unchanged.
                if (!string.IsNullOrEmpty(cityId) &&
                    cityId != Guid.Empty.ToString())
                {
                    mergedSU.CityId = cityId;
                }
            }

            // SPE surfaces must exist before UpdateMergedSPESurfacesView, which indexes them by
            // position.
            InitSPESpreadingSurfaces(mergedSU);
            UpdateMergedSPESurfacesView(mergedSU, mergingViews);
            UpdateMergeDataCharacteristicsView(mergedSU, mergingViews);

            // Supprime la selection
            foreach (var su in mergingViews)
                CurrentItems.Remove(su);

            return mergedSU;
        }

        /// <summary>
        /// Copies only values that are unambiguous across all sources, and aggregates the rest.
        /// </summary>
        private static void InitializeMergedSpreadingUnit(List<SpreadingUnitView> mergingViews,
                                                          SpreadingUnitView mergedSpreadingUnit)
        {
            // Héritage du libellé de l'unité ayant la plus grande surface plan
            SpreadingUnitView mainPlot = (from su in mergingViews
                                          where su.PlanSurface == mergingViews.Max(it => it.PlanSurface)
                                          select su).First();

            if (mainPlot != null &&
                !mainPlot.Name.IsNullOrEmpty())
            {
                // The name comes from the first unit holding the largest PlanSurface; with plan
                // surfaces 2, 5, 5 the first unit with 5 wins.
                mergedSpreadingUnit.Name = mainPlot.Name;
            }

            // A value is copied only when every source has the same one, null included; otherwise
            // the default is kept.
            if (mergingViews.Select(it => it.IsletReference).Distinct().Count() == 1)
            {
                mergedSpreadingUnit.IsletReference = mergingViews.Select(it => it.IsletReference).First();
            }

            // With source surfaces 1.5 and 2.5, the merged Surface grows by 4.0.
            mergedSpreadingUnit.Surface          += mergingViews.Sum(item => item.Surface);
            mergedSpreadingUnit.PlanSurface      += mergingViews.Sum(item => item.PlanSurface);

            if (mergingViews.Select(it => it.CityId).Distinct().Count() == 1)
            {
                mergedSpreadingUnit.CityId = mergingViews.Select(it => it.CityId).First();
            }

            if (mergingViews.Select(it => it.LandLenderId).Distinct().Count() == 1)
            {
                mergedSpreadingUnit.LandLenderId = mergingViews.Select(it => it.LandLenderId).First();
            }

            if (mergingViews.Select(it => it.CulturalPracticeId).Distinct().Count() == 1)
            {
                mergedSpreadingUnit.CulturalPracticeId = mergingViews.Select(it => it.CulturalPracticeId).First();
            }

            // References and comments are concatenated in list order with no separator.
            mergedSpreadingUnit.CadastralReferences = string.Join(string.Empty, mergingViews.Select(it => it.CadastralReferences));
            mergedSpreadingUnit.Comment             = string.Join(string.Empty, mergingViews.Select(it => it.Comment));

            // The lowest numeric ability among the sources wins.
            mergedSpreadingUnit.Ability     = (SpreadingAbilities)mergingViews.Min(item => (int) item.Ability);
            // GrassingGap is true if any source has it set; a null counts as false.
            mergedSpreadingUnit.GrassingGap = mergingViews.Any(item => item.GrassingGap.GetValueOrDefault());
        }

        /// <summary>
        /// Gives each characteristic of the merged unit a value only when the sources agree on it.
        /// </summary>
        private static void UpdateMergeDataCharacteristicsView(SpreadingUnitView mergedSpreadingUnit, IEnumerable<SpreadingUnitView> mergingViews)
        {
            if (mergedSpreadingUnit.DataCharacteristics.IsNullOrEmpty())
                return;

            foreach (var dataCharacteristicView in mergedSpreadingUnit.DataCharacteristics)
            {
                // Each characteristic is re-attached to the merged unit id without opening an
                // edit.
                dataCharacteristicView.SetValueWithoutEdit(DataCharacteristicView.DataIdProperty, mergedSpreadingUnit.Id);

                // Sources lacking this characteristic are skipped, so they do not block agreement.
                IEnumerable<object> mergingDCValues = mergingViews.Select(item => item.DataCharacteristics.FirstOrDefault(
                        dc => dc.CharacteristicId == dataCharacteristicView.CharacteristicId)).Where(dc => dc != null).Select(dc => dc.Value);

                // Si il n'y a qu'une valeur commune, La DC prend cette valeur sinon l'utilisateur devra ajuster
                if (mergingDCValues.Distinct().Count() == 1)
                {
                    // Values A and A give A, while A and B leave the value for the user; Distinct
                    // compares the boxed values with Equals.
                    dataCharacteristicView.SetValueWithoutEdit(DataCharacteristicView.ValueProperty, mergingDCValues.First());
                }
            }
        }

        /// <summary>
        /// Index i is read from every source's SPE list, so positions are matched by order, not by
        /// identity.
        /// </summary>
        private static void UpdateMergedSPESurfacesView(SpreadingUnitView mergeSU, IEnumerable<SpreadingUnitView> suViews)
        {
            for (int i = 0; i < mergeSU.SPESpreadingSurfaces.Count; i++)
            {
                // BeginEdit is called on each item before its SpreadingSurface is overwritten with
                // the sum.
                mergeSU.SPESpreadingSurfaces[i].BeginEdit();
                mergeSU.SPESpreadingSurfaces[i].SpreadingSurface = suViews.Select(plotView => plotView.SPESpreadingSurfaces[i].SpreadingSurface).Sum();
            }
        }

        /// <summary>
        /// The union tool writes the merged geometry id through the ref argument. The returned id
        /// can still be Guid.Empty, so callers must also check br.
        /// </summary>
        private Guid CheckMergeGeoConstraints(BusinessResult br)
        {
            Guid mergeGeometryId = Guid.Empty;

            switch (ToolManager.Union.Execute(ref mergeGeometryId))
            {
                case ToolUnion.Results.INVALID_PARAMETER: // Unions refusées
                case ToolUnion.Results.NO_ACTIVE_LAYER:
                case ToolUnion.Results.TOO_FEW_SELECTION: // Moins de 2 surfaces sélectionnées pour la fusion
                    br.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString(
                                     "Core.Map.Spreading.Message.MergeSpreadingUnitError"));
                    // Results not listed here add no violation.
                    break;
            }

            return mergeGeometryId;
        }
        #endregion

        #region Init/Events

        /// <summary>
        /// Handlers are attached with +=, so calling this more than once would run each handler
        /// more than once.
        /// </summary>
        private void InitEvents()
        {
            SpreadingUnitView.SpreadingUnitViewInstance.SetDefaultValues += SpreadingUnitViewInstance_SetDefaultValues;

            SpreadingUnitView.SurfaceProperty.Changed                        += SurfaceProperty_Changed;
            SpreadingUnitView.CityIdProperty.Changing                        += CityIdProperty_Changing;
            SpreadingUnitView.CityIdProperty.Changed                         += CityIdProperty_Changed;
            SPESpreadingSurfaceView.SpreadingSurfaceProperty.Changed         += SpreadingSurfaceProperty_Changed;

            Manager.PreviewCommandExecuted    += Manager_PreviewCommandExecuted;
            Manager.PreviewCommandCanExecute  += Manager_PreviewCommandCanExecute;

            Manager.SaveExecuted              += Manager_SaveExecuted;
            Manager.AfterSaveExecuted         += Manager_AfterSaveExecuted;

            CurrentItemsProperty.AddItem      += CurrentItemsProperty_AddItem;
            CurrentItemsProperty.DeleteItems  += CurrentItemsProperty_DeleteItems;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Append and delete commands are gated by CanAddMapObject and CanDeleteMapObject; other
        /// commands keep their current CanExecute.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIModuleManager.AppendCommand))
            {
                e.CanExecute = CanAddMapObject;
                return;
            }

            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                e.CanExecute = CanDeleteMapObject;
            }
        }
        #endregion
    }
}
