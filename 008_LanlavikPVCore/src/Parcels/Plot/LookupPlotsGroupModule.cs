/*
 * Backs a lookup that lists plot groups. It builds a filter from its parameter entity, asks the
 * plot data provider for plots, and reduces them to distinct (Group, FarmGroupId) pairs sorted by
 * label. When species must match, groups whose plots carry differing species are dropped. Before
 * the OK command runs, the selected keys are reloaded as plots and checked for a single farm group
 * and, if required, a single species. Any mismatch shows an error and blocks the command.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupPlotsGroupModule : UICustomLookupModule<LookupPlotsGroupModule, LookupPlotsGroup, LookupPlotsGroupView, EntityKey, LookupPlotsGroupParameters, EntityViewBase<LookupPlotsGroupParameters>>
    {

        #region Constructors

        /// <summary>
        ///  Initialisation du module du lookup des groupes de parcelles.
        /// </summary>
        public LookupPlotsGroupModule()
        {
            // Subscribed once here so the handler can inspect and veto the OK command before it
            // executes.
            this.Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
        }

        #endregion Constructors

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<LookupPlotsGroup> LoadEntities()
        {
            LookupPlotFilter filter = new LookupPlotFilter()
            {
                FarmIds = this.Params.Entity.FarmIds,
                HarvestYearIds = this.Params.Entity.HarvestYearIds
            };

            // FarmGroupId is a plain Guid; an empty value means no farm-group restriction, so
            // FarmGroupIds stays unset.
            if (GuidHelper.IsNullOrEmpty(this.Params.Entity.FarmGroupId) == false)
            {
                filter.FarmGroupIds = new List<Guid>() { this.Params.Entity.FarmGroupId };
            }

            if (this.Params.Entity.MustHaveSameBotanicalSpecies == true)
            {
                if(this.Params.Entity.BotanicalSpeciesId.HasValue)
                {
                    // The filter keeps the requested species plus -1. Plots with -1 still count
                    // when RemoveGroupsWithMultipleSpecies decides whether a group mixes species.
                    // For example, a group with species {5, -1} is dropped entirely, while a group
                    // with {5, 5} is kept.
                    filter.BotanicalSpeciesIds = new List<int>() { this.Params.Entity.BotanicalSpeciesId.Value, -1 };
                }
            }

            return Load(filter);
        }
        private List<LookupPlotsGroup> Load(LookupPlotFilter filter)
        {
            List<LookupPlotsGroup> lookupPlotsGroups = new List<LookupPlotsGroup>();

            // Without farms the provider is never called and an empty list is returned.
            if (filter.FarmIds == null || !filter.FarmIds.Any())
            {
                return lookupPlotsGroups;
            }

            var businessResult = this.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter);
            this.CheckBusinessResult(businessResult);

            List<LookupPlot> lookupPlots = businessResult.Value;

            if (lookupPlots == null || !lookupPlots.Any())
            {
                return lookupPlotsGroups;
            }

            // Pairs are deduplicated on both Group and FarmGroupId, so the same label in two farm
            // groups yields two entries. Null labels are sorted first, then filtered out.
            return (this.Params.Entity.MustHaveSameBotanicalSpecies ? RemoveGroupsWithMultipleSpecies(lookupPlots) : lookupPlots)
                .Select(item => new { Group = item.Group, FarmGroupId = item.FarmGroupId })
                .Distinct()
                .OrderBy(item => item.Group)
                .Select(item => new LookupPlotsGroup() { Group = item.Group, FarmGroupId = item.FarmGroupId })
                .Where(item => item.Group != null)
                .ToList();
        }

        /// <summary>
        /// Plots are grouped by (Group, FarmGroupId), and a group is invalid when its species ids
        /// are not all equal. The result keeps plots of valid groups and then drops any plot whose
        /// species is -1.
        /// </summary>
        private static List<LookupPlot> RemoveGroupsWithMultipleSpecies(List<LookupPlot> items)
        {
            var groups = items.GroupBy(item => new { item.Group, item.FarmGroupId })
                .Select(group => new { BotanicalSpeciesIds = group.Select(item => item.BotanicalSpeciesId).ToList(), group.Key.Group, group.Key.FarmGroupId })
                .ToList();

            var invalidGroups = groups
                .Where(item => !item.BotanicalSpeciesIds.AllEqual())
                .Select(item => new { item.Group, item.FarmGroupId })
                .ToHashSet();

            return items.Where(item =>
                !invalidGroups.Contains(new { item.Group, item.FarmGroupId })
                && item.BotanicalSpeciesId != -1)
                .ToList();
        }

        /// <summary>
        /// Charge les parcelles en fonction des clés sélectionnées.
        /// </summary>
        /// <param name="groups">Groupes de parcelles.</param>
        /// <returns>Liste des parcelles correspondantes aux critères de recherche.</returns>
        public List<LookupPlot> LoadFromSelectedKey(IEnumerable<EntityKey> groups)
        {
            // Each key must hold a Guid under the FarmGroupId entry, otherwise this cast throws.
            var farmGroupIds = new List<Guid>(groups.Select(group => (Guid)group[nameof(LookupPlot.FarmGroupId)]));

            // Combining the selected keys with the parameter farms and harvest years restricts the
            // load to plots of the chosen groups.
            var filter = new LookupPlotFilter
            {
                FarmGroupIds = farmGroupIds,
                HarvestYearIds = this.Params.Entity.HarvestYearIds,
                FarmIds = this.Params.Entity.FarmIds,
                Groups = groups.ToList()
            };

            var businessResult = this.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter);

            this.CheckBusinessResult(businessResult);

            return businessResult.Value;
        }

        /// <summary>
        /// Charge le groupe de parcelles en fonction de la clé sélectionnée.
        /// </summary>
        /// <param name="key">Clé du groupe de parcelles.</param>
        /// <returns>Le groupe de parcelles correspondant à la clé.</returns>
        protected override LookupPlotsGroup KeyToEntity(EntityKey key)
        {
            var filter = new LookupPlotFilter
            {
                FarmGroupIds = new List<Guid> { (Guid)key[nameof(LookupPlot.FarmGroupId)] },
                HarvestYearIds = this.Params.Entity.HarvestYearIds,
                FarmIds = this.Params.Entity.FarmIds,
                Groups = new List<EntityKey>{ key }
            };

            var businessResult = this.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter);

            this.CheckBusinessResult(businessResult);

            // Yields the group of the first returned plot, or null when the provider returns no
            // plots. No deduplication is needed because only the first item is used.
            return businessResult.Value
                .Select(item => new { Group = item.Group, FarmGroupId = item.FarmGroupId })
                .Select(item => new LookupPlotsGroup() { Group = item.Group, FarmGroupId = item.FarmGroupId })
                .FirstOrDefault();
        }

        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UICommands.Cancel))
            {
                return;
            }

            if (e.Command.Equals(UICommands.Ok))
            {
                // A null or empty selection lets OK proceed without any check.
                bool atLeastOneKeySelected = this.SelectedKeys?.Any() == true;

                if (atLeastOneKeySelected == false)
                {
                    return;
                }

                var lookupPlots = this.LoadFromSelectedKey(this.SelectedKeys).ToList();

                bool showFarmGroupError = !lookupPlots.Select(item => item.FarmGroupId).AllEqual();
                // A species mismatch only counts when MustHaveSameBotanicalSpecies is set, while a
                // farm-group mismatch always counts.
                bool showBotanicalSpeciesError = !lookupPlots.Select(item => item.BotanicalSpeciesId).AllEqual() && this.Params.Entity.MustHaveSameBotanicalSpecies;
                
                var farmGroupInfo = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "20");

                // The surface-unit flag is passed as false, so only the farm-group and species
                // warnings can appear in the message.
                string message = LookupPlotHelper.ComputeSelectionWarning(farmGroupInfo.FarmGroupResourceKind, Common.Lookup.InputKinds.Selection, showFarmGroupError, showBotanicalSpeciesError, false);

                if (!string.IsNullOrEmpty(message))
                {
                    DialogBox.Error(message);
                    // Setting CanExecute to false stops the OK command after the error has been
                    // shown.
                    e.CanExecute = false;
                }
            }
        }

        #endregion
    }
}
