/*
 * Lists variety names from LookupVarietyDataProvider as plain string values. When the override
 * right is Unauthorized, each value is just the name. Otherwise each value is "Name -
 * Species:Auto", and ValueToText, ValueToLongText and Filter strip that ":Auto" marker for display
 * and completion. For example, "Rojo - Tomate:Auto" shows as "Rojo" with long text "Rojo -
 * Tomate".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.List;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Variety lookup module from the referential.
    /// </summary>
    public class LookupVarietyReferentialModule : LookupValueModule<LookupVarietyReferentialModule, string, LookupVarietyFilter>
    {
        protected override IEnumerable<string> LoadData()
        {
            BusinessResult businessResult;
            var varieties = this.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);

            // Unauthorized yields bare names and skips the species suffix.
            if (Params.Entity.BotanicalSpeciesOverrideRightType == RightType.Unauthorized)
            {
                return GetValuesOf(varieties,
                    variety => variety.Name
                );
            }

            var varietyValues = new List<string>();
            // An empty or null result produces an empty list.
            if (varieties.IsNotNullOrEmpty())
            {
                foreach (var variety in varieties)
                {
                    varietyValues.Add(variety.Name + " - " + variety.BotanicalSpecies.Name + ":Auto");
                }
            }

            return varietyValues;
        }

        protected override string ValueToText(string value)
        {
            if (!String.IsNullOrEmpty(value) && value.EndsWith(":Auto"))
            {
                // Keeps the text before ':' and then the text before the first '-', trimmed. For
                // example, "Rojo - Tomate:Auto" becomes "Rojo - Tomate " and then "Rojo".
                return value.Split(':')[0].Split('-')[0].Trim();
            }
            return value;
        }

        protected override string ValueToLongText(string value)
        {
            if (!String.IsNullOrEmpty(value) && value.EndsWith(":Auto"))
            {
                return value.Split(':')[0];
            }
            return value;
        }

        protected override IEnumerable<Lanlavik.Windows.Data.EntityViewBase<ValueEntity<string>>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            var filterResult = base.Filter(param, options, out autocompletion);
            // Cuts the marker from the completion text so that only "Name - Species" is proposed,
            // never the ":Auto" suffix.
            if (!String.IsNullOrEmpty(autocompletion) && autocompletion.EndsWith(":Auto"))
            {
                var autocompletionSplit = autocompletion.Split(':');
                autocompletion = autocompletionSplit[0];
            }
            return filterResult;
        }
    }
}
