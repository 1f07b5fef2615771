/*
 * Holds the characteristic filter entity behind the filter form. LoadFilter creates a fresh entity
 * with an empty species id list, ClearFilter resets it inside an edit, and SaveFilter and
 * DefaultFilterSettingsChanged do nothing. The constructor hooks the botanical species lookup
 * bound to the view's species-ids property. That way the lookup's loading parameters depend on
 * whether filter parameters are present or a search started it. The title comes from a resource
 * key built from the entity's concept and is refreshed when that concept changes. Liveness follows
 * the host module whenever one is set.
 */
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Characteristic.Filter
{
    /// <summary>
    /// Module du filtre des caractéristiques
    /// </summary>
    public class CharacteristicFilterModule : UIItemModule<CharacteristicFilter, CharacteristicFilterView>, IBusinessFilterModule
    {
        /// <inheritdoc />
        public IPVModule HostModule { get; set; }

        /// <inheritdoc />
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        /// <summary>
        /// Titre du module obtenu depuis les ressources
        /// </summary>
        [DependOn("CurrentEntity.Concept")]
        public string Title => ApplicationResources.Instance.GetString(
            $"Core.Characteristic.InputCharacteristicForm.{CurrentEntity.Concept}FilterFormTitle");

        /// <inheritdoc />
        public override bool IsAlive => HostModule != null ? HostModule.IsAlive : base.IsAlive;

        /// <summary>
        /// Supplied filter parameters take priority: all items load with empty filter text. Without
        /// them, a search loads all items regardless of dates and keeps only species in use. Any
        /// other trigger leaves the parameters as they are.
        /// </summary>
        private void CharacteristicFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
        {
            if(e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.AllItems;
                e.Params.FilterValue = string.Empty;
            }
            else if(e.CurrentTrigger == InitializeTrigger.Search)
            {
                e.Params.LoadingLevel = LoadingLevel.AllItemsIgnoreDates;
                e.Params.IsOnlyBotanicalSpeciesUsed = true;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CharacteristicFilterModule() : base(UIModuleBaseOptions.ReadOnly, UIModuleBaseOptions.NotNotifyEditing)
        {
            // Runs the handler whenever a lookup bound to BotanicalSpeciesIdsProperty initializes
            // its parameters.
            LookupBotanicalSpeciesModule.LookupEvents[CharacteristicFilterView.BotanicalSpeciesIdsProperty].Initialize += CharacteristicFilterModule_Initialize;
        }

        /// <summary>
        /// Effacer le filtre.
        /// </summary>
        public void ClearFilter()
        {
            // EndEdit is reached only when validation succeeds; otherwise the edit stays open with
            // the cleared values.
            CurrentItem.BeginEdit();
            CurrentItem.DisplayOnlyUsedBotanicalSpecies = false;
            // The null-conditional covers an entity whose list was never assigned, for example
            // before LoadFilter has run.
            CurrentItem.BotanicalSpeciesIds?.Clear();
            if(Validate(CultureInfo.CurrentCulture))
            {
                EndEdit();
            }
        }

        /// <inheritdoc />
        public void LoadFilter()
        {
            CurrentEntity = new CharacteristicFilter();
            // Starts with an empty list rather than null, so bindings and ClearFilter find a list
            // to work on.
            CurrentEntity.BotanicalSpeciesIds = new List<int>();
        }

        /// <inheritdoc />
        public void SaveFilter()
        {
        }

        /// <inheritdoc />
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
        }
    }
}
