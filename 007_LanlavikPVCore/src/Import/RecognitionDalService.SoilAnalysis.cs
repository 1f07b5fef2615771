/*
 * Matches imported recognition items (countries, equipment, soil analyses, varieties, operations
 * and motivations) against existing database rows by exact field comparison, and marks each item
 * Recognized, Duplicated or NotRecognized. Each public method asks a paired private builder for a
 * SELECT text. Its WHERE clause starts with a domain filter and gains one AND clause per known
 * key. The method then runs that one command once per pending item, rebinding parameters from the
 * item's fields each time. The key-to-clause mapping in a builder and the key-to-parameter mapping
 * in its caller must stay in step, because every placeholder in the text needs a bound value. The
 * input list is updated in place and returned as the result value, and SQL errors are recorded on
 * the result rather than thrown.
 */
namespace Lanlavik.PV.Core.Import 
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Data;
    using Data.SqlClient;
    using Progiciel.Data;
    using Lanlavik.PV.Common;
    using Common.DalTools;
    using Common.Import;
    using System.Transactions;
    using Microsoft.Data.SqlClient;

    public partial class RecognitionDalService
    {

        /// <summary>
        /// Country recognition
        /// </summary>
        public static BusinessResult<List<CountryRecognition>> CountriesRecognitionOrtho(List<CountryRecognition> countries, List<String> keys)
        {
            // Both null checks run before the query is built or a connection is opened, so a null
            // list or null key set fails before any database work.
            ParameterHelper.CheckNullParameter(countries, "countries");
            ParameterHelper.CheckNullParameter(keys, "keys");

            var result = new BusinessResult<List<CountryRecognition>>();
            // Counts the rows read for the current item. It is put back to zero at the end of the
            // match branch so the next item starts fresh.
            int resultCount = 0;
            // One instance is reused for every item. The first row overwrites its fields before
            // they are copied, so values from an earlier item never reach a later one.
            var resultAssociation = new CountryRecognition();

            // With keys ["VAR_COUNTRY_CODE"] the text becomes the domain filter followed by " AND
            // PV_System.Country.Code = @Code ;". With no such key only the domain filter remains,
            // so every country in the domain matches and any domain holding two or more countries
            // yields Duplicated.
            StringBuilder searchQuery = ComputeQueryCountriesReco(keys);

            // RequiresNew gives these lookups their own transaction scope, separate from any
            // ambient transaction the caller may hold.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    // Only SqlException is caught. Any other exception leaves the using blocks
                    // before transaction.Complete, so the scope is disposed without completing.
                    try
                    {
                        connect.Open();

                        // One command is built from the query text and reused for every item; only
                        // its parameter collection changes between executions.
                        using (SqlCommand searchCommand = connect.CreateSqlCommand(searchQuery.ToString()))
                        {
                            for (int i = 0; i < countries.Count; i++)
                            {
                                // Items already Recognized, for example by an earlier pass, are
                                // skipped and keep their LocationId and AssociationId untouched.
                                if (countries[i].State != RecognitionState.Recognized)
                                {
                                    // The command is shared across the loop, so the previous
                                    // item's parameters must be removed; otherwise a second @Code
                                    // would be added next to the first.
                                    searchCommand.Parameters.Clear();

                                    // The domain filter is unconditional in the query text, so its
                                    // parameter is bound for every item regardless of the keys.
                                    searchCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                                    // Mirrors ComputeQueriesCountriesReco: @Code is bound only
                                    // when the key that added the Code clause is present. A key
                                    // repeated in the list repeats both the clause and the
                                    // parameter.
                                    foreach (String key in keys)
                                    {
                                        if (key == "VAR_COUNTRY_CODE")
                                        {
                                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", countries[i].Code));
                                        }
                                    }

                                    using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                                    {
                                        // HasRows selects between the match and no-match branches.
                                        // resultCount is only incremented and reset inside the
                                        // match branch, so the no-match branch leaves it at zero.
                                        if (dataReader.HasRows)
                                        {
                                            while (dataReader.Read())
                                            {
                                                // Reading stops at the second row. With one row the
                                                // count ends at 1 and the item is Recognized. With
                                                // two or more rows the second Read brings the count
                                                // to 2, the loop breaks before overwriting anything,
                                                // and the item becomes Duplicated.
                                                resultCount++;

                                                if (resultCount > 1)
                                                    break;

                                                // Values come from the first row only. A fresh
                                                // AssociationId is generated for every item that
                                                // ends up recognized.
                                                resultAssociation.LocationId = SqlQueryService.GetGuidFromDataReader(dataReader, "LocationId");
                                                resultAssociation.AssociationId = Guid.NewGuid();
                                                resultAssociation.State = RecognitionState.Recognized;
                                            }

                                            if (resultCount == 1)
                                            {
                                                countries[i].LocationId = resultAssociation.LocationId;
                                                countries[i].State = resultAssociation.State;
                                                countries[i].AssociationId = resultAssociation.AssociationId;
                                            }
                                            else
                                            {
                                                // Duplicated only changes the state; the item's
                                                // existing LocationId and AssociationId are left as
                                                // they were.
                                                countries[i].State = RecognitionState.Duplicated;
                                            }

                                            // Reset here so the next item counts from zero. A
                                            // no-row item never increments the counter, so no
                                            // reset is needed in that branch.
                                            resultCount = 0;
                                        }
                                        else
                                        {
                                            // No match clears LocationId to Guid.Empty as well as
                                            // marking the item NotRecognized, so a stale location
                                            // cannot survive a failed lookup.
                                            countries[i].LocationId = Guid.Empty;
                                            countries[i].State = RecognitionState.NotRecognized;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The handler records the SqlException on result. The loop has already
                        // been left at the failing item, so earlier items carry updated states
                        // while that item and all later ones keep their incoming state.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }

                // This line is reached after a caught SqlException too, because the catch sits
                // inside the scope.
                transaction.Complete();
            }

            // The same list instance that was passed in is returned, with its items mutated in
            // place.
            result.Value = countries;
            return result;
        }

        /// <summary>
        /// Génération de la requete pour l'orthographe dune Location
        /// </summary>
        private static StringBuilder ComputeQueryCountriesReco(List<String> keys)
        {
            // The domain placeholder here is @LanlavikDomain, not the @DomainId used by the other
            // builders. The caller binds it with a different helper accordingly.
            StringBuilder recoQuery = new StringBuilder("SELECT PV_System.Country.LocationId AS LocationId " +
                                                "FROM PV_System.Country WHERE PV_System.Country.DomainId = @LanlavikDomain  ");

            foreach (String key in keys)
            {
                // Only VAR_COUNTRY_CODE changes the query; all other keys are ignored, matching
                // the parameter binding loop in CountriesRecognitionOrtho.
                if (key == "VAR_COUNTRY_CODE")
                {
                    recoQuery.Append(" AND PV_System.Country.Code = @Code ");
                }
            }
            // The trailing semicolon closes the single statement after all optional clauses have
            // been appended.
            recoQuery.Append(";");

            return recoQuery;

        }

        /// <summary>
        /// Reco des équipements
        /// </summary>
        public static BusinessResult<List<EquipmentRecognition>> EquipmentsRecognitionOrtho(List<EquipmentRecognition> datas, List<String> keys)
        {
            // Null checks run before the query is built, so a null argument fails before any
            // connection work.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            var result = new BusinessResult<List<EquipmentRecognition>>();
            int resultCount = 0;

            // The query is built once from the keys. CompleteEquipmentRecognitionOrthoQuery later
            // binds the matching parameters per item, and both compare the keys against
            // Variable.Equipment.Name and the same two farm-group strings.
            StringBuilder searchQuery = ComputeQueryEquipments(keys);

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand searchCommand = connect.CreateSqlCommand(searchQuery.ToString()))
                        {
                            for (int i = 0; i < datas.Count; i++)
                            {
                                // Recognized items are skipped. Items in any other state,
                                // including Converted, are looked up again.
                                if (datas[i].State != RecognitionState.Recognized)
                                {
                                    // Rebinds the shared command for item i; it must run before
                                    // ExecuteReader so the placeholders carry this item's values.
                                    CompleteEquipmentRecognitionOrthoQuery(datas, keys, searchCommand, i);

                                    using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                                    {
                                        if (dataReader.HasRows)
                                        {
                                            // Unlike the other methods, a new association object
                                            // is created for each item that has rows.
                                            var resultAssociation = new EquipmentRecognition();

                                            // Same two-row cap as the country path: one row gives
                                            // Recognized, and a second row stops the loop and
                                            // gives Duplicated.
                                            while (dataReader.Read())
                                            {
                                                resultCount++;

                                                if (resultCount > 1)
                                                    break;

                                                // The EquipmentId column alias comes from
                                                // ComputeQueryEquipments; renaming it there requires
                                                // changing it here.
                                                resultAssociation.BusinessId = SqlQueryService.GetGuidFromDataReader(dataReader, "EquipmentId");
                                                resultAssociation.AssociationId = Guid.NewGuid();
                                                resultAssociation.State = RecognitionState.Recognized;
                                            }

                                            if (resultCount == 1)
                                            {
                                                datas[i].BusinessId = resultAssociation.BusinessId;
                                                datas[i].State = resultAssociation.State;
                                                datas[i].AssociationId = resultAssociation.AssociationId;
                                            }
                                            else
                                            {
                                                // Duplicated leaves the item's BusinessId and
                                                // AssociationId as they were.
                                                datas[i].State = RecognitionState.Duplicated;
                                            }

                                            resultCount = 0;
                                        }
                                        else
                                        {
                                            // No match always clears BusinessId. The state is kept
                                            // when it is Converted. For example, a Converted item
                                            // with no row ends with BusinessId Guid.Empty and
                                            // state Converted, while a NotRecognized or Duplicated
                                            // item becomes NotRecognized.
                                            datas[i].BusinessId = Guid.Empty;
                                            if (datas[i].State != RecognitionState.Converted)
                                                datas[i].State = RecognitionState.NotRecognized;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The error is recorded on result; items from the failing one onward keep
                        // their incoming values.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }

                // Completed even when a SqlException was caught, since the catch is inside the
                // scope.
                transaction.Complete();
            }

            // Returns the caller's list, mutated in place.
            result.Value = datas;

            return result;
        }

        /// <summary>
        /// Création de la requete de reco d'équipement
        /// </summary>
        private static void CompleteEquipmentRecognitionOrthoQuery(List<EquipmentRecognition> datas, List<String> keys, SqlCommand searchCommand, int i)
        {
            // The command is shared across all items of the caller's loop, so parameters from the
            // previous item are dropped first.
            searchCommand.Parameters.Clear();

            // Bound for every item because the domain filter in the equipment query is
            // unconditional.
            searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            foreach (String key in keys)
            {
                // Uses the same comparison as ComputeQueryEquipments, so @Name is bound exactly
                // when the Name clause exists in the text.
                if (key == Variable.Equipment.Name)
                {
                    searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", datas[i].Name));
                }
                else if (key == "VAR_FARMGROUP_SIRET" || key == "VAR_FARMGROUP_ID")
                {
                    // Either farm-group key binds @FarmGroupId from the item's FarmGroupId. If
                    // both keys are listed, the clause and the parameter each appear twice.
                    searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId",
                                                                                                datas[i].FarmGroupId));
                }
            }
        }

        /// <summary>
        /// Génération des requetes d'equipement
        /// </summary>
        private static StringBuilder ComputeQueryEquipments(List<String> keys)
        {
            var recoQuery = new StringBuilder();


            // AppendLine puts each fragment on its own line, so the fragments need no leading or
            // trailing spaces to stay separated.
            recoQuery.AppendLine("SELECT PV.Equipment.Id AS EquipmentId" +
                                                " FROM PV.Equipment" +
                                                " WHERE PV.Equipment.DomainId = @DomainId ");

            // Equipment
            foreach (String key in keys)
            {
                if (key == Variable.Equipment.Name)
                {
                    // The collation text from GetCollate is appended after the name comparison and
                    // governs how names are matched.
                    recoQuery.AppendLine(" AND PV.Equipment.Name = @Name " + SqlQueryService.GetCollate());
                }
                else if (key == "VAR_FARMGROUP_SIRET" || key == "VAR_FARMGROUP_ID")
                {
                    // One clause covers both farm-group keys, matching the single @FarmGroupId
                    // parameter bound per item.
                    recoQuery.AppendLine(" AND PV.Equipment.FarmGroupId = @FarmGroupId ");
                }
            }

            // The statement terminator is added after all optional clauses.
            recoQuery.AppendLine(";");


            return recoQuery;
        }

        /// <summary>
        /// Fonction de recindexation des analyses de sol
        /// </summary>
        public static BusinessResult<List<SoilAnalysisRecognition>> SoilAnalysisRecognitionOrtho(List<SoilAnalysisRecognition> soilAnalysis, List<String> keys)
        {
            ParameterHelper.CheckNullParameter(soilAnalysis, "soilAnalysis");
            ParameterHelper.CheckNullParameter(keys, "keys");

            var result = new BusinessResult<List<SoilAnalysisRecognition>>();
            int resultCount = 0;
            // One association object is shared by every item; its fields are overwritten by the
            // first row before being copied.
            var resultAssociation = new SoilAnalysisRecognition();

            // The builder's key cases must match the switch below case by case; an unmatched
            // placeholder would make the command fail.
            StringBuilder searchQuery = ComputeQueriesSoilAnalysisReco(keys);

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand searchCommand = connect.CreateSqlCommand(searchQuery.ToString()))
                        {
                            for (int i = 0; i < soilAnalysis.Count; i++)
                            {
                                // Only items not yet Recognized are queried; there is no
                                // IsReferential filter in this method.
                                if (soilAnalysis[i].State != RecognitionState.Recognized)
                                {
                                    searchCommand.Parameters.Clear();

                                    // The parameter name is passed explicitly so it matches the
                                    // @DomainId placeholder in ComputeQueriesSoilAnalysisReco.
                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                                    foreach (String key in keys)
                                    {
                                        // Unknown keys fall to default here and in the builder, so
                                        // they add neither a clause nor a parameter.
                                        switch (key)
                                        {
                                            case "VAR_LABORATORY_NAME":
                                                // This key binds the item's LaboratoryId as a Guid
                                                // and compares it with the LaboratoryId column, not
                                                // with text.
                                                searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@LaboratoryId",
                                                                                                                                        soilAnalysis[i].LaboratoryId));
                                                break;
                                            case "VAR_SOILANALYSIS_NUMBER":
                                                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Number",
                                                                                                                                        soilAnalysis[i].Number));
                                                break;
                                            // Both farm-group keys share one clause and one
                                            // parameter. Listing both repeats them.
                                            case "VAR_FARMGROUP_SIRET":
                                            case "VAR_FARMGROUP_CODE":
                                                searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId",
                                                                                                                                        soilAnalysis[i].FarmGroupId));
                                                break;
                                            case "VAR_SOILANALYSIS_ID":
                                                // Filtering on the item's own Id makes the lookup
                                                // confirm whether that exact row exists in the
                                                // domain.
                                                searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", soilAnalysis[i].Id));
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                                    {
                                        if (dataReader.HasRows)
                                        {
                                            while (dataReader.Read())
                                            {
                                                resultCount++;

                                                // A second row breaks out before overwriting,
                                                // leaving the count at 2, which the check below
                                                // turns into Duplicated.
                                                if (resultCount > 1)
                                                    break;


                                                // The SoilAnalysisId alias is defined by the
                                                // builder's SELECT clause.
                                                resultAssociation.BusinessId = SqlQueryService.GetGuidFromDataReader(dataReader, "SoilAnalysisId");
                                                resultAssociation.AssociationId = Guid.NewGuid();
                                                resultAssociation.State = RecognitionState.Recognized;
                                            }

                                            if (resultCount == 1)
                                            {
                                                soilAnalysis[i].BusinessId = resultAssociation.BusinessId;
                                                soilAnalysis[i].State = resultAssociation.State;
                                                soilAnalysis[i].AssociationId = resultAssociation.AssociationId;
                                            }
                                            else
                                            {
                                                // Duplicated only changes the state; BusinessId and
                                                // AssociationId keep whatever values the item
                                                // already had.
                                                soilAnalysis[i].State = RecognitionState.Duplicated;
                                            }

                                            resultCount = 0;
                                        }
                                        else
                                        {
                                            // Unlike the country and equipment paths, no match
                                            // leaves BusinessId and AssociationId untouched and
                                            // only sets the state.
                                            soilAnalysis[i].State = RecognitionState.NotRecognized;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The recorded error stops processing at the failing item; later items
                        // keep their incoming state.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }

                // Reached whether or not a SqlException was caught.
                transaction.Complete();
            }
            // The caller's list is returned with its items updated in place.
            result.Value = soilAnalysis;
            return result;
        }

        /// <summary>
        /// Construit les requetes de recindexation des analyses de sol
        /// </summary>
        /// <param name="keys">Les colonnes de recherches</param>
        /// <returns>Les requetes construites</returns>
        private static StringBuilder ComputeQueriesSoilAnalysisReco(List<String> keys)
        {
            // Each later fragment starts with "AND" and no space, so it relies on the trailing
            // space that ends the previous fragment.
            StringBuilder recoQuery = new StringBuilder("SELECT PV.SoilAnalysis.Id AS SoilAnalysisId" +
                                                " FROM PV.SoilAnalysis" +
                                                " WHERE PV.SoilAnalysis.DomainId = @DomainId ");

            // SoilAnalysis
            foreach (String key in keys)
            {
                // Case for case the same mapping as the parameter switch in
                // SoilAnalysisRecognitionOrtho; the two must change together.
                switch (key)
                {
                    case "VAR_LABORATORY_NAME":
                        recoQuery.Append("AND PV.SoilAnalysis.LaboratoryId = @LaboratoryId ");
                        break;
                    case "VAR_SOILANALYSIS_NUMBER":
                        // Number is compared without a GetCollate suffix, unlike the name
                        // comparisons in the other builders.
                        recoQuery.Append("AND PV.SoilAnalysis.Number = @Number ");
                        break;
                    case "VAR_FARMGROUP_SIRET":
                    case "VAR_FARMGROUP_CODE":
                        recoQuery.Append("AND PV.SoilAnalysis.FarmGroupId = @FarmGroupId ");
                        break;
                    case "VAR_SOILANALYSIS_ID":
                        recoQuery.Append("AND PV.SoilAnalysis.Id = @Id ");
                        break;
                    default:
                        break;
                }
            }
            // The statement terminator follows all optional clauses.
            recoQuery.Append(";");

            return recoQuery;

        }

        /// <summary>
        /// Reco de l'orthographe des variétés
        /// </summary>
        /// <param name="datas">combine les données du fichier et les keys pour proposer une enumeration</param>
        /// <param name="keys">La liste des colonnes de recherche</param>
        public static BusinessResult<List<VarietyRecognition>> VarietiesRecognitionOrtho(
                                List<VarietyRecognition> datas,
                                List<String> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            var result = new BusinessResult<List<VarietyRecognition>>();
            int resultCount = 0;

            // Shared across items; the first row overwrites its fields before they are copied.
            var resultAssociation = new VarietyRecognition();

            // The builder joins Harvest, so the name and botanical-species keys test Harvest
            // columns while the code keys test Variety.
            StringBuilder searchQuery = ComputeQueriesVarietiesReco(keys);

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand searchCommand = connect.CreateSqlCommand(searchQuery.ToString()))
                        {
                            for (int i = 0; i < datas.Count; i++)
                            {
                                // Referential items are skipped as well as Recognized ones, and
                                // both keep their state as given.
                                if (datas[i].State != RecognitionState.Recognized && datas[i].IsReferential == false)
                                {
                                    searchCommand.Parameters.Clear();

                                    // The domain parameter is bound for every item because the
                                    // domain filter is unconditional.
                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    foreach (String key in keys)
                                    {
                                        switch (key)
                                        {
                                            case "VAR_VARIETY_NAME":
                                                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name",
                                                                                                                                        datas[i].Name));
                                                break;
                                            case "VAR_VARIETY_CODEGNISIP":
                                            // All three code keys bind the same @Code from the
                                            // item's Code. Listing more than one repeats the
                                            // parameter and the clause.
                                            case "VAR_VARIETY_CODEGNISIS":
                                            case "VAR_VARIETY_CODEGNISP":
                                                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code",
                                                                                                                                        datas[i].Code));
                                                break;
                                            case "VAR_BOTANICALSPECIES_EDICODE":
                                            case "VAR_BOTANICALSPECIES_NAME":
                                                // BotanicalSpeciesId is bound as an int, unlike the
                                                // Guid identifiers used elsewhere in this file.
                                                searchCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId",
                                                                                                                                        datas[i].BotanicalSpeciesId));
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                                    {
                                        if (dataReader.HasRows)
                                        {
                                            while (dataReader.Read())
                                            {
                                                resultCount++;

                                                // Two rows cap the count at 2, which leads to
                                                // Duplicated below.
                                                if (resultCount > 1)
                                                    break;

                                                // The VarietyId alias comes from the builder's
                                                // SELECT clause.
                                                resultAssociation.VarietyId = SqlQueryService.GetGuidFromDataReader(dataReader, "VarietyId");
                                                resultAssociation.AssociationId = Guid.NewGuid();
                                                resultAssociation.State = RecognitionState.Recognized;
                                            }

                                            if (resultCount == 1)
                                            {
                                                datas[i].VarietyId = resultAssociation.VarietyId;
                                                datas[i].State = resultAssociation.State;
                                                datas[i].AssociationId = resultAssociation.AssociationId;
                                            }
                                            else
                                            {
                                                // Duplicated leaves VarietyId and AssociationId as
                                                // they were on the item.
                                                datas[i].State = RecognitionState.Duplicated;
                                            }

                                            resultCount = 0;
                                        }
                                        else
                                        {
                                            // No match clears VarietyId to Guid.Empty before
                                            // marking the item NotRecognized.
                                            datas[i].VarietyId = Guid.Empty;
                                            datas[i].State = RecognitionState.NotRecognized;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The error is stored on result; processing ends at the failing item.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }

                // Completed even after a caught SqlException, since the catch is inside the scope.
                transaction.Complete();
            }

            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Génère les requetes d'orthographe des variétés
        /// </summary>
        /// <param name="keys">La liste des colonnes de recherches</param>
        /// <returns>Les requetes construites</returns>
        private static StringBuilder ComputeQueriesVarietiesReco(List<String> keys)
        {
            // Variety is joined to Harvest on Harvest.Id = Variety.VarietyId, so only varieties
            // with a matching Harvest row can be found. The verbatim string's line breaks and
            // indentation are just whitespace in the SQL.
            StringBuilder recoQuery = new StringBuilder(@"SELECT PV.Variety.VarietyId AS VarietyId 
                                FROM PV.Variety 
                                INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Variety.VarietyId    
                    WHERE PV.Variety.DomainId = @DomainId ");
            foreach (String key in keys)
            {
                switch (key)
                {
                    case "VAR_VARIETY_NAME":
                        // Name is read from Harvest, not Variety, and compared under the collation
                        // from GetCollate.
                        recoQuery.Append(" AND PV.Harvest.Name = @Name " + SqlQueryService.GetCollate());
                        break;
                    case "VAR_VARIETY_CODEGNISIP":
                    case "VAR_VARIETY_CODEGNISIS":
                    case "VAR_VARIETY_CODEGNISP":
                        // The three code keys map to one clause here, mirroring the single @Code
                        // parameter in the caller.
                        recoQuery.Append(" AND PV.Variety.Code = @Code ");
                        break;
                    case "VAR_BOTANICALSPECIES_EDICODE":
                    case "VAR_BOTANICALSPECIES_NAME":
                        // The species filter also uses the joined Harvest row.
                        recoQuery.Append(" AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId ");
                        break;
                    default:
                        break;
                }
            }
            // The statement terminator follows all optional clauses.
            recoQuery.Append(";");

            return recoQuery;
        }

        /// <summary>
        /// Recognizes operations by name using the same count-and-classify loop as the other
        /// methods. Referential items and already Recognized items are skipped. Without
        /// VAR_OPERATION_NAME in the keys, every operation of the domain matches, so a domain with
        /// two or more operations marks each queried item Duplicated.
        /// </summary>
        public static BusinessResult<List<OperationRecognition>> OperationsRecognitionOrtho(List<OperationRecognition> datas, List<String> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            var result = new BusinessResult<List<OperationRecognition>>();
            int resultCount = 0;
            // One instance is reused for all items; the first row overwrites it before it is
            // copied.
            var resultAssociation = new OperationRecognition();

            StringBuilder searchQuery = ComputeQueriesOperationReco(keys);

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand searchCommand = connect.CreateSqlCommand(searchQuery.ToString()))
                        {
                            for (int i = 0; i < datas.Count; i++)
                            {
                                if (datas[i].State != RecognitionState.Recognized && datas[i].IsReferential == false)
                                {
                                    searchCommand.Parameters.Clear();

                                    // Bound for every item because the domain filter is
                                    // unconditional.
                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    foreach (String key in keys)
                                    {
                                        // Only VAR_OPERATION_NAME binds @Name, which mirrors
                                        // ComputeQueriesOperationReco.
                                        if (key == "VAR_OPERATION_NAME")
                                        {
                                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name",
                                                                                                                                    datas[i].Name));
                                        }
                                    }

                                    using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                                    {
                                        if (dataReader.HasRows)
                                        {
                                            while (dataReader.Read())
                                            {
                                                resultCount++;

                                                // A second row stops the loop with the count at 2,
                                                // leading to Duplicated.
                                                if (resultCount > 1)
                                                    break;

                                                // The OperationId alias comes from
                                                // ComputeQueriesOperationReco.
                                                resultAssociation.BusinessId = SqlQueryService.GetGuidFromDataReader(dataReader, "OperationId");
                                                resultAssociation.AssociationId = Guid.NewGuid();
                                                resultAssociation.State = RecognitionState.Recognized;
                                            }

                                            if (resultCount == 1)
                                            {
                                                datas[i].BusinessId = resultAssociation.BusinessId;
                                                datas[i].State = resultAssociation.State;
                                                datas[i].AssociationId = resultAssociation.AssociationId;
                                            }
                                            else
                                            {
                                                // Duplicated leaves BusinessId and AssociationId
                                                // unchanged.
                                                datas[i].State = RecognitionState.Duplicated;
                                            }

                                            resultCount = 0;

                                        }
                                        else
                                        {
                                            // No match clears BusinessId before marking
                                            // NotRecognized.
                                            datas[i].BusinessId = Guid.Empty;
                                            datas[i].State = RecognitionState.NotRecognized;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The error is recorded on result; later items keep their incoming state.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }

                // Completed whether or not a SqlException was caught.
                transaction.Complete();
            }

            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Builds the operation lookup text. Only VAR_OPERATION_NAME adds a clause, and all other
        /// keys leave just the domain filter.
        /// </summary>
        private static StringBuilder ComputeQueriesOperationReco(List<String> keys)
        {
            StringBuilder recoQuery = new StringBuilder("SELECT PV.Operation.Id AS OperationId" +
                                                " FROM PV.Operation" +
                                                " WHERE PV.Operation.DomainId = @DomainId ");

            // Communs
            foreach (String key in keys)
            {
                if (key == "VAR_OPERATION_NAME")
                {
                    // Names are compared under the collation text returned by GetCollate.
                    recoQuery.Append(" AND PV.Operation.Name = @Name " + SqlQueryService.GetCollate());
                }
            }
            recoQuery.Append(";");

            return recoQuery;
        }

        /// <summary>
        /// Recognizes motivations through a DataAccessSession rather than an explicit scope and
        /// connection. The session is given result and a handler type, so failures are expected to
        /// land on result. Changes are committed only when result is still successful after every
        /// item has been processed.
        /// </summary>
        public static BusinessResult<List<MotivationRecognition>> MotivationsRecognitionOrtho(
                        List<MotivationRecognition> datas, List<String> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            var result = new BusinessResult<List<MotivationRecognition>>();
            int resultCount = 0;

            // Shared across items; the first row overwrites its fields before they are copied.
            var resultAssociation = new MotivationRecognition();

            // The keys only shape the query text here. The binding step below always sets @Name
            // and @DomainId whatever the keys are.
            StringBuilder searchQuery = ComputeQueryMotivationReco(keys);

            using (var session = new DataAccessSession<SqlDataExceptionHandler<MotivationRecognition>>(result))
            {
                using (var searchCommand = session.CreateSqlCommand(searchQuery.ToString()))
                {
                    foreach (MotivationRecognition data in datas)
                    {
                        // Same skip rule as varieties and operations: referential or already
                        // Recognized items are not queried.
                        if (!data.IsReferential && data.State != RecognitionState.Recognized)
                        {
                            searchCommand.Parameters.Clear();

                            // Both parameters are set for every item, and the domain value is
                            // fetched again on each iteration.
                            searchCommand.SetParam("@Name", data.Name);
                            searchCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                            // Reset before each execution, so the count never carries over from
                            // the previous item whatever branch it took.
                            resultCount = 0;
                            using (var dataReader = searchCommand.ExecuteReader())
                            {
                                // Rows are read only while result reports success. If a failure is
                                // already recorded, the item keeps its incoming state.
                                if (result.IsSuccess)
                                {
                                    while (dataReader.Read())
                                    {
                                        resultCount++;
                                        if (resultCount > 1)
                                            break;
                                        // The MotivationId alias must be produced by the query
                                        // text returned from ComputeQueryMotivationReco.
                                        resultAssociation.MotivationId = dataReader.GetGuidValue("MotivationId");
                                        resultAssociation.AssociationId = Guid.NewGuid();
                                        resultAssociation.State = RecognitionState.Recognized;
                                    } //end of while loop
                                    // This is a three-way split: 1 row gives Recognized, 0 rows
                                    // give NotRecognized, and the capped count of 2 gives
                                    // Duplicated. Unlike most other paths, NotRecognized here does
                                    // not clear MotivationId.
                                    if (resultCount == 1)
                                    {
                                        data.MotivationId = resultAssociation.MotivationId;
                                        data.State = resultAssociation.State;
                                        data.AssociationId = resultAssociation.AssociationId;
                                    }
                                    else if (resultCount == 0)
                                    {
                                        data.State = RecognitionState.NotRecognized;
                                    }
                                    else
                                    {
                                        data.State = RecognitionState.Duplicated;
                                    }
                                }
                            } //end of using
                        }
                    }
                    // The session is completed only when no failure was recorded. Otherwise it is
                    // disposed without Complete being called.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                } //end of using
            } //end of using
            // The caller's list is returned, with its items updated in place even when result
            // carries an error.
            result.Value = datas;
            return result;
        }

    }
}
