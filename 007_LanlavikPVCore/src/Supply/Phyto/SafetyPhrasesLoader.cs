/*
 * Attaches safety phrases to supplies already held in a SuppliesContainer. Execute first reads the
 * link rows from PV.Supply_SafetyPhrase for every supply id in a single query, building a set of
 * distinct phrase ids and a per-supply list of ids. LoadSafetyPhrases then reads those phrases
 * from PV_System.SafetyPhrase with their localized text. Finally each supply's SafetyPhrases list
 * receives the matching phrase objects, one entry per link row. Both steps run in separate
 * DataAccessSessions that share one connection and business result.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    internal class SafetyPhrasesLoader
    {
        private readonly Data.BusinessResult _businessResult;
        private readonly Progiciel.Data.Connect _connect;


        public SafetyPhrasesLoader(Data.BusinessResult businessResult, Progiciel.Data.Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        public void Execute(SuppliesContainer suppliesContainer)
        {
            // Filters by @DomainId and by the batch of supply ids passed as a table-valued
            // parameter.
            string strSQLGetSafetyPhrasesId = @"SELECT SupplyId, SafetyPhraseId  FROM PV.Supply_SafetyPhrase
WHERE
    PV.Supply_SafetyPhrase.DomainId = @DomainId
 AND PV.Supply_SafetyPhrase.SupplyId IN (Select Id FROM @SupplyIds)
";

            // The set ensures a phrase used by several supplies is requested only once in the
            // second query.
            var safetyPhraseIds = new HashSet<int>();
            // Lists keep duplicates and row order, so a repeated link row yields a repeated phrase
            // on that supply.
            var supplySafetyPhrasesLink = new Dictionary<LookupSupply, List<int>>();
            using (var cus = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = cus.CreateSqlCommand(strSQLGetSafetyPhrasesId))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", suppliesContainer.Ids));

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The container's object is the key, so the phrases are attached to
                            // that instance later.
                            var lookupSupply = suppliesContainer.Get(rdr.GetValue<Guid>("SupplyId"));
                            int phraseId = rdr.GetValue<int>("SafetyPhraseId");
                            safetyPhraseIds.Add(phraseId);

                            if (supplySafetyPhrasesLink.ContainsKey(lookupSupply))
                            {
                                supplySafetyPhrasesLink[lookupSupply].Add(phraseId);
                            }
                            else
                            {
                                supplySafetyPhrasesLink[lookupSupply] = new List<int>() { phraseId };
                            }
                        }
                    }
                }
                // Completion is skipped once the shared result holds a failure.
                if (_businessResult.IsSuccess)
                    cus.Complete();
            }

            // This runs whatever the first query's outcome. An empty id set produces an empty
            // container and no additions.
            var safetyPhrasesContainer = LoadSafetyPhrases(safetyPhraseIds);
            foreach (var kvp in supplySafetyPhrasesLink)
            {
                // Get throws KeyNotFoundException when a linked id was not loaded, such as an id
                // outside the LanlavikDomainId domain. The cast assumes SafetyPhrases holds a
                // List<SafetyPhrase>.
                foreach (var phraseId in kvp.Value)
                {
                    ((List<SafetyPhrase>)kvp.Key.SafetyPhrases).Add(safetyPhrasesContainer.Get(phraseId));
                }
            }
        }

        private SafetyPhrasesContainer LoadSafetyPhrases(HashSet<int> safetyPhraseIds)
        {
            // If withDefaultLanguage is true, the select refers to SafetyPhraseRS_fr, which the
            // returned join text has to provide.
            string strResourceJoin = SqlQueryService.GetResourceStringJoin("PV_System.SafetyPhrase", "SafetyPhraseRS",
                out bool withDefaultLanguage);
            string strSQLGetSafetyPhrases = @"SELECT  PV_System.SafetyPhrase.Id AS Id,
        PV_System.SafetyPhrase.Code AS Code,
        PV_System.SafetyPhrase.Version,";

            // Example: when SafetyPhraseRS.Text is NULL, ISNULL falls back to
            // SafetyPhraseRS_fr.Text.
            if (withDefaultLanguage)
                strSQLGetSafetyPhrases += "ISNULL(SafetyPhraseRS.Text,SafetyPhraseRS_fr.Text) ";
            else
                strSQLGetSafetyPhrases += "SafetyPhraseRS.Text ";


            // The localized text is aliased Phrase, which is the column name the reader below asks
            // for.
            strSQLGetSafetyPhrases = strSQLGetSafetyPhrases +
                                     @" as Phrase 
FROM PV_System.SafetyPhrase
 " + strResourceJoin + @"WHERE PV_System.SafetyPhrase.Id IN (SELECT Id FROM @SafetyPhraseIds)
and PV_System.SafetyPhrase.DomainId = @LanlavikDomainId";
            var safetyPhrasesContainer = new SafetyPhrasesContainer();
            using (var cus = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = cus.CreateSqlCommand(strSQLGetSafetyPhrases))
                {
                    cmd.Parameters.Clear();
                    // The phrase table is filtered with @LanlavikDomainId rather than the
                    // @DomainId used for the link rows.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SafetyPhraseIds", safetyPhraseIds));

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var safetyPhrase = new SafetyPhrase();
                            safetyPhrase.Id = rdr.GetValue<int>("Id");
                            safetyPhrase.Code = rdr.GetStringValue("Code");
                            safetyPhrase.Phrase = rdr.GetStringValue("Phrase");
                            safetyPhrasesContainer.Add(safetyPhrase);
                        }
                    }
                }
                if (_businessResult.IsSuccess)
                    cus.Complete();
            }

            return safetyPhrasesContainer;
        }

        /// <summary>
        /// Maps safety phrase Id to the phrase; it is filled by LoadSafetyPhrases and read by
        /// Execute.
        /// </summary>
        private class SafetyPhrasesContainer
        {
            private readonly Dictionary<int, SafetyPhrase> _safetyPhrases;

            public SafetyPhrasesContainer()
            {
                _safetyPhrases = new Dictionary<int, SafetyPhrase>();
            }

            public void Add(SafetyPhrase phrase)
            {
                // Throws ArgumentException if two rows carry the same Id.
                _safetyPhrases.Add(phrase.Id, phrase);
            }

            internal SafetyPhrase Get(int phraseId)
            {
                // Throws KeyNotFoundException when the id is absent.
                return _safetyPhrases[phraseId];
            }
        }
    }
}
