/*
 * Builds the localized text of a harvest sync message by loading the template for the message id,
 * looking up the name of the harvest's botanical species, and filling the template's placeholders
 * in an order chosen by the error kind.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List;
using Lanlavik.Progiciel.Data;
using System;
using System.Globalization;

namespace Lanlavik.PV.Core.Harvest
{
    public class SyncHarvestRuleService : SyncRuleService<Common.Harvest.Harvest, SyncHarvestMessageParameters>
    {
        protected override string GetSyncMessage(Common.Harvest.Harvest entity, SyncHarvestMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            string messageTemplate = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            string botanicalSpecies = "";

            BotanicalSpecies lBotanicalSpecies = null;

            object[] filterValues = null;

            var loadService = new LoadListService();
            // Type espèce botanique
            lBotanicalSpecies = loadService.LoadBotanicalSpeciesFromBotanicalSpeciesId(new BotanicalSpeciesFilter { BotanicalSpeciesId = entity.HarvestDescription.BotanicalSpeciesId, FilterInfoLevels = FilterInfoLevels.DetailLevel1 }, connect, out BusinessResult lBr);

            // When no species is found, the name stays empty, so the message still formats with a
            // blank in its place.
            if (lBotanicalSpecies != null) botanicalSpecies = lBotanicalSpecies.Name;

            // For a renamed existing entry, {0} is the species, {1} the old value and {2} the
            // current harvest name; otherwise {0} is the harvest name and {1} the species.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
            {
                filterValues = [botanicalSpecies, syncMessageParameters.OldValue, entity.HarvestDescription.Name];
            }
            else
            {
                filterValues = [entity.HarvestDescription.Name, botanicalSpecies];
            }

            messageTemplate = string.Format(CultureInfo.CurrentCulture, messageTemplate, filterValues);


            return messageTemplate;
        }
    }
}
