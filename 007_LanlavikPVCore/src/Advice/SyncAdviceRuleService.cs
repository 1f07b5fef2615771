/*
 * Reports advices whose referenced harvest year, farm or third no longer exists, and words the
 * sync message shown for such an advice. CheckLinkedData runs three CheckExistingData passes in a
 * fixed order against PV.HarvestYear, PV.Farm and PV.Third. Each pass runs only while the business
 * result is still successful, so one call reports at most one kind of missing reference.
 * GetSyncMessage fills a resource format with the advice's farm name and year, resolving both
 * through lookup caches on the given connection.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Sync;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Advice
{
    /// <summary>
    /// Services associated to advice sync
    /// </summary>
    public class SyncAdviceRuleService : SyncRuleService<Common.Advice.Advice, SyncAdviceMessageParameters>
    {
        /// <summary>
        /// Gets the foreign key message to display in Sync Server screen for Advice
        /// </summary>
        /// <param name="advice">Advice</param>
        /// <param name="syncMessageParameters">The sync message parameters</param>
        /// <param name="connect">The local connect</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>The sync message.</returns>
        protected override string GetSyncMessage(Common.Advice.Advice advice, SyncAdviceMessageParameters syncMessageParameters,
            Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(advice, "advice");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMesageParameter");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            // The format comes from resources by MessageId and receives the farm name as its first
            // argument and the year as its second.
            string format = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            var farm = Third.LoadThirdService.GetFarm(advice.FarmId, GetLookupCache<Common.Third.Farm.LookupFarm>(), connect, businessResult);
            Common.List.HarvestYear.LookupHarvestYear harvestYear = null;
            // An advice of kind Other is created without a harvest year, so no year lookup is made
            // for it.
            if (advice.HarvestYearId.HasValue)
            {
                harvestYear = List.LoadListService.GetHarvestYear(advice.HarvestYearId.Value, GetLookupCache<Common.List.HarvestYear.LookupHarvestYear>(), connect, businessResult);
            }            
            // When there is no harvest year, or its lookup returns null, the year argument stays
            // empty and the message shows a blank year.
            string year = string.Empty;
            if (harvestYear != null)
            {
                year = harvestYear.YearId.ToString();
            }

            return string.Format(CultureInfo.CurrentCulture, format, farm.Name, year);
        }

        /// <summary>
        /// Checks if the linked data exists.
        /// </summary>
        /// <param name="advices">Advices to check.</param>
        /// <param name="businessResult">Tells if the operation succeeded.</param>
        public static void CheckLinkedData(AdviceCollection advices, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(advices, "advices");

            // A null result is replaced by a local one so the IsSuccess checks below still work,
            // but the caller never sees the violations.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty collection returns before any service is created or any query is run.
            if (!advices.Any())
            {
                return;
            }

            SyncAdviceRuleService syncRuleService = new SyncAdviceRuleService();
            // Advices are matched on HarvestYearId against the Id column of PV.HarvestYear, while
            // the farm pass below uses the FarmId column of PV.Farm.
            syncRuleService.CheckExistingData(advices, (advice) => advice.HarvestYearId, new SyncAdviceMessageParameters() { MessageId = "Core.Advice.Message.GenericAdviceSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id", businessResult);
            // Once a pass records a violation, the farm and third checks are skipped.
            if (businessResult.IsSuccess)
            {
                syncRuleService.CheckExistingData(advices, (advice) => advice.FarmId, new SyncAdviceMessageParameters() { MessageId = "Core.Advice.Message.GenericAdviceSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Farm", "FarmId", businessResult);
            }
            if (businessResult.IsSuccess)
            {
                syncRuleService.CheckExistingData(advices, (advice) => advice.ThirdId, new SyncAdviceMessageParameters() { MessageId = "Core.Advice.Message.GenericAdviceSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Third", "Id", businessResult);
            }
        }
    }
}
