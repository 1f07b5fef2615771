/*
 * Attaches risk phrases to supplies already held in a SuppliesContainer, using two database round
 * trips. Execute first reads the link rows for the given supplies, collecting the distinct phrase
 * ids and, for each supply, its ids in row order. LoadRiskPhrases then fetches each of those
 * phrases once, with localized text. Execute appends the resulting phrase objects to each supply's
 * RiskPhrases list, so supplies that share a phrase also share one RiskPhrase instance. Each step
 * opens its own DataAccessSession on the same connection and business result, and completes it
 * only while that shared result reports success.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    internal class RiskPhrasesLoader
    {
        private readonly Data.BusinessResult _businessResult;
        private readonly Progiciel.Data.Connect _connect;


        public RiskPhrasesLoader(Data.BusinessResult businessResult, Progiciel.Data.Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        public void Execute(SuppliesContainer suppliesContainer)
        {
            // The supply ids go in as a table-valued parameter, so one query covers the whole
            // batch however many supplies the container holds.
            string strSQLGetRiskPhrasesId = @"SELECT SupplyId, RiskPhraseId FROM PV.Supply_RiskPhrase
WHERE
    PV.Supply_RiskPhrase.DomainId = @DomainId
 AND PV.Supply_RiskPhrase.SupplyId IN (Select Id FROM @SupplyIds)
";

            // Keeps each phrase id once, so a phrase linked to many supplies is fetched only once
            // in LoadRiskPhrases.
            var riskPhraseIds = new HashSet<int>();
            // Keeps every link row for each supply, repeats included, so a phrase lands in a
            // supply's list as many times as the query returns it.
            var supplyRiskPhrasesLink = new Dictionary<LookupSupply, List<int>>();
            using (var cus = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = cus.CreateSqlCommand(strSQLGetRiskPhrasesId))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", suppliesContainer.Ids));

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The object returned by the container is used as the dictionary key,
                            // so the phrases are later added to that same instance.
                            var lookupSupply = suppliesContainer.Get(rdr.GetValue<Guid>("SupplyId"));
                            int phraseId = rdr.GetValue<int>("RiskPhraseId");
                            riskPhraseIds.Add(phraseId);

                            if (supplyRiskPhrasesLink.ContainsKey(lookupSupply))
                            {
                                supplyRiskPhrasesLink[lookupSupply].Add(phraseId);
                            }
                            else
                            {
                                supplyRiskPhrasesLink[lookupSupply] = new List<int>() { phraseId };
                            }
                        }
                    }
                }
                // The session is left uncompleted when the shared result already reports a
                // failure.
                if (_businessResult.IsSuccess)
                    cus.Complete();
            }

            // This runs even if the first query failed; with no link rows it sends an empty id
            // table and gets back an empty container.
            var riskPhrasesContainer = LoadRiskPhrases(riskPhraseIds);
            foreach (var kvp in supplyRiskPhrasesLink)
            {
                // Get throws KeyNotFoundException for a linked id that the second query did not
                // return, for example one outside the LanlavikDomainId domain. The cast requires
                // RiskPhrases to actually hold a List<RiskPhrase>.
                foreach (var phraseId in kvp.Value)
                {
                    ((List<RiskPhrase>)kvp.Key.RiskPhrases).Add(riskPhrasesContainer.Get(phraseId));
                }
            }
        }

        private RiskPhrasesContainer LoadRiskPhrases(HashSet<int> riskPhraseIds)
        {
            // When withDefaultLanguage comes back true, the select also reads RiskPhraseRS_fr, so
            // the returned join text must define that alias as well as RiskPhraseRS.
            string strResourceJoin =
                SqlQueryService.GetResourceStringJoin("PV_System.RiskPhrase", "RiskPhraseRS", out bool withDefaultLanguage);
            string strSQLGetRiskPhrases = @"SELECT  PV_System.RiskPhrase.Id AS Id,
        PV_System.RiskPhrase.Code AS Code,
        PV_System.RiskPhrase.Version,
        PV_System.RiskPhrase.MixtureKind, ";

            // Example: if RiskPhraseRS.Text is NULL for a phrase, ISNULL returns
            // RiskPhraseRS_fr.Text in its place.
            if (withDefaultLanguage)
                strSQLGetRiskPhrases += "ISNULL(RiskPhraseRS.Text,RiskPhraseRS_fr.Text) ";
            else
                strSQLGetRiskPhrases += "RiskPhraseRS.Text ";


            // The join text is spliced in between FROM and WHERE. The filter uses
            // @LanlavikDomainId, not the @DomainId used for the link rows.
            strSQLGetRiskPhrases = strSQLGetRiskPhrases +
                                   @" as Text 
FROM PV_System.RiskPhrase
 " + strResourceJoin + @" WHERE PV_System.RiskPhrase.Id IN (SELECT Id FROM @RiskPhraseIds)
and PV_System.RiskPhrase.DomainId = @LanlavikDomainId";
            var riskPhrasesContainer = new RiskPhrasesContainer();
            using (var cus = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = cus.CreateSqlCommand(strSQLGetRiskPhrases))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@RiskPhraseIds", riskPhraseIds));

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var riskPhrase = new RiskPhrase();
                            riskPhrase.Id = rdr.GetValue<int>("Id");
                            riskPhrase.Code = rdr.GetStringValue("Code");
                            riskPhrase.Phrase = rdr.GetStringValue("Text");
                            riskPhrase.MixtureKind = rdr.GetValue<int>("MixtureKind");
                            // A NULL Version stays null; any other integer is cast to the enum
                            // without a range check.
                            riskPhrase.Version = (RiskAndSecurityPhraseVersions?)rdr.GetNullableValue<int>("Version");
                            riskPhrasesContainer.Add(riskPhrase);
                        }
                    }
                }
                if (_businessResult.IsSuccess)
                    cus.Complete();
            }

            return riskPhrasesContainer;
        }

        /// <summary>
        /// Maps phrase Id to the phrase; LoadRiskPhrases fills it and Execute reads from it.
        /// </summary>
        private class RiskPhrasesContainer
        {
            private readonly Dictionary<int, RiskPhrase> _riskPhrases;

            public RiskPhrasesContainer()
            {
                _riskPhrases = new Dictionary<int, RiskPhrase>();
            }

            public void Add(RiskPhrase phrase)
            {
                // Dictionary.Add throws ArgumentException if the query returns the same Id twice.
                _riskPhrases.Add(phrase.Id, phrase);
            }

            internal RiskPhrase Get(int phraseId)
            {
                // Throws KeyNotFoundException for an id that was never added.
                return _riskPhrases[phraseId];
            }
        }
    }
}
