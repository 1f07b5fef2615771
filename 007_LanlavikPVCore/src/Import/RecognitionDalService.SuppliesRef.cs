/*
 * Matches imported recognition rows against stored data and sets each row's state and business id.
 * The rows covered are phyto supplies, supplies found by association label, and plots paired with
 * cadastral plots. SuppliesRecognitionRef runs a tiered SQL lookup for each phyto row. When that
 * lookup only finds a national referential product, it calls CreatePhytoFromReferential to copy
 * that product into the domain, if the user's rights allow it. CreateCropFromReferential does the
 * same for crops and uses ComputeExportCrop to rebuild the copy's export figures. The states used
 * are Selected (matched to an existing item), NewImport (left for creation) and Suppressed (plot
 * rows with no usable match).
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Fertilizing;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        #region Supply

        /// <summary>
        /// Resolves each phyto row by code or by name against the domain and national supply
        /// tables, then mutates the rows in place. Both arguments are null-checked. Rows that are
        /// already Selected or are not Phyto are returned untouched.
        /// </summary>
        public BusinessResult<List<SupplyRecognition>> SuppliesRecognitionRef(List<SupplyRecognition> datas, List<string> keys, string columnName)
         {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            // Variables

            string slqCommand;
            // resultCode lives outside the loop and is reset to 0 before each read. A row whose
            // query returns nothing therefore matches no switch case and keeps its state.
            int resultCode = 0;
            FunctionManager functionManager = null;
            
          
            BusinessResult<List<SupplyRecognition>> list = new BusinessResult<List<SupplyRecognition>>();

            #region Assignations

            // The query tries four lookups in order and stops at the first hit. Code 1 is a domain
            // supply linked to a national main product. Code 3 is the national main product
            // itself. Code 2 is a domain supply linked to a national secondary product. Code 3
            // again is a national secondary product, where a NULL IsMainProduct counts as
            // secondary. Domain candidates are picked by name order. When nothing matches, the
            // result is code 4 with PV.NEWEMPTYID(). The column name is bracket-quoted with ']'
            // doubled, so "Code" becomes "[Code]" and "a]b" becomes "[a]]b]".
            slqCommand = string.Format(CultureInfo.InvariantCulture, 
                    @"declare @ResultCode int, @ItemId uniqueidentifier;
                    
                        -- on regarde si on a un item dossier rattaché à celui référentiel
                        -- on prend le 1er par Type ( principaux ou secondaire) et par ordre alpha du nom
                        WITH CTE_ID(Id) as
                           (
                            SELECT TOP 1 RF.Id as Id
                            FROM        PV.Supply        RF
                            INNER JOIN    PV.Supply        RN
                                ON RF.NationalSupplyId = RN.Id
                            WHERE    RF.DomainId = @DomainId
                            AND        RN.{0}        = @CodeOrName  
                            AND        RN.DomainId = @LanlavikDomainId
                            AND RN.IsMainProduct = 1
                            Order by  RF.Name asc
                            )
                        SELECT @ResultCode = 1 , @ItemId = Id
                            FROM CTE_ID         
              
                        If @ResultCode IS NULL 
                        begin
                            -- On regarde si un item référentiel Produit de référence existe pour le créer sur le dossier
                            SELECT TOP 1 @ResultCode = 3, @ItemId = PV.Supply.Id 
                            FROM PV.Supply
                            WHERE PV.Supply.DomainId = @LanlavikDomainId
                            AND PV.Supply.{0} = @CodeOrName 
                            AND PV.Supply.IsMainProduct = 1
                            Order by  IsMainProduct Desc
                        end

                        if @ResultCode IS NULL
                        begin
                            -- On regarde si un item dossier est associé à un produit secondaire du RN et on prend le 1er par ordre alpha                            
                            SELECT TOP 1 @ResultCode = 2, @ItemId =  RF.Id 
                            FROM        PV.Supply        RF
                            INNER JOIN    PV.Supply        RN
                                ON RF.NationalSupplyId = RN.Id
                            WHERE    RF.DomainId = @DomainId
                            AND        RN.{0}        = @CodeOrName  
                            AND        RN.DomainId = @LanlavikDomainId
                            AND     RN.IsMainProduct = 0
                            Order by  RF.Name asc
                        end
                        if @ResultCode IS NULL
                        begin
                            -- On regarde si on a un produit secondaire du RN qui correspond                            
                            SELECT TOP 1 @ResultCode = 3, @ItemId = PV.Supply.Id 
                            FROM PV.Supply
                            WHERE PV.Supply.DomainId = @LanlavikDomainId
                            AND PV.Supply.{0} = @CodeOrName 
                            AND (PV.Supply.IsMainProduct = 0 OR PV.Supply.IsMainProduct IS NULL)
                            Order by  PV.Supply.Name asc
                        end

                        If @ResultCode IS NULL
                        begin
                            -- aucun item n'existe dans le RN avec ce code, on importe pas.
                            SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                        end
                        
                        SELECT @ResultCode as ResultCode, @ItemId as ItemId                    
                    ", "[" + (columnName ?? string.Empty).Replace("]", "]]") + "]");

            #endregion

            foreach (SupplyRecognition entityReco in datas)
            {
                // Only unresolved phyto rows are looked up. A row made Selected by an earlier step
                // is never queried again.
                if (entityReco.State != RecognitionState.Selected && entityReco.SupplyCategory == SupplyCategory.Phyto)
                {
                    Guid refId = Guid.Empty;

                    // A new connection is opened and disposed for each row looked up, and it is
                    // closed before any creation from the referential starts.
                    using (Connect connect = new Connect())
                    {
                        connect.Open();

                        try
                        {
                            using (SqlCommand comm = connect.CreateSqlCommand(slqCommand))
                            {
                                comm.Parameters.Clear();
                                comm.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                comm.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                                // The compared value is Name when keys contains VAR_PHYTO_NAME,
                                // and Code otherwise. The column it is compared with comes from
                                // columnName on its own, not from keys.
                                if (keys.Contains("VAR_PHYTO_NAME"))
                                {
                                    comm.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeOrName", entityReco.Name));
                                }
                                else
                                {
                                    comm.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeOrName", entityReco.Code));
                                }
                                using (SqlDataReader sqlDataReader = comm.ExecuteReader())
                                {
                                    resultCode = 0;

                                    // The script ends with a single SELECT of ResultCode and
                                    // ItemId, so only one row is read.
                                    if (sqlDataReader.Read())
                                    {
                                        resultCode = SqlQueryService.GetIntFromDataReader(sqlDataReader, "ResultCode");
                                        refId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ItemId");
                                    }
                                }
                            }
                        }
                        catch (SqlException e)
                        {
                            // A SQL failure is recorded in list and the loop goes on to the next
                            // row. The error does not stop processing.
                            new SqlDataExceptionHandler<object>().Analyze((SqlException)e, list);
                        }

                    }

                    // Cases 1 and 2 reuse an existing domain supply. Case 3 creates a domain copy
                    // from the national item. Case 4 marks the row for new import. Any other
                    // value, such as 0, leaves the row unchanged.
                    switch (resultCode)
                    {
                        // Item d?j? import?
                        case 1:
                        case 2:
                            {
                                entityReco.BusinessId = refId;
                                entityReco.State = RecognitionState.Selected;
                            }
                            break;
                        // On a trouv? le code dans le r?f?rentiel phyto et on a l'autorisation de cr?er
                        case 3:
                            {
                                // functionManager is still null at this point, so
                                // CreatePhytoFromReferential loads the rights itself on every
                                // case-3 row. Its messages are merged into list.
                                list.Merge(CreatePhytoFromReferential(functionManager, entityReco, refId));
                            }
                            break;
                        // Place vac?nte du libell? ou il manque des donn?es
                        case 4:
                            entityReco.State = RecognitionState.NewImport;
                            break;
                    }
                }
            }

            // The returned value is the same list that was passed in, with its entries modified in
            // place.
            list.Value = datas;

            return list;
        }

        /// <summary>
        /// Creates a domain crop from the referential crop tempId when the rights for function "91"
        /// allow creation or adding from the referential. Without those rights, the row becomes
        /// NewImport. If the referential lookup does not return exactly one crop, the row is left
        /// unchanged. The rights are loaded on the given connection when no functionManager is
        /// passed.
        /// </summary>
        private static BusinessResult CreateCropFromReferential(FunctionManager functionManager, CropRecognition entityReco, Guid tempId, Connect connect)
        {
            BusinessResult result = new BusinessResult();

            if (functionManager == null)
            {
                functionManager = ComputeRightDalService.GetFunctions(connect, result);
            }

            if (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "91") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "91"))
            {
                Crop cropRef;

                CropCollection list =
                    CropDalService.LoadCrops(new CropFilter()
                    {
                        LoadAspect = true,
                        CropId = tempId,
                        LoadingLevel = PV.Common.LoadingLevel.Short,
                        LoadFromReferential = true
                    }, connect, result);

                // Exactly one crop is required. Zero or several results skip creation and leave
                // entityReco as it was.
                if (list != null && list.Count == 1)
                {
                    cropRef = list[0].DeepCopy();

                    // The copy gets a fresh Id so that AddCrops inserts it as a new domain crop.
                    // The copy keeps NationalId pointing back at tempId, and its code fields are
                    // cleared rather than carried over from the referential crop.
                    cropRef.Id = Guid.NewGuid();

                    // Crer le nouvel aspect
                    cropRef.CropDescription.Aspect = new Aspect(cropRef.CropDescription.Aspect);

                    cropRef.CropDescription.NationalId = tempId;
                    cropRef.CropDescription.Code = null;
                    cropRef.CropDescription.SowingPeriodCode = null;
                    cropRef.CropDescription.SpeciesQualifierCode = null;

                    BusinessResult<Dictionary<Guid, Guid>> relationshipFamilyAspect;

                    // Comptabilit espce PAC
                    if (cropRef.CropDescription.PACCropId != null)
                    {
                        // The PAC specification is looked up only when the copied description has
                        // a PAC crop. Errors from that lookup go into result.
                        cropRef.CropDescription.PACSpecificationId =
                            new CropDalService().GetPACSpecificationId(null, cropRef.CropDescription.PACCropId.Value, true, connect, result);
                    }

                    // CompteExport
                    cropRef.CropExport = new CropExport();

                    // Ajoute rsidus
                    cropRef.CropExport.Residues = CropDalService.LoadNationalCropResiduesExport(connect);

                    // Ajoute PrairiesEspce
                    cropRef.CropExport.MeadowExports = CropDalService.LoadNationalMeadowExport(cropRef.CropDescription.BotanicalSpecies.Id, connect);

                    // Calcul nouvelle compte export
                    cropRef.CropExport = ComputeExportCrop(cropRef, connect);

                    // Cration nouvelle culture
                    list = new CropCollection();
                    // The collection holds only the prepared copy. By now its CropExport has been
                    // replaced by the ComputeExportCrop result, which was computed after the
                    // national residue and meadow exports were put on the copy.
                    list.Add(cropRef);

                    // AddCrops is asked for the family/aspect relationship info level. Here its
                    // dictionary result is merged only for its success state and messages.
                    relationshipFamilyAspect = new CropDalService().AddCrops(list, new CropFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.RelationFamillyAspect }, connect);
                    result.Merge(relationshipFamilyAspect);

                    // The row points at the new domain crop and becomes Selected, whether or not
                    // the merged AddCrops result reports success.
                    entityReco.BusinessId = cropRef.Id.Value;
                    entityReco.State = RecognitionState.Selected;

                    // The crop name overwrites the row's name only when the row came without an
                    // association label.
                    if (String.IsNullOrEmpty(entityReco.AssociationLabel))
                    {
                        entityReco.Name = cropRef.CropDescription.Name;
                    }
                }
            }
            // Pas autorisation de cration -> Saut de ligne pour le batch.
            else
            {
                // Without either right the row cannot be created from the referential, so it is
                // left for a new import.
                entityReco.State = RecognitionState.NewImport;
            }

            return result;
        }

        /// <summary>
        /// Gathers the inputs that CropHelper.ComputeExportCrop needs for the crop: the
        /// fertilisation crop of the description and the yield and residue-yield units. connect may
        /// be null and is passed on as is to both loaders.
        /// </summary>
        internal static CropExport ComputeExportCrop(Crop crop, Connect connect = null)
        {
            //Liste fertilisation de la plante dans le rfrentiel                
            LookupFertiCropFilter fertiCropFilter = new LookupFertiCropFilter();
            fertiCropFilter.IdsToLoad = new HashSet<Guid> { crop.CropDescription.FertiCropId };
            fertiCropFilter.DataKinds = DataKinds.Table;
            fertiCropFilter.LoadingLevel = LoadingLevel.Medium;

            // FirstOrDefault gives null when no fertilisation crop has that id, and null is passed
            // on to the helper.
            LookupFertiCrop fertiCrop =
                    FertiDalService.LoadFertiCrops(fertiCropFilter, connect).Value.FirstOrDefault();

            LookupUnit yieldUnit = null;
            LookupUnit residueYieldUnit = null;

            // Empty ids are detected once and reused. They decide both which units are requested
            // and which lookups are attempted afterwards.
            bool isYieldUnitIdNull = GuidHelper.IsNullOrEmpty(crop.CropDescription.YieldUnitId);
            bool isResidueYieldUnitIdIdNull = GuidHelper.IsNullOrEmpty(crop.CropDescription.ResidueYieldUnitId);

            // A set is used, so identical yield and residue unit ids give one requested id, and
            // both Find calls then return the same unit.
            HashSet<Guid> unitIdsToLoad = new HashSet<Guid>();

            if (!isYieldUnitIdNull)
            {
                unitIdsToLoad.Add(crop.CropDescription.YieldUnitId);
            }

            if (!isResidueYieldUnitIdIdNull)
            {
                unitIdsToLoad.Add(crop.CropDescription.ResidueYieldUnitId);
            }

            // Unn?cessaire de requ?ter si aucun ID d'unit? a charg?
            if (unitIdsToLoad.Count > 0)
            {
                LookupUnitFilter unitFilter = new LookupUnitFilter();
                unitFilter.IdsToLoad = unitIdsToLoad;
                unitFilter.LoadingLevel = LoadingLevel.Medium;

                LookupUnitCollection lookupUnits;
                BusinessResult businessResult;

                lookupUnits = new LoadListService().LoadUnits(unitFilter, connect, out businessResult);

                // When the unit load fails, both units stay null and the helper still runs. The
                // load's messages are not returned from this method.
                if (businessResult.IsSuccess)
                {
                    if (isYieldUnitIdNull == false)
                    {
                        yieldUnit = lookupUnits.Find(item => Object.Equals(item.Id, crop.CropDescription.YieldUnitId));
                    }

                    if (isResidueYieldUnitIdIdNull == false)
                    {
                        residueYieldUnit = lookupUnits.Find(item => Object.Equals(item.Id, crop.CropDescription.ResidueYieldUnitId));
                    }
                }
            }

            return CropHelper.ComputeExportCrop(crop, fertiCrop, yieldUnit, residueYieldUnit);
        }

        #endregion

        #region Plot

        /// <summary>
        /// Reconnaissance des parcelles > Reconnaissance parcelles graphiques - lots cadastraux
        /// </summary>
        /// <param name="datasToRecognized">recognitions </param>
        /// <param name="keys">identification fields</param>
        public static BusinessResult<List<PlotCadastralPlotRecognition>> PlotCadastralPlotRecognitionOrtho(List<PlotCadastralPlotRecognition> datasToRecognized, List<string> keys)
        {
            // Finds, for each row, a plot and a cadastral plot that match the chosen key fields,
            // and reports whether they are already linked. Every input row is added to
            // result.Value, with its state set by what the query returns.
            BusinessResult<List<PlotCadastralPlotRecognition>> result = new BusinessResult<List<PlotCadastralPlotRecognition>>();
            result.Value = new List<PlotCadastralPlotRecognition>();

            ParameterHelper.CheckNullParameter(datasToRecognized, "datasToRecognized");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // The key filter depends only on keys, so it is built once and appended to every row's
            // query.
            StringBuilder keyList = new StringBuilder();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                StringBuilder sqlCommParamStringBuilder = new StringBuilder();

                // For example, keys {VAR_PLOTCADASTRALPLOT_DGC, VAR_FARM_ID} add a CDG code filter
                // plus a farm filter on both the plot and the cadastral plot. Unknown keys add
                // nothing. Either farm key adds the same clause, and it is added twice when both
                // are present.
                foreach (string key in keys)
                {
                    switch (key)
                    {
                        case "VAR_PLOTCADASTRALPLOT_DGC":
                            keyList.Append(" AND CP.CDGCode = @CodeDGC ");
                            break;
                        case "VAR_PlotCadastralPlot_TechnicalPlot_Id":
                            keyList.Append("  AND P.Id = @PlotId ");
                            break;
                        case "VAR_FARM_PROVINCIALREGISTERNUMBER":
                        case "VAR_FARM_ID":
                            keyList.Append(" AND CP.FarmId = @FarmId AND P.FarmId = @FarmId ");
                            break;
                    }

                }

                // The SQL is rebuilt for each row because the farm joins depend on that row's
                // FarmId.
                foreach (PlotCadastralPlotRecognition dataToRecognized in datasToRecognized)
                {
                    sqlCommParamStringBuilder.Clear();
                    // The cadastral plot is joined on domain only. Unless key filters narrow it,
                    // each plot pairs with every cadastral plot of the domain. PCP is non-null
                    // only when that plot/cadastral pair is already linked.
                    sqlCommParamStringBuilder.Append(
                                   @"   SELECT P.Id AS PLOTID, CP.Id AS CADASTRALPLOTID, PCP.PlotId AS PCP_ID
                                    FROM PV.Plot AS P
                                    LEFT OUTER JOIN PV.CadastralPlot AS CP ON (CP.DomainId = @DomainId)
                                    LEFT OUTER JOIN PV.Plot_CadastralPLot AS PCP ON (PCP.DOmainId = P.DomainId AND PCP.PlotId = P.Id AND PCP.CadastralPlotId = CP.Id) ");

                    //Cas o le mod?le d'association retourne la raison sociale
                    if (GuidHelper.IsNullOrEmpty(dataToRecognized.FarmId))
                    {
                        // When the row has no FarmId, the farm tables are joined for both the plot
                        // and the cadastral plot.
                        sqlCommParamStringBuilder.Append(@"  LEFT OUTER JOIN PV.Farm AS P_Farm ON (P.DomainId = P_Farm.DomainId AND P.FarmId = P_Farm.FarmId)
                                         LEFT OUTER JOIN PV.Farm AS CP_Farm ON (CP.DomainId = CP_Farm.DomainId AND CP.FarmId = CP_Farm.FarmId) ");
                    }

                    sqlCommParamStringBuilder.Append(" WHERE P.DomainId = @DomainId ");
                    sqlCommParamStringBuilder.Append(keyList);
                    sqlCommParamStringBuilder.Append(";");

                    using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlCommParamStringBuilder.ToString()))
                    {
                        dataAccessCommand.CommandText = sqlCommParamStringBuilder.ToString();

                        dataAccessCommand.Parameters.Clear();
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // @CodeDGC and @FarmId are always bound, even when no clause uses them.
                        // @PlotId is bound only with its key, which is the only case where its
                        // clause exists.
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeDGC", dataToRecognized.CodeDGC));
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", dataToRecognized.FarmId));

                        if (keys.Contains("VAR_PlotCadastralPlot_TechnicalPlot_Id"))
                        {
                            dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", dataToRecognized.PlotId));
                        }

                        using (DataAccessReaderResult reader = dataAccessCommand.ExecuteReader())
                        {
                            // Suppressed is the default. It holds when no row comes back, or when
                            // the first row lacks either id and has no existing link. Only the
                            // first result row is examined.
                            dataToRecognized.State = RecognitionState.Suppressed;

                            if (reader.Read())
                            {
                                Guid? plotId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PLOTID");
                                Guid? cadastralPlotId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CADASTRALPLOTID");

                                if (!GuidHelper.IsNullOrEmpty(plotId))
                                {
                                    dataToRecognized.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "PLOTID");
                                }

                                if (!GuidHelper.IsNullOrEmpty(cadastralPlotId))
                                {
                                    dataToRecognized.CadastralPlotId = SqlQueryService.GetGuidFromDataReader(reader, "CADASTRALPLOTID");
                                }

                                // An existing link makes the row Selected. Otherwise, having both
                                // a plot id and a cadastral plot id makes it NewImport, so that
                                // the association gets created.
                                if (SqlQueryService.GetNullableGuidFromDataReader(reader, "PCP_ID") != null)
                                {
                                    dataToRecognized.State = RecognitionState.Selected;
                                }
                                // gnrer  l'association
                                else if (
                                    !GuidHelper.IsNullOrEmpty(plotId) &&
                                    !GuidHelper.IsNullOrEmpty(cadastralPlotId))
                                {
                                    dataToRecognized.State = RecognitionState.NewImport;
                                }
                            }

                            result.Value.Add(dataToRecognized);
                        }

                    }
                }
                // The session is completed only when no error has been recorded. Otherwise it is
                // disposed without completing.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }
        #endregion Plot

        /// <summary>
        /// Copies the national phyto tempId into the domain when the rights for function "44" allow
        /// creation or adding from the referential. Without those rights the row becomes NewImport.
        /// If the load fails or returns nothing, the row is left unchanged.
        /// </summary>
        private static BusinessResult CreatePhytoFromReferential(FunctionManager functionManager, SupplyRecognition entityReco, Guid tempId)
        {
            BusinessResult result = new BusinessResult();

            // The rights are loaded without a connection when the caller passed none.
            // SuppliesRecognitionRef always passes none.
            if (functionManager == null) { functionManager = ComputeRightDalService.GetFunctions(null, result); }

            if (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "44") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "44"))
            {
                BusinessResult<Phyto> phytoRefResult = PhytoDalService.LoadPhytoFromNationalPhyto(tempId, null, PhytoInfoLevels.All);
                Phyto phytoRef = phytoRefResult.Value;

                result.Merge(phytoRefResult);

                if (phytoRef != null && result.IsSuccess)
                {
                    // The copy gets a new Id and records tempId as its referential supply. It is
                    // stored locked.
                    phytoRef.Id = Guid.NewGuid();

                    phytoRef.SupplyDescription.ReferentialSupplyId = tempId;

                    phytoRef.SupplyDescription.IsLocked = 1;

                    LookupSupplyKindFilter supplyKindFilter = new LookupSupplyKindFilter();
                    supplyKindFilter.LoadingLevel = PV.Common.LoadingLevel.Complete;
                    LoadSupplyService loadSupplyService = new LoadSupplyService();
                    BusinessResult businessResult;
                    LookupSupplyKindCollection supplyKindOrigins = loadSupplyService.LoadSupplyKinds(supplyKindFilter, out businessResult);
                    // The image comes from the supply kind whose Id matches the copy's
                    // SupplyKindId. First throws InvalidOperationException when no loaded kind
                    // matches.
                    phytoRef.SupplyDescription.ImageId = supplyKindOrigins.First(supplyKind => supplyKind.Id == phytoRef.SupplyDescription.SupplyKindId).ImageId;

                    if (phytoRef.PhytoUses != null)
                    {
                        foreach (PhytoUse phytoUse in phytoRef.PhytoUses)
                        {
                            // The old use id must be saved into NationalId before it is replaced.
                            // Each use is also re-parented to the new phyto id, so the copies do
                            // not collide with the national uses.
                            phytoUse.NationalId = phytoUse.Id;
                            phytoUse.PhytoId = phytoRef.Id;

                            phytoUse.Id = Guid.NewGuid();
                        }
                    }

                    PhytoCollection phytos = new PhytoCollection();
                    phytos.Add(phytoRef);

                    PhytoDalService phytodalservice = new PhytoDalService();
                    BusinessResult busresult = phytodalservice.AddPhytos(phytos, new PhytoFilter());
                    result.Merge(busresult);

                    // The row becomes Selected after AddPhytos whatever its outcome. Any failure
                    // there is reported only through result.
                    entityReco.BusinessId = phytoRef.Id;
                    entityReco.State = RecognitionState.Selected;
                }

            }
            // Pas autorisation de cration -> Saut de ligne pour le batch.
            else
            {
                entityReco.State = RecognitionState.NewImport;
            }

            return result;
        }

        /// <summary>
        /// Reconnaissance des intrants par libell? (association)
        /// </summary>
        /// <param name="datas">ensemble d'intrants ? caser</param>
        /// <param name="importId">identifiant de l'import</param>
        public BusinessResult<List<SupplyRecognition>> SuppliesRecognitionAsso(List<SupplyRecognition> datas, Guid importId)
        {
            // Resolves each supply row through the import's saved label associations and returns
            // the same list, mutated in place. datas is null-checked. importId limits the search
            // to that import's associations.
            ParameterHelper.CheckNullParameter(datas, "datas");

            // All rows share one local connection, wrapped by the session, and the association
            // search reuses it through dataAccessSession.Connection.
            Connect connect = DalHelper.GetConnectLocal(null);

            BusinessResult<List<SupplyRecognition>> result = new BusinessResult<List<SupplyRecognition>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {

                foreach (SupplyRecognition dataToRecognized in datas)
                {
                    Dictionary<string, string> searchKeys = new Dictionary<string, string>();
                    // The association label is the only search key, stored under VAR_SUPPLY_NAME.
                    searchKeys.Add("VAR_SUPPLY_NAME", dataToRecognized.AssociationLabel);

                    FindedAssociation finded = SearchValuesInAssociation(searchKeys, Concept.Supply, importId, (Connect)dataAccessSession.Connection, result);

                    if (finded != null)
                    {
                        dataToRecognized.AssociationId = finded.AssociationId;
                        // The stored business id is text. new Guid throws when that text is null
                        // or not a valid GUID.
                        dataToRecognized.BusinessId = new Guid(finded.BusinessId);
                        dataToRecognized.State = finded.State;

                        if (finded.State == RecognitionState.Selected)
                        {
                            // A Selected match is loaded to copy its supply kind. When no supply
                            // comes back for that id, the supply kind is left unset.
                            BusinessResult<SupplyCollection> supplies = SupplyDalService.LoadSupplies(new List<Guid> { dataToRecognized.BusinessId.Value }, SupplyInfoLevels.Base);
                            result.Merge(supplies);
                            if (result.IsSuccess && supplies.Value.Any())
                            {
                                dataToRecognized.SupplyKind = supplies.Value.First().SupplyDescription.SupplyKindId;
                            }
                        }
                    }
                    else
                    {
                        // An unmatched row gets a fresh association id and becomes NewImport, so
                        // that a new association can be recorded for it.
                        dataToRecognized.AssociationId = Guid.NewGuid();
                        dataToRecognized.State = RecognitionState.NewImport;
                    }
                }

                // The session commits only when neither the searches nor the supply loads recorded
                // an error.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            result.Value = datas;

            return result;
        }
    }
}
