/*
 * Checks SIE items against the farm, harvest year and islet records they reference. Each reference
 * kind goes through the generic SyncRuleService check, and all three checks report into one shared
 * BusinessResult. The SyncSIERuleService subclass overrides the message hook to build the text for
 * each reported item, inserting the item's name for the two deleted-reference kinds used here.
 */
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.SIE
{
    using SIE = Lanlavik.PV.Common.Map.SIE.SIE;
    public class SIERuleService
    {
        private SyncSIERuleService _syncSIERuleService;
        /// <summary>
        /// Created on first access and reused for the three checks made by one CheckLinkedData
        /// call.
        /// </summary>
        public SyncSIERuleService SyncSIERuleService => _syncSIERuleService ??= new SyncSIERuleService();

        public BusinessResult CheckLinkedData(SIECollection sIEs)
        {
            ParameterHelper.CheckNullParameter(sIEs, nameof(sIEs));

            var businessResult = new BusinessResult();

            // An empty collection skips all checks and returns the fresh result with nothing
            // reported.
            if (sIEs.Any())
            {
                // Items whose FarmId is null or empty are left out, so only references that are
                // actually set get checked. One item can appear in all three filtered sets and can
                // therefore collect up to three reports.
                var filteredItems = new SIECollection(sIEs.Where(item => !GuidHelper.IsNullOrEmpty(item.FarmId)));
                SyncSIERuleService.CheckExistingData(filteredItems,
                                                     item => item.FarmId,
                                                     new SyncSIEMessageParameters { MessageId = "Core.Map.SIE.Message.DeletedSIEFarmSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted },
                                                     "PV.Farm",
                                                     "FarmId",
                                                     businessResult);

                // The harvest year check is given column "Id" on PV.HarvestYear, while the farm
                // check is given "FarmId" on PV.Farm.
                filteredItems = new SIECollection(sIEs.Where(item => !GuidHelper.IsNullOrEmpty(item.HarvestYearId)));
                SyncSIERuleService.CheckExistingData(filteredItems,
                                                     item => item.HarvestYearId,
                                                     new SyncSIEMessageParameters { MessageId = "Core.Map.SIE.Message.DeletedSIEHarvestYearSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                                                     "PV.HarvestYear",
                                                     "Id",
                                                     businessResult);

                filteredItems = new SIECollection(sIEs.Where(item => !GuidHelper.IsNullOrEmpty(item.IsletId)));
                SyncSIERuleService.CheckExistingData(filteredItems,
                                                     item => item.IsletId,
                                                     new SyncSIEMessageParameters { MessageId = "Core.Map.SIE.Message.DeletedSIEIsletSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                                                     "PV.Islet",
                                                     "Id",
                                                     businessResult);
            }
            return businessResult;
        }
    }

    /// <summary>
    /// Empty subclass that closes the generic parameter of SyncRuleService for SIE messages.
    /// </summary>
    public class SyncSIEMessageParameters : SyncMessageParameters
    {
    }

    public class SyncSIERuleService : SyncRuleService<SIE, SyncSIEMessageParameters>
    {
        /// <summary>
        /// Only the farm-deleted and description-data-deleted kinds get the entity name as a format
        /// argument; any other kind formats the resource with no arguments.
        /// </summary>
        protected override string GetSyncMessage(SIE entity, SyncSIEMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            string syncMessage = string.Empty;
            object[] parameters = null;

            // The resource text is looked up by the MessageId supplied by CheckLinkedData. This
            // replaces the empty initial value.
            syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // For either of these kinds the format text receives the entity's Name as argument
            // {0}.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                || syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted)
            {
                parameters = new object[] { entity.Name };
            }

            // When no arguments were set, an empty array is passed instead of null, because
            // string.Format throws ArgumentNullException for a null args array.
            syncMessage = string.Format(CultureInfo.CurrentCulture, syncMessage, parameters ?? new object[0]);
            return syncMessage;
        }
    }
}
