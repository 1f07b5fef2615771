/*
 * Handles deleting units from a list module. Views flagged BellaTroReadOnlyRowValue are dropped
 * from the selection, since users may not delete them. The ids that remain are sent to the input
 * unit service in a single DeleteUnits call. When a view is updated, its four usage counters are
 * reset to zero and their display properties are raised so bindings refresh.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit.InputUnit;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Classe de gestion des suppressions d'unités.
    /// </summary>
    public class UnitDeleteManager : EntityDeleteManager<Common.List.Unit.Unit, UnitView, Guid>
    {
        #region Constructeurs & Destructeurs

        public UnitDeleteManager(UIListModule<Common.List.Unit.Unit, UnitView> module)
            : base(module)
        {
            // Sets the path used for this manager's delete messages.
            DeleteMessagesPath = "Core.List.Unit";
        }

        #endregion

        #region Méthodes surchargées

        protected override string GetName(UnitView view)
        {
            return view.Entity.Name;
        }

        protected override List<UnitView> FilterItemsToDelete(List<UnitView> deletedItems)
        {
            // Retire les rowValue de la liste
            List<UnitView> result = new List<UnitView>();
            // Builds a new list, so the caller's list is left unchanged. Order is kept, and an
            // empty input gives an empty result.
            foreach (UnitView view in deletedItems)
            {
                // L'utilisateur ne peut pas supprimer les RowValues
                if (!view.BellaTroReadOnlyRowValue)
                {
                    result.Add(view);
                }
            }

            return result;
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // An empty id list skips the service call and returns the fresh, violation-free
            // BusinessResult. Otherwise the service's out parameter replaces it.
            if (ids.Count > 0)
            {
                ServiceProviderHelper<IInputUnitService>.Instance.DeleteUnits(ids, out businessResult);
            }
        }

        /// <summary>
        /// Mise à jour des <see cref="UnitView"/> qui auraient pu être passées en Unité de RowValue.
        /// </summary>
        /// <param name="view"><see cref="UnitView"/>.</param>
        protected override void UpdateEntityView(UnitView view)
        {
            // A null view is ignored.
            if (view != null)
            {
                // Each counter is written only when it is not zero. All four properties are raised
                // afterwards in any case, so the displayed usage values are refreshed even when
                // nothing changed.
                if (view.Entity.IsHarvestUsed != 0)
                {
                    view.Entity.IsHarvestUsed = 0;
                }

                if (view.Entity.IsSupplyUsed != 0)
                {
                    view.Entity.IsSupplyUsed = 0;
                }

                if (view.Entity.IsPlotUsed != 0)
                {
                    view.Entity.IsPlotUsed = 0;
                }

                if (view.Entity.IsEquipmentUsed != 0)
                {
                    view.Entity.IsEquipmentUsed = 0;
                }

                // Recharge les propriétés qui affichent les IsUsed.
                UnitView.IsHarvestUsedProperty.RaiseProperty(view);
                UnitView.IsSupplyUsedProperty.RaiseProperty(view);
                UnitView.IsPlotUsedProperty.RaiseProperty(view);
                UnitView.IsEquipmentUsedProperty.RaiseProperty(view);
            }
        }

        #endregion
    }
}
