/*
 * Matches imported rows against database records and writes the outcome back into the recognition
 * objects that were passed in. Farm labor kinds are matched either by code, after mapping
 * translated labels back to enum names, or through stored import associations. Varieties go
 * through a tiered SQL search, and a domain copy of a referential variety may be created when
 * rights allow. Secondary plots are matched by farm, harvest year, code or id, with duplicate
 * detection. Each method opens its own RequiresNew transaction scope and connection, and reports
 * SqlExceptions into a business result instead of throwing them.
 */
#region Using directives

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;
using TransactionScopeHelper = Lanlavik.Data.TransactionScopeHelper;

#endregion Using directives

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Classe du DalService de Recognition
    /// </summary>
    public partial class RecognitionDalService
    {

        #region FarmLabors

        /// <summary>
        /// Recherche par code parmi les travaux salariés
        /// </summary>
        /// <param name="farmLaborKinds">Travaux salariés à rechercher: en entrée ce sont les travaux salariés à importer including les GUid. En sortie on modifie
        /// les isValid en True si trouvé, et on renvoie en GUID le résultat de recherche. sinon false</param>
        /// <param name="keys">liste des colonnes</param>
        /// <param name="businessResult">BusinessResult</param>
        public List<FarmLaborKindRecognition> FarmLaborKindsRecognitionOrtho(List<FarmLaborKindRecognition> farmLaborKinds, List<string> keys, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLaborKinds, "farmLaborKinds");
            ParameterHelper.CheckNullParameter(keys, "keys");
            businessResult = new BusinessResult();
            // An empty list skips both the translation work and the database work, and is returned
            // unchanged with an empty businessResult.
            if (farmLaborKinds.Count > 0)
            {
                #region inject le texte traduit des code en recherche en brut
                // on recupere le texte traduit en fonction de la langue des code voulu
                string[] codes = Enum.GetNames(typeof(FarmLaborKinds));
                // textList maps each FarmLaborKinds enum name to its resource text in the current
                // service language. Enum names are unique, so Add never meets a duplicate key
                // here.
                Dictionary<string, string> textList = new Dictionary<string, string>();

                // on remplis la liste des code et leur traduction
                foreach (string code in codes)
                {
                    textList.Add(code, ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm." + code, ServiceContext.Current.Language));
                }

                // si on a un code équivalent avec une trduction (exporté en autre langue), la variable de recherche est replcer par la valeur d'origine
                foreach (FarmLaborKindRecognition flb in farmLaborKinds)
                {
                    // Items already in state OK are left alone. When an incoming code equals a
                    // translated text, it is swapped for its enum name so the SQL compares against
                    // the stored code. For example, if enum name A translates to T, an input of T
                    // is searched as A. If several names share one text, First takes the first
                    // pair it finds.
                    if (flb.State != RecognitionState.OK && textList.ContainsValue(flb.Code))
                    {
                        flb.Code = textList.First(item => item.Value == flb.Code).Key;
                    }
                }
                #endregion inject le texte traduit des code en recherche en brut
                // Looks up a FarmLaborKind id by code in the domain given by
                // CreateLanlavikDomainIdParameter. The single command is reused for every item in
                // the loop below.
                const string SqlQueryFarmLabors =
                        @"SELECT PV_System.FarmLaborKind.Id  AS FarmLaborKindId FROM PV_System.FarmLaborKind
                        WHERE (PV_System.FarmLaborKind.Code = @Kind AND PV_System.FarmLaborKind.DomainId = @DomainId)";
                // Each call gets its own RequiresNew scope and connection. Complete is reached
                // after the catch, so the scope completes even when a SqlException was recorded in
                // businessResult.
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                using (Connect connectServer = new Connect())
                {
                    try
                    {
                        connectServer.Open();
                        using (SqlCommand searchCommand = connectServer.CreateSqlCommand(SqlQueryFarmLabors))
                        {
                            foreach (FarmLaborKindRecognition farmLaborKind in farmLaborKinds)
                            {
                                if (farmLaborKind.State != RecognitionState.OK)
                                {
                                    // The command is reused across items, so its parameters must
                                    // be cleared first; otherwise @Kind and the domain parameter
                                    // would pile up from one iteration to the next.
                                    searchCommand.Parameters.Clear();

                                    searchCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                    searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Kind", farmLaborKind.Code, false));

                                    // ExecuteScalar returns null when no row matches, and that
                                    // decides between OK and NOK below.
                                    object objFarmLaborKindExists = searchCommand.ExecuteScalar();
                                    if (objFarmLaborKindExists != null)
                                    {
                                        farmLaborKind.BusinessId = Convert.ToInt32(objFarmLaborKindExists, CultureInfo.InvariantCulture);
                                        // A found kind gets a fresh AssociationId on every run;
                                        // this id is not read from the database.
                                        farmLaborKind.AssociationId = Guid.NewGuid();
                                        farmLaborKind.State = RecognitionState.OK;
                                    }
                                    else
                                    {
                                        farmLaborKind.BusinessId = 0;
                                        farmLaborKind.State = RecognitionState.NOK;
                                    }
                                    // Turns the enum name back into its translated text. A code
                                    // that arrived already as an enum name is converted too, so
                                    // input A (with text T) leaves as T whether it matched or not.
                                    if (textList.ContainsKey(farmLaborKind.Code))
                                    {
                                        farmLaborKind.Code = textList[farmLaborKind.Code];
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        // SQL errors are reported through businessResult rather than thrown. Items
                        // handled before the failure keep their new state, and later items keep
                        // their old one.
                        SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                        handler.Analyze(exception, businessResult);
                    }
                    transactionScope.Complete();
                }
            }
            // The same list instance is returned, with its items updated in place.
            return farmLaborKinds;
        }

        /// <summary>
        /// Association par code parmi les travaux salariés pour l'import de données agro
        /// </summary>
        /// <param name="farmLaborKinds">Travaux salariés à associer: en entrée ce sont les travaux salariés à importer. En sortie on modifie
        /// les MatchingState et le MatchingId selon ce qui a été trouvé</param>
        /// <param name="keys">liste des colonnes</param>
        /// <param name="importId">ID de l'import</param>
        /// <param name="businessResult">BusinessResult</param>
        public List<FarmLaborKindRecognition> FarmLaborKindsRecognitionAsso(List<FarmLaborKindRecognition> farmLaborKinds, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLaborKinds, "farmLaborKinds");
            ParameterHelper.CheckNullParameter(keys, "keys");
            // Unlike the ortho variant, every item is processed whatever its current State, and an
            // empty list is not short-circuited.
            businessResult = new BusinessResult();

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connectServer = new Connect())
            {
                try
                {
                    connectServer.Open();
                    foreach (FarmLaborKindRecognition farmLaborKind in farmLaborKinds)
                    {
                        // Only the VAR_FARMLABORKIND_KIND column adds a search value, keyed by the
                        // column name. If keys lists that column twice, Dictionary.Add throws
                        // ArgumentException, which the SqlException handler does not catch.
                        Dictionary<string, string> searchValues = new Dictionary<string, string>();
                        foreach (String key in keys)
                        {
                            if (key == "VAR_FARMLABORKIND_KIND")
                            {
                                searchValues.Add(key, farmLaborKind.Code);
                            }
                        }
                        // SearchValuesInAssociation shares the open connection and businessResult,
                        // and looks the values up for Concept.ImportFarmLabor within this
                        // importId.
                        FindedAssociation retrivedAssoc = SearchValuesInAssociation(searchValues, Concept.ImportFarmLabor, importId, connectServer, businessResult);

                        if (retrivedAssoc != null)
                        {
                            // A stored association supplies the association id, the business id
                            // and the state as recorded. BusinessId is converted with the
                            // invariant culture.
                            farmLaborKind.AssociationId = retrivedAssoc.AssociationId;
                            farmLaborKind.BusinessId = Convert.ToInt32(retrivedAssoc.BusinessId, CultureInfo.InvariantCulture);
                            farmLaborKind.State = retrivedAssoc.State;
                        }
                        else
                        {
                            // Without a stored association, the item gets a new AssociationId and
                            // NOK, and its BusinessId is left as it was.
                            farmLaborKind.AssociationId = Guid.NewGuid();
                            farmLaborKind.State = RecognitionState.NOK;
                        }
                    } //foreach (FarmLaborKindRecognition farmLaborKind in farmLaborKinds)
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                    handler.Analyze(exception, businessResult);
                }
                // As in the ortho variant, the scope completes even after a handled SqlException.
                transactionScope.Complete();
            }
            return farmLaborKinds;
        }

        #endregion FarmLabors

        #region Varieties

        /// <summary>
        /// Recherche par code parmi les VarietysS pour l'import Referential
        /// </summary>
        /// <param name="datas">Variétes à rechercher</param>
        /// <param name="keys">liste des colonnes</param>
        public static BusinessResult<List<VarietyRecognition>> VarietiesRecognitionReferential(List<VarietyRecognition> datas, List<string> keys, bool isImportedConcept)
        {
            BusinessResult<List<VarietyRecognition>> result = new BusinessResult<List<VarietyRecognition>>();
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // The query text is chosen once for the whole batch from isImportedConcept and keys;
            // only the parameter values change per variety.
            string searchQuery = ComputeQueryVarietiesRecoRef(isImportedConcept, keys);

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connectServer = new Connect())
                {
                    try
                    {
                        connectServer.Open();
                        // Loaded lazily on the first result code 3 and then reused, so rights are
                        // read at most once per call.
                        FunctionManager rightsManager = null;

                        foreach (VarietyRecognition variety in datas)
                        {
                            if (variety.State != RecognitionState.OK)
                            {
                                // These defaults stay in place if the reader yields no row. A
                                // resultCode of 0 matches no branch below, so the variety keeps
                                // its current State.
                                int resultCode = 0;
                                Guid itemId = Guid.Empty;
                                string codeReturn = "";
                                using (SqlCommand findVariety = connectServer.CreateSqlCommand(searchQuery))
                                {
                                    findVariety.Parameters.Clear();

                                    // All five parameters are bound for every query variant,
                                    // though each variant reads only some of them. The imported
                                    // variant uses @Code and @LanlavikDomainId, the SIEX variant
                                    // the two SIEX codes with both domains, and the code variant
                                    // @Code with both domains.
                                    findVariety.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                    findVariety.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    findVariety.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", variety.Code, false));
                                    findVariety.Parameters.Add(SqlQueryService.CreateStringParameter("@SIEXCode", variety.SIEXCode, false));
                                    findVariety.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCropCode", variety.SIEXCropCode, false));

                                    using (SqlDataReader dr = findVariety.ExecuteReader())
                                    {
                                        if (dr.Read())
                                        {
                                            resultCode = SqlQueryService.GetIntFromDataReader(dr, "ResultCode");
                                            itemId = SqlQueryService.GetGuidFromDataReader(dr, "ItemId");
                                            // The imported-concept query returns no GnisCode
                                            // column, so the column is not read in that case and
                                            // codeReturn stays empty.
                                            codeReturn = isImportedConcept ? "" : SqlQueryService.GetStringFromDataReader(dr, "GnisCode");
                                        }
                                    }
                                }

                                // Codes 1 and 2 both name a variety that already exists in the
                                // caller's domain, either directly or through a link to a
                                // referential variety, so its id is taken as is.
                                if (resultCode == 1 || resultCode == 2)
                                {
                                    variety.VarietyId = itemId;
                                    variety.State = RecognitionState.OK;
                                }
                                else if (resultCode == 3)
                                {
                                    if (rightsManager == null)
                                    {
                                        rightsManager = ComputeRightDalService.GetFunctions(connectServer, result, false);
                                    }
                                    //variété non importé mais présente dans le RN
                                    if (FunctionManagerServerHelper.IsRightTypeCreation(rightsManager, "92") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(rightsManager, "92"))
                                    {
                                        // LoadVarieties receives codeReturn, the Code of the
                                        // referential row returned by the query, on the same open
                                        // connection. When it returns zero or several varieties,
                                        // nothing is created and the variety keeps its current
                                        // State rather than becoming NOK.
                                        CropDalService cropDalService = new CropDalService();
                                        // Recupération de l'ensemble des variétés pour lesquelles la spéculation est celle indiquée
                                        VarietyCollection varietiesRN = cropDalService.LoadVarieties(codeReturn, true, connectServer, result);
                                        //On créer une variété si une seule réponse, impossible à déterminer s'il a plusieurs réponses
                                        if (varietiesRN != null && varietiesRN.Count == 1)
                                        {
                                            //Copie de la variété
                                            Variety varNew = CloneableManager.DeepCopy(varietiesRN[0]);
                                            // The deep copy gets a fresh Id, and its NationalId is
                                            // set to the referential id returned by the query.
                                            varNew.Id = Guid.NewGuid();
                                            varNew.NationalId = itemId;
                                            //suppresion de l'aspect 
                                            varNew.Aspect = null;
                                            // A fresh collection holds only the copy, so
                                            // AddVarieties receives just that one variety.
                                            varietiesRN = new VarietyCollection();
                                            varietiesRN.Add(varNew);
                                            // Errors from the add go into a separate result that
                                            // is then merged into the returned one. The variety is
                                            // marked OK with the copy's id whatever rnResult
                                            // contains.
                                            BusinessResult rnResult = new BusinessResult();
                                            cropDalService.AddVarieties(varietiesRN, new VarietyFilter(), false, connectServer, rnResult);
                                            result.Merge(rnResult);
                                            variety.VarietyId = varNew.Id;
                                            variety.State = RecognitionState.OK;
                                        }
                                    }
                                    else
                                    {
                                        // NOK is set here only when the rights are missing.
                                        variety.State = RecognitionState.NOK;
                                    }
                                }
                                else if (resultCode == 4)
                                {
                                    // Code 4 means no match was found at any level.
                                    variety.State = RecognitionState.NOK;
                                }
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                        handler.Analyze(exception, result);
                    }
                }
                // Reached after a handled SqlException as well, so the scope completes even when
                // an error was reported into result.
                transactionScope.Complete();
            }

            // Value is the caller's own list, updated in place.
            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Calcule la requete SQL pour la recherche de codes variétés pour l'import agro
        /// </summary>
        /// <param name="isImportedConcept">est concept importé</param>
        /// <param name="keys">liste des colonnes</param>
        /// <returns>requête de recherche</returns>
        private static string ComputeQueryVarietiesRecoRef(bool isImportedConcept, List<string> keys)
        {
            string searchQuery;

            // The imported-concept case takes precedence: when isImportedConcept is true, a
            // VAR_VARIETY_CODESIEX entry in keys is ignored.
            if (isImportedConcept)
            {
                // Searches the referential domain only, by Code. A SELECT TOP 1 that finds no row
                // leaves @ResultCode NULL, hence the IS NULL test rather than @@ROWCOUNT. The only
                // outcomes are 2 and 4.
                searchQuery =
                        @"declare @ResultCode int, @ItemId uniqueidentifier;
                            -- on recherche donc dans le référentiel un item avec ce code                        	                        
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RN.VarietyId 
                            FROM		PV.Variety		RN
                            WHERE	RN.Code		= @Code
                            AND		RN.DomainId = @LanlavikDomainId                           	                       
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";
            }
            else if (keys.Contains("VAR_VARIETY_CODESIEX"))
            {
                // SIEX matching joins a crop with the given SiexCropCode to a variety with the
                // given SiexCode in the same botanical species, taking TOP 1 by harvest name. It
                // tries the caller's domain (1), then a domain variety linked by NationalVarietyId
                // to a referential one (2), then the referential domain alone (3), and otherwise
                // returns 4 with PV.NEWEMPTYID().
                searchQuery =
                    @"declare @ResultCode int, @ItemId uniqueidentifier, @GnisCode nvarchar(200);
                    SELECT Top 1 @ResultCode = 1 , @ItemId =CA.VarietyId, @GnisCode = CA.Code
                    FROM PV.Crop C
                    JOIN PV.Harvest H ON H.Id = C.CropId AND H.DomainId = @DomainId
                        CROSS APPLY
                            ( 
	                            SELECT TOP 1 V.VarietyId, V.Code
	                            FROM PV.Variety V
	                            JOIN PV.Harvest H2 ON H2.Id = V.VarietyId
                                        AND H2.BotanicalSpeciesId = H.BotanicalSpeciesId
                                        AND H2.DomainId = @DomainId
                                        AND V.SiexCode =@SIEXCode 
                                ORDER BY H2.Name
                            ) CA
                    WHERE C.DomainId= @DomainId
	                        AND C.SiexCode = @SiexCropCode


                        if @@ROWCOUNT=0 -- aucun item dossier n'existe avec ce code, on recherche donc dans le référentiel un item avec ce code
                        begin
                            -- On cherche dabord si un item dossier existe à partir du référentiel
                            -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                            -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant

                            SELECT TOP 1 @ResultCode = 2 , @ItemId = CA.VarietyId , @GnisCode = CA.Code
                            FROM PV.Crop C
                            JOIN PV.Harvest H ON H.Id = C.CropId AND H.DomainId = @LanlavikDomainId
                                CROSS APPLY
                                    (
                                        SELECT TOP 1 RF.VarietyId, RF.Code
                                        FROM		PV.Variety		RF
                                        INNER JOIN	PV.Variety	ON RF.NationalVarietyId = PV.Variety.VarietyId
                                        INNER JOIN PV.Harvest H2 on H2.Id = RF.VarietyId
                                                AND H2.BotanicalSpeciesId = H.BotanicalSpeciesId
                                        WHERE	RF.DomainId = @DomainId
                                            AND		PV.Variety.DomainId = @LanlavikDomainId 
                                            AND PV.Variety.SiexCode =@SIEXCode
                                        ORDER BY H2.Name
                                    ) CA
                            WHERE C.DomainId= @LanlavikDomainId
	                            AND C.SiexCode = @SiexCropCode

                            If @@ROWCOUNT = 0 
                            begin
                                
                                -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                            SELECT @ResultCode = 3, @ItemId = CA.VarietyId, @GnisCode = CA.Code  
                            FROM PV.Crop C
                            JOIN PV.Harvest H ON H.Id = C.CropId AND H.DomainId = @LanlavikDomainId
                                CROSS APPLY
                                    (
                                        SELECT TOP 1 PV.Variety.VarietyId, PV.Variety.Code
                                        FROM PV.Variety
                                        INNER JOIN PV.Harvest H2 on H2.Id = PV.Variety.VarietyId
                                                AND H2.BotanicalSpeciesId = H.BotanicalSpeciesId
                                        WHERE PV.Variety.DomainId = @LanlavikDomainId
                                            AND PV.Variety.SiexCode =@SIEXCode
                                        ORDER BY H2.Name
                                    ) CA
                            WHERE C.DomainId= @LanlavikDomainId
	                            AND C.SiexCode = @SiexCropCode

                                If @@ROWCOUNT = 0 
                                    -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                    SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                        end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId , @GnisCode as GnisCode";
            }
            else
            {
                // Code matching climbs the same 1, 2, 3, 4 ladder on PV.Variety.Code, without the
                // crop and species join. Each level runs only when the previous SELECT set
                // @@ROWCOUNT to 0, so the first level that finds a row wins. For example, a code
                // absent from the domain but present in the referential with no linked copy yields
                // 3 and that row's GnisCode.
                searchQuery = @"declare @ResultCode int, @ItemId uniqueidentifier, @GnisCode nvarchar(200);
                    SELECT Top 1 @ResultCode = 1 , @ItemId =PV.Variety.VarietyId, @GnisCode = PV.Variety.Code
                        FROM PV.Variety 
                        INNER JOIN PV.Harvest H on H.Id = PV.Variety.VarietyId
                        WHERE  PV.Variety.DomainId=@DomainId AND PV.Variety.Code =@Code 
                        ORDER BY H.Name
  
                        if @@ROWCOUNT=0 -- aucun item dossier n'existe avec ce code, on recherche donc dans le référentiel un item avec ce code
                        begin
                            -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                            -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                            SELECT TOP 1 @ResultCode = 2 , @ItemId = RF.VarietyId , @GnisCode = RF.Code
                            FROM		PV.Variety		RF
                            INNER JOIN	PV.Variety		
                                ON RF.NationalVarietyId = PV.Variety.VarietyId
                           INNER JOIN PV.Harvest H on H.Id = RF.VarietyId
                            WHERE	RF.DomainId = @DomainId
                                AND		PV.Variety.DomainId = @LanlavikDomainId 
                                AND PV.Variety.Code =@Code
                                ORDER BY H.Name


                            If @@ROWCOUNT = 0 
                            begin
                                -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                                -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                                SELECT @ResultCode = 3, @ItemId = PV.Variety.VarietyId, @GnisCode = PV.Variety.Code  
                                FROM PV.Variety
                                WHERE PV.Variety.DomainId = @LanlavikDomainId
                                AND PV.Variety.Code =@Code
                            
                                If @@ROWCOUNT = 0 
                                    -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                    SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                        end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId , @GnisCode as GnisCode";
            }

            return searchQuery;
        }
        #endregion

        #region SecondaryPlots

        /// <summary>
        /// Charge les parcelles SECONDAIRE pour l'ortho
        /// </summary>
        /// <param name="plots">Ilots/Parcelles/Zones puis les ilots/parcelles/zones primaires</param>
        /// <param name="keys">liste des colonnes</param>
        public static BusinessResult<List<SecondaryPlotRecognition>> SecondaryPlotsRecognitionOrtho(List<SecondaryPlotRecognition> plots, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(plots, "plots");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<SecondaryPlotRecognition>> result = new BusinessResult<List<SecondaryPlotRecognition>>();
            // plot and verif are scratch state shared across loop iterations. plot holds the last
            // row read, and verif counts rows for the current item and is reset after each item
            // that had rows.
            SecondaryPlotRecognition plot = new SecondaryPlotRecognition();
            int verif = 0;
            // The query depends only on keys, so it is built once and reused with fresh parameters
            // for each plot.
            StringBuilder searchQuery = ComputeQuerySecondaryPlots(keys);

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connectServer = new Connect())
                {
                    try
                    {
                        connectServer.Open();

                        using (SqlCommand searchCommand = connectServer.CreateSqlCommand(searchQuery.ToString()))
                        {
                            for (int i = 0; i < plots.Count; i++)
                            {
                                if (plots[i].State != RecognitionState.OK)
                                {
                                    searchCommand.Parameters.Clear();

                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // Parameters come from the plot at index i and are limited to
                                    // the columns present in keys.
                                    AddParamsSecondaryPlotsRecoOrtho(plots, keys, searchCommand, i);

                                    using (SqlDataReader reader = searchCommand.ExecuteReader())
                                    {
                                        if (reader.HasRows)
                                        {
                                            // Reading stops at the second row: at verif 1 the row
                                            // fills plot, and at verif 2 the loop breaks. Two or
                                            // more matches therefore leave verif at 2 and are
                                            // treated as ambiguous.
                                            while (reader.Read())
                                            {
                                                verif++;
                                                if (verif > 1)
                                                {
                                                    break;
                                                }
                                                plot.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                                                plot.AssociationId = Guid.NewGuid();
                                                plot.State = RecognitionState.OK;
                                            }
                                            // si pas de doublon
                                            if (verif == 1)
                                            {
                                                // Exactly one match: the id, the OK state and the
                                                // new AssociationId are copied from the scratch
                                                // object.
                                                plots[i].PlotId = plot.PlotId;
                                                plots[i].State = plot.State;
                                                plots[i].AssociationId = plot.AssociationId;
                                            }
                                            else
                                            {
                                                // With several matches, PlotId and AssociationId are
                                                // left untouched and only the state changes.
                                                plots[i].State = RecognitionState.IMPOSSIBLE_TO_TREAT;
                                            }
                                            // Resets the count so the next plot starts from zero.
                                            // This is needed only in this branch because verif
                                            // changes only when rows exist.
                                            verif = 0;
                                        }
                                        else if (plots[i].State != RecognitionState.HERITED)
                                        {
                                            // No match gives NOK, except that a plot already in
                                            // state HERITED keeps that state.
                                            plots[i].State = RecognitionState.NOK;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                        handler.Analyze(exception, result);
                    }
                }
                transactionScope.Complete();
            }
            result.Value = plots;
            return result;
        }

        /// <summary>
        /// Add the params to the searchCommand
        /// </summary>
        /// <param name="plots">SecondaryPlot</param>
        /// <param name="keys">keys</param>
        /// <param name="searchCommand">searchCommand</param>
        /// <param name="i">index in plots</param>
        private static void AddParamsSecondaryPlotsRecoOrtho(List<SecondaryPlotRecognition> plots, List<string> keys, SqlCommand searchCommand, int i)
        {
            // @Trace is always bound; the query excludes plots whose PVPlotKindId equals this
            // value.
            searchCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", 16));
            // Parameters are added only for recognized keys. The base query always references
            // @FarmId and @HarvestYear, so keys must contain a farm column and
            // VAR_HARVESTYEAR_NAME for the query to run.
            foreach (String key in keys)
            {
                switch (key)
                {
                    // All three farm columns resolve to the same FarmId already stored on the
                    // plot.
                    case "VAR_FARM_ID":
                    case "VAR_FARM_SIRET":
                    case "VAR_FARM_NAME":
                        searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", plots[i].FarmId));
                        break;
                    case "VAR_HARVESTYEAR_NAME":
                        searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYear", plots[i].HarvestYearId));
                        break;
                    case "VAR_SECONDARYPLOT_CODE":
                        searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", plots[i].Code, false));
                        break;
                    case "VAR_SECONDARYPLOT_ID":
                        // @Id takes the plot's current PlotId, which the query compares with
                        // PV.Plot.Id.
                        searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plots[i].PlotId));
                        break;
                }
            }
        }

        /// <summary>
        /// Compute the secondary plots reco query
        /// </summary>
        /// <param name="keys">list of Column</param>
        /// <returns>The query</returns>
        private static StringBuilder ComputeQuerySecondaryPlots(List<string> keys)
        {
            // The base filter always restricts by farm, domain and harvest year, and excludes the
            // @Trace plot kind. The join also requires the plot and the harvest year to share a
            // domain.
            StringBuilder searchQuery = new StringBuilder(@"  SELECT PV.Plot.Id as PlotId
                            FROM PV.Plot
                            INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                            WHERE PV.Plot.FarmId = @FarmId 
                            AND PV.Plot.DomainId = @DomainId
                            AND PV.HarvestYear.Id = @HarvestYear
                            AND PV.Plot.PVPlotKindId <> @Trace");

            // Extra conditions are appended one per line, in keys order; other keys add nothing
            // here. For example, keys [VAR_FARM_ID, VAR_SECONDARYPLOT_CODE] add only AND
            // PV.Plot.Code = @Code.
            foreach (String key in keys)
            {
                switch (key)
                {
                    case "VAR_SECONDARYPLOT_ID":
                        searchQuery.AppendLine(" AND PV.Plot.Id = @Id");
                        break;
                    case "VAR_SECONDARYPLOT_CODE":
                        searchQuery.AppendLine(" AND PV.Plot.Code = @Code");
                        break;
                }
            }
            return searchQuery;
        }
        #endregion
    }
}
