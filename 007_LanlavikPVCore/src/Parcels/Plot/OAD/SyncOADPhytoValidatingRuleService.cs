/*
 * Holds the sync rules for OADPhytoValidating records: building the error message text, finding a
 * stored duplicate of a record, and checking that the rows a record links to still exist.
 * CheckOADPhytoValidatingUnicity is static and queries the database directly in its own session.
 * CheckLinkedData runs four existence checks through the inherited CheckExistingData and merges
 * their violations into one result. SyncOADPhytoValidatingService calls both methods while it
 * decides how incoming records are applied.
 */
namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Parcels.Plot.OAD;
    using Lanlavik.PV.Common.Sync;
    using System.Collections.Generic;

    public class SyncOADPhytoValidatingRuleService : SyncRuleService<OADPhytoValidating, SyncOADPhytoValidatingMessageParameters>
    {
        /// <summary>
        /// The message of a record's sync error: the resource text of its message id (these messages name no value of the
        /// record).
        /// </summary>
        protected override string GetSyncMessage(OADPhytoValidating entity, SyncOADPhytoValidatingMessageParameters syncMessageParameters, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            return ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
        }

        /// <summary>
        /// Looks for another record, with a different Id, in the current domain that has the same
        /// farm, harvest year and OAD phyto kind. If several rows match, the loop leaves the Id of
        /// the last row read in Value; if none match, Value keeps whatever the new result holds.
        /// Example: incoming record X with farm F, year Y and kind K, plus a stored record S with
        /// the same three values, gives Value = S.Id.
        /// </summary>
        public static BusinessResult<System.Guid> CheckOADPhytoValidatingUnicity(OADPhytoValidating oADPhytoValidating)
        {
            BusinessResult<System.Guid> businessResult = new BusinessResult<System.Guid>();
            string sqlQuery =
                @"   SELECT
                                                                PV.OADPhytoValidating.Id 
                                                        FROM
                                                                PV.OADPhytoValidating 
                                                        WHERE   PV.OADPhytoValidating.FarmId = @FarmId 
                                                            AND PV.OADPhytoValidating.HarvestYearId = @HarvestYearId 
                                                            AND PV.OADPhytoValidating.OADPhytoKindId = @OADPhytoKindId
                                                            AND PV.OADPhytoValidating.Id <> @Id 
                                                            AND PV.OADPhytoValidating.DomainId = @DomainId ";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlQuery))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@Id", oADPhytoValidating.Id);
                    cmd.SetParam("@FarmId", oADPhytoValidating.FarmId);
                    cmd.SetParam("@HarvestYearId", oADPhytoValidating.HarvestYearId);
                    cmd.SetParam("@OADPhytoKindId", oADPhytoValidating.OADPhytoKindId);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Rows are read only if running the query did not already record an error.
                        if (businessResult.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                businessResult.Value = reader.GetGuidValue("Id");
                            }
                        }
                    }
                }
                // The session is completed only when both the query and the read succeeded.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Returns an empty successful result for a null or empty list. Each check call passes the
        /// record's linked id, the table and column to look it up in, and the message id and error
        /// kind to report. All four checks always run, and their violations are merged into one
        /// result.
        /// </summary>
        public BusinessResult CheckLinkedData(List<OADPhytoValidating> oADPhytoValidatingCollection)
        {
            var businessResult = new BusinessResult();

            if (oADPhytoValidatingCollection.IsNullOrEmpty())
            {
                return businessResult;
            }

            businessResult.Merge(CheckExistingData(
                oADPhytoValidatingCollection,
                oADValidating => oADValidating.FarmId,
                new SyncOADPhytoValidatingMessageParameters
                {
                    MessageId = "Core.Parcels.Plot.OAD.Message.DeletedOADPhytoValidatingFarmSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                },
                tableName: "PV.Farm",
                "FarmId"
                ));

            businessResult.Merge(CheckExistingData(
                oADPhytoValidatingCollection,
                oADValidating => oADValidating.HarvestYearId,
                new SyncOADPhytoValidatingMessageParameters
                {
                    MessageId = "Core.Parcels.Plot.OAD.Message.DeletedOADPhytoValidatingHarvestYearSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                },
                tableName: "PV.HarvestYear",
                "Id"
                ));

            // Both technician and prescriber are looked up in PV.Third, and both report the same
            // message id.
            businessResult.Merge(CheckExistingData(
                oADPhytoValidatingCollection,
                oADValidating => oADValidating.TechnicianId,
                new SyncOADPhytoValidatingMessageParameters
                {
                    MessageId = "Core.Parcels.Plot.OAD.Message.DeletedOADPhytoValidatingCompanyLaborSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                },
                tableName: "PV.Third",
                "Id"
                ));

            businessResult.Merge(CheckExistingData(
                oADPhytoValidatingCollection,
                oADValidating => oADValidating.PrescriberId,
                new SyncOADPhytoValidatingMessageParameters
                {
                    MessageId = "Core.Parcels.Plot.OAD.Message.DeletedOADPhytoValidatingCompanyLaborSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                },
                tableName: "PV.Third",
                "Id"
                ));

            return businessResult;
        }
    }
}
