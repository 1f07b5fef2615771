/*
 * Provides the synchronisation rules for OADValidating records. GetSyncMessage fills a resource
 * template with the OAD kind, farm name and harvest year. The farm and year are loaded through the
 * base class lookup caches using the given connection. CheckOADValidatingUnicity searches
 * PV.OADValidating, within the current domain, for another row with the same OAD kind, farm and
 * harvest year, and returns that row's Id. CheckLinkedData runs three existence checks through the
 * inherited CheckExistingData and merges their results into one BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// SynchroOADValidatingRuleService
    /// </summary>
    public class SyncOADValidatingRuleService : SyncRuleService<PV.Common.Fertilizing.OADValidating, SyncOADValidatingMessageParameters>
    {
        /// <summary>
        /// Récupère le message de synchronisation d'une OADValidating.
        /// </summary>
        /// <param name="entity">OADValidating.</param>
        /// <param name="syncMessageParameters">Paramètres du message de synchronisation.</param>
        /// <param name="connect">ProgicielConnect.</param>
        /// <param name="businessResult">Résultat d'affaire pour les exceptions</param>
        protected override string GetSyncMessage(PV.Common.Fertilizing.OADValidating entity, SyncOADValidatingMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "entity");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            string syncMessage = string.Empty;
            object[] msgParams = null;
            string farmName = null;

            // The resource text becomes the format template, so its placeholders must line up with
            // msgParams below.
            syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Both lookups run for every error kind, before ErrorKind is tested, and share the
            // caller's connection and businessResult.
            LookupFarm lookupFarm = Third.LoadThirdService.GetFarm(entity.FarmId, GetLookupCache<LookupFarm>(), connect, businessResult);

            Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear lookupHarvestYear = List.LoadListService.GetHarvestYear(entity.HarvestYearId, GetLookupCache<Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear>(), connect, businessResult);

            // This is nullable so that an unknown harvest year passes null, which string.Format
            // renders as an empty string.
            int? reportYear = null;
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                if (lookupFarm != null)
                {
                    farmName = lookupFarm.Name;
                }

                if (lookupHarvestYear != null)
                {
                    reportYear = lookupHarvestYear.YearId;
                }

                // The argument order fixes the placeholders: {0} is the OAD kind, {1} the farm
                // name and {2} the year. With template "A {0} B {1} C {2}", a missing farm and
                // year Y, the result is "A <kind> B  C Y".
                msgParams = new object[] { entity.OADValidateFertilizingKind, farmName, reportYear };
            }

            // For other error kinds no arguments are passed, so the template must have no
            // placeholders or formatting fails.
            syncMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, syncMessage, msgParams ?? new object[0]);

            return syncMessage;
        }

        /// <summary>
        /// Vérification de l'unicité d'une OAD (Exploitation, type d'OAD, ID millésime)
        /// </summary>
        /// <param name="oADValidating">OADValidating</param>
        public static BusinessResult<Guid> CheckOADValidatingUnicity(PV.Common.Fertilizing.OADValidating oADValidating)
        {
            ParameterHelper.CheckNullParameter(oADValidating, "oADValidating");

            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();

            string sqlRequest = string.Empty;

            // The session is bound to businessResult, and the query only runs inside it.
            using (DataAccessSession<SqlDataExceptionHandlerOADValidating> dataSession = new DataAccessSession<SqlDataExceptionHandlerOADValidating>(businessResult))
            {
                // Rows are matched on kind, farm, harvest year and domain. The record's own Id is
                // excluded, so a record that is already stored does not count as its own
                // duplicate.
                sqlRequest = @"   SELECT
                                                                PV.OADValidating.Id 
                                                        FROM
                                                                PV.OADValidating 
                                                        WHERE
                                                                PV.OADValidating.OADFertilizingId = @OADFertilizingId 
                                                            AND PV.OADValidating.FarmId = @FarmId 
                                                            AND PV.OADValidating.HarvestYearId = @HarvestYearId 
                                                            AND PV.OADValidating.Id <> @Id 
                                                            AND PV.OADValidating.DomainId = @DomainId ";

                using (Data.SqlClient.DataAccessCommand cmd = dataSession.CreateSqlCommand(sqlRequest))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@Id", oADValidating.Id);
                    // The OAD kind enum is compared through its string value
                    // (EnumHelperPV.StringValueOf), not its numeric value.
                    cmd.SetParam("@OADFertilizingId", EnumHelperPV.StringValueOf(oADValidating.OADValidateFertilizingKind));
                    cmd.SetParam("@FarmId", oADValidating.FarmId);
                    cmd.SetParam("@HarvestYearId", oADValidating.HarvestYearId);


                    using (Data.SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Rows are read only if the command ran without error.
                        if (businessResult.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                // If several rows match, the last Id read is kept. If none match,
                                // Value keeps its default empty Guid, which
                                // SyncOADValidatingService.CheckSwitchableEntities treats as "no
                                // duplicate".
                                businessResult.Value = reader.GetGuidValue("Id");
                            }
                        }
                    }
                }

                // The session is completed only on success. Otherwise it is disposed without
                // Complete being called.
                if (businessResult.IsSuccess)
                    dataSession.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Vérification des règles d'intégrité lors d'une suppression
        /// </summary>
        /// <param name="oADValidatings">Collection d'OADValidatings.</param>
        public BusinessResult CheckLinkedData(OADValidatingCollection oADValidatings)
        {
            ParameterHelper.CheckNullParameter(oADValidatings, "oADValidatings");

            BusinessResult businessResult = new BusinessResult();

            // An empty collection skips every check and returns a result with no violations.
            // Otherwise each check picks a key (FarmId, HarvestYearId, ThirdId) and compares it
            // with a table and column (PV.Farm.FarmId, PV.HarvestYear.Id, PV.Third.Id). Each check
            // is tagged DescriptionDataDeleted, and SyncOADValidatingService relies on that tag to
            // collect the violating Ids.
            if (oADValidatings.Any())
            {
                //Vérification de l'existence de l'exploitation agricole de l'OAD
                businessResult.Merge(CheckExistingData(oADValidatings, (oADValidating) => oADValidating.FarmId, new SyncOADValidatingMessageParameters { MessageId = "Core.Fertilizing.OADValidating.Message.DeletedOADValidatingFarmSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Farm", "FarmId"));

                //Vérification de l'existence de l'année de l'OAD
                businessResult.Merge(CheckExistingData(oADValidatings, (oADValidating) => oADValidating.HarvestYearId, new SyncOADValidatingMessageParameters { MessageId = "Core.Fertilizing.OADValidating.Message.DeletedOADValidatingHarvestYearSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id"));

                //Vérification de l'existence de la société de travaux de l'OAD
                businessResult.Merge(CheckExistingData(oADValidatings, (oADValidating) => oADValidating.ThirdId, new SyncOADValidatingMessageParameters { MessageId = "Core.Fertilizing.OADValidating.Message.DeletedOADValidatingCompanyLaborSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Third", "Id"));
            }

            return businessResult;
        }
    }
}
