/*
 * Lookup module for harvest movements that resolves single keys and lists through the shared
 * LookupHarvestMovementDataProvider, so every read goes through its cache. Each item is displayed
 * by its harvest name. The constructor hooks the botanical species lookup bound to the filter's
 * BotanicalSpeciesId, so that lookup loads at Mini level and only used species. ClearFilters
 * resets the species to 0, which the provider treats as no species filter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Action
{
    public class LookupHarvestMovementModule : LookupModuleBase<LookupHarvestMovementModule, LookupHarvestMovement, LookupHarvestMovementView,
        Guid, LookupHarvestMovementFilter, LookupHarvestMovementFilterView>
    {
        public LookupHarvestMovementModule()
        {
            LookupBotanicalSpeciesModule.LookupEvents[LookupHarvestMovementFilterView.BotanicalSpeciesIdProperty].Initialize += LookupHarvestMovementModule_Initialize;
        }

        private void LookupHarvestMovementModule_Initialize(object? sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
        {
            e.Params!.LoadingLevel = LoadingLevel.Mini;
            e.Params!.IsOnlyBotanicalSpeciesUsed = true;
        }

        protected override LookupHarvestMovement KeyToEntity(Guid key)
        {
            return InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupHarvestMovement> LoadEntities()
        {
            // Params and its Entity are assumed set when loading; the filter entity is handed to
            // the provider unchanged.
            var lookupHarvests = InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).GetEntities(Params!.Entity!, out var br);
            CheckBusinessResult(br);
            return lookupHarvests;
        }

        protected override string ViewToText(LookupHarvestMovementView view)
        {
            // Entity is assumed non-null for every view shown.
            return view.Entity!.HarvestName;
        }

        public override void ClearFilters()
        {
            Params!.BotanicalSpeciesId = 0;
        }
    }
}
