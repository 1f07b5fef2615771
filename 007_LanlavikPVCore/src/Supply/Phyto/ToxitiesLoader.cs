/*
 * Sets toxicity flags on supplies already held in a SuppliesContainer. Execute reads the
 * PV.Supply_Toxicity link rows for the whole batch of supply ids, collecting the distinct toxicity
 * ids and a per-supply list. LoadToxicities then reads those ids from PV_System.Toxicity. Each
 * loaded toxicity's Id is cast to the Toxicities enum and OR-ed into the supply's
 * ToxicityDescription.Toxicities, so a toxicity Id is treated directly as a flag value. The two
 * steps use separate DataAccessSessions on the same connection and business result.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    internal class ToxitiesLoader
    {
        private readonly Data.BusinessResult _businessResult;
        private readonly Progiciel.Data.Connect _connect;


        public ToxitiesLoader(Data.BusinessResult businessResult, Progiciel.Data.Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        public void Execute(SuppliesContainer suppliesContainer)
        {
            // The supply ids are sent as a table-valued parameter, so a single query serves the
            // whole batch.
            string strSQLGetToxicitiesId = @"SELECT SupplyId, ToxicityId FROM PV.Supply_Toxicity
WHERE
    PV.Supply_Toxicity.DomainId = @DomainId
 AND PV.Supply_Toxicity.SupplyId IN (Select Id FROM @SupplyIds)
";

            // Each toxicity id is kept once, so the second query asks for it only once however
            // many supplies share it.
            var toxicityIds = new HashSet<int>();
            // Keeps every link row per supply; repeats are harmless here because OR-ing the same
            // flag twice changes nothing.
            var supplyToxicitiesLink = new Dictionary<LookupSupply, List<int>>();
            using (var cus = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = cus.CreateSqlCommand(strSQLGetToxicitiesId))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", suppliesContainer.Ids));

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var lookupSupply = suppliesContainer.Get(rdr.GetValue<Guid>("SupplyId"));
                            int phraseId = rdr.GetValue<int>("ToxicityId");
                            toxicityIds.Add(phraseId);

                            if (supplyToxicitiesLink.ContainsKey(lookupSupply))
                            {
                                supplyToxicitiesLink[lookupSupply].Add(phraseId);
                            }
                            else
                            {
                                supplyToxicitiesLink[lookupSupply] = new List<int>() { phraseId };
                            }
                        }
                    }
                }
                // The session is completed only while the shared result reports success.
                if (_businessResult.IsSuccess)
                    cus.Complete();
            }

            // This runs even after a failed first query; with no link rows the container is empty
            // and no flags change.
            var toxicitiesContainer = LoadToxicities(toxicityIds);
            foreach (var kvp in supplyToxicitiesLink)
            {
                var lookupSupply = kvp.Key;
                foreach (int phraseId in kvp.Value)
                {
                    // Throws KeyNotFoundException for a linked id that LoadToxicities did not
                    // return, such as one outside the LanlavikDomainId domain.
                    var toxicity = toxicitiesContainer.Get(phraseId);
                    // The flags are OR-ed onto the existing value, so bits already set are kept.
                    // Example: ids 1 and 4 on one supply turn 0 into 1 | 4 = 5.
                    lookupSupply.ToxicityDescription.Toxicities |=
                        (Toxicities)toxicity.Id;
                }
            }
        }

        private ToxicitiesContainer LoadToxicities(HashSet<int> toxicityIds)
        {
            // When withDefaultLanguage is true, the select reads ToxicityRS_fr, so the join text
            // must define that alias as well as ToxicityRS.
            string strResourceJoin =
                SqlQueryService.GetResourceStringJoin("PV_System.Toxicity", "ToxicityRS", out bool withDefaultLanguage);
            string strSQLGetToxicities = @"SELECT  PV_System.Toxicity.Id AS Id,
        PV_System.Toxicity.Code AS Code,
        PV_System.Toxicity.Version,";

            // Example: a NULL ToxicityRS.Text makes ISNULL return ToxicityRS_fr.Text.
            if (withDefaultLanguage)
                strSQLGetToxicities += "ISNULL(ToxicityRS.Text,ToxicityRS_fr.Text) ";
            else
                strSQLGetToxicities += "ToxicityRS.Text ";


            // The join text sits between FROM and WHERE, and the text column is aliased Name for
            // the reader. The filter uses @LanlavikDomainId, not @DomainId.
            strSQLGetToxicities = strSQLGetToxicities +
                                  @" as Name 
FROM PV_System.Toxicity
 " + strResourceJoin + @" WHERE PV_System.Toxicity.Id IN (SELECT Id FROM @ToxicityIds)
and PV_System.Toxicity.DomainId = @LanlavikDomainId";
            var toxicitiesContainer = new ToxicitiesContainer();
            using (var cus = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = cus.CreateSqlCommand(strSQLGetToxicities))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ToxicityIds", toxicityIds));

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var toxicity = new Toxicity();
                            // Execute uses this Id as the flag value; the link row's id and this
                            // Id are equal because Get looks up by it.
                            toxicity.Id = rdr.GetValue<int>("Id");
                            toxicity.Name = rdr.GetStringValue("Name");
                            toxicitiesContainer.Add(toxicity);
                        }
                    }
                }
                if (_businessResult.IsSuccess)
                    cus.Complete();
            }

            return toxicitiesContainer;
        }

        /// <summary>
        /// Maps toxicity Id to the loaded toxicity for Execute's lookups.
        /// </summary>
        private class ToxicitiesContainer
        {
            private readonly Dictionary<int, Toxicity> _toxicities;

            public ToxicitiesContainer()
            {
                _toxicities = new Dictionary<int, Toxicity>();
            }

            public void Add(Toxicity toxicity)
            {
                // Throws ArgumentException on a duplicate Id.
                _toxicities.Add(toxicity.Id, toxicity);
            }

            public Toxicity Get(int id)
            {
                // Throws KeyNotFoundException when the id was not loaded.
                return _toxicities[id];
            }
        }
    }
}
