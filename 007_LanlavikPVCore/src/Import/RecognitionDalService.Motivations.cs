/*
 * Matches imported recognition entries against the database and records on each entry whether it
 * was found, created or rejected. Motivations are looked up by code through a T-SQL batch that
 * returns a result code. Result code 3 leads to creating a dossier copy of the referential
 * motivation, after a rights check on a FunctionManager that is loaded once and shared across
 * entries. Supply categories, agricultural activity details and organism client kinds are matched
 * "ortho": the WHERE clause grows with the recognition keys, and one query runs per entry with
 * freshly bound parameters. Operations can likewise be copied from the referential into the
 * dossier. Errors are gathered into a BusinessResult, and the list methods hand back the caller's
 * own list with states updated in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Supply;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        #region OperationRecognitionRef

        /// <summary>
        /// Copies one referential operation, identified by tempId, into the dossier. On success it
        /// points entityReco at the new operation with state OK. It requires the creation or
        /// add-from-referential right on function "33". If the referential operation is not found,
        /// or the insert reports violations, the state is left as it was and only the collected
        /// messages come back.
        /// </summary>
        private static BusinessResult CreateOperationFromReferential(FunctionManager functionManager, OperationRecognition entityReco, Guid tempId)
        {
            // Collects rights-loading, loading and insert messages for the caller; no value is set
            // on it.
            var businessResult = new BusinessResult();

            // functionManager is a plain parameter here, so rights loaded at this point serve this
            // call only and are not handed back to the caller.
            if (functionManager == null)
            {
                functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
            }
            if (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "33") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "33"))
            {
                BusinessResult br;

                // Asks only for the row with id tempId, from referential data, at list loading
                // level.
                var filterOperation = new LookupOperationFilter
                {
                    IdsToLoad = new HashSet<Guid> { tempId },
                    LoadingLevel = LoadingLevel.List,
                    DataKinds = DataKinds.Referential,
                    OperationInfoLevels = OperationInfoLevels.PMGandDensityUnitInfo
                };
                // LoadOperations reports through br, which is merged right after; only the first
                // returned operation is used.
                var operation = new LoadListService().LoadOperations(filterOperation, out br).FirstOrDefault();

                businessResult.Merge(br);

                if (operation != null)
                {
                    var tmpOperation = new Common.List.Operation.Operation();

                    // The name is not copied: it is produced by OperationRuleService from the
                    // referential operation id.
                    tmpOperation.Name = OperationRuleService.MakeUniqueOperationNameFromRnOperation(operation.Id);
                    tmpOperation.OperationKindId = operation.OperationKindId;
                    tmpOperation.SurfaceKindId = operation.SurfaceKindId;
                    tmpOperation.IsFertilizerQuantityVisible = operation.IsFertilizerQuantityVisible;
                    tmpOperation.IsHarvestVisible = operation.IsHarvestVisible;
                    tmpOperation.SPEKindId = operation.SPEKindId;
                    tmpOperation.DisplayDrenchVolume = operation.DisplayDrenchVolume;
                    tmpOperation.DisplayPMG = operation.DisplayPMG;
                    tmpOperation.DisplayTarget = operation.DisplayTarget;
                    // New dossier operations are stored visible (1) whatever the referential flag
                    // is.
                    tmpOperation.IsVisible = 1;
                    tmpOperation.PMGandDensityUnitId = operation.PMGandDensityUnitId;
                    // When the referential row has no supply kinds, the new operation keeps
                    // whatever OperationSupplyKinds its constructor set.
                    if (operation.OperationSupplyKinds != null)
                    {
                        tmpOperation.OperationSupplyKinds = operation.OperationSupplyKinds;
                    }

                    //le code de l'opérations sera généré dans la méthode d'ajout de l'opération dans le dossier.
                    tmpOperation.Id = Guid.NewGuid();
                    // NationalId keeps the link back to the referential operation, while Id is a
                    // fresh Guid; entityReco receives that fresh Id, not tempId.
                    tmpOperation.NationalId = tempId;

                    var col = new OperationCollection();
                    col.Add(tmpOperation);

                    var tmpservUser = new OperationDalService();

                    // The insert reports into its own result, so violations merged earlier do
                    // not stop it.
                    BusinessResult addResult = new BusinessResult();
                    tmpservUser.AddOperations(new OperationFilter(), col, addResult);
                    businessResult.Merge(addResult);

                    // Only a violation-free insert marks the entry OK; otherwise the state stays
                    // unchanged and the violations travel back in businessResult.
                    if (!addResult.HasViolations())
                    {
                        entityReco.BusinessId = tmpOperation.Id;
                        entityReco.State = RecognitionState.OK;
                    }
                }
            }
            else
            {
                // Without either right nothing is loaded and the entry is marked KONoRight.
                entityReco.State = RecognitionState.KONoRight;
            }
            return businessResult;
        }
        #endregion

        #region MotivationRecognitionRef
        /// <summary>
        /// Recognizes motivations by code. For each entry not already OK, a new connection runs the
        /// batch from ComputeQueryMotivationRecoRef and reads ResultCode and ItemId. Codes 1 and 2
        /// attach the found id, code 3 creates a dossier copy of the referential motivation, and
        /// code 4 marks NoMotifAdded. SQL errors are analysed into the result, and processing
        /// continues with the next entry.
        /// </summary>
        public static BusinessResult<List<MotivationRecognition>> MotivationRecognitionRef(List<MotivationRecognition> datas, bool isImportedConcept)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            string query;
            int codeResultat = 0;
            // Starts null and is filled by CreateMotivationFromRef on the first code 3, then
            // shared by ref with later entries so rights are not reloaded for each one.
            FunctionManager functionManager = null;
            BusinessResult<List<MotivationRecognition>> businessResult = new BusinessResult<List<MotivationRecognition>>();

            // The query text depends only on isImportedConcept, so it is built once and reused for
            // every entry.
            query = ComputeQueryMotivationRecoRef(isImportedConcept);

            foreach (MotivationRecognition entityReco in datas)
            {
                // Reset per entry so an id read for a previous entry is not reused for this one.
                Guid entityRecoId = Guid.Empty;
                // Entries already OK are skipped, so calling again on the same list only retries
                // the unrecognized ones.
                if (entityReco.State != RecognitionState.OK)
                {
                    using (Progiciel.Data.Connect cnx = new Progiciel.Data.Connect())
                    {
                        cnx.Open();
                        try
                        {
                            using (SqlCommand command = cnx.CreateSqlCommand(query))
                            {
                                command.Parameters.Clear();
                                // Both domain parameters are always bound; the imported-concept
                                // batch only reads @LanlavikDomainId and @Code.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", entityReco.Code, false));
                                using (SqlDataReader dataReader = command.ExecuteReader())
                                {
                                    // The batch ends with a single SELECT, so one row is read.
                                    // ResultCode is 1 to 4, and ItemId is the matching motivation
                                    // id, or PV.NEWEMPTYID() for code 4.
                                    codeResultat = 0;
                                    if (dataReader.Read())
                                    {
                                        codeResultat = SqlQueryService.GetIntFromDataReader(dataReader, "ResultCode");
                                        entityRecoId = SqlQueryService.GetGuidFromDataReader(dataReader, "ItemId");
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                        }
                    }
                    // Example: a code present in the dossier domain returns 1 with the dossier id.
                    // A code present only as a referential item already linked by a dossier item
                    // returns 2 with that dossier item's id. In both cases the id is used
                    // directly.
                    if (codeResultat == 1 || codeResultat == 2)
                    {
                        entityReco.MotivationId = entityRecoId;
                        entityReco.State = RecognitionState.OK;
                    }
                    else if (codeResultat == 3)
                    {
                        // Code 3 means ItemId is the referential motivation; it becomes tempId,
                        // the ReferentialId of the created copy.
                        CreateMotivationFromRef(ref functionManager, businessResult, entityReco, entityRecoId);
                    }
                    else if (codeResultat == 4)
                    {
                        // Code 4 means nothing with this code exists in the referential, so
                        // nothing is imported. A value matching none of these branches leaves the
                        // state as it was.
                        entityReco.State = RecognitionState.NoMotifAdded;
                    }
                }
            }
            businessResult.Value = datas;

            return businessResult;
        }

        /// <summary>
        /// Creates a dossier motivation from the referential motivation tempId, subject to the
        /// creation or add-from-referential right on function "38". Success sets MotivationId to
        /// the new Guid and the state to OK. A PrimaryKeyException from the insert gives
        /// DuplicatedItem, and no right gives KONoRight. If the referential motivation is not
        /// found, the entry is left untouched.
        /// </summary>
        private static void CreateMotivationFromRef(ref FunctionManager functionManager, BusinessResult<List<MotivationRecognition>> businessResult,
        MotivationRecognition entityReco, Guid tempId)
        {
            // Loaded only on first need; since the parameter is passed by ref, the caller's
            // variable keeps it for later entries.
            if (functionManager == null)
            {
                functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
            }
            if (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "38")
                || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "38"))
            {
                var serv = new MotivationDalService();
                //On récupère le referentiel Motivation
                var morivationFilter = new MotivationFilter();
                morivationFilter.DataKind = DataKinds.Referential;
                morivationFilter.LoadingLevel = LoadingLevel.List;
                BusinessResult tempBusiness = new BusinessResult();
                // Loads only tempId from referential data at list level; its messages are merged,
                // and a null result simply skips creation.
                var mot = serv.LoadMotivations(morivationFilter, new List<Guid> { tempId }, tempBusiness).FirstOrDefault();
                businessResult.Merge(tempBusiness);

                if (mot != null)
                {
                    var motivationToAdd = new Common.List.Motivation.Motivation();

                    // Only the name is copied from the referential item; ReferentialId keeps the
                    // link back to it.
                    motivationToAdd.Name = mot.Name;
                    motivationToAdd.IsVisible = 1;

                    // le code de l'événement sera généré dans la méthode d'ajout de l'opération dans le dossier.
                    motivationToAdd.Id = Guid.NewGuid();
                    motivationToAdd.ReferentialId = tempId;

                    var motivationCollectionToAdd = new MotivationCollection();
                    motivationCollectionToAdd.Add(motivationToAdd);

                    try
                    {
                        BusinessResult addResult = new BusinessResult();
                        // The same filter object, still set to referential data kind and list
                        // level, is passed to the add call.
                        serv.AddMotivations(morivationFilter, motivationCollectionToAdd, addResult);
                        businessResult.Merge(addResult);
                        // Violations leave the state as it was, with the messages merged into
                        // businessResult.
                        if (!addResult.HasViolations())
                        {
                            entityReco.MotivationId = motivationToAdd.Id;
                            entityReco.State = RecognitionState.OK;
                        }
                    }
                    catch (PrimaryKeyException)
                    {
                        // A duplicate key surfaced as PrimaryKeyException becomes a recognition
                        // state; other exceptions still propagate to the caller.
                        entityReco.State = RecognitionState.DuplicatedItem;
                    }
                }
            }
            else
            {
                entityReco.State = RecognitionState.KONoRight;
            }
        }

        /// <summary>
        /// Builds the T-SQL batch that classifies a code into ResultCode 1 to 4. Imported concepts
        /// are searched only in the Lanlavik referential domain, so they can only yield 2 or 4.
        /// </summary>
        private static string ComputeQueryMotivationRecoRef(bool isImportedConcept)
        {
            string query;
            if (isImportedConcept)
            {
                // For imported concepts, ResultCode 2 carries the referential item's own id, which
                // the caller stores as MotivationId without creating a dossier copy.
                query = @"declare @ResultCode int, @ItemId uniqueidentifier;
                            -- on recherche donc dans le référentiel un item avec ce code                        	                        
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RN.Id 
                            FROM		PV.Motivation RN
                            WHERE	RN.Code	= @Code
                            AND		RN.DomainId = @LanlavikDomainId                           	                       
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";
            }
            else
            {
                // Search order: first a dossier item with the code (1). Otherwise, a dossier item
                // linked through ReferentialMotivationId to a referential item with the code,
                // taking the first by name (2). Otherwise, the referential item itself (3), or
                // else nothing (4). Each later step runs only while @ResultCode is still NULL.
                query = @"declare @ResultCode int, @ItemId uniqueidentifier;
                    SELECT @ResultCode = 1 , @ItemId = PV.Motivation.Id 
                        FROM PV.Motivation 
                        WHERE PV.Motivation.Code =@Code  
                          AND PV.Motivation.DomainId=@DomainId
  
                        if @ResultCode IS NULL -- aucun item dossier n'existe avec ce code, on recherche donc dans le référentiel un item avec ce code
                        begin
                            -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                            -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RF.Id 
                            FROM		PV.Motivation		RF
                            INNER JOIN	PV.Motivation		RN
                                ON RF.ReferentialMotivationId = RN.Id
                            WHERE	RF.DomainId = @DomainId
                            AND		RN.Code		= @Code
                            AND		RN.DomainId = @LanlavikDomainId
                            ORDER BY RF.Name

                            If @ResultCode IS NULL
                            begin
                                -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                                -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                                SELECT @ResultCode = 3, @ItemId = PV.Motivation.Id 
                                FROM PV.Motivation
                                WHERE PV.Motivation.DomainId = @LanlavikDomainId
                                AND PV.Motivation.Code = @Code
                            end
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                        end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";
            }
            return query;
        }
        #endregion
        #region SupplyCategoryRecognition Ref
        /// <summary>
        /// Finds the supply category of each entry from its SupplyKindId, searching supply kinds of
        /// both the dossier domain and the Lanlavik domain. One command is reused for all entries
        /// inside a single new transaction and connection. Found entries get the category id and
        /// OK; the others get KONotFoundORTHO.
        /// </summary>
        public BusinessResult<List<SupplyCategoryRecognition>> SupplyCategoriesRecognitionOrtho(List<SupplyCategoryRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            string query;
            SqlCommand command;
            BusinessResult<List<SupplyCategoryRecognition>> businessResult = new BusinessResult<List<SupplyCategoryRecognition>>();
            StringBuilder sbTmp = new StringBuilder();

            // Either supply-kind key adds the same Id filter; having both keys appends it twice,
            // which selects the same rows. With neither key the query is not narrowed by kind, and
            // the first row read is used.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_SUPPLYCATEGORY_KIND":
                    case "VAR_SUPPLYKIND_NAME":
                        sbTmp.Append(" AND Id = @SupplyKindId");
                        break;
                }
            }

            // Example: keys {"VAR_SUPPLYKIND_NAME"} give "SELECT SupplyCategoryId as Id FROM
            // PV_System.SupplyKind WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId)
            // AND Id = @SupplyKindId;".
            query = string.Concat("SELECT SupplyCategoryId as Id FROM PV_System.SupplyKind WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId) ", sbTmp, ";");

            // RequiresNew runs these reads in their own transaction, apart from any ambient one.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect cnx = new Progiciel.Data.Connect())
                {
                    try
                    {
                        cnx.Open();

                        using (command = cnx.CreateSqlCommand(query))
                        {
                            // Parameters are cleared and rebound per entry because the command
                            // object is shared.
                            foreach (SupplyCategoryRecognition entityReco in datas)
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", entityReco.SupplyKindId));
                                // Set to not found before reading, so an entry whose kind returns
                                // no row ends as KONotFoundORTHO.
                                entityReco.State = RecognitionState.KONotFoundORTHO;
                                using (SqlDataReader dataReader = command.ExecuteReader())
                                {
                                    if (dataReader.Read())
                                    {
                                        // Only the first returned row is used.
                                        entityReco.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                        entityReco.State = RecognitionState.OK;
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A SqlException ends the loop; entries not yet reached keep their prior
                        // state, and the error goes into businessResult.
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }
                // Complete is reached after a caught SqlException as well.
                transactionScope.Complete();
            }
            businessResult.Value = datas;

            return businessResult;
        }
        #endregion
        #region AgriculturalActivityDetailRecognition Ortho
        /// <summary>
        /// Matches agricultural activity details of the dossier by SIEX code when that key is
        /// present, one query per entry, and counts the rows returned. None gives KONotFoundORTHO;
        /// one gives OK, with its Int16 id as BusinessId and a new AssociationId; several give
        /// KOSeveralFoundORTHO. An empty list returns a result with no value set.
        /// </summary>
        public static BusinessResult<List<AgriculturalActivityDetailRecognition>> RecognizeAgriculturalActivityDetailsOrtho(
            List<AgriculturalActivityDetailRecognition> datasToRecognized, List<string> keys)
        {
            BusinessResult<List<AgriculturalActivityDetailRecognition>> recognition = new BusinessResult<List<AgriculturalActivityDetailRecognition>>();

            StringBuilder sbTmp = new StringBuilder();
            // The lists are not checked for null here; a null datasToRecognized fails at this
            // Count access.
            if (datasToRecognized.Count > 0)
            {
                //Identification des keys
                if (keys.Contains("VAR_AGRICULTURALACTIVITYDETAIL_SIEXCODE"))
                {
                    // Without the SIEX key the query has no code filter, so each entry is counted
                    // against all rows of the domain, and more than one row yields
                    // KOSeveralFoundORTHO.
                    sbTmp.Append(" AND SiexCode = @SIEXCode");
                }

                string query = @"SELECT Id
                                 FROM PV_System.AgriculturalActivityDetail           
                                 WHERE DomainId = @DomainId
                                " + sbTmp + ";";

                int returnedResult;

                // One session and one command serve all entries; session.Complete() follows the
                // loop.
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, recognition))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        foreach (AgriculturalActivityDetailRecognition dataToRecognized in datasToRecognized)
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                            if (keys.Contains("VAR_AGRICULTURALACTIVITYDETAIL_SIEXCODE"))
                            {
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@SIEXCode", dataToRecognized.SiexCode, false));
                            }
                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                // Dans le cas de la reconnaissance ortho sortie, l'ID associé est un Code (Int16)
                                returnedResult = 0;

                                short tmpId = 0;

                                // All rows are read so they can be counted, while only the first
                                // supplies the id. Example: two matching rows give returnedResult
                                // 2 and the default branch.
                                while (reader.Read())
                                {
                                    ++returnedResult;
                                    if (returnedResult == 1) // cas normal                                      
                                    {
                                        tmpId = reader.GetInt16(0);
                                    }
                                }
                                switch (returnedResult)
                                {
                                    case 0: // Pas d'activité agricole trouvée dans le dossier
                                        dataToRecognized.State = RecognitionState.KONotFoundORTHO;
                                        break;
                                    case 1: // cas normal
                                        // AssociationId is a new Guid per recognized entry, not a
                                        // value read from the database.
                                        dataToRecognized.AssociationId = Guid.NewGuid();
                                        dataToRecognized.BusinessId = tmpId;
                                        dataToRecognized.State = RecognitionState.OK;
                                        break;
                                    default: // Plusieurs activité agricole trouvées dans le dossier
                                        dataToRecognized.State = RecognitionState.KOSeveralFoundORTHO;
                                        break;
                                }
                            }
                        }
                    }
                    session.Complete();
                    recognition.Value = new List<AgriculturalActivityDetailRecognition>();
                    // The value ends up as the caller's own list, with states set in place.
                    recognition.Value = datasToRecognized;
                }
            }
            return recognition;
        }
        #endregion
        #region OrganismClientKindRecognition Ortho

        /// <summary>
        /// Uses the same row-counting scheme as the agricultural activity details, for organism
        /// client kinds of the dossier. When the key VAR_FARM_FARMGROUPORGANISMCLIENTKIND is
        /// present, Name is matched against each entry's Code. Ids are read as Int32. Null lists
        /// are rejected by ParameterHelper, and an empty list returns without a value.
        /// </summary>
        public static BusinessResult<List<OrganismClientKindRecognition>> OrganismClientKindRecognitionOrtho(
            List<OrganismClientKindRecognition> datasToRecognized,
            List<string> keys)
        {
            BusinessResult<List<OrganismClientKindRecognition>> recognition = new BusinessResult<List<OrganismClientKindRecognition>>();
            ParameterHelper.CheckNullParameter(datasToRecognized, "datasToRecognized");
            ParameterHelper.CheckNullParameter(keys, "keys");

            StringBuilder sbTmp = new StringBuilder();

            if (datasToRecognized.Count > 0)
            {
                foreach (string key in keys)
                {
                    // Each occurrence of this key appends the Name filter; other keys add nothing.
                    if (key == "VAR_FARM_FARMGROUPORGANISMCLIENTKIND")
                    {
                        sbTmp.Append(" AND OCK.Name = @dataToRecognized");
                    }

                }
                //Recherche des données dans le dossier
                string query = @"SELECT Id
                                 FROM PV_System.OrganismClientKind as OCK           
                                 WHERE OCK.DomainId = @DomainId
                                " + sbTmp + ";";
                int returnedResult;
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, recognition))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        foreach (OrganismClientKindRecognition dataToRecognized in datasToRecognized)
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                            // The @dataToRecognized parameter is bound whenever any key is given,
                            // taking the entry's Code.
                            if (keys.Count > 0)
                            {
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@dataToRecognized", dataToRecognized.Code, false));
                            }


                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {

                                returnedResult = 0;

                                int tmpId = 0;

                                while (reader.Read())
                                {
                                    ++returnedResult;
                                    if (returnedResult == 1) // cas normal                                      
                                    {
                                        tmpId = reader.GetInt32(0);
                                    }
                                }
                                // Example: one row gives a new AssociationId, BusinessId set to
                                // that id, and OK; zero rows give KONotFoundORTHO; three rows give
                                // KOSeveralFoundORTHO.
                                switch (returnedResult)
                                {
                                    case 0: // donnée non trouvée dans le dossier
                                        dataToRecognized.State = RecognitionState.KONotFoundORTHO;
                                        break;
                                    case 1: // cas normal
                                        dataToRecognized.AssociationId = Guid.NewGuid();
                                        dataToRecognized.BusinessId = tmpId;
                                        dataToRecognized.State = RecognitionState.OK;
                                        break;
                                    default: // Plusieurs données trouvées dans le dossier
                                        dataToRecognized.State = RecognitionState.KOSeveralFoundORTHO;
                                        break;
                                }
                            }
                        }
                    }

                    session.Complete();
                    recognition.Value = new List<OrganismClientKindRecognition>();
                    // The value ends up as the caller's own list, with states set in place.
                    recognition.Value = datasToRecognized;
                }
            }
            return recognition;
        }
        #endregion
        #region SupplyRecognition Ref
        /// <summary>
        /// Delegates to the three-argument overload with "Code" as the third argument.
        /// </summary>
        public BusinessResult<List<SupplyRecognition>> SuppliesRecognitionRef(List<SupplyRecognition> datas, List<string> keys)
        {
            return SuppliesRecognitionRef(datas, keys, "Code");
        }
        #endregion

    }
}
