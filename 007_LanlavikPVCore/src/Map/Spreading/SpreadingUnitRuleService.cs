/*
 * Validates a SpreadingUnit. The shared field rules run first. Then, only when a land lender is
 * set, two database lookups on the caller's Connect each add an error on the LandLenderId field if
 * they find no matching row. Errors are added to the BusinessResult and do not stop processing, so
 * both lender checks always run together. The connection is used as given and is never opened or
 * closed here.
 */
#region Usings
using System;
using System.Globalization;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Third;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;

using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;
#endregion Usings

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe SpreadingUnitRuleService.
    /// </summary>
    public static class SpreadingUnitRuleService
    {
        #region Public methods
        /// <summary>
        /// Vérifie le SpreadingUnit.
        /// </summary>
        /// <param name="spreadingUnit">Le SpreadingUnit.</param>
        /// <param name="businessResult">Le businessResult.</param>
        /// <param name="connect">La connection.</param>
        public static void CheckSpreadingUnit(SpreadingUnit spreadingUnit, BusinessResult businessResult, Connect connect)
        {
            // The shared rules run before any database access and run whether or not a lender is
            // set.
            SpreadingUnitRule.CheckSpreadingUnit(spreadingUnit, businessResult);
            // Rule: [Vérification Tiers prêteur] DM-60318 : The lender must be an effluent producer-receiver or not be defined
            if (GuidHelper.IsNullOrEmpty(spreadingUnit.LandLenderId))
            {
                // When the helper reports the lender id as null or empty, the lender is optional
                // and both lookups are skipped. The private methods read LandLenderId.Value and
                // rely on this return having been taken otherwise.
                return;
            }
            // Each check adds its own error, so a lender can get both the type error and the
            // structure error.
            CheckLandLenderIsEffluentProducerReceiver(spreadingUnit, businessResult, connect);
            CheckLandLenderFarmOrCompany(spreadingUnit, businessResult, connect);
        }

        #endregion Public methods
        #region Private methods
        /// <summary>
        /// Vérifie le SpreadingUnit.
        /// </summary>
        /// <param name="spreadingUnit">Le SpreadingUnit.</param>
        /// <param name="businessResult">Le businessResult.</param>
        /// <param name="connect">La connection.</param>
        private static void CheckLandLenderIsEffluentProducerReceiver(SpreadingUnit spreadingUnit, BusinessResult businessResult, Connect connect)
        {
            // The query returns the ThirdId only when that third has the effluent
            // producer-receiver kind within the current domain. A third with other kinds, or one
            // in another domain, returns no row.
            string sqlQuery = @"SELECT ThirdId
                                FROM PV.Third_ThirdKind
                                WHERE PV.Third_ThirdKind.ThirdId = @ThirdId
                                AND PV.Third_ThirdKind.ThirdKindId = @ThirdKindId
                                AND PV.Third_ThirdKind.DomainId = @DomainId";

            using (var command = connect.CreateSqlCommand(sqlQuery))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", spreadingUnit.LandLenderId.Value));
                // The enum member carries its id as a string value. It is parsed here with the
                // invariant culture so the parse does not depend on the thread culture.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(ThirdKinds.is_effluent_producer_receiver), CultureInfo.InvariantCulture)));
                // This parameter must supply the @DomainId that the query filters on.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // ExecuteScalar returns the first column of the first row, or null when the query
                // returns no rows.
                object result = command.ExecuteScalar();
                // Rule: [Vérification Tiers prêteur] DM-60318 : The lender must be an effluent producer-receiver
                if (result == null)
                {
                    // The error is attached to the LandLenderId property through the expression
                    // and uses the given resource key for its text.
                    businessResult.AddError(() => spreadingUnit.LandLenderId, BusinessErrorKinds.FieldRef.FieldRefBase, "Core.Map.Spreading.Message.LandLenderTypeError");
                }
            }
        }

        /// <summary>
        /// Vérifie le SpreadingUnit.
        /// </summary>
        /// <param name="spreadingUnit">Le SpreadingUnit.</param>
        /// <param name="businessResult">Le businessResult.</param>
        /// <param name="connect">La connection.</param>
        private static void CheckLandLenderFarmOrCompany(SpreadingUnit spreadingUnit, BusinessResult businessResult, Connect connect)
        {
            // The derived table resolves the farm's FarmGroupId in the domain. The lender matches
            // if its own FarmGroupId is that group, or if its CompanyId is the company of that
            // group. For example, a lender with FarmGroupId G2 but the same CompanyId as group G1
            // passes for a farm in G1. If the farm is not found, the derived table is empty, the
            // cross join yields nothing, and the error is raised.
            string sqlQuery = @" SELECT ExternalThirdId
                              FROM PV.ExternalThird,
                                    (SELECT FarmGroupId FROM
                                        PV.Farm WHERE PV.Farm.FarmId = @FarmId
                                        AND PV.Farm.DomainId = @DomainId
                                    )AS SpreadingUnitFarm
                              WHERE PV.ExternalThird.ExternalThirdId = @ThirdId
                                    AND PV.ExternalThird.DomainId = @DomainId
                                    AND(PV.ExternalThird.FarmGroupId = SpreadingUnitFarm.FarmGroupId
                                        OR PV.ExternalThird.CompanyId IN(
                                                SELECT CompanyId FROM PV.FarmGroup 
                                                WHERE PV.FarmGroup.Id = SpreadingUnitFarm.FarmGroupId 
                                                AND PV.FarmGroup.DomainId = @DomainId))";

            using (var command = connect.CreateSqlCommand(sqlQuery))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", spreadingUnit.LandLenderId.Value));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", spreadingUnit.FarmId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // Rule: [Vérification Structure Tiers prêteur] DM-60322 : The lender must belong to the FarmGroup or the Company of the farm
                object result = command.ExecuteScalar();
                // A null result means neither the group link nor the company link matched.
                if (result == null)
                {
                    businessResult.AddError(() => spreadingUnit.LandLenderId, BusinessErrorKinds.FieldRef.FieldRefBase, "Core.Map.Spreading.Message.LandLenderFarmOrCompanyError");
                }
            }
        }

        #endregion Private methods
    }
}
