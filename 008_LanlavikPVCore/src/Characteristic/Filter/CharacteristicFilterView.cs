using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Characteristic.Filter
{
    /// <summary>
    /// Filtre des caractéristiques
    /// </summary>
    public class CharacteristicFilterView : FilterBaseView<CharacteristicFilter>
    {

        /// <summary>
        /// Description de la propriété Entity.DisplayOnlyUsedBotanicalSpecies
        /// </summary>
        public static readonly EntityValueProperty<CharacteristicFilter, CharacteristicFilterView, Boolean?>
            DisplayOnlyUsedBotanicalSpeciesProperty =
                new EntityValueProperty<CharacteristicFilter, CharacteristicFilterView, Boolean?>(
                    "DisplayOnlyUsedBotanicalSpecies");

        /// <summary>
        /// Donne ou définit le drapeau d'affichage des espèces botaniques utilisées
        /// </summary>
        public Boolean? DisplayOnlyUsedBotanicalSpecies
        {
            // Nullable: null is a third state, distinct from false, and ClearFilter sets false.
            get => GetValue(DisplayOnlyUsedBotanicalSpeciesProperty);
            set => SetValue(DisplayOnlyUsedBotanicalSpeciesProperty, value);
        }

        /// <summary>
        /// Description de la propriété Entity.BotanicalSpeciesIds
        /// </summary>
        public static readonly EntityListPrimitiveProperty<CharacteristicFilter, CharacteristicFilterView, Int32>
            BotanicalSpeciesIdsProperty =
                new EntityListPrimitiveProperty<CharacteristicFilter, CharacteristicFilterView, Int32>(
                    "BotanicalSpeciesIds");

        /// <summary>
        /// Donne ou définit la liste des IDs d'espèces botaniques sélectionnées
        /// </summary>
        public IList<Int32> BotanicalSpeciesIds
        {
            // The ids are ints, while the characteristic and item ids in this feature are Guids.
            get => GetValue(BotanicalSpeciesIdsProperty);
            set => SetValue(BotanicalSpeciesIdsProperty, value);
        }
    }
}
