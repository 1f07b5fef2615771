/*
 * Gives the generic PC-format sync base the farming-practice specifics: the PC-format node to read
 * and write, the attribute that holds the id when loading, and how to put a key onto an entity.
 * The base class calls these overrides, and each filter is built anew on every call, so the
 * overrides share no state.
 */
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Mobility;


namespace Lanlavik.PV.Core.List.FarmingPractice
{
    /// <summary>
    /// Service SyncPCFormat des pratiques agricoles
    /// </summary>
    public class SyncPCFormatFarmingPracticeService : SyncPCFormatServiceBase<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice, int>, ISyncPCFormatFarmingPracticeService
    {
        #region Surcharge méthodes virtuelles définies dans SyncServiceBase

        /// <summary>
        /// Retourne les filtres nécessaires pour charger les entités à envoyer en base
        /// </summary>
        protected override LoadPCFormatFilter GetLoadPCFormatFilter()
        {
            LoadPCFormatFilter loadPCFormatFilter = new LoadPCFormatFilter();
            loadPCFormatFilter.PCFormatNode = PCFormatNode.FarmingPractices;
            // Only the load filter names the id attribute; the update filter below sets just the
            // node.
            loadPCFormatFilter.IdAttributeName = PCFormatFarmingPracticeProperty.Id;
            return loadPCFormatFilter;
        }

        protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
        {
            UpdatePCFormatFilter updatePCFormatFilter = new UpdatePCFormatFilter();
            updatePCFormatFilter.PCFormatNode = PCFormatNode.FarmingPractices;
            return updatePCFormatFilter;
        }

        protected override Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice SetKeyToEntity(Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice entity, int key)
        {
            // The entity passed in is changed in place and returned, so the caller gets back the
            // same instance.
            entity.Id = key;
            return entity;
        }

        #endregion
    }
}
