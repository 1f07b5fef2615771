/*
 * Checks active substances before they are synchronized, for three things: deleted crops that
 * their ceilings still point to, building the sync message text for a substance, and finding
 * another substance in the current domain with the same name and national identifier.
 * CheckLinkedData gathers the ceilings of every substance and passes them to the ceiling rule
 * service with a crop existence check. CheckActiveSubstanceUnicity reads the database in its own
 * data access session and returns the Id of the matching substance. GetSyncMessage overrides the
 * base rule service, which builds a message from the parameters and the entity when a sync message
 * is added.
 */
#region Using Directives

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Class SyncActiveSubstanceRuleService.
    /// </summary>
    public class SyncActiveSubstanceRuleService : SyncRuleService<Common.Supply.ActiveSubstance.ActiveSubstance, SyncActiveSubstanceMessageParameters>
    {
        /// <summary>
        /// Checks the linked data.
        /// </summary>
        /// <param name="activeSubstances">The active substances.</param>
        /// <returns>BusinessResult.</returns>
        public BusinessResult CheckLinkedData(ActiveSubstanceCollection activeSubstances)
        {
            // A null collection is rejected here, before anything is iterated.
            ParameterHelper.CheckNullParameter(activeSubstances, "activeSubstances");
            BusinessResult businessResult = new BusinessResult();
            // The ceilings of all substances are merged into one collection so that the crop check
            // runs once for the whole batch.
            ActiveSubstanceCeilingCollection ceilings = new ActiveSubstanceCeilingCollection();
            foreach (Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance in activeSubstances)
            {
                // Substances with no ceiling collection are skipped, not treated as an error.
                if (activeSubstance.Ceilings != null)
                    ceilings.AddRange(activeSubstance.Ceilings);
            }

            // With no ceilings at all there is nothing to check, and the empty, successful result
            // created above is returned.
            if (ceilings.Any())
            {
                SyncActiveSubstanceCeilingRuleService syncActiveSubstanceCeilingRuleService = new SyncActiveSubstanceCeilingRuleService();
                // Each ceiling is keyed by its CropId and checked against the CropId column of
                // PV.Crop; a missing crop is reported with the DescriptionDataDeleted error kind,
                // which the caller then filters on.
                businessResult = syncActiveSubstanceCeilingRuleService.CheckExistingData(
                    ceilings,
                    ceiling => ceiling.CropId,
                    new SyncActiveSubstanceMessageParameters() { MessageId = "Core.Supply.ActiveSubstance.Message.SyncActiveSubstanceMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                    "PV.Crop",
                    "CropId"
                );
            }
            return businessResult;
        }

        /// <summary>
        /// Gets the sync message.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="syncMessageParameters">The sync message parameters.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>System.Nullable&lt;System.String&gt;.</returns>
        protected override string GetSyncMessage(Common.Supply.ActiveSubstance.ActiveSubstance entity, SyncActiveSubstanceMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "entity");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            // MessageId is checked as well because it is used both as the resource key and to
            // choose the message argument.
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            // The argument stays empty for any other message id, so a resource with a placeholder
            // then shows an empty name.
            string renamedEntityName = string.Empty;
            string originalString = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            if (syncMessageParameters.MessageId == "Core.Supply.ActiveSubstance.Message.SyncActiveSubstanceMessage")
            {
                // Only the SyncActiveSubstanceMessage resource receives the substance name as its
                // argument.
                renamedEntityName = entity.Name;
            }
            // The resource string is formatted once, with the entity name as its argument.
            string businessMessage = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), renamedEntityName);

            return businessMessage;
        }

        /// <summary>
        /// Checks the current active substance's unicity.
        /// </summary>
        /// <param name="activeSubstance">The active substance currently checked</param>
        /// <returns>BusinessResult.</returns>
        public BusinessResult<Guid> CheckActiveSubstanceUnicity(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance)
        {
            ParameterHelper.CheckNullParameter(activeSubstance, "activeSubstance");
            BusinessResult<Guid> result = new BusinessResult<Guid>();
            // The query looks for another row, since the substance's own Id is excluded, with the
            // same name and national identifier in the current domain; @NationalActiveSubstanceId
            // takes the entity's ReferentialActiveSubstanceId.
            const string sqlQuery = @"SELECT PV.ActiveSubstance.Id
                                                         FROM PV.ActiveSubstance 
                                                         WHERE PV.ActiveSubstance.Name = @Name
                                                         AND PV.ActiveSubstance.NationalActiveSubstanceId = @NationalActiveSubstanceId
                                                         AND PV.ActiveSubstance.Id <> @Id 
                                                         AND PV.ActiveSubstance.DomainId = @DomainId;";

            // The session is given the result, so database errors are recorded there and show
            // through result.IsSuccess instead of being thrown.
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", activeSubstance.Id);
                    command.SetParam("@NationalActiveSubstanceId", activeSubstance.ReferentialActiveSubstanceId);
                    command.SetParam("@Name", activeSubstance.Name);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Rows are read only if the command succeeded.
                        if (result.IsSuccess)
                        {
                            // If several rows match, each overwrites Value and the last Id read is
                            // kept; with no row, Value stays at the default Guid.
                            while (reader.Read())
                            {
                                result.Value = reader.GetGuidValue("Id");
                            }
                        }
                    }
                }

                // The session is completed only on success, so a failed read is not committed.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}
