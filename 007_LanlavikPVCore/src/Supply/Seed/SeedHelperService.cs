/*
 * Provides the seed-specific parts of the generic supply helper. It plugs in a seed rule service,
 * lists the supply names linked to seeds of given farm groups, and extends id recognition so a
 * seed is matched to a variety by variety code, then by harvest name. Each query runs inside a
 * DataAccessSession that is bound to the BusinessResult being returned. That session is completed
 * only when the result reports success or no violations. GetRecognizedId first relies on the base
 * recognition and queries varieties only when that yields no id.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.Supply.Seed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Service helper Seed
    /// </summary>
    public class SeedHelperService : SupplyHelperService<PV.Common.Supply.Seed.Seed>
    {
        #region Constructor
        //Utiliser implicitement le constructeur qui appel base()
        #endregion

        /// <summary>
        /// Récupère une instance de la classe service de répértoire des règles.
        /// </summary>
        /// <returns>PV.Core.Supply.SupplyRuleService</returns>
        protected override SupplyRuleService<PV.Common.Supply.Seed.Seed> MakeRuleService()
        {
            // The base class obtains its rule service through this override, so seeds are checked
            // by SeedRuleService rather than the generic supply rules.
            return new SeedRuleService();
        }

        /// <summary>
        /// Récupère les nom de semences des groupes de ferme exploitation.
        /// </summary>
        /// <param name="farmGroupIds"></param>
        /// <returns></returns>
        public static BusinessResult<HashSet<string>> GetSeedNames(HashSet<Guid> farmGroupIds)
        {
            // Stays null when farmGroupIds is null or empty, so in that case the caller gets a
            // result whose Value is null rather than an empty set.
            HashSet<string> seedNames = null;
            BusinessResult<HashSet<string>> dataAccessResult = new BusinessResult<HashSet<string>>();

            if (!farmGroupIds.IsNullOrEmpty())
            {
                using DataAccessSession<SqlDataExceptionHandlerSupply> dataAccessSession = new(dataAccessResult);
                {
                    // Attention la jointture avec PV.Seed doit se faire en INNER et non en LEFT //INTERDIT
                    // pour ne sélectionner que les items qui sont des semences.
                    string selectQuery = @" SELECT 
                                            PV.Supply.Name
                                        FROM PV.Supply
                                        INNER JOIN PV.Seed
                                            ON PV.Supply.Id = PV.Seed.SeedId
                                            AND PV.Supply.DomainId = PV.Seed.DomainId
                                        WHERE PV.Supply.DomainId = @DomainId
                                            AND PV.Seed.FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";

                    using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(selectQuery))
                    {
                        // Names are searched only in the current domain; the Lanlavik reference
                        // domain is not searched here.
                        dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // The group ids are sent as a table-valued parameter that the IN subquery
                        // reads, so any number of groups needs a single query.
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                        using DataAccessReaderResult dataReader = dataAccessCommand.ExecuteReader();
                        {
                            // Created only once the reader is open; a name shared by several seeds
                            // is kept once by the set.
                            seedNames = new HashSet<string>();

                            while (dataReader.Read())
                            {
                                string thisSeedName = dataReader.GetStringValue("Name");
                                seedNames.Add(thisSeedName);
                            }
                        }
                    }

                    if (dataAccessResult.IsSuccess)
                    {
                        // The session is completed only when no error was recorded in
                        // dataAccessResult during the read.
                        dataAccessSession.Complete();
                    }
                }
            }

            // Assigned whatever the outcome, so callers should check IsSuccess before using Value.
            dataAccessResult.Value = seedNames;
            return dataAccessResult;
        }

        /// <summary>
        /// Récupérer l'id de l'item.
        /// </summary>
        /// <param name="supply"></param>
        /// <param name="dataKind"></param>
        /// <returns></returns>
        public override BusinessResult<System.Guid> GetRecognizedId(PV.Common.Supply.Seed.Seed supply, PV.Common.DataKinds dataKind)
        {
            // Generic supply recognition runs first; the variety queries below run only when it
            // reports no violations and returns no id.
            BusinessResult<System.Guid> dataAccessResult = base.GetRecognizedId(supply, dataKind);
            string selectQuery = string.Empty;
            List<System.Guid> idList = new List<System.Guid>();

            if (!dataAccessResult.HasViolations())
            {
                // ATTENTION SupplyDescription.Code est une propriété qui concerne le Code de la variété
                // et non le Code de l'item, nous ne pouvons donc chercher dans le référentiel de l'Lanlavik avec la même opération que pour les Supply
                if (dataKind == DataKinds.DataRef)
                {
                    // For reference data, a lookup in the current domain is tried first through a
                    // recursive call with DataKinds.Data. The Lanlavik domain is searched below
                    // only if that call finds nothing. For example, a seed already known locally
                    // returns its local id, and the reference domain is never queried.
                    dataAccessResult = GetRecognizedId(supply, DataKinds.Data);
                }

                if (dataAccessResult.Value.IsNullOrEmpty())
                {
                    using DataAccessSession<SqlDataExceptionHandlerSeed> dataAccessHelper = new DataAccessSession<SqlDataExceptionHandlerSeed>(dataAccessResult);
                    // Without a variety code the code lookup is skipped and idList stays empty, so
                    // the name lookup below decides the result.
                    if (!supply.SupplyDescription.Code.IsNullOrEmpty())
                    {
                        selectQuery = @"SELECT PV.Variety.VarietyId as Id
                                   FROM PV.Variety 
                                   INNER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Variety.VarietyId AND PV.Harvest.DomainId = PV.Variety.DomainId)
                                   WHERE PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                   AND PV.Variety.Code = @Code
                                   AND PV.Variety.DomainId = @DomainId;";


                        using (DataAccessCommand dataAccessCommand = dataAccessHelper.CreateSqlCommand(selectQuery))
                        {
                            dataAccessCommand.SetParam("@Code", supply.SupplyDescription.Code);
                            dataAccessCommand.SetParam("@BotanicalSpeciesId", supply.BotanicalSpecies.Id);
                            if (dataKind == DataKinds.DataRef)
                            {
                                // Reference data is matched against the Lanlavik domain, while
                                // other data is matched against the current domain.
                                dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                            }
                            else
                            {
                                dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            }
                            using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                            {
                                // Only the first matching row is read, so idList holds at most one
                                // id after this block.
                                if (!dataAccessResult.HasViolations() && dataAccessReaderResult.Read())
                                {
                                    idList.Add(dataAccessReaderResult.GetGuidValue("Id"));
                                }
                            }
                        }
                    }
                    if (dataAccessResult.IsSuccess)
                    {
                        // A match on variety code wins; otherwise the variety is searched by
                        // harvest name within the same botanical species and domain.
                        if (idList.Count == 1)
                        {
                            dataAccessResult.Value = idList.First();
                        }
                        else
                        {
                            selectQuery = @"SELECT PV.Variety.VarietyId as Id
                                   FROM PV.Variety 
                                   INNER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Variety.VarietyId AND PV.Harvest.DomainId = PV.Variety.DomainId)
                                   WHERE PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                   AND PV.Harvest.Name = @Name
                                   AND PV.Variety.DomainId = @DomainId";

                            if (idList.Count > 1)
                            {
                                selectQuery += " AND PV.Variety.VarietyId IN (Select Id from @Ids)";
                            }
                            selectQuery += ";";

                            using (DataAccessCommand dataAccessCommand = dataAccessHelper.CreateSqlCommand(selectQuery))
                            {
                                dataAccessCommand.SetParam("@Name", supply.SupplyDescription.Name);
                                dataAccessCommand.SetParam("@BotanicalSpeciesId", supply.BotanicalSpecies.Id);
                                dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", idList));
                                if (dataKind == DataKinds.DataRef)
                                {
                                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                                }
                                else
                                {
                                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                }
                                using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                                {
                                    if (!dataAccessResult.HasViolations() && dataAccessReaderResult.Read())
                                    {
                                        // The first row found by name becomes the id; if no row
                                        // matches, Value keeps what the earlier steps left.
                                        dataAccessResult.Value = dataAccessReaderResult.GetGuidValue("Id");
                                    };
                                }
                            }
                        }
                    }

                    if (!dataAccessResult.HasViolations())
                    {
                        // Completion depends on the absence of violations, so a failed lookup
                        // leaves the session uncompleted.
                        dataAccessHelper.Complete();
                    };
                }
            }

            return dataAccessResult;
        }
    }
}
