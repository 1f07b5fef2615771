using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Lookup of the varieties with their crop (botanical species), as the seed screen's name field offers them: an item
    /// is written "variety - botanical species". Its lookup events are the variety lookup's, keyed by the property the
    /// lookup is opened on.
    /// </summary>
    public class LookupVarietyCropModule : LookupVarietyModule
    {
        /// <summary>
        /// Finds the variety a text "variety - botanical species" names (the botanical species may be left out): the
        /// first variety of the data kinds asked whose name, and the name of whose botanical species when given, are the
        /// ones written (case ignored).
        /// </summary>
        /// <param name="lookupVarietyDataProvider">the varieties' data provider</param>
        /// <param name="nameWithBotanicalSpecies">the text written</param>
        /// <param name="dataKinds">the kinds of data searched (referential, the user's...)</param>
        /// <returns>the variety found (null when none), and the messages of its load</returns>
        public static BusinessResult<LookupVariety> GetVarietyFromNameBotSpecies(LookupVarietyDataProvider lookupVarietyDataProvider, string nameWithBotanicalSpecies, DataKinds dataKinds)
        {
            var result = new BusinessResult<LookupVariety>();
            if (string.IsNullOrWhiteSpace(nameWithBotanicalSpecies))
            {
                return result;
            }

            string[] parts = nameWithBotanicalSpecies.Split('-');
            string name = parts[0].Trim();
            string botanicalSpeciesName = parts.Length > 1 ? parts[1].Trim() : null;

            BusinessResult<List<LookupVariety>> varieties = lookupVarietyDataProvider.GetEntities(new LookupVarietyFilter
            {
                LoadingLevel = LoadingLevel.Full,
                DataKinds = dataKinds,
                FilterValue = name,
            });
            result.Merge(varieties);
            if (varieties.Value != null)
            {
                result.Value = varieties.Value.FirstOrDefault(variety =>
                    string.Equals(variety.Name?.Trim(), name, StringComparison.CurrentCultureIgnoreCase)
                    && (string.IsNullOrEmpty(botanicalSpeciesName)
                        || string.Equals(variety.BotanicalSpecies?.Name?.Trim(), botanicalSpeciesName, StringComparison.CurrentCultureIgnoreCase)));
            }

            return result;
        }
    }
}
