/*
 * Builds the localized text of a synchronization message about one effluent stock. It loads a
 * resource string by message id and, for two known error kinds, fills it in with values from the
 * stock's farm, harvest year and fertilizer, which are resolved through cached lookups.
 */
using System;
using System.Globalization;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
	using Fertilizing;
    using List;
    using Supply;	
    using Third;
    using Lanlavik.PV.Common;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common.Sync;
	
	/// <summary>
	/// Implements service rules for <see cref="Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock" />.
	/// </summary>
	public class SyncEffluentStockRuleService : SyncRuleService<Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock, SyncEffluentStockMessageParameters>
    {
        /// <summary>
        /// Picks the message template by MessageId and shapes it by ErrorKind; any other ErrorKind
        /// returns the resource string as loaded, without formatting.
        /// </summary>
        protected override string GetSyncMessage(Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock entity, SyncEffluentStockMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "effluentStock");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMesageParameter");
            // MessageId is checked as well because it is the resource key used below.
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            string syncMessage;
            string genericSyncMessage;

            Lanlavik.PV.Common.Third.Farm.LookupFarm farm = null;
            Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear harvestYear = null;
            Lanlavik.PV.Common.Supply.LookupSupply fertilizer = null;

            var loadSupplyService = new LoadSupplyService();

            // The resource text works as a composite format string for the DeletedModified case,
            // or as the inner text of the generic message.
            syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // The lookups are read through per-type lookup caches; only the DeletedModified branch
            // uses their values.
            farm = LoadThirdService.GetFarm(entity.FarmId, GetLookupCache<Lanlavik.PV.Common.Third.Farm.LookupFarm>(), connect, businessResult);
            harvestYear = LoadListService.GetHarvestYear(entity.HarvestYearId, GetLookupCache<Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear>(), connect, businessResult);
            fertilizer = loadSupplyService.GetSupply(entity.FertilizerId, GetLookupCache<Lanlavik.PV.Common.Supply.LookupSupply>(), connect, businessResult);

            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
            {
                // Placeholders map as {0} fertilizer name, {1} harvest year id and {2} farm name,
                // so a template like "{0} {1} {2}" gives the fertilizer, year and farm in that
                // order.
                syncMessage = String.Format(CultureInfo.CurrentCulture, syncMessage,
                   fertilizer.Name, harvestYear.YearId, farm.Name);
            }

            else if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                genericSyncMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.EffluentStock.Message.GenericEffluentStockSyncMessage");
                // The generic template receives "--> " as {0} and the specific message as {1}.
                syncMessage = String.Format(CultureInfo.CurrentCulture, genericSyncMessage, "--> ", syncMessage);
            }

            return syncMessage;
        }
    }
}
