/*
 * Matches imported recognition records (risk phrases, safety phrases, crops and external thirds)
 * against the database and sets a recognition state on each record it looks up. Each public method
 * opens its own RequiresNew transaction and a Connect, walks the list in place and skips records
 * already in Asso state (crops also skip referential records). Ortho methods run a parameterized
 * lookup per record and decide from the row count: one row gives Asso with the found id, none
 * gives Ortho, several give Rien. Asso methods instead put key values in a dictionary and hand
 * them to SearchValuesInAssociation. SQL errors are analysed into the out BusinessResult rather
 * than thrown, and the same list instance is returned.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;

using Lanlavik.PV.Common.Third;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        #region  RiskPhrases

        /// <summary>
        ///  Méthode permettant de faire la reconnaissance ortho des phrases de risque du DataReady
        /// </summary>
        /// <param name="riskPhrases">liste des phrases de risque du DataReady</param>
        /// <param name="keys"> liste des types de clés disponibles pour ce connecteur </param>
        /// <param name="businessResult">Conteneur retournant le bilan de l'opération </param>
        /// <returns>la liste des phrases de risque du DataReady après le traitement de la reco</returns>
        /// <since>3.07.000</since>
        /// <remarks>Leve l'exception FunctionalException</remarks>

        public List<RiskPhraseRecognition> RiskPhraseRecognitionOrtho(List<RiskPhraseRecognition> riskPhrases, List<string> keys, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            
            // Null lists are rejected by ParameterHelper before any connection opens; empty lists
            // are allowed and only skip the lookup below.
            ParameterHelper.CheckNullParameter(riskPhrases, "riskPhrases");
            ParameterHelper.CheckNullParameter(keys, "keys");

            string searchingString;
            SqlCommand searchingCommand;
            SqlDataReader reader;
            // foundedId keeps its value from one phrase to the next; it is read only when the
            // current reader returned exactly one row, and that row has just overwritten it.
            int foundedId = 0;

            // keys is only tested for being non-empty and its entries never reach the query, so an
            // empty keys list or an empty phrase list returns the input untouched with an empty
            // BusinessResult.
            if (keys.Count > 0 && riskPhrases.Count > 0)
            {
                // COLLATE Latin1_General_CS_AI makes the code comparison case-sensitive but
                // accent-insensitive, whatever the column's own collation is; the phrase must also
                // belong to the current domain.
                searchingString = @"SELECT PV_System.RiskPhrase.Id as RiskPhraseId
                            FROM PV_System.RiskPhrase
                            WHERE (PV_System.RiskPhrase.Code =@Code  COLLATE Latin1_General_CS_AI
                            AND PV_System.RiskPhrase.DomainId=@DomainId)";

                

                int nbLine;

                // RequiresNew gives the whole batch its own transaction, separate from any ambient
                // one the caller may hold.
                using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        // Open is called outside the try, so a failure to connect propagates to
                        // the caller instead of being recorded in businessResult.
                        connect.Open();
                        try
                        {
                            // One command serves the whole list; its parameters are cleared and
                            // rebuilt for each phrase so that each execution sees only the current
                            // code and domain.
                            using (searchingCommand = connect.CreateSqlCommand(searchingString))
                            {
                                foreach (RiskPhraseRecognition reco in riskPhrases)
                                {
                                    // Phrases already in Asso state are left as they are and cost
                                    // no query.
                                    if (reco.State != RecognitionState.Asso)
                                    {
                                        searchingCommand.Parameters.Clear();
                                        searchingCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                        searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", reco.Code, false));

                                        using (reader = searchingCommand.ExecuteReader())
                                        {
                                            nbLine = 0;
                                            // Reading stops at the second row, because two rows
                                            // already make the code ambiguous, so nbLine ends as
                                            // 0, 1 or 2.
                                            while (reader.Read())
                                            {
                                                nbLine++;
                                                if (nbLine > 1)
                                                    break;
                                                foundedId = SqlQueryService.GetIntFromDataReader(reader, "RiskPhraseId");
                                            }

                                            // Outcome by row count: 1 gives a new association id,
                                            // the found id and Asso; 2 resets the id to 0 and
                                            // gives Rien because HasRows is true; 0 resets the id
                                            // and gives Ortho. For example, a code matching ids 12
                                            // and 15 reads 12, breaks on the second row with
                                            // nbLine = 2 and ends as Rien.
                                            if (nbLine == 1)
                                            {
                                                // A fresh AssociationId is generated on every match,
                                                // replacing any id the phrase already carried.
                                                reco.AssociationId = Guid.NewGuid();
                                                reco.RiskPhraseId = foundedId;
                                                reco.State = RecognitionState.Asso;
                                            }
                                            else
                                            {
                                                reco.RiskPhraseId = 0;
                                                if (reader.HasRows)
                                                    reco.State = RecognitionState.Rien;
                                                else
                                                    reco.State = RecognitionState.Ortho;
                                            }
                                            // The reader is closed before the same command runs
                                            // again for the next phrase; leaving the using block
                                            // would close it as well.
                                            reader.Close();
                                        }
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // The SqlException is not rethrown: it is analysed into businessResult
                            // and the loop stops at the failing phrase, so later phrases keep
                            // their incoming state.
                            SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                            sqlHandler.Analyze(ex, businessResult);
                        }

                    }

                    // Completion is reached after a caught SqlException too, because the catch
                    // swallows the error.
                    transaction.Complete();
                }
            }
            // The caller's list is returned with its items changed in place.
            return riskPhrases;
        }

        #endregion RiskPhrases

        #region SafetyPhrases

        /// <summary>
        ///  Méthode permettant de faire la reconaissance ortho des phrases de consiegne du DataReady
        /// </summary>
        /// <param name="safetyPhrases">liste des phrases de consigne du DataReady</param> 
        /// <param name="keys"> liste des type de cles disponible </param>
        /// <param name="businessResult">Conteneur retournant le bilan de l'opération</param>
        /// <returns>la liste des phrases de consigne du DataReady après le traitement de la reco</returns>
        /// <since>3.07.000</since>
        /// <remarks> Leve l'exception FunctionalException </remarks>

        public List<SafetyPhraseRecognition> SafetyPhraseRecognitionOrtho(List<SafetyPhraseRecognition> safetyPhrases, List<string> keys, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();


            // As for risk phrases, null lists throw here and empty lists skip the lookup.
            ParameterHelper.CheckNullParameter(safetyPhrases, "safetyPhrases");
            ParameterHelper.CheckNullParameter(keys, "keys");

            string searchingString;
            SqlCommand searchingCommand;
            SqlDataReader reader;
            int foundedId = 0;

            // keys must be non-empty, but its values are never read by this method.
            if (keys.Count > 0 && safetyPhrases.Count > 0)
            {
                // No COLLATE clause is given here, unlike the risk phrase lookup, so the code is
                // compared under the column's own collation.
                searchingString = @"SELECT PV_System.SafetyPhrase.Id as SafetyPhraseId
                            FROM PV_System.SafetyPhrase
                            WHERE (PV_System.SafetyPhrase.Code =@Code AND PV_System.SafetyPhrase.DomainId=@DomainId)";

                

                int nbLine;

                using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        // Open is outside the try, so connection failures are thrown rather than
                        // recorded in businessResult.
                        connect.Open();
                        try
                        {
                            using (searchingCommand = connect.CreateSqlCommand(searchingString))
                            {
                                foreach (SafetyPhraseRecognition reco in safetyPhrases)
                                {
                                    if (reco.State != RecognitionState.Asso)
                                    {
                                        searchingCommand.Parameters.Clear();
                                        searchingCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                        searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", reco.Code, false));



                                        using (reader = searchingCommand.ExecuteReader())
                                        {
                                            nbLine = 0;
                                            // Same early stop as for risk phrases: nbLine never
                                            // goes past 2.
                                            while (reader.Read())
                                            {
                                                nbLine++;
                                                if (nbLine > 1)
                                                    break;
                                                foundedId = SqlQueryService.GetIntFromDataReader(reader, "SafetyPhraseId");
                                            }

                                            // Same three outcomes as for risk phrases, except that
                                            // SafetyPhraseId is written only on a match; on Rien
                                            // or Ortho it keeps its incoming value.
                                            if (nbLine == 1)
                                            {
                                                reco.AssociationId = Guid.NewGuid();
                                                reco.SafetyPhraseId = foundedId;
                                                reco.State = RecognitionState.Asso;
                                            }
                                            else if (reader.HasRows)
                                            {
                                                reco.State = RecognitionState.Rien;
                                            }
                                            else
                                                reco.State = RecognitionState.Ortho;

                                            reader.Close();

                                        }
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // The failing phrase ends the loop; the error is recorded in
                            // businessResult and the transaction is still completed below.
                            SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                            sqlHandler.Analyze(ex, businessResult);
                        }

                    }

                    transaction.Complete();
                }
            }
            return safetyPhrases;

        }

        #endregion SafetyPhrase

        #region Islets

        /// <summary>
        /// Applies a match count to an islet: 1 copies tempReco's BusinessId and sets Asso; 0 gives
        /// a brand-new BusinessId and sets Ortho; any other count, including a negative one, sets
        /// Rien and leaves BusinessId as it was. tempReco is read only in the one-match case.
        /// </summary>
        private static void IsletsRecognitionEntityUpdate(IsletRecognition tempReco, int findedCount, IsletRecognition recoIslet)
        {
            if (findedCount == 1)
            {
                recoIslet.BusinessId = tempReco.BusinessId;
                recoIslet.State = RecognitionState.Asso;
            }
            else if (findedCount == 0)
            {
                recoIslet.BusinessId = Guid.NewGuid();
                recoIslet.State = RecognitionState.Ortho;
            }

            else
                recoIslet.State = RecognitionState.Rien;
        }


        #endregion Islets

        #region Crops

        #region Asso

        /// <summary>
        /// Reco asso (cultures DPA Cultures)
        /// </summary>
        /// <param name="datas"> les données à reconnaitre </param>
        /// <param name="keys"> la sélection de permet de préciser l'association de recherche </param>
        /// <param name="importId"> l'id de l'import </param>
        /// <param name="businessResult">Conteneur retournant le bilan des actions </param>
        /// <returns> les données reconnues </returns>
        /// <since>3.03.000</since>
        public List<CropRecognition> CropsRecognitionAsso(List<CropRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            businessResult = new BusinessResult();

            // The batch runs in its own RequiresNew transaction, which is completed even when a
            // SqlException was caught.
            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        // Open is inside the try here, so a SqlException while connecting is
                        // recorded in businessResult instead of being thrown.
                        connect.Open();

                        foreach (CropRecognition reco in datas)
                        {
                            // A fresh dictionary per crop holds the values
                            // SearchValuesInAssociation should match, keyed by association column.
                            Dictionary<string, string> searchingValues = new Dictionary<string, string>();

                            // Keys not handled by the switch are ignored. CODEPAC is stored under
                            // the NAMEP key, so a keys list holding both makes Dictionary.Add
                            // throw ArgumentException on the second one, which the SqlException
                            // handler does not catch.
                            foreach (string key in keys)
                            {
                                switch (key)
                                {
                                    case RecognitionBase.COLUMN_CROP_NAMEP:
                                        searchingValues.Add(key, reco.Name);
                                        break;
                                    case RecognitionBase.COLUMN_CROP_CODEPAC:
                                        searchingValues.Add(RecognitionBase.COLUMN_CROP_NAMEP, reco.CodePAC); // Pas de champ CodePAC dans AssociationTable donc on fait corres CodePAC avec NameP
                                        break;
                                    case RecognitionBase.COLUMN_CROP_CODEOFAG:
                                        searchingValues.Add(RecognitionBase.COLUMN_CROP_CODEOFAG, reco.OFAGCode);
                                        break;
                                }
                            }

                            // The lookup shares this connection and businessResult; a null result
                            // means no stored association matched.
                            FindedAssociation findedAsso = SearchValuesInAssociation(searchingValues, Concept.Crop, importId, connect, businessResult);

                            if (findedAsso != null)
                            {
                                reco.AssociationId = findedAsso.AssociationId;
                                // The stored BusinessId is text: new Guid throws FormatException
                                // if it is not a valid GUID and ArgumentNullException if it is
                                // null. The state is copied from the association as stored.
                                reco.BusinessId = new Guid(findedAsso.BusinessId);
                                reco.State = findedAsso.State;

                            }
                            else
                            {
                                // Without an association the crop gets a new AssociationId and
                                // moves on to the Ortho stage; its BusinessId is left unchanged.
                                reco.AssociationId = Guid.NewGuid();
                                reco.State = RecognitionState.Ortho;
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                        sqlHandler.Analyze(ex, businessResult);
                    }
                }

                transaction.Complete();
            }
            return datas;
        }

        #endregion Asso


        #region Ortho

        #region ComputQuerieCrop

        /// <summary>
        /// Builds the crop lookup SQL from the harvests of the current domain joined to their crop
        /// row. Optional outer joins reach the national crop, the PAC crop and the OFAG crop
        /// through the PER association, so crops lacking those rows still match when those keys are
        /// absent. One AND clause is appended per recognised key, in keys order, and
        /// CropsRecognitionOrtho adds parameters with a matching switch, so a key added to one
        /// switch must be added to the other.
        /// </summary>
        private static string ComputQuerieCrop(List<string> keys)
        {
            // Ajout de /r/n pour clarifier lors du débuggage de la requête dans les logs
            StringBuilder querie = new StringBuilder (@"SELECT PV.Harvest.Id as ItemId, PV.Harvest.Name as Name FROM PV.Harvest 
                                        INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                        LEFT OUTER JOIN PV.Crop as CropNational on PV.Crop.NationalCropId=CropNational.CropId
                                        LEFT OUTER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.Crop.PACCropId
                                        LEFT OUTER JOIN PV.PERCropAssociation ON PV.PERCropAssociation.CropId = PV.Crop.CropId
                                        LEFT OUTER JOIN PV.OFAGCrop ON PV.OFAGCrop.Id = PV.PERCropAssociation.OFAGCropId
                                        WHERE PV.Harvest.DomainId = @DomainId ");


            foreach (string key in keys)
            {
                switch (key)
                {
                    // The three name keys share one clause and the @Crop parameter; listing two of
                    // them appends the clause twice.
                    case RecognitionBase.COLUMN_CROP_NAMEP:
                    case RecognitionBase.COLUMN_CROP_NAMEIP:
                    case RecognitionBase.COLUMN_CROP_NAMEIS:
                        // The collation text comes from SqlQueryService.GetCollate and applies to
                        // the harvest name comparison only.
                        querie.Append ("  AND PV.Harvest.Name = @Crop  " + SqlQueryService.GetCollate());
                        break;
                    case RecognitionBase.COLUMN_CROP_BOTANICALSPECIES_NAME:
                       // Nous devons nous assurer que le nom de l'espèce botanique donné correspond au MatchCode de l'espèce (car il peut être saisi de façon différente dans les 2 LanlavikProduction qui échagent : Par exemple "Blé dur" est saisi "blé dur" dans l'un et "Blé dur " (avec un espace en fin) dans l'autre !)
                       querie.Append(" AND PV.Harvest.BotanicalSpeciesId in (SELECT Id FROM PV_System.BotanicalSpecies WHERE Name = @BotanicalSpeciesName) ");
                        break;
                    // The CODEPAC and CODEOFAG filters read from the left-joined tables, so a crop
                    // without a PAC or OFAG row cannot match these keys.
                    case RecognitionBase.COLUMN_CROP_CODEPAC:
                        querie.Append(" AND PV.PACCrop.Code = @CodePAC  ");
                         break;
                    case RecognitionBase.COLUMN_CROP_CODERN:
                        querie.Append(" AND PV.Crop.CodeRN = @CodeRN  ");
                        break;
                    // Keys outside these cases add nothing; with no recognised key the query
                    // returns every harvest of the domain, so a domain with more than one harvest
                    // gives Rien for every crop.
                    case RecognitionBase.COLUMN_CROP_CODEOFAG:
                        querie.Append(" AND PV.OFAGCrop.Code = @OFAGCode  ");
                        break;
                }
            }

            // The terminating semicolon is appended last, after all filters.
            querie.Append(";");

            return querie.ToString();

        }

        #endregion


        /// <summary>
        /// Reco ortho des cultures
        /// </summary>
        /// <param name="datas"> les données à reconnaitre </param>
        /// <param name="keys"> les clés de reconnaissance </param>
        /// <param name="businessResult">  Conteneur retournant le bilan des actions </param>
        /// <returns> les données reconnues </returns>
        /// <since>3.02.100</since>
        public List<CropRecognition> CropsRecognitionOrtho(List<CropRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            string searchingString;
            Guid result;
            string foundedName = string.Empty;
            businessResult = new BusinessResult();


            // The SQL depends only on keys, so it is built once and reused for every crop.
            searchingString = ComputQuerieCrop(keys);

            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    // Open is outside the try, so a connection failure is thrown rather than
                    // recorded in businessResult.
                    connect.Open();
                    try
                    {
                        foreach (CropRecognition reco in datas)
                        {
                            // Referential crops and crops already associated are skipped and keep
                            // their state.
                            if (!(reco.IsReferential) && reco.State != RecognitionState.Asso)
                            {
                                // A new command is created for each crop, so the Parameters.Clear
                                // call has nothing to remove.
                                using (SqlCommand searchingCommand = connect.CreateSqlCommand(searchingString))
                                {
                                    searchingCommand.Parameters.Clear();
                                    searchingCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                    // This switch mirrors ComputQuerieCrop: each clause appended
                                    // there needs its parameter here, otherwise SQL Server rejects
                                    // the undeclared variable and the loop ends in the
                                    // SqlException handler.
                                    foreach (string key in keys)
                                    {
                                        switch (key)
                                        {
                                            case RecognitionBase.COLUMN_CROP_NAMEP:
                                            case RecognitionBase.COLUMN_CROP_NAMEIP:
                                            case RecognitionBase.COLUMN_CROP_NAMEIS:
                                                searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Crop", reco.Name, false)); 
                                                break;
                                            case RecognitionBase.COLUMN_CROP_BOTANICALSPECIES_NAME:
                                                searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@BotanicalSpeciesName", reco.BotanicalSpeciesName, false)); // on le passe bien en paramètre pour echapper le caractère '
                                                break;
                                            case RecognitionBase.COLUMN_CROP_CODEPAC:
                                                searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodePAC", reco.CodePAC, false));
                                                break;
                                            case RecognitionBase.COLUMN_CROP_CODERN:
                                                searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeRN", reco.CodeRN, false));
                                                break;
                                            case RecognitionBase.COLUMN_CROP_CODEOFAG:
                                                searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@OFAGCode", reco.OFAGCode, false));
                                                break;
                                        }
                                    }

                                    using (SqlDataReader reader = searchingCommand.ExecuteReader())
                                    {
                                        result = Guid.Empty;
                                        int nbLine = 0;

                                        // Every row is read, so result and foundedName hold the
                                        // last row's values; they are used only when exactly one
                                        // row came back.
                                        if (reader.HasRows)
                                        {
                                            while (reader.Read())
                                            {
                                                nbLine++;
                                                result = SqlQueryService.GetGuidFromDataReader(reader, "ItemId");
                                                foundedName = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                            }
                                            // One row gives Asso with the harvest id; several give
                                            // Rien with BusinessId untouched; none clears
                                            // BusinessId and gives Ortho. For example, two
                                            // harvests with the same name in the domain give
                                            // nbLine = 2 and Rien.
                                            if (nbLine == 1)
                                            {
                                                reco.BusinessId = result;
                                                reco.State = RecognitionState.Asso;
                                                // Only a crop without an AssociationLabel has its
                                                // Name replaced by the stored harvest name; a
                                                // labelled crop keeps its imported Name.
                                                if (String.IsNullOrEmpty(reco.AssociationLabel))
                                                    reco.Name = foundedName;
                                            }
                                            else
                                                reco.State = RecognitionState.Rien;
                                        }
                                        else
                                        {
                                            reco.BusinessId = Guid.Empty;
                                            reco.State = RecognitionState.Ortho;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    catch (SqlException ex)
                    {
                        // The SqlException ends the loop; later crops keep their incoming state
                        // and the transaction is still completed.
                        SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                        sqlHandler.Analyze(ex, businessResult);
                    }
                }

                transaction.Complete();
            }
            return datas;
        }

        #endregion Ortho

        #endregion Crops

        #region ExternalThirds

        #region Asso
        /// <summary>
        /// Reco asso des tiers (facture achats)
        /// </summary>
        /// <param name="datas"> les données à reconnaitre </param>
        /// <param name="keys"> la sélection de permet de préciser l'association de recherche </param>
        /// <param name="importId"> l'id de l'import </param>
        /// <param name="businessResult">Conteneur retournant le bilan des actions </param>
        /// <returns> les données reconnues </returns>
        /// <since>3.03.000</since>
        public List<ExternalThirdRecognition> ExternalThirdsRecognitionAsso(List<ExternalThirdRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas"); 
            ParameterHelper.CheckNullParameter(keys, "keys");
            businessResult = new BusinessResult();

            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        // As for crops, Open is inside the try, so a failure to connect is
                        // recorded in businessResult.
                        connect.Open();

                        foreach (ExternalThirdRecognition reco in datas)
                        {
                            Dictionary<string, string> searchingValues = new Dictionary<string, string>();

                            // Only the two supplier-name keys contribute to the search; every
                            // other key is ignored here.
                            foreach (string key in keys)
                            {
                                
                                if (key == "VAR_SUPPLIER_NAME" || key == RecognitionBase.COLUMN_EXTERNALTHIRD_NAME)
                                {
                                    // The stored value is the name followed directly by the
                                    // FarmGroupId GUID text, so the same name in two farm groups
                                    // gives two distinct values. For example, Name "North" with
                                    // FarmGroupId 1b4e28ba-2fa1-11d2-883f-0016d3cca427 gives
                                    // "North1b4e28ba-2fa1-11d2-883f-0016d3cca427"; a null name
                                    // adds nothing before the GUID.
                                    searchingValues.Add(key, reco.Name + reco.FarmGroupId.ToString());
                                }
                            }

                            // The lookup shares this connection and businessResult; null means no
                            // stored association matched.
                            FindedAssociation findedAsso = SearchValuesInAssociation(searchingValues, Concept.ExternalThird, importId, connect, businessResult);

                            if (findedAsso != null)
                            {
                                reco.AssociationId = findedAsso.AssociationId;
                                // As for crops, the stored BusinessId text must parse as a GUID or
                                // new Guid throws.
                                reco.BusinessId = new Guid(findedAsso.BusinessId);
                                reco.State = findedAsso.State;

                            }
                            else
                            {
                                // Unmatched thirds get a new AssociationId and go on to the Ortho
                                // stage, with BusinessId unchanged.
                                reco.AssociationId = Guid.NewGuid();
                                reco.State = RecognitionState.Ortho;
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                        sqlHandler.Analyze(ex, businessResult);
                    }
                }

                transaction.Complete();
            }
            return datas;
        }


        #endregion Asso

        #region Ortho

        /// <summary>
        /// Compute search string for externalthird
        /// </summary>
        /// <param name="keys"> les mots clés </param>
        /// <param name="firstName"> le prénom </param>
        /// <param name="recoKinds"> les ThirdKinds </param>
        /// <returns> la chaine de recherche </returns>
        private static string ComputeQueryExternalThird(List<string> keys, string firstName, ThirdKinds recoKinds)
        {
            // Keeps select, from, joins and where in separate builders, so the optional ThirdKind
            // join goes in with the joins while its filter goes in with the where, and
            // concatenates them in SQL order. The shape depends on the third's kind and first
            // name, so the query is rebuilt for every third, and AddParamsExternalThirdsRecoOrtho
            // must add exactly the parameters written here.
            StringBuilder querySelect = new StringBuilder(@"SELECT PV.ExternalThird.ExternalThirdId as ItemId, PV.Third.Name as Name ");
            StringBuilder queryFrom = new StringBuilder(@"FROM PV.ExternalThird ");
            StringBuilder queryJoin = new StringBuilder(@"INNER JOIN PV.Third ON PV.Third.Id = PV.ExternalThird.ExternalThirdId ");
            StringBuilder queryWhere = new StringBuilder(@"WHERE PV.ExternalThird.DomainId = @DomainId ");
            

            // A zero ThirdKinds value means no kind filter; any other value adds the join and an
            // @ThirdKindId filter, whose parameter the caller adds under the same test.
            if (recoKinds != 0)
            {
                queryJoin.Append("INNER JOIN PV.Third_ThirdKind ON PV.Third_ThirdKind.ThirdId = PV.Third.Id ");
                queryWhere.Append("AND PV.Third_ThirdKind.ThirdKindId = @ThirdKindId ");
            }


            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_SUPPLIER_NAME":
                    case RecognitionBase.COLUMN_EXTERNALTHIRD_NAME:
                        // The name comparison uses the collation text from
                        // SqlQueryService.GetCollate.
                        queryWhere.Append(" AND PV.Third.Name = @Name "+ SqlQueryService.GetCollate());
                        break;
                    case RecognitionBase.COLUMN_EXTERNALTHIRD_FIRSTNAME:
                        // A null or empty first name matches thirds whose FirstName is NULL or
                        // empty and needs no parameter, which is why
                        // AddParamsExternalThirdsRecoOrtho adds @FirstName only for a non-empty
                        // value.
                        if (String.IsNullOrEmpty(firstName))
                        {
                            queryWhere.Append(" AND (PV.Third.FirstName IS NULL OR PV.Third.FirstName='' )");
                        }
                        else
                        {
                            queryWhere.Append(" AND PV.Third.FirstName = @FirstName ");
                        }
                        break;
                    // Both farm group keys filter on the FarmGroupId GUID; the SIRET key is not
                    // compared as text.
                    case RecognitionBase.COLUMN_FARMGROUP_ID:
                    case RecognitionBase.COLUMN_FARMGROUP_SIRET:
                        queryWhere.Append(" AND PV.ExternalThird.FarmGroupId = @FarmGroupId ");
                        break;
                }
            }

            // The parts are joined in select, from, join, where order, so every JOIN comes before
            // the WHERE clause.
            StringBuilder queryToCompute = new StringBuilder();
            queryToCompute.Append(querySelect);
            queryToCompute.Append(queryFrom);
            queryToCompute.Append(queryJoin);
            queryToCompute.Append(queryWhere);
            queryToCompute.Append(";");

            return queryToCompute.ToString();
        }

        
        /// <summary>
        /// Ortho based on farmgroup
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"> les clés de reconnaissance </param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public List<ExternalThirdRecognition> ExternalThirdsRecognitionOrtho(List<ExternalThirdRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            // Null lists throw here; an empty list opens the transaction and returns unchanged.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            businessResult = new BusinessResult();

            string searchingString;
            Guid result;
            string foundedName = string.Empty;

            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    // Open is outside the try, so a connection failure is thrown rather than
                    // recorded in businessResult.
                    connect.Open();
                    try
                    {
                        foreach (ExternalThirdRecognition reco in datas)
                        {
                            // Only thirds not yet associated are looked up; there is no
                            // IsReferential test here, unlike crops.
                            if (reco.State != RecognitionState.Asso)
                            {
                                
                                // The query is rebuilt for each third because its text depends on
                                // that third's FirstName and Kinds.
                                searchingString = ComputeQueryExternalThird(keys, reco.FirstName, reco.Kinds);

                                using (SqlCommand searchingCommand = connect.CreateSqlCommand(searchingString))
                                {
                                    searchingCommand.Parameters.Clear();
                                    searchingCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                                    if (reco.Kinds != 0)
                                    {
                                        // The ThirdKindId value is what EnumHelper.GetDataValue
                                        // returns for the kind, converted to int with the
                                        // invariant culture.
                                        searchingCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId", Convert.ToInt32(EnumHelper.GetDataValue<ThirdKinds>(reco.Kinds),System.Globalization.CultureInfo.InvariantCulture)));
                                    }

                                    // Adds the parameters that match the key clauses just written
                                    // into searchingString.
                                    AddParamsExternalThirdsRecoOrtho(keys, reco, searchingCommand);

                                    using (SqlDataReader reader = searchingCommand.ExecuteReader())
                                    {
                                        result = Guid.Empty;
                                        int nbLine = 0;
                                        if (reader.HasRows)
                                        {
                                            // All rows are counted, so a third with several
                                            // matching rows is marked as ambiguous.
                                            while (reader.Read())
                                            {
                                                nbLine++;
                                                result = SqlQueryService.GetGuidFromDataReader(reader, "ItemId");
                                                foundedName = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                            }
                                            // One row sets BusinessId and Asso and fills
                                            // AssociationLabel from the stored name only if none
                                            // was set; several rows give Rien and leave BusinessId
                                            // unchanged.
                                            if (nbLine == 1)
                                            {
                                                reco.BusinessId = result;
                                                reco.State = RecognitionState.Asso;
                                                if (String.IsNullOrEmpty(reco.AssociationLabel))
                                                    reco.AssociationLabel = foundedName;
                                            }
                                            else
                                                reco.State = RecognitionState.Rien;

                                        }
                                        else
                                        {
                                            // With no row BusinessId is cleared, but a third
                                            // already marked Crea keeps that state instead of
                                            // becoming Ortho.
                                            reco.BusinessId = Guid.Empty;
                                            if (reco.State != RecognitionState.Crea)
                                                reco.State = RecognitionState.Ortho;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A SqlException ends the loop at the failing third; it is recorded in
                        // businessResult and the transaction is still completed.
                        SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                        sqlHandler.Analyze(ex, businessResult);
                    }
                }

                transaction.Complete();
            }
            return datas;
        }

        /// <summary>
        /// Add params for external thirds ortho
        /// </summary>
        /// <param name="keys"> keys </param>
        /// <param name="reco"> la liste des recognitions </param>
        /// <param name="searchingCommand"> la commande de recherche </param>
        /// <since>3.03.00</since>
        private static void AddParamsExternalThirdsRecoOrtho(List<string> keys, ExternalThirdRecognition reco, SqlCommand searchingCommand)
        {

            // Adds one parameter per recognised key, matching the clauses
            // ComputeQueryExternalThird wrote for the same keys and first name; keys it does not
            // handle are skipped in both places.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_SUPPLIER_NAME":
                    case RecognitionBase.COLUMN_EXTERNALTHIRD_NAME:
                        searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", reco.Name, false));
                        break;
                    case RecognitionBase.COLUMN_EXTERNALTHIRD_FIRSTNAME:
                        // The null-or-empty test matches the builder's, which compares FirstName
                        // to NULL or '' without a parameter in that case.
                        if (!String.IsNullOrEmpty(reco.FirstName))
                            searchingCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", reco.FirstName, false));
                        break;
                    case RecognitionBase.COLUMN_FARMGROUP_ID:
                    case RecognitionBase.COLUMN_FARMGROUP_SIRET:
                        // Either farm group key passes FarmGroupId as a GUID parameter, pairing
                        // with the single @FarmGroupId clause.
                        searchingCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", reco.FarmGroupId));
                        break;
                }
            }

        }

        #endregion Ortho

        #endregion ExternalThirds


    }
}
