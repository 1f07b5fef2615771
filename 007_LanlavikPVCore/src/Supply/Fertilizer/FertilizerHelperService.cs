/*
 * Resolves fertilizer supplies to database IDs and lists fertilizer names, on top of the generic
 * supply helper, and gives that helper its fertilizer rule service. Each query follows the same
 * path: open a data-access session bound to a BusinessResult, build a parameterized SQL command
 * joining PV.Fertilizer to PV.Supply on both id and DomainId, and read the rows. The session is
 * then completed only while the result holds no violations. Supply names are compared ignoring
 * case and accents. The domain filter comes from either the Lanlavik domain or the current domain,
 * depending on the lookup.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Fertilizer;
using System.Collections.Generic;
using System.ServiceModel;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Fertilizer implementation of SupplyHelperService.
    /// </summary>
    public class FertilizerHelperService : SupplyHelperService<global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer>
    {


        /// <inheritdoc/>
        protected override SupplyRuleService<global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer> MakeRuleService()
        {
            // Gives the generic helper its fertilizer-specific rule service, and a new instance is
            // created on each call.
            return new FertilizerRuleService();
        }

        /// <inheritdoc/>
        /// <remarks>
        /// <para>Catching ExceptionReference check of <see cref="SupplyHelperService{T}.GetRecognizedId(global::Lanlavik.PV.Common.Supply.Supply, DataKinds)"/>.</para>
        /// </remarks>
        public override BusinessResult<Guid> GetRecognizedId(global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer supply, global::Lanlavik.PV.Common.DataKinds dataKind)
        {
            // The base check runs first, and any violation it reports skips the database lookup,
            // so the result is returned as it is.
            BusinessResult<Guid> result = base.GetRecognizedId(supply, dataKind);
            if (!result.HasViolations())
            {
                using (DataAccessSession<SqlDataExceptionHandlerSupply> session = new(result))
                {
                    // A row matches when its supply name equals the given one ignoring case and
                    // accents, so 'Urée' and 'uree' match. The fertilizer must also belong either
                    // to the given farm group or to no farm group.
                    const string commandText = @"SELECT PV.Fertilizer.FertilizerId
                                   FROM PV.Fertilizer 
                                   INNER JOIN PV.Supply ON (PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId)
                                   WHERE PV.Supply.Name COLLATE Latin1_General_CI_AI = @SupplyName COLLATE Latin1_General_CI_AI
                                   AND (PV.Fertilizer.FarmGroupId = @FarmGroupId OR PV.Fertilizer.FarmGroupId IS NULL)
                                   AND PV.Supply.DomainId = @DomainId;";

                    using (DataAccessCommand command = session.CreateSqlCommand(commandText))
                    {
                        command.SetParam("@SupplyName", supply.SupplyDescription.Name);
                        command.SetParam("@FarmGroupId", supply.Description.FarmGroupId);
                        // Referential lookups search the Lanlavik domain, and every other data
                        // kind searches the current domain.
                        if (dataKind == DataKinds.Referential)
                        {
                            command.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                        }
                        else
                        {
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        }
                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            // Only the first returned row is used, and if no row comes back, Value
                            // keeps whatever the base call left in it.
                            if (!result.HasViolations() && reader.Read())
                            {
                                result.Value = reader.GetGuidValue("FertilizerId");
                            }
                        }
                    }

                    if (!result.HasViolations())
                        session.Complete();
                }
            }

            return result;
        }


        /// <summary>
        /// Looks up the FertiFertilizerId of the same-named fertilizer among rows without a farm
        /// group in the Lanlavik domain, whatever the caller's current domain is. No base check
        /// runs before the query.
        /// </summary>
        protected BusinessResult<Guid> GetFertiFertilizerReferentialId(global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            BusinessResult<Guid> result = new();
            using (DataAccessSession<SqlDataExceptionHandlerSupply> session = new(result))
            {
                const string commandText = @"SELECT PV.Fertilizer.FertiFertilizerId
                                   FROM PV.Fertilizer 
                                   INNER JOIN PV.Supply ON (PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId)
                                   WHERE PV.Supply.Name COLLATE Latin1_General_CI_AI = @SupplyName COLLATE Latin1_General_CI_AI
                                   AND PV.Fertilizer.FarmGroupId IS NULL
                                   AND PV.Supply.DomainId = @DomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(commandText))
                {
                    command.SetParam("@SupplyName", fertilizer.SupplyDescription.Name);
                    command.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Value is assigned only from the first row and only while no violation is
                        // recorded, and otherwise it stays unset.
                        if (!result.HasViolations() && reader.Read())
                        {
                            result.Value = reader.GetGuidValue("FertiFertilizerId");
                        }
                    }

                    if (!result.HasViolations())
                        session.Complete();
                }
            }
            return result;
        }


        /// <summary>
        /// Collects the names of fertilizers tied to any of the given farm groups in the current
        /// domain. Rows with a NULL FarmGroupId are never returned, because NULL cannot match the
        /// IN list.
        /// </summary>
        public static BusinessResult<HashSet<string>> GetFertilizerNames(HashSet<Guid> farmGroupIds)
        {
            HashSet<string> fertiSupplyNames = null;
            BusinessResult<HashSet<string>> result = new();
            // When IsNullOrEmpty reports true, no query runs and Value ends up null rather than an
            // empty set.
            if (!farmGroupIds.IsNullOrEmpty())
            {
                using (DataAccessSession<SqlDataExceptionHandlerSupply> session = new DataAccessSession<SqlDataExceptionHandlerSupply>(result))
                {
                    const string cmdText = @"SELECT 
                                                PV.Supply.Name
                                            FROM PV.Supply
                                            INNER JOIN PV.Fertilizer
                                                ON PV.Supply.Id = PV.Fertilizer.FertilizerId
                                                AND PV.Supply.DomainId = PV.Fertilizer.DomainId
                                            WHERE PV.Supply.DomainId = @DomainId
                                                AND PV.Fertilizer.FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";
                    using (DataAccessCommand command = session.CreateSqlCommand(cmdText))
                    {
                        /* Setting parameters */
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // The IDs are passed as a table-valued parameter, and the IN subquery
                        // reads them through its Id column.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            // The set absorbs duplicates, so a name shared by several farm groups
                            // appears once. It uses the default string comparer, so names that
                            // differ only in case stay distinct, unlike in the SQL lookups above.
                            fertiSupplyNames = new HashSet<string>();
                            while (reader.Read())
                            {
                                string name = reader.GetStringValue("Name");
                                fertiSupplyNames.Add(name);
                            }
                        }
                    }
                    
                    /* Only calling when no errors occurs */
                    if (result.IsSuccess)
                        session.Complete();
                }
            }
            // Value is null unless the reader was opened, in which case it holds the set, possibly
            // empty.
            result.Value = fertiSupplyNames;
            return result;
        }
    }
}
