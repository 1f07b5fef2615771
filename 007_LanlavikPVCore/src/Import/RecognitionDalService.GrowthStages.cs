/*
 * Matches imported records for supply kinds, growth stages, fertilizers, phytosanitary products
 * and operations against rows in the farm's domain and the Lanlavik domain. Each match writes the
 * found Id back into the record and sets its RecognitionState. Each method runs a parameterised
 * query per record and reads back one row. The growth stage and operation queries return a
 * ResultCode: 1 for a farm row, 2 for a farm row linked to a referential row, 3 for a referential
 * row only, and 4 for nothing. For growth stages, code 3 leads to a farm copy of the referential
 * row being inserted before the record counts as recognised. SQL errors are collected into the
 * BusinessResult rather than thrown, and each method returns the list it was given, edited in
 * place.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        /// <summary>
        /// Recognises supply kinds by the filters named in keys. Each record starts as Error and
        /// becomes Unchanged only when a row is found in the farm's domain or the Lanlavik domain.
        /// </summary>
        public static BusinessResult<List<SupplyKindRecognition>> SupplyKindsRecognitionOrtho(List<SupplyKindRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            var res = new BusinessResult<List<SupplyKindRecognition>>();

            // Each recognised key appends one AND clause, and unknown keys add nothing. With no
            // keys the query filters only on the two domains, so whichever row the reader returns
            // first is taken.
            StringBuilder byNameSb = new StringBuilder();
            foreach (string k in keys)
            {
                switch (k)
                {
                    case "VAR_SUPPLYKIND_ID":
                        byNameSb.Append(" AND Id = @supplyKindId");
                        break;
                    case "VAR_SUPPLYKIND_NAME":
                        // The name value stays in @Name and is compared with the filter expression
                        // that SqlQueryService builds for NameResourceId. The collation clause
                        // follows, and only the expression and collation are concatenated into the
                        // text.
                        byNameSb.Append(" AND @Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + " " + SqlQueryService.GetCollate());
                        break;
                }
            }
            // Example: keys of ["VAR_SUPPLYKIND_ID"] give "... WHERE (DomainId = @DomainId Or
            // DomainId= @LanlavikDomainId)  AND Id = @supplyKindId;", matching the record's
            // current Id in either domain.
            string sqlQueryFirstResource = "SELECT Id, SupplyCategoryId FROM PV_System.SupplyKind WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId) " + byNameSb.ToString() + ";";
            // All lookups share one RequiresNew transaction scope, so they run apart from any
            // ambient transaction. Complete is reached after the try/catch on both the success
            // path and the SQL-error path.
            using (var tstransaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (var connect = new Connect())
                    {
                        connect.Open();
                        // The command is built once and reused for every record; only its
                        // parameters change between records.
                        using (var cmCheckName = connect.CreateSqlCommand(sqlQueryFirstResource))
                        {
                            foreach (var entityReco in datas)
                            {
                                // Parameters are cleared and re-added for each record. @Name and
                                // @supplyKindId are both added even when the chosen keys leave one
                                // of them out of the SQL text.
                                cmCheckName.Parameters.Clear();
                                cmCheckName.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                cmCheckName.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                cmCheckName.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", entityReco.Name));
                                cmCheckName.Parameters.Add(SqlQueryService.CreateIntParameter("@supplyKindId", entityReco.Id));
                                // Error is set before the query, so a record with no matching row
                                // ends as Error; a match overwrites it below.
                                entityReco.State = RecognitionState.Error;

                                using (var irSupplyKind = cmCheckName.ExecuteReader())
                                {
                                    // Only the first row is read. If several rows match, for
                                    // instance the same name in both domains, the rest are
                                    // ignored.
                                    if (irSupplyKind.Read())
                                    {
                                        // The record's Id is overwritten with the row's Id, so a
                                        // name match replaces whatever Id the record held.
                                        entityReco.Id = SqlQueryService.GetIntFromDataReader(irSupplyKind, "Id");
                                        entityReco.CategoryId = SqlQueryService.GetIntFromDataReader(irSupplyKind, "SupplyCategoryId");
                                        entityReco.State = RecognitionState.Unchanged;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    // The catch sits outside the record loop, so an SQL error ends the pass.
                    // Records not yet visited keep their incoming state, and the error is analysed
                    // into res.
                    new SqlDataExceptionHandler<object>().Analyze(ex, res);
                }
                // commit de la transaction
                tstransaction.Complete();
            }
            // The same list comes back, with Id, CategoryId and State written on each record that
            // was visited.
            res.Value = datas;
            return res;
        }

        /// <summary>
        /// Recherche par code les correspondance dans les référentiels pour le stade.
        /// Lors d'un import, en cas de correspondance on utilise l'id de l'item référentiel au moment d'insérer l'item dossier.
        /// </summary>
        /// <param name="datas">Liste des objets à vérifier</param>
        public BusinessResult<List<GrowthStageRecognition>> GrowthStagesRecognitionRef(List<GrowthStageRecognition> datas)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            string sql;
            int resultCode = 0;
            // This stays null. CreateGrowthStageFromReferential loads the functions itself when
            // handed null, but the argument is passed by value, so that manager is not kept for
            // the next record.
            FunctionManager functionManager = null;
            var res = new BusinessResult<List<GrowthStageRecognition>>();
            // Each IF @@ROWCOUNT checks the SELECT just before it. The last check tests
            // @ResultCode instead, because @@ROWCOUNT is reset by the IF/BEGIN blocks it passes.
            // Reorder these statements with care.
            sql = @"declare @ResultCode int, @ItemId uniqueidentifier;
                    SELECT @ResultCode = 1 , @ItemId = PV.GrowthStage.Id 
                        FROM PV.GrowthStage INNER JOIN PV_System.BotanicalSpecies ON (BotanicalSpeciesId = PV_System.BotanicalSpecies.Id AND PV_System.BotanicalSpecies.Code = @CodeBota)
                        WHERE PV.GrowthStage.Code =@Code  
                          AND PV.GrowthStage.DomainId=@DomainId
  
                        if @@ROWCOUNT=0 -- aucun item dossier n'existe avec ce code, on recherche donc dans le référentiel un item avec ce code
                        begin
                            -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                            -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                            SELECT @ResultCode = 2 , @ItemId =RF.Id 
                            FROM		PV.GrowthStage		RF
                            INNER JOIN	PV.GrowthStage		RN
                                ON RF.NationalId = RN.Id
                            INNER JOIN PV_System.BotanicalSpecies ON (RN.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id AND PV_System.BotanicalSpecies.Code = @CodeBota)
                            WHERE	RF.DomainId = @DomainId
                            AND		RN.Code		= @Code
                            AND		RN.DomainId = @LanlavikDomainId

                            If @@ROWCOUNT = 0 
                            begin
                                -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                                -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                                SELECT @ResultCode = 3, @ItemId = PV.GrowthStage.Id 
                                FROM PV.GrowthStage
                                    INNER JOIN PV_System.BotanicalSpecies ON (BotanicalSpeciesId = PV_System.BotanicalSpecies.Id AND PV_System.BotanicalSpecies.Code = @CodeBota)
                                WHERE PV.GrowthStage.DomainId = @LanlavikDomainId
                                AND PV.GrowthStage.Code = @Code
                            end
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                        end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";

            // Example trace for a record with Code "S1" and BotanicalSpeciesCode "B". A farm stage
            // coded S1 for species B gives 1 and its Id. Otherwise, a farm stage whose NationalId
            // points at the Lanlavik stage S1/B gives 2 and the farm Id. Otherwise, the Lanlavik
            // stage alone gives 3 and the Lanlavik Id. Otherwise the result is 4 with
            // PV.NEWEMPTYID().
            foreach (var item in datas)
            {
                Guid ItemId = Guid.Empty;
                // Records already Unchanged, for example recognised by an earlier pass, are
                // skipped and keep their Id.
                if (item.State != RecognitionState.Unchanged)
                {
                    // Each record opens its own connection. Unlike the supply kind lookup, no
                    // transaction scope is used here.
                    using (var connect = new Connect())
                    {
                        connect.Open();

                        try
                        {
                            using (var cmd = connect.CreateSqlCommand(sql))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", item.Code));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeBota", item.BotanicalSpeciesCode));

                                using (var dr = cmd.ExecuteReader())
                                {
                                    // The code is reset before reading. If no row comes back it
                                    // stays 0, none of the branches below fire, and the record
                                    // keeps its state.
                                    resultCode = 0;
                                    if (dr.Read())
                                    {
                                        resultCode = SqlQueryService.GetIntFromDataReader(dr, "ResultCode");
                                        ItemId = SqlQueryService.GetGuidFromDataReader(dr, "ItemId");
                                    }
                                }
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException ex)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(ex, res);
                        }
                    }

                    // Codes 1 and 2 both name a row already in the farm's domain, so its Id is
                    // used as is. Code 3 hands the Lanlavik stage Id to
                    // CreateGrowthStageFromReferential, which sets the record's state itself.
                    if (resultCode == 1 || resultCode == 2)
                    {
                        item.Id = ItemId;
                        item.State = RecognitionState.Unchanged;
                    }
                    else if (resultCode == 3)
                    {
                        // le stade doit etre créé!
                        res.Merge(CreateGrowthStageFromReferential(functionManager, item, ItemId));
                    }
                    else if (resultCode == 4)
                    {
                        // Code 4 means no stage with this code and species exists in either
                        // domain, so the record is refused.
                        item.State = RecognitionState.Error;
                    }
                }
            }
            // Violations from SQL errors and from any inserted copies travel in res alongside the
            // list.
            res.Value = datas;
            return res;
        }

        /// <summary>
        /// Copies a Lanlavik-domain growth stage into the farm's domain and points the record at
        /// the copy. tempId is the referential stage Id returned with code 3. It is used both to
        /// load that stage and as the copy's NationalId, which is what lets the code-2 query find
        /// the copy on a later run.
        /// </summary>
        private static BusinessResult CreateGrowthStageFromReferential(FunctionManager functionManager, GrowthStageRecognition entityReco, Guid tempId)
        {
            BusinessResult res = new BusinessResult();

            // With no manager passed, the user's functions are loaded here, with res handed to the
            // load. The copy is made only when right "12" allows creation or adding from the
            // referential; otherwise the record is set to Error.
            if (functionManager == null)
                functionManager = ComputeRightDalService.GetFunctions(null, res, false);

            // creation ou ajout depuis ref
            if (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "12") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "12"))
            {
                // faire une copie du référentiel en dossier
                LoadListService loadListService = new LoadListService();
                // The referential stage is loaded by Id at entity level. FirstOrDefault gives null
                // when nothing comes back, and the record's state is then left as it was.
                LookupGrowthStageFilter lsfilter = new LookupGrowthStageFilter() { DataKinds = DataKinds.Referential, LoadingLevel = LoadingLevel.Entity, IdsToLoad = new HashSet<Guid>() { tempId } };
                BusinessResult tLevelRes;
                LookupGrowthStage lookupGrowthStage = loadListService.LoadGrowthStages(lsfilter, out tLevelRes).FirstOrDefault();
                // Load problems are merged into res even when a stage was found.
                res.Merge(tLevelRes);
                if (lookupGrowthStage != null)
                {
                    GrowthStage item = new GrowthStage();
                    item.Name = lookupGrowthStage.Name;
                    item.BotanicalSpeciesId = lookupGrowthStage.BotanicalSpeciesId;
                    item.Code = lookupGrowthStage.Code;
                    // The copy gets a fresh Id, while Name, BotanicalSpeciesId and Code are taken
                    // from the referential stage.
                    item.Id = Guid.NewGuid();
                    // NationalId links the copy back to the referential stage it came from.
                    item.NationalId = tempId;
                    var ncc = new GrowthStageCollection();
                    ncc.Add(item);
                    // The insert reports into its own result, which is then merged into res.
                    BusinessResult addRes = new BusinessResult();
                    // The single-item collection is inserted by CropDalService with an empty
                    // GrowthStageFilter.
                    new CropDalService().AddGrowthStages(ncc, new GrowthStageFilter(), addRes);
                    res.Merge(addRes);
                    // Any violation from the insert marks the record Error. Otherwise the record
                    // takes the new farm Id, not tempId.
                    if (addRes.HasViolations())
                    {
                        entityReco.State = RecognitionState.Error;
                    }
                    else
                    {
                        entityReco.Id = item.Id;
                        entityReco.State = RecognitionState.Unchanged;
                    }
                }
            }
            else
            {
                // si pas de droit on le met en erreur!
                entityReco.State = RecognitionState.Error;
            }
            return res;
        }

        /// <summary>
        /// Matches fertilizer records against Supply rows of the Lanlavik domain only. A record is
        /// queried only when isImportedConcept is true, the record is not yet Unchanged, and
        /// IsReferential is set. keyRN chooses whether Code, RNName or both must match.
        /// </summary>
        public static BusinessResult<List<FertilizerRecognition>> FertilizersRecognizeReferentiel(List<FertilizerRecognition> datas, List<string> keyRN , bool isImportedConcept)
        { 

            var res = new BusinessResult<List<FertilizerRecognition>>();
            ParameterHelper.CheckNullParameter(datas, "datas");

            StringBuilder sql = new StringBuilder();
            int resultCode = 0;
            if (isImportedConcept)
            {
                // TOP 1 has no ORDER BY, so when several supplies match, the server decides which
                // one is returned.
                sql.Append(@"declare @ResultCode int, @ItemId uniqueidentifier;
                            -- on recherche donc dans le référentiel un item avec ce code                        	                        
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RN.Id 
                            FROM		PV.Supply		RN
                            WHERE	RN.DomainId = @LanlavikDomainId      ");
                // Example: keyRN of ["VAR_FERTILIZER_CODE", "VAR_FERTILIZER_NAMERN"] yields "WHERE
                // RN.DomainId = @LanlavikDomainId AND RN.Code = @Code AND RN.Name = @Name". An
                // empty keyRN leaves only the domain filter, and unknown keys are ignored.
                foreach (string k in keyRN)
                {
                    switch (k)
                    {
                        case "VAR_FERTILIZER_CODE":
                            sql.Append(" AND RN.Code = @Code ");
                            break;
                        case "VAR_FERTILIZER_NAMERN":
                            sql.Append(" AND RN.Name = @Name ");
                            break;
                    }
                }
                // This tail is appended after the key filters. @ResultCode stays NULL when TOP 1
                // finds no row, which then becomes code 4.
                sql.Append(@"If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId;");
            }
            else
            {
                // When isImportedConcept is false the command text is empty, so no query is run.
                // Records with IsReferential set then keep their state.
                sql = new StringBuilder();
            }

            foreach (var item in datas)
            {
                Guid ItemId = Guid.Empty;
                // All three conditions must hold. Any other record passes through untouched,
                // keeping its state and FertilizerId.
                if (isImportedConcept && item.State != RecognitionState.Unchanged && item.IsReferential)
                {
                    using (var connect = new Connect())
                    {
                        connect.Open();

                        try
                        {
                            using (var cmd = connect.CreateSqlCommand(sql.ToString()))
                            {
                                cmd.Parameters.Clear();
                                // @DomainId is supplied although the query text only uses
                                // @LanlavikDomainId. @Code and @Name are always added, whichever
                                // keys were chosen.
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", item.Code));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", item.RNName));

                                using (var dr = cmd.ExecuteReader())
                                {
                                    // The code is reset before reading, so a missing row leaves
                                    // the record's state as it was.
                                    resultCode = 0;
                                    if (dr.Read())
                                    {
                                        resultCode = SqlQueryService.GetIntFromDataReader(dr, "ResultCode");
                                        ItemId = SqlQueryService.GetGuidFromDataReader(dr, "ItemId");
                                    }
                                }
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException ex)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(ex, res);
                        }
                    }

                    // Code 2 carries the Lanlavik Supply Id, which is stored as FertilizerId. This
                    // method has no code-3 branch, so no farm copy is created.
                    if (resultCode == 1 || resultCode == 2)
                    {
                        item.FertilizerId = ItemId;
                        item.State = RecognitionState.Unchanged;
                    }
                    else if (resultCode == 4)
                    {
                        // Code 4 means no Lanlavik supply matched the chosen keys.
                        item.State = RecognitionState.Error;
                    }
                }
            }
            res.Value = datas;
            return res;
        }


        /// <summary>
        /// Follows the same scheme as the fertilizer lookup, but the match is fixed to the CodeII
        /// column of Lanlavik-domain Supply rows, compared with the record's CodeII.
        /// </summary>
        public static BusinessResult<List<PhytoRecognition>> PhytosRecognizeReferentiel(List<PhytoRecognition> datas, bool isImportedConcept)
        {
            var res = new BusinessResult<List<PhytoRecognition>>();
            ParameterHelper.CheckNullParameter(datas, "datas");
            // The text stays empty when isImportedConcept is false. The loop condition below then
            // skips every record, so the empty text is never executed.
            string sql = string.Empty;
            int resultCode = 0;
            if (isImportedConcept)
            {
                sql = @"declare @ResultCode int, @ItemId uniqueidentifier;
                            -- on recherche donc dans le référentiel un item avec ce code                        	                        
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RN.Id 
                            FROM		PV.Supply		RN
                            WHERE	RN.CodeII		= @Code
                            AND		RN.DomainId = @LanlavikDomainId                           	                       
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";
            }
            foreach (var item in datas)
            {
                Guid ItemId = Guid.Empty;
                // A record is queried only in imported mode, when it is not yet Unchanged, and
                // when IsReferential is set.
                if (isImportedConcept && item.State != RecognitionState.Unchanged && item.IsReferential)
                {
                    using (var connect = new Connect())
                    {
                        connect.Open();

                        try
                        {
                            using (var cmd = connect.CreateSqlCommand(sql))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                // Only @LanlavikDomainId and @Code appear in the query text;
                                // @DomainId is added as in the other lookups.
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", item.CodeII));

                                using (var dr = cmd.ExecuteReader())
                                {
                                    resultCode = 0;
                                    if (dr.Read())
                                    {   
                                        resultCode = SqlQueryService.GetIntFromDataReader(dr, "ResultCode");
                                        ItemId = SqlQueryService.GetGuidFromDataReader(dr, "ItemId");
                                    }
                                }
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException ex)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(ex, res);
                        }
                    }

                    if (resultCode == 1 || resultCode == 2)
                    {
                        // PhytoId receives the Lanlavik supply Id found by CodeII.
                        item.PhytoId = ItemId;
                        item.State = RecognitionState.Unchanged;
                    }
                    else if (resultCode == 4)
                    {
                        // Code 4 means no Lanlavik supply has this CodeII, so the record is
                        // refused.
                        item.State = RecognitionState.Error;
                    }
                }
            }
            res.Value = datas;
            return res;
        }

        /// <summary>
        /// Recherche par code les correspondance dans les référentiels pour l'opération.
        /// Lors d'un import, en cas de correspondance on utilise l'id de l'item référentiel au moment d'insérer l'item dossier.
        /// </summary>
        /// <param name="datas">Liste des objets à vérifier</param>
        public BusinessResult<List<OperationRecognition>> OperationsRecognizeReferentiel(List<OperationRecognition> datas, bool isImportedConcept)
        {
            var res = new BusinessResult<List<OperationRecognition>>();
            ParameterHelper.CheckNullParameter(datas, "datas");

            string sql;
            int resultCode = 0;
            FunctionManager functionManager = null;
            // In imported mode the lookup only searches the Lanlavik domain by code, giving 2 or
            // 4. Otherwise the farm-first cascade below runs: farm operation by code (1), farm
            // operation linked by NationalId with the same name (2), any linked farm operation
            // first by name (2), the Lanlavik operation itself (3), or nothing (4).
            if (isImportedConcept)
            {
                sql = @"declare @ResultCode int, @ItemId uniqueidentifier;
                            -- on recherche donc dans le référentiel un item avec ce code                        	                        
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RN.Id 
                            FROM		PV.Operation		RN
                            WHERE	RN.Code		= @Code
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
                // Each step tests @ResultCode IS NULL, since a TOP 1 assignment that finds no row
                // leaves the variable NULL. Example: farm operations "Labour A" and "Labour B" are
                // both linked to Lanlavik code L, and no farm operation is coded L. An imported
                // name "Labour B" gives code 2 with Labour B's Id. With the name "Semis", the
                // fallback gives Labour A, first by name.
                sql = @"declare @ResultCode int, @ItemId uniqueidentifier;
                    SELECT Top 1 @ResultCode = 1 , @ItemId = PV.Operation.Id 
                        FROM PV.Operation 
                        WHERE PV.Operation.Code =@Code  
                          AND PV.Operation.DomainId=@DomainId
                        ORDER BY Operation.Name
  
                        if @ResultCode IS NULL -- aucun item dossier n'existe avec ce code, on recherche donc dans le référentiel un item avec ce code
                        begin
                            -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel basé sur CodeRn et nom de l'opération dossier en primier
                            -- si pas d'item trouvé on recherche si un item dossier est associé à cet item du référentiel basé sur CodeRn et on récupère le premier par ordre alphabétique
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RF.Id 
                            FROM		PV.Operation		RF
                            INNER JOIN	PV.Operation		RN
                                ON RF.NationalId = RN.Id
                            WHERE	RF.DomainId = @DomainId
                            AND		RN.Code		= @Code
                            AND		RN.DomainId = @LanlavikDomainId
                            AND     RF.Name = @OperationName
                                If @ResultCode IS NULL 
                                begin
                                    SELECT TOP 1 @ResultCode = 2 , @ItemId =RF.Id 
                                    FROM		PV.Operation		RF
                                    INNER JOIN	PV.Operation		RN
                                        ON RF.NationalId = RN.Id
                                    WHERE	RF.DomainId = @DomainId
                                        AND		RN.Code		= @Code
                                        AND		RN.DomainId = @LanlavikDomainId
                                    ORDER BY RF.Name
                                end
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                                SELECT @ResultCode = 3, @ItemId = PV.Operation.Id 
                                FROM PV.Operation
                                WHERE PV.Operation.DomainId = @LanlavikDomainId
                                AND PV.Operation.Code = @Code
                            end
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                        end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";
            }


            foreach (var item in datas)
            {
                Guid ItemId = Guid.Empty;
                // isImportedConcept only chose the query text and is not part of this test. Both
                // modes therefore run for records that are not yet Unchanged and have
                // IsReferential set.
                if (item.State != RecognitionState.Unchanged && item.IsReferential)
                {
                    using (var connect = new Connect())
                    {
                        connect.Open();

                        try
                        {
                            using (var cmd = connect.CreateSqlCommand(sql))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", item.Code));
                                // @OperationName and @DomainId are only used by the farm-first
                                // query; the imported-mode text ignores them.
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@OperationName", item.Name));

                                using (var dr = cmd.ExecuteReader())
                                {
                                    resultCode = 0;
                                    if (dr.Read())
                                    {
                                        resultCode = SqlQueryService.GetIntFromDataReader(dr, "ResultCode");
                                        ItemId = SqlQueryService.GetGuidFromDataReader(dr, "ItemId");
                                    }
                                }
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException ex)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(ex, res);
                        }
                    }

                    if (resultCode == 1 || resultCode == 2)
                    {
                        // On a match the found Id is stored in BusinessId.
                        item.BusinessId = ItemId;
                        item.State = RecognitionState.Unchanged;
                    }
                    else if (resultCode == 3)
                    {
                        // l'operation doit etre créé!
                        BusinessResult check = new BusinessResult();
                        if (check.HasViolations())
                        {
                            item.State = RecognitionState.Error;
                        }
                        else
                        {
                            // ItemId here is the Lanlavik operation Id from the code-3 step, and
                            // functionManager is still null, as in the growth stage path.
                            res.Merge(CreateOperationFromReferential(functionManager, item, ItemId));
                        }
                        res.Merge(check);
                    }
                    else if (resultCode == 4)
                    {
                        // Code 4 means no matching operation was found, so the record is refused.
                        item.State = RecognitionState.Error;
                    }
                }
            }
            res.Value = datas;
            return res;
        }
    }
}
