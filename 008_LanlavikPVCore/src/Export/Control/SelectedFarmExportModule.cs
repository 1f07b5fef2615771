/*
 * Holds the farms chosen for an export as a list of ids and loads the matching lookup farms into
 * the module's current entities. Saved sort settings are applied through the manager's
 * LoadFormatState event into a private column list. Any violation from either step is thrown as a
 * business result. When no ids are selected, the ids of the farms that do load become the
 * selection.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UI;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Export.Control
{
    /// <summary>
    /// Module gérant actuellement la sélection des exploitations sans plus.
    /// </summary>
    public class SelectedFarmExportModule : UIListModule<LookupFarm, LookupFarmView>, ISelectionModule
    {
        #region Fields
        /// <summary>
        /// Filled from the saved format state by Manager_LoadFormatState.
        /// </summary>
        private List<SortedColumn> _sortColumns;
        #endregion

        #region Builder

        public  SelectedFarmExportModule()
        {
            Manager.LoadFormatState += this.Manager_LoadFormatState;
        }

        #endregion

        #region Events handlers
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult businessResult = null;
            // ApplySortFormatState fills both arguments by reference: the sort columns and a
            // business result that is checked right after.
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }
        #endregion

        /// <summary>
        /// Accède aux identifiants des exploitations sélectionnés
        /// </summary>
        public List<Guid> SelectedIds
        {
            get;
            set;
        }

        /// <summary>
        /// Charge les lignes de l'etat
        /// </summary>
        public void LoadData()
        {
            var dataToLoad = new LookupFarmCollection();
            var filter = new LookupFarmFilter();
            // The ids are copied into a set, so duplicates are requested once. For example, a list
            // of three ids with one repeated becomes two.
            filter.IdsToLoad = new HashSet<Guid>(SelectedIds);
            filter.LoadingLevel = LoadingLevel.Medium;

            var entities = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(filter, out var businessResult);

            if (!businessResult.HasViolations())
            {
                foreach (var entity in entities)
                {
                    dataToLoad.Add(entity);
                }
                CurrentEntities.LoadFrom(dataToLoad);

                // Only an empty or null selection is replaced, so a later call asks for exactly
                // the farms found now.
                if (SelectedIds.IsNullOrEmpty())
                {
                    var ids = new List<Guid>();
                    foreach (var entity in dataToLoad)
                    {
                        ids.Add(entity.Id);
                    }

                    SelectedIds = ids;
                }
            }

            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }
    }

    /// <summary>
    /// Module.
    /// </summary>
    public class SelectedFarmExportFormModule : UIListModule<LookupFarm, LookupFarmView>
    {
        public SelectedFarmExportFormModule()
        { }
    }
}
