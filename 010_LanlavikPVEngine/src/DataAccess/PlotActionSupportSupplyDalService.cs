/*
 * Builds and runs one SQL Server query that returns the products applied on each support of an
 * intervention, with unit, dose, fertiliser content, phytosanitary use, TFI and price columns, and
 * hands the open reader to the caller. Load may first recompute supply prices and TFI values on
 * the local connection. It then builds the SQL text from fragments chosen by filter flags, binds
 * only the parameters those fragments use, and executes. There are two query shapes: an export
 * shape with its own helper table and column list, and a display shape that can restrict to
 * selected plots through a CTE. When no single supply is asked for, the display shape unions in
 * rows from AddEmptyLine for supports that carry no product. Load and AddEmptyLine share the
 * growing SQL string and the list of action status ids, so AddEmptyLine runs after the main WHERE
 * and before the ORDER BY and parameter binding.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Engine;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Engine.Tfi;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Service d'accès aux méthodes pratiques SQL pour charger les produits des parcelles titulaires d'une déclaration
    /// </summary>
    public static class PlotActionSupportSupplyDalService
    {
        /// <summary>
        /// Charges the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public static IDataReader Load(PlotActionSupportSupplyPrintingFilter filter, string orderBy, Progiciel.Data.Connect connect = null, BusinessResult businessResult = null)
        {

            // Runs before anything else because every branch below reads filter properties
            // directly.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // request accumulates the whole batch in order: optional DECLARE statements and the
            // CTE, then the SELECT list, the FROM and JOIN clauses, the WHERE conditions, an
            // optional UNION from AddEmptyLine, and finally the caller's orderBy. The order of the
            // += steps is the order of the SQL, so moving an append moves the clause inside the
            // statement.
            String request = string.Empty;
            SqlCommand cmd;
            // Declared outside the try so the reader created inside it can be returned after the
            // catch block.
            SqlDataReader reader;

            // Read once and used both here and in AddEmptyLine. This way the main SELECT and the
            // appended UNION decide the same way whether supports of associated plots, reached
            // through UnderSown_Plot, are accepted by the WHERE clause.
            Boolean isUndersownActionIncluded = filter.IsUndersownActionIncluded;

            // Filled from the ActionStatus flags while the WHERE clause is built, then sent as the
            // @ActionStatusIds table parameter. AddEmptyLine gets the same list and appends to it.
            // The parameter is created only after that call, so it carries every id added by both
            // methods.
            var actionStatusIds = new List<int>();

            // The same local connection goes to the price computation, the TFI computation and the
            // final command. The reader later closes it through CommandBehavior.CloseConnection.
            var connectLocal = DalHelper.GetConnectLocal(connect);
            
            // Prices are recomputed only for the display shape and only when SupplyCostKindId is
            // 1. In the export shape, the same value picks WeightedAveragePrice rather than Price.
            // Export and other cost kinds read whatever PV.SupplyPrice already holds.
            if (!filter.IsExport &&
                filter.SupplyCostKindId == 1)
            {
                // When a supply, a farm and a harvest year are all set, the computation is scoped
                // to that one supply for that farm and year, with the supply id passed as a
                // one-element set. If any of the three is missing, the support branch is tried
                // instead. When neither applies, no price is computed.
                if (!GuidHelper.IsNullOrEmpty(filter.SupplyId) &&
                    !GuidHelper.IsNullOrEmpty(filter.FarmId) &&
                    !GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                {
                    var velreTo = new VelreTo();

                    velreTo.ComputeSupplyPrices(new HashSet<Guid> {filter.SupplyId.Value},
                                                          filter.FarmId.Value, filter.HarvestYearId.Value, connectLocal,
                                                          businessResult);
                }
                else if (!GuidHelper.IsNullOrEmpty(filter.SupportId))
                {
                    // Without a full supply/farm/year triple, a non-empty SupportId switches to
                    // the static overload. That overload takes a one-element set holding the
                    // support id and only the connection, with no farm, year or businessResult.
                    VelreTo.ComputeSupplyPrices(new HashSet<Guid> {filter.SupportId.Value}, connectLocal);
                }
            }            
            
            // A null UsedFields means the caller did not restrict the columns, so every optional
            // block is included. Otherwise the CMR level column and its preparatory table
            // statements are added only when that column name is listed. Only the display shape
            // uses this flag, and AddEmptyLine recomputes the same test so both halves of the
            // UNION agree.
            var useCmrLevel = (filter.UsedFields == null || filter.UsedFields.Contains("PINTERVAPPRO_CMR_NIVEAU"));

            // TFI values are computed beforehand when the filter allows it and at least one listed
            // TFI column is requested, or all columns are. The query later reads those values from
            // PV.ActionSupportSupplyTfi through the ASST alias. If none of these columns is
            // wanted, both shapes still join ASST but no computation runs first.
            if ((filter.UsedFields == null ||
                filter.UsedFields.Contains("PINTERVAPPRO_IFT") ||
                filter.UsedFields.Contains("PINTERVAPPRO_CODE_SEGMENT") ||
                filter.UsedFields.Contains("PINTERVAPPRO_DOSE_REFERENCE") ||
                filter.UsedFields.Contains("PINTERVAPPRO_UNITE_DOSE_REFERENCE") ||
                filter.UsedFields.Contains("PINTERVAPPRO_CODE_AVERTISSEMENT") ||
                filter.UsedFields.Contains("PINTERVAPPRO_ID_IFT") ||
                filter.UsedFields.Contains("PINTERVAPPRO_SIGNATURE_IFT") ||
                filter.UsedFields.Contains("PINTERVAPPRO_ETAT_CALCUL_IFT"))
                && filter.CanComputeTfi)
            {
                // The TFI pass is scoped by a plot filter that carries only the harvest year and a
                // farm list built from the single FarmId. It therefore covers that farm and year
                // rather than just the supply or support of this request. Both ids are read with
                // .Value, so this path expects HarvestYearId and FarmId to be set.
                var plotFilter = new PlotFilter
                    {
                        DefaultFilterSettings = new DefaultFilterSettings
                            {
                                HarvestYearId = filter.HarvestYearId.Value,
                                FarmIds = filter.FarmId.Value.Yield().ToList()
                            }
                    };

                // Messages from the TFI computation are merged into the caller's businessResult.
                // Compute runs on the same connection and finishes before any SQL text is built.
                businessResult.Merge(new TfiManagerService().Compute(plotFilter, true, connectLocal));
            }

            // Everything that builds and executes the command sits inside the try. A SqlException
            // raised anywhere, including in ExecuteReader, therefore reaches the exception handler
            // before it propagates.
            try
            {
                #region req-export
                // Export shape: a self-contained query with its own helper table, column list and
                // joins. It never calls AddEmptyLine, and it limits selected plots with an IN test
                // in the WHERE clause instead of the CTE. In its SELECT list,
                // PINTERVAPPRO_APPRODOMAINE is 0 when the supply has a Fertilizer, Seed or
                // OtherSupply row with a FarmGroupId, and 1 otherwise.
                if (filter.IsExport)
                {
                    // The table variable holds, per action and supply, the total quantity over all
                    // supports and a text list of each support's share. FOR XML PATH('')
                    // concatenates one '|support;quantity' item per row, and STUFF(...,1,1,'')
                    // removes the leading '|'. Example: supports A with 10 and B with 5 give
                    // TotalActionQuantity 15 and SupplyQtyByPlot 'A;10|B;5', in whatever order the
                    // subquery returns them. The batch filters on @ActionId, which Load binds only
                    // when filter.ActionId is set.
                    request += @"DECLARE @TableSupplyTotalQuantity TABLE (ActionId uniqueidentifier, SupplyId uniqueidentifier, TotalActionQuantity decimal(18,7), SupplyQtyByPlot Nvarchar(max))
                                    INSERT INTO @TableSupplyTotalQuantity (ActionId, SupplyId, TotalActionQuantity, SupplyQtyByPlot) 
	                                (
                                        SELECT DISTINCT
			                                asup.ActionId, asup.SupplyId,
			                                SUM(asup.Quantity),
											STUFF(
													(	SELECT '|' + Convert(varchar(40),asup1.SupportId) + ';' + Convert(varchar(40),asup1.Quantity)
														FROM PV.ActionSupport_Supply asup1
														WHERE asup1.ActionId = asup.ActionId AND asup.SupplyId = asup1.SupplyId and asup1.DomainId = asup.DomainId
														FOR XML PATH ('')
													), 1, 1, ''
												 ) 
		                                FROM PV.ActionSupport_Supply asup
	                                        WHERE asup.DomainId = @DomainId
		                                      AND asup.ActionId = @ActionId
                                        GROUP BY ActionId, SupplyId, DomainId ) ";

                    // The resource-string helpers insert localised name expressions into the
                    // column list; every other column is a fixed alias. PINTERVAPPRO_CODE takes
                    // the national variety code for category 2. Otherwise it falls back to the
                    // national supply code when the trimmed own code is empty. Example: ' ' trims
                    // to length 0, so the national code is used. A NULL own code gives a NULL
                    // length, which matches no WHEN, and ISNULL then picks the national code.
                    // Producer name and national id, and sludge application, are each exposed
                    // under two aliases.
                    request += string.Concat(@" SELECT                                    
                                    PV.ActionSupport.WorkedSurface              AS PINTERVAPPRO_SURFTRAV,
                                    PV.ActionSupport.SupportId                  AS PINTERVAPPRO_IDSUPPORT,
                                    PV.ActionSupport.RecognitionId              AS PINTERVAPPRO_ACTIONSUPPORTID,
									PV.Supply.Id                                AS PINTERVAPPRO_IDAPPRO,
                                    PV.Supply.IsVisible                         AS PINTERVAPPRO_VISIBILITE,
                                    PV.Supply.Name                              AS PINTERVAPPRO_NOMAPPRO,
                                    PV.Supply.Code                              AS PINTERVAPPRO_CODEAPPRO,", SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "PINTERVAPPRO_NOMFAMILLEAPPRO"), @",
                                    PV_System.SupplyKind.Id                     AS PINTERVAPPRO_IDFAMILLEAPPRO,
									PV_System.SupplyCategory.Id                 AS PINTERVAPPRO_IDCATEGORIEAPPRO,						
									PV.ActionSupport_Supply.Quantity            AS PINTERVAPPRO_QTE,
									ISNULL(", SqlQueryService.GetResourceString("Unit_1.SymbolResourceId"), @", Unit_1.Symbol ) AS PINTERVAPPRO_UNITE,
                                    Unit_1.Id                                   AS PINTERVAPPRO_UNITE_ID,
									Unit_1.Conversion                           AS PINTERVAPPRO_COEFFUNITE,
                                    Unit_1.UnitKindCode                         AS PINTERVAPPRO_CODETYPEUNITE,
                                    ISNULL(", SqlQueryService.GetResourceString("Unit_Purchase.SymbolResourceId"), @", Unit_Purchase.Symbol ) AS PINTERVAPPRO_ACHATUNITE,
                                    PV.Supply.PurchaseUnitConversion            AS PINTERVAPPRO_ACHATCONVERSION,
									PV.ActionSupply.Pmg                         AS PINTERVAPPRO_PMG,
                                    PV.ActionSupply.R10WASTE                    AS PINTERVAPPRO_R10WASTE,
                                    PV.ActionSupply.EffluentTreatmentId         AS PINTERVAPPRO_EFFLUENTTREATMENTID,
                                    PV.ActionSupply.SludgeApplication           AS PINTERVAPPRO_SLUDGEAPPLICATION,
                                    PV_System.FertilizerApplicationMethod.SiexCode  AS PINTERVAPPRO_FERTIAPPMETHOD_SIEXCODE,
                                    PV_System.FertilizerApplicationMethod.Name      AS PINTERVAPPRO_NOM_METHODE_APPLICATION_FERTILISANT,
                                    PV.ActionSupply.SludgeApplication           AS PINTERVAPPRO_APPLICATION_BOUES,
									PV.Target.Name                              AS PINTERVAPPRO_CIBLE,
                                    NationalTarget.TargetKindId                 AS PINTERVAPPRO_REF_CIBLE_TYPE,
                                    NationalTarget.SiexCode                     AS PINTERVAPPRO_REF_CIBLE_CODESIEX,
									PV.ActionSupport_Supply.SupportOrder        AS PINTERVAPPRO_ORDRE,
									PV.Phyto.IsForSeedTreatment                 AS PINTERVAPPRO_TRAITEMENT_SEMENCE,
									PV.Phyto.OutdoorReentryDelay                AS PINTERVAPPRO_DELAI_RENTREE_PLEIN_CHAMPS,											
                                    PV.PhytoReto.IsParallelImport               AS PINTERVAPPRO_IMPORT_PARALLELE,
                                    PV.PhytoReto.IsCommonName                   AS PINTERVAPPRO_NOM_COMMUN,
									Plot_2.Surface                              AS PINTERVAPPRO_SURFACE_PARC,
                                    NationalTarget.EDICode                      AS PINTERVAPPRO_CODECIBLE,
									PV_System.SupplyKind.Code                   AS PINTERVAPPRO_CODENOMFAMILLEAPPRO,
                                    SupplyProducer.Name                         AS PINTERVAPPRO_SUPPLYPRODUCERNAME,
                                    SupplyProducer.NationalIdentification       AS PINTERVAPPRO_SUPPLYPRODUCERCIFNIF,
                                    SupplyProducer.Name                         AS PINTERVAPPRO_NOM_PRODUCTEUR_EFFLUENT,
                                    SupplyProducer.NationalIdentification       AS PINTERVAPPRO_IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT,
                                    PV.Harvest.Name                             AS PINTERVAPPRO_SEEDVARIETYNAME,
                                    ASST.ComputedValue                          AS PINTERVAPPRO_IFT,
                                    ASST.TfiId                                  AS PINTERVAPPRO_SIGNATURE_IFT, 
                                    ASST.WarningCode                            AS PINTERVAPPRO_CODE_AVERTISSEMENT,
                                    ASST.SegmentCode                            AS PINTERVAPPRO_CODE_SEGMENT,
                                    PV_System.CuadernoFertilizerMaterial.Name   AS PINTERVAPPRO_NOM_MAT_FERTI_APPRO,
                                    
                                    PV_System.BotanicalSpecies.Id AS PINTERAPPRO_SEEDBOTANICALID,									
                                    PV_System.BotanicalSpecies.Name AS PINTERAPPRO_SEEDBOTANICALSP,
										(CASE PV_System.SupplyKind.SupplyCategoryId
											WHEN 2 THEN NationalVariety.Code
											ELSE (CASE LEN(LTRIM(RTRIM(PV.Supply.Code)))
												  WHEN 0 THEN SupplyNational.Code
												  ELSE ISNULL(PV.Supply.Code, SupplyNational.Code)
												  END)
											END)                                    AS PINTERVAPPRO_CODE,

                                    (CASE PV_System.SupplyKind.SupplyCategoryId
											WHEN 2 THEN NationalVariety.Code
											ELSE SupplyNational.CodeII
											END)                                    AS PINTERVAPPRO_CODERN,
                                    SupplyNational.Name                         AS PINTERVAPPRO_NOMRN,



									PV.Seed.SeedOriginId                        AS PINTERVAPPRO_ORIGIN,
                                    PV.Seed.DoseSeedNumber                      AS PINTERVAPPRO_DOSESEMENCE,
									Unit_1_Ref.Code                             AS PINTERVAPPRO_UNITCODE,
                                    Unit_1_Ref.Symbol                           AS PINTERVAPPRO_REFUNITSYMBOL,
                                    Unit_1_Ref.Id                               AS PINTERVAPPRO_REFUNITID,
                                    Unit_1_Ref.Conversion                       AS PINTERVAPPRO_REFCONVERSION,
                                    PV.ActionSupply.Comment                     AS PINTERVAPPRO_COMMENTAIRE,
                                    TableSupplyTotalQuantity.TotalActionQuantity AS PINTERVAPPRO_QTEAPPROTOT,
                                    TableSupplyTotalQuantity.SupplyQtyByPlot								AS  PINTERVAPPRO_SUPPLYQTYBYPLOT,
                                    Unit_2.Conversion AS PINTERVAPPRO_TENEUR_UNITCONVERSION,
                                    CASE
			                            WHEN PV.Fertilizer.FarmGroupId IS NOT NULL THEN 0
			                            WHEN PV.Seed.FarmGroupId IS NOT NULL THEN 0
			                            WHEN PV.OtherSupply.FarmGroupId IS NOT NULL THEN 0
			                            ELSE 1
		                            END                                         AS PINTERVAPPRO_APPRODOMAINE,
                                   PINTERVAPPRO_DAR = 
		                            CASE
			                            WHEN PU.Id is not null THEN PU.DAR
			                            WHEN PU2.Id is not null THEN PU2.DAR
			                            WHEN PU3.Id is not null THEN PU3.DAR
			                            WHEN PU4.Id is not null THEN PU4.DAR
			                            ELSE NUll
                                    END,
                                    PINTERVAPPRO_EAMUNUMBER = 
		                            CASE
			                            WHEN PU.Id is not null THEN PU.EAMUNumber
			                            WHEN PU2.Id is not null THEN PU2.EAMUNumber
			                            WHEN PU3.Id is not null THEN PU3.EAMUNumber
			                            WHEN PU4.Id is not null THEN PU4.EAMUNumber
			                            ELSE NUll
                                    END,
                                    TreatmentKind.Code                              AS PINTERVAPPRO_TREATMENTKINDCODE,
                                    PINTERVAPPRO_AUTORISATION_EXCEPTONNELLE = 
		                            CASE
			                            WHEN PU.Id is not null THEN PU.IsExceptionalAuthorization
			                            WHEN PU2.Id is not null THEN PU2.IsExceptionalAuthorization
			                            WHEN PU3.Id is not null THEN PU3.IsExceptionalAuthorization
			                            WHEN PU4.Id is not null THEN PU4.IsExceptionalAuthorization
			                            ELSE NUll
                                    END, "
                                   );

                    //gestion cout intervention produit
                    if (filter.SupplyCostKindId == 1)
                    {
                        // With cost kind 1 the price is the weighted average. SP_Purchase, the
                        // price recorded for the plot farm's purchase farm, takes precedence
                        // through ISNULL over the plot farm's own PV.SupplyPrice row for the same
                        // supply and year.
                        request += "ISNULL(SP_Purchase.WeightedAveragePrice, PV.SupplyPrice.WeightedAveragePrice)         AS PINTERVAPPRO_PRICE,";
                    }
                    else
                    {
                        // Any other cost kind uses the plain Price column with the same
                        // precedence: the purchase farm's price first, then the plot farm's.
                        request += "ISNULL(SP_Purchase.Price, PV.SupplyPrice.Price)                        AS PINTERVAPPRO_PRICE,";
                    }
                    // EFFICACEP/N are NULL unless the plot has a PV.FertiPlot row. Otherwise the
                    // quantity is divided by WorkedSurface/10000, multiplied by content/1000000
                    // and by WorkedSurface/Surface, then by the equivalence coefficient (for N
                    // also the apparent-use coefficient), each defaulting to 1. Example: Quantity
                    // 200, WorkedSurface 20000, NContent 270000, Surface 40000 and NULL
                    // coefficients give 200/2 = 100, ×0.27 = 27, ×0.5 = 13.5. TENEUR_x is
                    // (Quantity/100)/(WorkedSurface/10000)×(content/10000): Quantity 500,
                    // WorkedSurface 10000 and N 2000 give 5×0.2 = 1.
                    request +=
                        @"   CASE 
	                                WHEN FertiPlot.Id IS NULL THEN NULL
	                                ELSE 							
							((PV.ActionSupport_Supply.Quantity/ (PV.ActionSupport.WorkedSurface/ 10000)) 
							* (PV.ActionSupport_Supply.FertilizerPContent/ 1000000) 
							* (PV.ActionSupport.WorkedSurface/ Plot_2.Surface)) 
							* ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffP, 1.0)
	                                END AS PINTERVAPPRO_EFFICACEP,
                                    CASE 
	                                WHEN FertiPlot.Id IS NULL THEN NULL
	                                ELSE
							((PV.ActionSupport_Supply.Quantity/ (PV.ActionSupport.WorkedSurface/ 10000)) 
							* (PV.ActionSupport_Supply.FertilizerNContent/ 1000000) * (PV.ActionSupport.WorkedSurface/ Plot_2.Surface)) 
							* ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffN, 1.0)
							* ISNULL(PV.ActionSupport_Supply.UseApparentCoeffN, 1.0) 
                                    END AS PINTERVAPPRO_EFFICACEN,
                                    ((PV.ActionSupport_Supply.Quantity /100) / (PV.ActionSupport.WorkedSurface /10000)) * (PV.FertilizerDataSet.N /10000)       AS TENEUR_N,
                                    ((PV.ActionSupport_Supply.Quantity /100) / (PV.ActionSupport.WorkedSurface /10000)) * (PV.FertilizerDataSet.P2O5 /10000)    AS TENEUR_P,
                                    ((PV.ActionSupport_Supply.Quantity /100) / (PV.ActionSupport.WorkedSurface /10000)) * (PV.FertilizerDataSet.K2O /10000)     AS TENEUR_K,
                                    ((PV.ActionSupport_Supply.Quantity /100) / (PV.ActionSupport.WorkedSurface /10000)) * (PV.FertilizerDataSet.CaO /10000)     AS TENEUR_CaO,
                                    ((PV.ActionSupport_Supply.Quantity /100) / (PV.ActionSupport.WorkedSurface /10000)) * (PV.FertilizerDataSet.MgO /10000)     AS TENEUR_MgO,
                                    ((PV.ActionSupport_Supply.Quantity /100) / (PV.ActionSupport.WorkedSurface /10000)) * (PV.FertilizerDataSet.SO3 /10000)     AS TENEUR_SO3,
                                    PV.CuadernoFertilizerDataSet.OrganicN                               AS PINTERVAPPRO_TENEUR_N_ORGANIQUE ,
                                    PV.CuadernoFertilizerDataSet.NitricN                                AS PINTERVAPPRO_TENEUR_N_NITRIQUE ,
                                    PV.CuadernoFertilizerDataSet.UreaN                                  AS PINTERVAPPRO_TENEUR_N_URIQUE ,
                                    PV.CuadernoFertilizerDataSet.SolubleP2O5                            AS PINTERVAPPRO_TENEUR_P2O5_SOLUBLE,
                                    PV_System.TreatmentOrigin.Name                                      AS PINTERVAPPRO_NOM_ORIGINE_TRAITEMENT_SEMENCE,
                                    PV_System.EffluentTreatment.Name                                    AS PINTERVAPPRO_NOM_TRAITEMENT_EFFLUENT,
                                    PV.ActionSupply.TreatmentDate                                       AS PINTERVAPPRO_DATE_TRAITEMENT_SEMENCE_OU_ACHAT,
                                    PV.ActionSupply.DelayAfterApplication                               AS PINTERVAPPRO_DELAI_APRES_APPLICATION,
                                    PV.ActionSupport_Supply.PostTreatmentQuantity                       AS PINTERVAPPRO_QUANTITE_TRAITE_POST_RECOLTE
                               FROM
                                    PV.ActionSupport
                                    INNER JOIN PV.ActionSupport_Supply ON((PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId
                                                                              AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId
                                                                              AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId))
                                    INNER JOIN PV.Supply ON(PV.Supply.DomainId = PV.ActionSupport.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
                                    INNER JOIN PV.ActionSupply ON((PV.ActionSupply.DomainId = PV.ActionSupport.DomainId) AND(PV.ActionSupply.ActionId = PV.ActionSupport.ActionId) AND(PV.ActionSupply.SupplyId = PV.Supply.Id))
									INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                    INNER JOIN PV_System.SupplyCategory ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
                                    INNER JOIN PV.Unit as Unit_1  ON Unit_1.Id = PV.Supply.UnitId
                                    INNER JOIN PV_System.UnitKind UnitKind_1 ON UnitKind_1.Code = Unit_1.UnitKindCode 
                                    INNER JOIN PV.Plot AS Plot_2 ON(Plot_2.DomainId = PV.ActionSupport.DomainId AND Plot_2.SupportId = PV.ActionSupport.SupportId)
                                    LEFT OUTER JOIN PV_System.EffluentTreatment ON (PV.ActionSupply.EffluentTreatmentId = PV_System.EffluentTreatment.Id)
                                    LEFT OUTER JOIN PV_System.TreatmentOrigin ON (PV.ActionSupply.TreatmentOriginId = PV_System.TreatmentOrigin.Id)
                                    LEFT OUTER JOIN PV_System.FertilizerApplicationMethod ON PV_System.FertilizerApplicationMethod.Id = PV.ActionSupply.FertilizerApplicationMethodId
                                    LEFT OUTER JOIN PV.Third AS SupplyProducer ON SupplyProducer.Id = PV.ActionSupply.ProducerId and SupplyProducer.DomainId = PV.ActionSupply.DomainId
                                    LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = PV_System.SupplyKind.ComponentDataUnitId
                                    LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "@HarvestYearId") + @")
                                    LEFT OUTER JOIN PV.CuadernoFertilizerDataSet ON (PV.CuadernoFertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.CuadernoFertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND ( PV.CuadernoFertilizerDataSet.HarvestYearId IS NULL OR PV.CuadernoFertilizerDataSet.HarvestYearId = @HarvestYearId))	 
                                    LEFT OUTER JOIN PV.SupplyPrice ON(PV.Supply.DomainId = PV.SupplyPrice.DomainId AND PV.Supply.Id = PV.SupplyPrice.SupplyId AND PV.SupplyPrice.HarvestYearId = @HarvestYearId AND PV.SupplyPrice.FarmId = Plot_2.FarmId)
                                    LEFT OUTER JOIN PV.UnitKind_ReferentialNumeratorUnit UnitKind_ReferentialNumeratorUnit_1 ON UnitKind_ReferentialNumeratorUnit_1.UnitKindCode = UnitKind_1.Code
                                    LEFT OUTER JOIN PV.Unit AS Unit_1_Ref ON Unit_1_Ref.Id = UnitKind_ReferentialNumeratorUnit_1.UnitId
                                    LEFT OUTER JOIN PV.Target ON(PV.Target.DomainId = PV.ActionSupport.DomainId AND PV.Target.Id = PV.ActionSupply.TargetId)
                                    LEFT OUTER JOIN PV.Target NationalTarget ON(NationalTarget.Id = PV.Target.NationalId)
                                    LEFT OUTER JOIN PV.Phyto ON(PV.Phyto.DomainId = PV.ActionSupport.DomainId AND PV.Phyto.PhytoId = PV.Supply.Id)
                                    LEFT OUTER JOIN PV.PhytoReto ON(PV.PhytoReto.DomainId = PV.Supply.DomainId AND PV.PhytoReto.PhytoId = PV.Supply.Id)
                                    LEFT OUTER JOIN PV.Seed ON(PV.Seed.SeedId = PV.Supply.Id AND PV.Seed.DomainId = PV.ActionSupport.DomainId)
                                    LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Seed.DomainId AND PV.Harvest.Id = PV.Seed.VarietyId)
                                    LEFT OUTER JOIN PV_System.BotanicalSpecies ON (PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id)
                                    LEFT OUTER JOIN PV.Fertilizer ON(PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.ActionSupport.DomainId)
                                    LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
                                    LEFT OUTER JOIN PV.OtherSupply ON(PV.OtherSupply.SupplyId = PV.Supply.Id AND PV.OtherSupply.DomainId = PV.ActionSupport.DomainId)
                                    LEFT OUTER JOIN PV.Supply AS SupplyNational ON(SupplyNational.Id = PV.Supply.NationalSupplyId)
                                    LEFT OUTER JOIN PV.Unit AS Unit_Purchase ON Unit_Purchase.Id = PV.Supply.PurchaseUnitId                                   
                                    LEFT OUTER JOIN PV.Variety ON(PV.Variety.VarietyId = PV.Seed.VarietyId AND PV.Variety.DomainId = PV.ActionSupport.DomainId)
                                    LEFT OUTER JOIN PV.Variety AS NationalVariety ON(NationalVariety.VarietyId = PV.Variety.NationalVarietyId)
                                    LEFT OUTER JOIN  PV.FertiPlot on PV.FertiPlot.FarmId = Plot_2.FarmId and PV.FertiPlot.DomainId = Plot_2.DomainId AND PV.FertiPlot.PlotId= Plot_2.Id
                                    LEFT OUTER JOIN PV.ActionSupportSupplyTfi ASST ON (ASST.DomainId = PV.ActionSupport_Supply.DomainId AND ASST.SupportId = PV.ActionSupport_Supply.SupportId AND ASST.SupplyId = PV.ActionSupport_Supply.SupplyId AND ASST.ActionId = PV.ActionSupport_Supply.ActionId)
                                    LEFT OUTER JOIN PV.Farm F ON(Plot_2.DomainId = F.DomainId AND Plot_2.FarmId = F.FarmId)
                                    LEFT OUTER JOIN PV.SupplyPrice SP_Purchase ON(SP_Purchase.DomainId = PV.Supply.DomainId  AND SP_Purchase.SupplyId = PV.Supply.Id AND SP_Purchase.HarvestYearId = @HarvestYearId AND SP_Purchase.FarmId = F.PurchaseFarmId) 
                                    

                                   LEFT OUTER JOIN PV.PhytoUse PU on PU.PhytoSupplyId = PV.Supply.Id 
										AND (PU.TreatmentKindId = ActionSupply.TreatmentKindId OR (PU.TreatmentKindId Is Null AND ActionSupply.TreatmentKindId Is Null))
                                                        AND PU.DomainId = Plot_2.DomainId 
                                                        AND Plot_2.CropId = PU.CropCropId
                                                        AND ActionSupply.TargetId = PU.TargetId 
									LEFT OUTER JOIN PV.PhytoUse PU2 on PU2.PhytoSupplyId = PV.Supply.Id 
											AND (PU2.TreatmentKindId = ActionSupply.TreatmentKindId OR (PU2.TreatmentKindId Is Null AND ActionSupply.TreatmentKindId Is Null))
											AND PU2.DomainId = Plot_2.DomainId
											AND Plot_2.CropId = PU2.CropCropId
                                                        AND ActionSupply.TargetId IS NOT NULL
											AND (PU2.TargetId Is Null AND PU2.PhytoUseTargetId = (Select Id from PV_System.PhytoUseTarget Where Code = @PhytoUseTarget))
									LEFT OUTER JOIN PV.PhytoUse PU3 on PU3.PhytoSupplyId = PV.Supply.Id 
											AND (PU3.TreatmentKindId = ActionSupply.TreatmentKindId OR (PU3.TreatmentKindId Is Null AND ActionSupply.TreatmentKindId Is Null))
											AND PU3.DomainId = Plot_2.DomainId
											AND (PU3.CropCropId Is Null AND PU3.PhytoUseSupportId = (Select Id from PV_System.PhytoUseSupport Where Code = @PhytoUseSupport))
											AND ActionSupply.TargetId = PU3.TargetId
									LEFT OUTER JOIN PV.PhytoUse PU4 on PU4.PhytoSupplyId = PV.Supply.Id 
											AND (PU4.TreatmentKindId = ActionSupply.TreatmentKindId OR (PU4.TreatmentKindId Is Null AND ActionSupply.TreatmentKindId Is Null))
                                                        AND PU4.DomainId = Plot_2.DomainId
                                                        AND ActionSupply.TargetId IS NOT NULL
											AND (PU4.CropCropId Is Null AND PU4.PhytoUseSupportId = (Select Id from PV_System.PhytoUseSupport Where Code = @PhytoUseSupport))
											AND (PU4.TargetId Is Null AND PU4.PhytoUseTargetId = (Select Id from PV_System.PhytoUseTarget Where Code = @PhytoUseTarget))
                                   
                                    LEFT OUTER JOIN PV.TreatmentKind TreatmentKind on TreatmentKind.Id = ActionSupply.TreatmentKindId
                                    LEFT OUTER JOIN @TableSupplyTotalQuantity TableSupplyTotalQuantity ON (TableSupplyTotalQuantity.ActionId = PV.ActionSupport_Supply.ActionId AND TableSupplyTotalQuantity.SupplyId  = ActionSupport_Supply.SupplyId)";
                }

                #endregion
                #region Req Affichage

                else
                {
                    //Requete
                    #region Instruction déclare avant pour passer les outils en paramètres
                    if (useCmrLevel)
                    {
                        // The CMR helper statements are placed ahead of every other statement of
                        // the display batch, including the ;WITH of the CTE. They pair with the
                        // CMR level column added to the SELECT list under the same useCmrLevel
                        // flag, so both are added or neither is.
                        request += SupplyPlotActionDalService.GetDeclarePhytoCmrTable();
                        request += SupplyPlotActionDalService.GetInitPhytoCmrTable();
                    }                    
                    #endregion
                    // With an ActionId, per-supply totals for that one intervention are stored
                    // first in a table variable. The display SELECT then INNER JOINs that table
                    // and returns QtySupply as PINTERVAPPRO_QTE_TOTALE_INTERV. Example: a supply
                    // spread as 10 and 5 over two supports gets 15 on both rows. Without an
                    // ActionId the table is never declared, and the column is a literal NULL.
                    if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
                    {
                        request += @"DECLARE @TableSumQuantitySupply TABLE 
								(ActionId uniqueidentifier, SupplyId uniqueidentifier, DomainId int, QtySupply decimal(18,7)) 
							    INSERT INTO @TableSumQuantitySupply (ActionId, SupplyId, DomainId, QtySupply) 
								(SELECT
										PV.ActionSupport_Supply.ActionId,
                                        PV.ActionSupport_Supply.SupplyId,
                                        PV.ActionSupport_Supply.DomainId,
										SUM(PV.ActionSupport_Supply.Quantity)
						 FROM
                                        PV.ActionSupport_Supply
                                WHERE
                                        PV.ActionSupport_Supply.DomainId = @DomainId
                                        AND
                                        PV.ActionSupport_Supply.ActionId = @ActionId
							GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupplyId, PV.ActionSupport_Supply.DomainId ) ";
                    }
                    //récupération de toutes les parcelles cochées avant pour pouvoir ajouter une WHERE
                    if (filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0)
                    {
                        // The CTE restricts Plot_2 to the selected plots, filtered further by plot
                        // kind, farm and crop. A CTE must be the statement that immediately
                        // follows its WITH. The DECLARE batch is added before this one, so any
                        // change to statement order here must keep the CTE
                        // directly attached to a SELECT that uses it.
                        request += @" ;WITH PV_Plot AS (
	                                          SELECT
                                                    P.FarmId,
                                                    P.Id,
                                                    P.Surface,
                                                    P.Name,
                                                    P.DomainId,
                                                    P.SupportId,
                                                    P.CropId
	                                         FROM
                                                    @SelectedPlotIds AS SPI
	                                                INNER JOIN PV.Plot AS P ON SPI.id = P.Id
	                                         WHERE
                                                    P.DomainId = @DomainId ";

                        // PlotKindUsed narrows the CTE. Main keeps plots whose PVPlotKindId equals
                        // the main kind, any other non-All value keeps plots of every other kind,
                        // and All adds nothing. This test exists only inside the CTE, so it has no
                        // effect when no plots are selected. @PVPlotKindIdMain is bound under the
                        // same != All test.
                        if (filter.PlotKindUsed != PlotKindUsed.All)
                        {
                            if (filter.PlotKindUsed == PlotKindUsed.Main)
                            {
                                request += @" AND P.PVPlotKindId = @PVPlotKindIdMain ";
                            }
                            else
                            {
                                request += @" AND P.PVPlotKindId <> @PVPlotKindIdMain ";
                            }
                        }

                        // Farm and crop are also tested inside the CTE, so the selected plots are
                        // narrowed before the join. The WHERE clause tests Plot_2.FarmId and
                        // Plot_2.CropId again for every shape.
                        if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            request += @" AND P.FarmId = @FarmId ";
                        }
                        if (!GuidHelper.IsNullOrEmpty(filter.CropId))
                        {
                            request += @" AND P.CropId = @CropId ";
                        }

                        request += @" ) ";
                    }

                    // DISTINCT collapses rows that come out identical in every selected column,
                    // for example when a left-joined table matches more than once for the same
                    // support line. Each APPORT_* column scales a stored dose by WorkedSurface /
                    // Plot_2.Surface and treats a NULL dose as 0. Example: dose 40 with
                    // WorkedSurface 3 and Surface 6 gives 20.
                    request += @" SELECT DISTINCT
											PV.ActionSupport.SupportId                  AS PINTERVAPPRO_IDSUPPORT,";

                    // The plot id column is emitted only when a non-empty SupportId is given. The
                    // Main_Plot join it reads is added under the same test for the display shape.
                    // AddEmptyLine applies the identical test, so both halves of the UNION keep
                    // the same column count.
                    if (filter.SupportId != null && filter.SupportId != Guid.Empty)
                    {
                        request += @"              Main_Plot.Id                                AS PINTERVAPPRO_IDPLOT,";
                    }

                    // PINTERVAPPRO_IDT_TRI_METIER maps SupplyCategory.Id 2→1, 4→2, 1→3, 8→4 and
                    // any other id to 0, giving categories a rank that differs from their ids.
                    // PINTERVAPPRO_CAU_N_EST_NULL replaces a NULL UseApparentCoeffN with 99.99 and
                    // tests for 99.99, so it is 1 for NULL and 0 otherwise; a stored value of
                    // exactly 99.99 also gives 1. The P and K variants are fixed: NULL
                    // coefficient, flag 1. PINTERVAPPRO_CODE uses the same fallback as the export
                    // query.
                    request += String.Concat(@"               PV.ActionSupport.ActionId                   AS PINTERVAPPRO_IDINTERV,
											PV.ActionSupport.WorkedSurface              AS PINTERVAPPRO_SURFTRAV,
											PV.Action.ActionStatusId                    AS PINTERVAPPRO_INTERVTYPE,
                                            PV.Action.IsVisible                         AS PINTERVAPPRO_INTERVISIBILITE,
											PV.Supply.Id                                AS PINTERVAPPRO_IDAPPRO,
                                            PV.Supply.NationalSupplyId                  AS PINTERVAPPRO_ID_APPRO_REF,
											PV.Supply.Name                              AS PINTERVAPPRO_NOMAPPRO,
                                            SupplyRef.Name                              AS PINTERVAPPRO_NOMAPPRO_REF,
                                            PV.PhytoReto.IsParallelImport               AS PINTERVAPPRO_IMPORT_PARALLELE,
                                            PV_System.CuadernoFertilizerMaterial.Name   AS PINTERVAPPRO_NOM_MAT_FERTI_APPRO,
                                            PV.PhytoReto.IsCommonName                   AS PINTERVAPPRO_NOM_COMMUN,
                                            PV.CuadernoFertilizerDataSet.OrganicN                               AS PINTERVAPPRO_TENEUR_N_ORGANIQUE ,
                                            PV.CuadernoFertilizerDataSet.NitricN                                AS PINTERVAPPRO_TENEUR_N_NITRIQUE ,
                                            PV.CuadernoFertilizerDataSet.UreaN                                  AS PINTERVAPPRO_TENEUR_N_URIQUE ,
                                            PV.CuadernoFertilizerDataSet.SolubleP2O5                            AS PINTERVAPPRO_TENEUR_P2O5_SOLUBLE,
                                            PV_System.TreatmentOrigin.Name                                      AS PINTERVAPPRO_NOM_ORIGINE_TRAITEMENT_SEMENCE,
                                            PV_System.EffluentTreatment.Name                                    AS PINTERVAPPRO_NOM_TRAITEMENT_EFFLUENT,
                                            PV.ActionSupply.TreatmentDate                                       AS PINTERVAPPRO_DATE_TRAITEMENT_SEMENCE_OU_ACHAT,
                                            PV.ActionSupply.DelayAfterApplication                               AS PINTERVAPPRO_DELAI_APRES_APPLICATION,
                                            PV.ActionSupport_Supply.PostTreatmentQuantity                       AS PINTERVAPPRO_QUANTITE_TRAITE_POST_RECOLTE,
                                            PINTERVAPPRO_AUTORISATION_EXCEPTONNELLE = 
		                                        CASE
			                                        WHEN PU.Id is not null THEN PU.IsExceptionalAuthorization
			                                        WHEN PU2.Id is not null THEN PU2.IsExceptionalAuthorization
			                                        WHEN PU3.Id is not null THEN PU3.IsExceptionalAuthorization
			                                        WHEN PU4.Id is not null THEN PU4.IsExceptionalAuthorization
			                                        ELSE NUll
                                                END,
                                            PV.Supply.IsLocked                          AS PINTERVAPPRO_VERROU,
                                            PV.Supply.Code                              AS PINTERVAPPRO_CODEAPPRO,", SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "PINTERVAPPRO_NOMFAMILLEAPPRO"), ",", SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId", "PINTERVAPPRO_NOMCATEGORIEAPPRO"), @",
											PV_System.SupplyKind.Id                     AS PINTERVAPPRO_IDFAMILLEAPPRO,
											PV_System.SupplyCategory.Id                 AS PINTERVAPPRO_IDCATEGORIEAPPRO,
											(CASE PV_System.SupplyCategory.Id
													WHEN 1 THEN 3
													WHEN 2 THEN 1
													WHEN 4 THEN 2
													WHEN 8 THEN 4
													ELSE 0
												END)                                    AS PINTERVAPPRO_IDT_TRI_METIER,
											PV.ActionSupport_Supply.Quantity            AS PINTERVAPPRO_QTE,
											ISNULL(", SqlQueryService.GetResourceString("Unit_1.SymbolResourceId"), @", Unit_1.Symbol ) AS PINTERVAPPRO_UNITE,
											Unit_1.Conversion                           AS PINTERVAPPRO_COEFFUNITE,
											Unit_1.UnitKindCode                         AS PINTERVAPPRO_CODETYPEUNITE,
											PV.ActionSupply.Pmg                         AS PINTERVAPPRO_PMG,
											PV.Target.Name                              AS PINTERVAPPRO_CIBLE,
											PV.ActionSupport_Supply.SupportOrder        AS PINTERVAPPRO_ORDRE,
											ISNULL(", SqlQueryService.GetResourceString("Unit_2.SymbolResourceId"), @", Unit_2.Symbol ) AS PINTERVAPPRO_TENEUR_UNITE,
											Unit_2.Conversion                           AS PINTERVAPPRO_TENEUR_COEFFUNITE,
											PV.Phyto.IsForSeedTreatment                 AS PINTERVAPPRO_TRAITEMENT_SEMENCE,
											PV.Phyto.IsForBioTreatment                  AS PINTERVAPPRO_TRAITEMENT_BIOLOGIQUE,
											PV.Phyto.OutdoorReentryDelay                AS PINTERVAPPRO_DELAI_RENTREE_PLEIN_CHAMPS,
                                            PV.Phyto.LastDateForUse                     AS PINTERVAPPRO_CIBLE_DATE_EXPIRATION,
											ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffN, 1.0) AS PINTERVAPPRO_COEFF_EFFICACITE_N,
											ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffP, 1.0) AS PINTERVAPPRO_COEFF_EFFICACITE_P,
											ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffK, 1.0) AS PINTERVAPPRO_COEFF_EFFICACITE_K,
											ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffMG, 1.0) AS PINTERVAPPRO_COEFF_EFFICACITE_MGO,
                                            ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffCa, 1.0) AS PINTERVAPPRO_COEFF_EFFICACITE_CAO,
                                            ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffS, 1.0) AS PINTERVAPPRO_COEFF_EFFICACITE_SO3,
											ISNULL(PV.ActionSupport_Supply.ActionOrganicIntakeDoseN, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_N,
											ISNULL(PV.ActionSupport_Supply.ActionOrganicIntakeDoseP, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_P,
											ISNULL(PV.ActionSupport_Supply.ActionOrganicIntakeDoseK, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_K,
											ISNULL(PV.ActionSupport_Supply.ActionOrganicIntakeDoseCa, 0) * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_CaO,
											ISNULL(PV.ActionSupport_Supply.ActionOrganicIntakeDoseMG, 0) * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_MGO,
											ISNULL(PV.ActionSupport_Supply.ActionOrganicIntakeDoseS, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_S,
											ISNULL(PV.ActionSupport_Supply.ActionMineralIntakeDoseN, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_MINERAL_EFF_N,
											ISNULL(PV.ActionSupport_Supply.ActionMineralIntakeDoseP, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_MINERAL_EFF_P,
											ISNULL(PV.ActionSupport_Supply.ActionMineralIntakeDoseK, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_MINERAL_EFF_K,
											ISNULL(PV.ActionSupport_Supply.ActionMineralIntakeDoseCa, 0) * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_MINERAL_EFF_CaO,
											ISNULL(PV.ActionSupport_Supply.ActionMineralIntakeDoseMG, 0) * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_MINERAL_EFF_MGO,
											ISNULL(PV.ActionSupport_Supply.ActionMineralIntakeDoseS, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_MINERAL_EFF_S,
											ISNULL(PV.ActionSupport_Supply.IntakeDoseBeforeWinterN, 0)  * PV.ActionSupport.WorkedSurface / Plot_2.Surface AS PINTERVAPPRO_APPORT_AVANT_HIVER_N,
                                            PV.ActionSupport_Supply.UseApparentCoeffN   AS PINTERVAPPRO_CAU_N,
											NULL   AS PINTERVAPPRO_CAU_P,
											NULL   AS PINTERVAPPRO_CAU_K,
											(CASE  ISNULL(PV.ActionSupport_Supply.UseApparentCoeffN, '99.99') WHEN 99.99 THEN 1 ELSE 0 END) AS PINTERVAPPRO_CAU_N_EST_NULL,
											1 AS PINTERVAPPRO_CAU_P_EST_NULL,
											1 AS PINTERVAPPRO_CAU_K_EST_NULL,
											Plot_2.FarmId                               AS PINTERVAPPRO_IDT_EXPLOIT_PARC,
                                            Plot_2.Id                                   AS PINTERVAPPRO_IDT_PLOT,
											Plot_2.Surface                              AS PINTERVAPPRO_SURFACE_PARC,
                                            Plot_2.Name                                 AS PINTERVAPPRO_NOM_PARCELLE,
                                            Harvest_4.Name                              AS PINTERVAPPRO_PPF_CULT_PREC,
											NationalTarget.EDICode                      AS PINTERVAPPRO_CODECIBLE,
											PV_System.SupplyKind.Code                   AS PINTERVAPPRO_CODENOMFAMILLEAPPRO,
											(CASE PV_System.SupplyKind.SupplyCategoryId
													WHEN 2 THEN NationalVariety.Code
													ELSE (CASE LEN(LTRIM(RTRIM(PV.Supply.Code)))
														  WHEN 0 THEN SupplyNational.Code
														  ELSE ISNULL(PV.Supply.Code, SupplyNational.Code)
														  END)
												END)                                    AS PINTERVAPPRO_CODE,
											PV.Seed.SeedOriginId                        AS PINTERVAPPRO_ORIGIN,
											Unit_1.Code                                 AS PINTERVAPPRO_UNITCODEUTI,
											Unit_1_Ref.Code                             AS PINTERVAPPRO_UNITCODE,
                                            REPLACE(PV.ActionSupply.Comment,CHAR(13),';')   AS PINTERVAPPRO_COMMENTAIRE_SANS_RETOUR_CHARIOT,
                                            PV.ActionSupply.Comment                     AS PINTERVAPPRO_COMMENTAIRE,
                                            PV.ActionSupport_Supply.FertilizerNContent  AS PINTERVAPPRO_TENEUR_N,
                                            PV.ActionSupport_Supply.FertilizerPContent  AS PINTERVAPPRO_TENEUR_P,
                                            PV.ActionSupport_Supply.FertilizerKContent  AS PINTERVAPPRO_TENEUR_K,
                                            PV.Action.StartingDate                      AS PINTERVAPPRO_DATE_DEBUT,
                                            PV_System.SupplyKind.SupplyFertilizerKindId AS PINTERVAPPRO_TYPE_APPRO,
                                            PV.ActionSupport_Supply.FertilizerCaContent AS PINTERVAPPRO_TENEUR_CaO,
                                            PV.ActionSupport_Supply.FertilizerMGContent  AS PINTERVAPPRO_TENEUR_MgO,
                                            PV.ActionSupport_Supply.FertilizerSContent  AS PINTERVAPPRO_TENEUR_SO3,
                                            PV.BurryingDelay.Name                       AS PINTERVAPPRO_DELAI_ENFOUIS,
                                            PV.BurryingMode.Name                        AS PINTERVAPPRO_MODE_ENFOUIS,
                                            BurryingDelay_Ref.Code                      AS PINTERVAPPRO_CODE_DELAI_ENFOUIS_REF,
                                            BurryingMode_Ref.Code                       AS PINTERVAPPRO_CODE_MODE_ENFOUIS_REF,
                                            BurryingDelay_Ref.Name                      AS PINTERVAPPRO_DELAI_ENFOUIS_REF,
                                            BurryingMode_Ref.Name                       AS PINTERVAPPRO_MODE_ENFOUIS_REF, 
                                            PV.ActionSupport_Supply.AutumnAppCoeffUse   AS PINTERVAPPRO_COEFF_EFF_PLAFOND_AUTOMNE,
                                            Harvest_2.Name                              AS PINTERVAPPRO_CULTURE_PARCELLE,
                                            PV.Operation.Name                           AS PINTERVAPPRO_OPERATION,
                                            PV.Operation.OperationKindId                AS PINTERVAPPRO_CATEGORIEOPERATION,
                                            OperationRefe.Code                           AS PINTERVAPPRO_CODEOPERATION,
                                            PV.Supply.PurchaseUnitConversion            AS PINTERVAPPRO_CONV_UNITE_ACHAT,
                                            ISNULL(", SqlQueryService.GetResourceString("Unite_achat.SymbolResourceId"), @", Unite_achat.Symbol ) AS PINTERVAPPRO_UNITE_ACHAT,
                                            ASST.ComputedValue                          AS PINTERVAPPRO_IFT,
                                            ASST.SegmentCode                            AS PINTERVAPPRO_CODE_SEGMENT,
                                            ASST.ReferentialDose                        AS PINTERVAPPRO_DOSE_REFERENCE, 
                                            ASST.UnitCode                               AS PINTERVAPPRO_UNITE_DOSE_REFERENCE, 
                                            ASST.WarningCode                            AS PINTERVAPPRO_CODE_AVERTISSEMENT,
                                            ASST.TfiId                                  AS PINTERVAPPRO_ID_IFT,
                                            PV_System.FertilizerApplicationMethod.Name      AS PINTERVAPPRO_NOM_METHODE_APPLICATION_FERTILISANT,
                                            PV.ActionSupply.SludgeApplication           AS PINTERVAPPRO_APPLICATION_BOUES,
                                            SupplyProducer.Name                         AS PINTERVAPPRO_NOM_PRODUCTEUR_EFFLUENT,
                                            SupplyProducer.NationalIdentification       AS PINTERVAPPRO_IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT,
                                            ASST.DigitalSignature                       AS PINTERVAPPRO_SIGNATURE_IFT,
                                            ASST.TfiComputedStateId                     AS PINTERVAPPRO_ETAT_CALCUL_IFT,
                                            ISNULL(PV.ActionSupport_Supply.NeutralizingContentCa, 0) AS PINTERVAPPRO_TENVN_PRO_CAO,", SqlQueryService.GetResourceStringFromTarget("PV_System.SPEKind.NameResourceId", "PINTERVAPPRO_SPE_SURF"), @",
                                            PV.ZNTKind.Name                             AS PINTERVAPPRO_ZNT_SURF,
                                            PV.FertilizerDataSet.LivestockOrigin               AS PINTERVAPPRO_POURCENTAGE_ORIGINE_ELEVAGE");
                    // With an ActionId, the total comes from the @TableSumQuantitySupply join
                    // declared at the start of the batch. Without one, the column is still emitted
                    // as NULL, so the column list always has the slot that AddEmptyLine also fills
                    // with NULL.
                    if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
                    {
                        request += ", TableSumQuantitySupply.QtySupply            AS PINTERVAPPRO_QTE_TOTALE_INTERV ";
                    }
                    else
                    {
                        request += ", NULL                                          AS PINTERVAPPRO_QTE_TOTALE_INTERV ";
                    }

                    // The CMR column follows the quantity total. AddEmptyLine emits a NULL in the
                    // matching place under the same useCmrLevel test.
                    if (useCmrLevel)
                    {
                        request += String.Concat(",", SupplyPlotActionDalService.GetCmrLevelField("PINTERVAPPRO_CMR_NIVEAU"));
                    }

                    // Price columns exist only when a harvest year is given, because the
                    // PV.SupplyPrice, Farm and SP_Purchase joins that feed them are added under
                    // the same test further down. SP_Purchase wins over the plot farm's own price
                    // through ISNULL. AddEmptyLine adds three NULLs under the identical test.
                    if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                    {
                        request += @"     , ISNULL(SP_Purchase.WeightedAveragePrice, PV.SupplyPrice.WeightedAveragePrice)         AS PINTERVAPPRO_PMP,
                                            ISNULL(SP_Purchase.Price, PV.SupplyPrice.Price)                                       AS PINTERVAPPRO_PU,
                                            PV.SupplyPrice.EndingStockPrice             AS PINTERVAPPRO_VALEUR_STOCK_FIN ";
                    }
                    // The INNER JOINs drop any support line that lacks its plot, action,
                    // operation, supply, supply line, supply kind, category or unit. The LEFT
                    // JOINs only add optional data. OperationRefe and SupplyRef look up reference
                    // rows in the domain bound as @LanlavikDomainId.
                    request += @"
                                    FROM
											PV.ActionSupport
                                            INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
											INNER JOIN PV.Action ON  (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
                                            INNER JOIN PV.Operation ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId)
											INNER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId)
											INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
											INNER JOIN PV.ActionSupply  ON ((PV.ActionSupply.DomainId = PV.ActionSupport.DomainId) AND (PV.ActionSupply.ActionId = PV.ActionSupport.ActionId) AND (PV.ActionSupply.SupplyId = PV.Supply.Id))
											INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
											INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
											INNER JOIN PV.Unit as Unit_1  ON Unit_1.Id = PV.Supply.UnitId
											INNER JOIN PV_System.UnitKind UnitKind_1 ON UnitKind_1.Code = Unit_1.UnitKindCode
                                            LEFT OUTER JOIN PV.Operation AS OperationRefe ON (PV.Operation.NationalId = OperationRefe.Id AND OperationRefe.DomainId = @LanlavikDomainId)
                                            LEFT OUTER JOIN PV_System.FertilizerApplicationMethod ON PV_System.FertilizerApplicationMethod.Id = PV.ActionSupply.FertilizerApplicationMethodId
                                            LEFT OUTER JOIN PV.Third AS SupplyProducer ON SupplyProducer.Id = PV.ActionSupply.ProducerId and SupplyProducer.DomainId = PV.ActionSupply.DomainId
                                            LEFT OUTER JOIN PV_System.EffluentTreatment ON (PV.ActionSupply.EffluentTreatmentId = PV_System.EffluentTreatment.Id)
                                            LEFT OUTER JOIN PV_System.TreatmentOrigin ON (PV.ActionSupply.TreatmentOriginId = PV_System.TreatmentOrigin.Id)
                                            LEFT OUTER JOIN PV.Fertilizer ON(PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.ActionSupport.DomainId) ";
                    // CuadernoFertilizerDataSet rows with a NULL harvest year always match.
                    // Otherwise the year is the bound @HarvestYearId when the filter has one, or
                    // each action's own HarvestYearId when it does not. The chosen text is
                    // inserted into the SQL as either a parameter name or a column reference.
                    string cuadernoHarvestYearId = !GuidHelper.IsNullOrEmpty(filter.HarvestYearId) ? "@HarvestYearId" : "PV.Action.HarvestYearId";
                    request += @" LEFT OUTER JOIN PV.CuadernoFertilizerDataSet ON (PV.CuadernoFertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.CuadernoFertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND ( PV.CuadernoFertilizerDataSet.HarvestYearId IS NULL OR PV.CuadernoFertilizerDataSet.HarvestYearId = " + cuadernoHarvestYearId + @")) ";
                    // Four PhytoUse joins look for the supply's authorised use, each requiring the
                    // same treatment kind or both NULL. PU matches the plot crop and the action
                    // target exactly. PU2 matches the plot crop with the default target code, when
                    // the action has a target. PU3 matches the default support code with the exact
                    // target. PU4 matches both defaults. The CASE in the SELECT takes the first of
                    // PU, PU2, PU3, PU4 that matched; for example, with no exact use but a
                    // crop/default-target use, the value comes from PU2.
                    request += @"
                                            LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
                                            LEFT OUTER JOIN PV_System.SPEKind ON PV_System.SPEKind.Id = PV.ActionSupport.SPEKindId
                                            LEFT OUTER JOIN PV.ZNTKind ON PV.ZNTKind.Id = PV.ActionSupport.ZNTKindId AND (PV.ZNTKind.DomainId = PV.ActionSupport.DomainId OR PV.ZNTKind.DomainId = @LanlavikDomainId)
                                            LEFT OUTER JOIN PV.Unit Unite_achat ON Unite_achat.Id = PV.Supply.PurchaseUnitId
                                            LEFT OUTER JOIN PV.PhytoReto ON(PV.PhytoReto.DomainId = PV.Supply.DomainId AND PV.PhytoReto.PhytoId = PV.Supply.Id)
                                            LEFT OUTER JOIN PV.Supply SupplyRef ON (PV.Supply.NationalSupplyId = SupplyRef.Id AND SupplyRef.DomainId = @LanlavikDomainId)
                                            
                                            LEFT OUTER JOIN PV.PhytoUse PU on PU.PhytoSupplyId = PV.Supply.Id 
										AND (PU.TreatmentKindId = PV.ActionSupply.TreatmentKindId OR (PU.TreatmentKindId Is Null AND PV.ActionSupply.TreatmentKindId Is Null))
                                                        AND PU.DomainId = PV.Plot.DomainId 
                                                        AND PV.Plot.CropId = PU.CropCropId
                                                        AND PV.ActionSupply.TargetId = PU.TargetId 
									LEFT OUTER JOIN PV.PhytoUse PU2 on PU2.PhytoSupplyId = PV.Supply.Id 
											AND (PU2.TreatmentKindId = PV.ActionSupply.TreatmentKindId OR (PU2.TreatmentKindId Is Null AND PV.ActionSupply.TreatmentKindId Is Null))
											AND PU2.DomainId = PV.Plot.DomainId
											AND PV.Plot.CropId = PU2.CropCropId
                                                        AND PV.ActionSupply.TargetId IS NOT NULL
											AND (PU2.TargetId Is Null AND PU2.PhytoUseTargetId = (Select Id from PV_System.PhytoUseTarget Where Code = @PhytoUseTarget))
									LEFT OUTER JOIN PV.PhytoUse PU3 on PU3.PhytoSupplyId = PV.Supply.Id 
											AND (PU3.TreatmentKindId = PV.ActionSupply.TreatmentKindId OR (PU3.TreatmentKindId Is Null AND PV.ActionSupply.TreatmentKindId Is Null))
											AND PU3.DomainId = PV.Plot.DomainId
											AND (PU3.CropCropId Is Null AND PU3.PhytoUseSupportId = (Select Id from PV_System.PhytoUseSupport Where Code = @PhytoUseSupport))
											AND PV.ActionSupply.TargetId = PU3.TargetId
									LEFT OUTER JOIN PV.PhytoUse PU4 on PU4.PhytoSupplyId = PV.Supply.Id 
											AND (PU4.TreatmentKindId = PV.ActionSupply.TreatmentKindId OR (PU4.TreatmentKindId Is Null AND PV.ActionSupply.TreatmentKindId Is Null))
                                                        AND PU4.DomainId = PV.Plot.DomainId
                                                        AND PV.ActionSupply.TargetId IS NOT NULL
											AND (PU4.CropCropId Is Null AND PU4.PhytoUseSupportId = (Select Id from PV_System.PhytoUseSupport Where Code = @PhytoUseSupport))
											AND (PU4.TargetId Is Null AND PU4.PhytoUseTargetId = (Select Id from PV_System.PhytoUseTarget Where Code = @PhytoUseTarget))
";  //Pour avoir les traitements qui correspondent, avec la bonne culture et la bonne cible

                    // The join is INNER, and the WHERE clause also requires @ActionId. Every
                    // remaining row belongs to that action, and the table holds every supply of
                    // that action, so each row finds its total.
                    if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
                    {
                        request += @"  INNER JOIN @TableSumQuantitySupply TableSumQuantitySupply ON (TableSumQuantitySupply.DomainId = PV.ActionSupport_Supply.DomainId AND TableSumQuantitySupply.ActionId = PV.ActionSupport_Supply.ActionId AND TableSumQuantitySupply.SupplyId = PV.ActionSupport_Supply.SupplyId) ";
                    }

                    // Unit_1_Ref is the referential numerator unit registered for the supply
                    // unit's kind. Unit_2 is the unit of the supply kind's component data and
                    // feeds the TENEUR unit columns. NationalTarget supplies the EDI code of the
                    // action's target.
                    request += @" 
                                            LEFT OUTER JOIN PV.UnitKind_ReferentialNumeratorUnit UnitKind_ReferentialNumeratorUnit_1 ON UnitKind_ReferentialNumeratorUnit_1.UnitKindCode = UnitKind_1.Code
                                            LEFT OUTER JOIN PV.Unit AS Unit_1_Ref ON Unit_1_Ref.Id = UnitKind_ReferentialNumeratorUnit_1.UnitId
											LEFT OUTER JOIN PV.Unit as Unit_2  ON Unit_2.Id = PV_System.SupplyKind.ComponentDataUnitId
											LEFT OUTER JOIN PV.Target  ON (PV.Target.DomainId = PV.ActionSupport.DomainId AND PV.Target.Id = PV.ActionSupply.TargetId)
											LEFT OUTER JOIN PV.Target NationalTarget ON (NationalTarget.Id = PV.Target.NationalId)
											LEFT OUTER JOIN PV.Phyto  ON (PV.Phyto.DomainId = PV.ActionSupport.DomainId AND PV.Phyto.PhytoId = PV.Supply.Id) ";

                    // With selected plots, Plot_2 comes from the filtered CTE. Because this is an
                    // INNER join, supports outside the selection return no rows.
                    // The plain PV.Plot join already in the FROM is what the farm and
                    // harvest-year conditions at 721 and 780 test.
                    if (filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0)
                    {
                        request += " INNER JOIN PV_Plot AS Plot_2 ON (Plot_2.DomainId = PV.ActionSupport.DomainId AND Plot_2.SupportId = PV.ActionSupport.SupportId) ";
                    }
                    else
                    {
                        // Without a selection, Plot_2 is optional. A support with no plot row
                        // still yields a row whose plot columns are NULL, unless a farm or crop
                        // condition in the WHERE clause tests Plot_2.
                        request += " LEFT OUTER JOIN PV.Plot AS Plot_2 ON (Plot_2.DomainId = PV.ActionSupport.DomainId AND Plot_2.SupportId = PV.ActionSupport.SupportId) ";
                    }
                    // FertiPlot is matched on Plot_2 and its farm. FertiPlotResult is restricted
                    // to the N element through @FertiElementNId, and Harvest_4 gives the previous
                    // crop name recorded on FertiPlot. Without a FertiPlot row these columns are
                    // NULL.
                    request += @"          LEFT OUTER JOIN PV.Harvest AS Harvest_2 ON (Harvest_2.DomainId = Plot_2.DomainId AND Harvest_2.Id = Plot_2.CropId)
											LEFT OUTER JOIN PV.Seed ON (PV.Seed.SeedId = PV.Supply.Id AND PV.Seed.DomainId = PV.ActionSupport.DomainId)
											LEFT OUTER JOIN PV.Variety ON (PV.Variety.VarietyId = PV.Seed.VarietyId AND PV.Variety.DomainId = PV.ActionSupport.DomainId)
											LEFT OUTER JOIN PV.Variety AS NationalVariety ON (NationalVariety.VarietyId = PV.Variety.NationalVarietyId)
											LEFT OUTER JOIN PV.Supply AS SupplyNational ON (SupplyNational.Id = PV.Supply.NationalSupplyId)
                                            LEFT OUTER JOIN PV.BurryingDelay ON (PV.BurryingDelay.DomainId = PV.Action.DomainId AND PV.BurryingDelay.Id = PV.Action.BurryingDelayId)
                                            LEFT OUTER JOIN PV.BurryingMode ON (PV.BurryingMode.DomainId = PV.Action.DomainId AND PV.BurryingMode.Id = PV.Action.BurryingModeId)
                                            LEFT OUTER JOIN PV.BurryingDelay as BurryingDelay_Ref ON BurryingDelay_Ref.Id = PV.BurryingDelay.NationalId
                                            LEFT OUTER JOIN PV.BurryingMode as BurryingMode_Ref ON BurryingMode_Ref.Id = PV.BurryingMode.NationalId
                                            LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = Plot_2.DomainId AND PV.FertiPlot.PlotId = Plot_2.Id AND PV.FertiPlot.FarmId = Plot_2.FarmId)
                                            LEFT OUTER JOIN PV.FertiPlotResult ON (PV.FertiPlotResult.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlotResult.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlotResult.FertiElementId = @FertiElementNId)
                                            LEFT OUTER JOIN PV.ActionSupportSupplyTfi ASST ON (ASST.DomainId = PV.ActionSupport_Supply.DomainId AND ASST.SupportId = PV.ActionSupport_Supply.SupportId AND ASST.SupplyId = PV.ActionSupport_Supply.SupplyId AND ASST.ActionId = PV.ActionSupport_Supply.ActionId)
                                            LEFT OUTER JOIN PV.Harvest AS Harvest_4  ON (Harvest_4.DomainId = PV.FertiPlot.DomainId AND Harvest_4.Id = PV.FertiPlot.PreviousCropId)
									";
                    // The N-flux declaration report takes fertiliser data for the requested
                    // harvest year. Otherwise the data follows each action's own harvest year.
                    // In both cases a row with a NULL harvest year is used only when that year has none.
                    string fertilizerDataSetHarvestYearId = filter.IsNFluxDeclarationReport && !GuidHelper.IsNullOrEmpty(filter.HarvestYearId) ? "@HarvestYearId" : "PV.Action.HarvestYearId";
                    // fertilizerDataSetHarvestYearId is inserted as text, either a parameter name
                    // or a column reference, and passed to the shared year-matching expression
                    // builder.
                    request += @" LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", fertilizerDataSetHarvestYearId) + @") ";

                    // These joins share the harvest-year test with the price columns in the SELECT
                    // list, so the aliases they introduce exist exactly when those columns
                    // reference them.
                    if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                    {
                        request += @" LEFT OUTER JOIN PV.SupplyPrice ON (PV.Supply.DomainId = PV.SupplyPrice.DomainId AND PV.Supply.Id = PV.SupplyPrice.SupplyId AND PV.SupplyPrice.HarvestYearId = @HarvestYearId AND PV.SupplyPrice.FarmId = Plot_2.FarmId) ";
                        // F provides the plot farm's PurchaseFarmId. SP_Purchase then reads that
                        // farm's price for the same supply and year.
                        request += @" LEFT OUTER JOIN PV.Farm F ON(Plot_2.DomainId = F.DomainId AND Plot_2.FarmId = F.FarmId) ";
                        request += @" LEFT OUTER JOIN PV.SupplyPrice SP_Purchase ON(SP_Purchase.DomainId = PV.Supply.DomainId  AND SP_Purchase.SupplyId = PV.Supply.Id AND SP_Purchase.HarvestYearId = @HarvestYearId AND SP_Purchase.FarmId = F.PurchaseFarmId) ";
                    }
                }

                // Jointure pour retrouver la parcelle principale
                if (filter.SupportId != null && filter.SupportId != Guid.Empty && (!filter.IsExport || isUndersownActionIncluded))
                {
                    // Main_Plot is joined outside export, and in export when UnderSown_Plot,
                    // which refers to it, is joined.
                    request += @"   LEFT OUTER JOIN PV.Plot AS Main_Plot  ON (Main_Plot.DomainId = PV.ActionSupport.DomainId AND Main_Plot.SupportId =  @SupportId)";
                }

                // Jointure pour retrouver la parcelle de cultures associées
                if (filter.SupportId != null && filter.SupportId != Guid.Empty && isUndersownActionIncluded)
                {
                    // UnderSown_Plot finds plots whose MainPlotId is the main plot and whose kind
                    // is @PVPlotKindId, bound as PlotKind.Associated. It references Main_Plot, so
                    // that join must already be in the FROM clause.
                    request += @"  LEFT OUTER JOIN PV.Plot AS UnderSown_Plot  ON (UnderSown_Plot.DomainId = PV.ActionSupport.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                }
                #endregion

                // Every row is limited to the current domain. The conditions appended next are
                // ANDed to this one and apply to both shapes.
                request += @" WHERE PV.ActionSupport.DomainId = @DomainId ";

                // With undersown actions included, the support test becomes an OR, so supports of
                // associated plots pass too. Example: a main support S whose plot has one
                // associated plot on support U returns rows of both S and U.
                if (filter.SupportId != null)
                {
                    request += @" AND (PV.ActionSupport.SupportId = @SupportId ";
                    if (isUndersownActionIncluded)
                    {
                        request += @"    OR PV.ActionSupport.SupportId = UnderSown_Plot.SupportId ";
                    }
                    request += ")";
                }

                // ActionId and SupplyId narrow the result to one intervention or one product, or
                // both. Their parameters are bound under the same null tests.
                if (filter.ActionId != null)
                {
                    request += @" AND PV.ActionSupport.ActionId = @ActionId ";
                }

                if (filter.SupplyId != null)
                {
                    request += @" AND PV.ActionSupport_Supply.SupplyId = @SupplyId ";
                }

                // Export has no CTE, so the selected plots are enforced here. The display shape
                // enforces them through its INNER JOIN to PV_Plot.
                if (filter.IsExport && filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0)
                {
                    request += @" AND Plot_2.Id IN ((SELECT Id FROM @SelectedPlotIds)) ";
                }

                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    // Both plot aliases are tested outside export. When Plot_2 is NULL, this
                    // condition drops the row.
                    request += @" AND Plot_2.FarmId = @FarmId ";
                    if (!filter.IsExport)
                    {
                        request += @" AND PV.Plot.FarmId = @FarmId ";
                    }
                }

                // Cas spécifique : la parcelle est renseignée sans la culture.
                if (!GuidHelper.IsNullOrEmpty(filter.CropId))
                {
                    request += @" AND Plot_2.CropId = @CropId ";
                }
                else if (GuidHelper.IsNullOrEmpty(filter.CropId) && filter.IsOnlyPlotWithoutCrop)
                {
                    request += @" AND Plot_2.CropId IS NULL ";
                }

                // ActionStatus is a flag set, and ALL adds no condition. Otherwise each of GIVEN,
                // RETURNED and INPROCESS that is set adds its int value. Example: GIVEN|RETURNED
                // yields two ids, and a row passes when ActionStatusId equals either one. If none
                // of the three flags is set, the list is empty and the IN test keeps no row.
                if (filter.ActionStatus != ActionStates.ALL)
                {
                    if ((filter.ActionStatus & ActionStates.GIVEN) == ActionStates.GIVEN)
                    {
                        actionStatusIds.Add((int)ActionStates.GIVEN);
                    }

                    if ((filter.ActionStatus & ActionStates.RETURNED) == ActionStates.RETURNED)
                    {
                        actionStatusIds.Add((int)ActionStates.RETURNED);
                    }

                    if ((filter.ActionStatus & ActionStates.INPROCESS) == ActionStates.INPROCESS)
                    {
                        actionStatusIds.Add((int)ActionStates.INPROCESS);
                    }

                    request += @" AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
                }

                // For a custom period with no dates but a harvest year, actions must start in
                // calendar year HarvestYearValue and belong to the harvest year, or to it or the
                // next one when NextHarvestYearId is set. Every other custom-period case compares
                // the action's start and end dates with @StartingDate and @EndingDate.
                if (filter.PeriodKindId == SqlPeriodKind.CustomPeriod)
                {
                    if (!filter.StartingDate.HasValue && !filter.EndingDate.HasValue && !GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                    {
                        request += @" AND YEAR(PV.Action.StartingDate) = @HarvestYearValue ";
                        if (!GuidHelper.IsNullOrEmpty(filter.NextHarvestYearId))
                        {
                            request += @" AND PV.Action.HarvestYearId IN (@HarvestYearId, @NextHarvestYearId) ";
                        }
                        else
                        {
                            request += @" AND PV.Action.HarvestYearId = @HarvestYearId ";
                        }
                    }
                    else
                    {
                        request +=
                            @" AND PV.Action.StartingDate >= @StartingDate
                                AND PV.Action.EndingDate <= @EndingDate ";
                    }
                }
                else
                {
                    // For other period kinds, the display shape with a harvest year requires both
                    // the action and the plain PV.Plot row to belong to that year. Export adds no
                    // period condition here.
                    if (!filter.IsExport && !GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                    {
                        request +=
                            @" AND PV.Action.HarvestYearId = @HarvestYearId
                                  AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }
                }

                // The UNION is added only for the display shape when no single supply is
                // requested. With a supply filter, rows that carry no product would not belong to
                // the result.
                if (GuidHelper.IsNullOrEmpty(filter.SupplyId) && !filter.IsExport)
                {
                    request = AddEmptyLine(filter, request, isUndersownActionIncluded, actionStatusIds);
                }

                //Tri
                request += orderBy;
                //Command
                cmd = connectLocal.CreateSqlCommand(request);
                // Each parameter below is added under the same condition as the SQL fragment that
                // uses it. @DomainId and @LanlavikDomainId are added for every shape.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                // Paramètres nécessaires pour le filtre

                if (filter.SupportId != null)
                {
                    // SupportId is bound whenever it is not null, matching the WHERE test, which
                    // also does not exclude Guid.Empty.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", filter.SupportId.Value));
                }

                if (filter.SupplyId != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", filter.SupplyId.Value));
                }

                if (filter.ActionId != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId.Value));
                }

                if (filter.SupportId != null && isUndersownActionIncluded)
                {
                    // Binds the associated plot kind that the UnderSown_Plot join compares
                    // against.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PlotKind.Associated));
                }

                if (filter.ActionStatus != ActionStates.ALL)
                {
                    // Carries the ids collected by both Load and AddEmptyLine, because it is
                    // created only after the UNION text has been built.
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));
                }

                if (filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0)
                {
                    // The same table parameter serves the display CTE, the export IN test and the
                    // IN test of AddEmptyLine.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", filter.SelectedPlotIds));
                }

                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                }

                if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId.Value));
                }

                if (!GuidHelper.IsNullOrEmpty(filter.CropId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.CropId.Value));
                }

                if (filter.PlotKindUsed != PlotKindUsed.All)
                {
                    // Binds the main plot kind used by the PlotKindUsed test inside the CTE.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindIdMain", (int)PlotKind.Main));
                }

                if (filter.PeriodKindId == SqlPeriodKind.CustomPeriod)
                {
                    // Both dates are bound for every custom period, even when the query tests the
                    // harvest year instead. An unused parameter does not change the result.
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", filter.StartingDate));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", filter.EndingDate));

                    if (!filter.StartingDate.HasValue && !filter.EndingDate.HasValue && !GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                    {
                        // Needed only by the YEAR(StartingDate) test, so it is bound under the
                        // same three conditions.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestYearValue", filter.HarvestYearValue));
                    }

                    if (!GuidHelper.IsNullOrEmpty(filter.NextHarvestYearId))
                    {
                        // Bound whenever set within a custom period. It is referenced only by the
                        // year-based branch.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NextHarvestYearId", filter.NextHarvestYearId));
                    }
                }

                // These three are bound for every shape. @FertiElementNId feeds the
                // FertiPlotResult join of the display shape, and the two codes feed the subqueries
                // of the PU2, PU3 and PU4 joins.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementNId", DataAccessDalService.GetFertiElementId(FertiElements.N)));
                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@PhytoUseSupport", EnumHelperPV.StringValueOf((PhytoUseSupportKinds.Treatment)), false));
                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@PhytoUseTarget", EnumHelperPV.StringValueOf((PhytoUseTargetKinds.Default)), false));
                // 600 seconds.
                cmd.CommandTimeout = 600;

                // With CloseConnection, closing or disposing the returned reader also closes the
                // connection. The caller owns the reader and must dispose it.
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }

            catch (SqlException sqlEx)
            {
                // The handler records the failure into businessResult. The bare throw then
                // rethrows the same exception with its stack trace intact.
                new SqlDataExceptionHandler<object>().Analyze(sqlEx, businessResult);
                throw;
            }
            return reader;
        }

        /// <summary>
        /// Appends a UNION SELECT that returns one row per support of an action that has no product
        /// line, so supports without a product still appear in the display result. Its column list
        /// mirrors the main SELECT in count, with NULLs or constants where product data would be.
        /// It repeats the main filters on domain, support, action, selected plots, farm, crop and
        /// action status. It has no period, plot-kind or crop-less test. Example: an action with
        /// supports S1 (one product) and S2 (none) gives product rows for S1 from the main SELECT
        /// and one row for S2 from here.
        /// </summary>
        private static string AddEmptyLine(PlotActionSupportSupplyPrintingFilter filter, string request, bool isUndersownActionIncluded, List<int> actionStatusIds)
        {
            // Same test as in Load, so the optional CMR column appears in both halves of the UNION
            // or in neither.
            var useCmrLevel = (filter.UsedFields == null || filter.UsedFields.Contains("PINTERVAPPRO_CMR_NIVEAU"));

            // UNION pairs columns by position and takes column names from the first SELECT, so the
            // aliases below rename nothing. It also removes rows that are identical across both
            // halves.
            request +=
                String.Concat(
                    @" UNION

                                SELECT
                                 DISTINCT
	                                PV.ActionSupport.SupportId                  AS PINTERVAPPRO_IDSUPPORT,");

            // Mirrors the optional plot id column of the main SELECT under the same test, keeping
            // the column counts equal.
            if (filter.SupportId != null && filter.SupportId != Guid.Empty)
            {
                request += @"              Main_Plot.Id                                AS PINTERVAPPRO_IDPLOT,";
            }
            // Only the support, action, visibility, status, plot and starting date columns carry
            // data. The rest are NULL or fixed constants, for example PINTERVAPPRO_VERROU 1 and
            // every CAU flag 1.
            request += @"
	                                PV.ActionSupport.ActionId           AS PINTERVAPPRO_IDINTERV,
	                                PV.ActionSupport.WorkedSurface      AS PINTERVAPPRO_SURFTRAV,
	                                PV.Action.ActionStatusId            AS PINTERVAPPRO_INTERVTYPE,
                                    PV.Action.IsVisible                         AS PINTERVAPPRO_INTERVISIBILITE,
	                                NULL                                AS PINTERVAPPRO_IDAPPRO,
                                    NULL                    AS PINTERVAPPRO_ID_APPRO_REF,                                
	                                NULL                    AS PINTERVAPPRO_NOMAPPRO,
                                    NULL                    AS PINTERVAPPRO_NOMAPPRO_REF,
                                    0                       AS PINTERVAPPRO_IMPORT_PARALLELE,
                                    NULL                    AS PINTERVAPPRO_NOM_MAT_FERTI_APPRO,
                                    0                       AS PINTERVAPPRO_NOM_COMMUN,
                                    NULL                    AS PINTERVAPPRO_TENEUR_N_ORGANIQUE ,
                                    NULL                    AS PINTERVAPPRO_TENEUR_N_NITRIQUE ,
                                    NULL                    AS PINTERVAPPRO_TENEUR_N_URIQUE ,
                                    NULL                    AS PINTERVAPPRO_TENEUR_P2O5_SOLUBLE,
                                    NULL                    AS PINTERVAPPRO_NOM_ORIGINE_TRAITEMENT_SEMENCE,
                                    NULL                    AS PINTERVAPPRO_NOM_TRAITEMENT_EFFLUENT,
                                    NULL                    AS PINTERVAPPRO_DATE_TRAITEMENT_SEMENCE_OU_ACHAT,
                                    0                       AS PINTERVAPPRO_DELAI_APRES_APPLICATION,
                                    0                       AS PINTERVAPPRO_QUANTITE_TRAITE_POST_RECOLTE,
                                    0                       AS PINTERVAPPRO_AUTORISATION_EXCEPTIONNELLE,
                                    1                       AS PINTERVAPPRO_VERROU,
                                    NULL                    AS PINTERVAPPRO_CODEAPPRO,
                                    NULL                    as PINTERVAPPRO_NOMFAMILLEAPPRO,
                                    NULL                    as PINTERVAPPRO_NOMCATEGORIEAPPRO,
	                                NULL                    AS PINTERVAPPRO_IDFAMILLEAPPRO,
	                                NULL                    AS PINTERVAPPRO_IDCATEGORIEAPPRO,
	                                0                       AS PINTERVAPPRO_IDT_TRI_METIER,
	                                NULL                    AS PINTERVAPPRO_QTE,
	                                NULL                    AS PINTERVAPPRO_UNITE,
	                                NULL                    AS PINTERVAPPRO_COEFFUNITE,
	                                NULL                    AS PINTERVAPPRO_CODETYPEUNITE,
	                                NULL                    AS PINTERVAPPRO_PMG,
	                                NULL                    AS PINTERVAPPRO_CIBLE,
	                                NULL                    AS PINTERVAPPRO_ORDRE,
	                                NULL                    AS PINTERVAPPRO_TENEUR_UNITE,
	                                NULL                    AS PINTERVAPPRO_TENEUR_COEFFUNITE,
	                                NULL                    AS PINTERVAPPRO_TRAITEMENT_SEMENCE,
	                                NULL                    AS PINTERVAPPRO_TRAITEMENT_BIOLOGIQUE,
	                                NULL                    AS PINTERVAPPRO_DELAI_RENTREE_PLEIN_CHAMPS,
                                    NULL                    AS PINTERVAPPRO_CIBLE_DATE_EXPIRATION,
	                                NULL                    AS PINTERVAPPRO_COEFF_EFFICACITE_N,
	                                NULL                    AS PINTERVAPPRO_COEFF_EFFICACITE_P,
	                                NULL                    AS PINTERVAPPRO_COEFF_EFFICACITE_K,
                                    NULL                    AS PINTERVAPPRO_COEFF_EFFICACITE_MGO,
                                    NULL                    AS PINTERVAPPRO_COEFF_EFFICACITE_CAO,
                                    NULL                    AS PINTERVAPPRO_COEFF_EFFICACITE_SO3,
								    NULL                    AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_N,
								    NULL                    AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_P,
								    NULL                    AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_K,
								    NULL                    AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_Ca,
								    NULL                    AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_MG,
								    NULL                    AS PINTERVAPPRO_APPORT_ORGANIQUE_EFF_S,
								    NULL                    AS PINTERVAPPRO_APPORT_MINERAL_EFF_N,
								    NULL                    AS PINTERVAPPRO_APPORT_MINERAL_EFF_P,
								    NULL                    AS PINTERVAPPRO_APPORT_MINERAL_EFF_K,
								    NULL                    AS PINTERVAPPRO_APPORT_MINERAL_EFF_Ca,
								    NULL                    AS PINTERVAPPRO_APPORT_MINERAL_EFF_MG,
								    NULL                    AS PINTERVAPPRO_APPORT_MINERAL_EFF_S,
                                    NULL                    AS PINTERVAPPRO_APPORT_AVANT_HIVER_N,
	                                NULL                    AS PINTERVAPPRO_CAU_N,
	                                NULL                    AS PINTERVAPPRO_CAU_P,
	                                NULL                    AS PINTERVAPPRO_CAU_K,
	                                1                       AS PINTERVAPPRO_CAU_N_EST_NULL,
	                                1                       AS PINTERVAPPRO_CAU_P_EST_NULL,
	                                1                       AS PINTERVAPPRO_CAU_K_EST_NULL,
									Plot_2.FarmId           AS PINTERVAPPRO_IDT_EXPLOIT_PARC, 
                                    Plot_2.Id               AS PINTERVAPPRO_IDT_PLOT,
									Plot_2.Surface          AS PINTERVAPPRO_SURFACE_PARC,
                                    Plot_2.Name             AS PINTERVAPPRO_NOM_PARCELLE,
                                    NULL                    AS PINTERVAPPRO_PPF_CULT_PREC,
	                                NULL                    AS PINTERVAPPRO_CODECIBLE,
	                                NULL                    AS PINTERVAPPRO_CODENOMFAMILLEAPPRO,
	                                NULL                    AS PINTERVAPPRO_CODE, 
	                                NULL                    AS PINTERVAPPRO_ORIGIN, 
	                                NULL                    AS PINTERVAPPRO_UNITCODEUTI,
	                                NULL                    AS PINTERVAPPRO_UNITCODE,
                                    NULL                    AS PINTERVAPPRO_COMMENTAIRE_SANS_RETOUR_CHARIOT,
                                    NULL                    AS PINTERVAPPRO_COMMENTAIRE,
                                    NULL                    AS PINTERVAPPRO_TENEUR_N,
                                    NULL                    AS PINTERVAPPRO_TENEUR_P,
                                    NULL                    AS PINTERVAPPRO_TENEUR_K,
                                    PV.Action.StartingDate  AS PINTERVAPPRO_DATE_DEBUT,
                                    NULL                    AS PINTERVAPPRO_TYPE_APPRO,
                                    NULL                    AS PINTERVAPPRO_TENEUR_CaO,
                                    NULL                    AS PINTERVAPPRO_TENEUR_MgO,
                                    NULL                    AS PINTERVAPPRO_TENEUR_SO3,
                                    NULL                    AS PINTERVAPPRO_DELAI_ENFOUIS,
                                    NULL                    AS PINTERVAPPRO_MODE_ENFOUIS,
                                    NULL                    AS PINTERVAPPRO_CODE_DELAI_ENFOUIS_REF,
                                    NULL                    AS PINTERVAPPRO_CODE_MODE_ENFOUIS_REF,
                                    NULL                    AS PINTERVAPPRO_DELAI_ENFOUIS_REF,
                                    NULL                    AS PINTERVAPPRO_MODE_ENFOUIS_REF,
                                    NULL                    AS PARC_FUM_COEFF_EFF_PLAFOND_AUTOMNE,
                                    NULL                    AS PINTERVAPPRO_CULTURE_PARCELLE,
                                    NULL                    AS PINTERVAPPRO_OPERATION,
                                    NULL                    AS PINTERVAPPRO_CATEGORIEOPERATION,
                                    NULL                    AS PINTERVAPPRO_CODEOPERATION,
                                    NULL                    AS PINTERVAPPRO_CONV_UNITE_ACHAT,
                                    NULL                    AS PINTERVAPPRO_UNITE_ACHAT,
                                    NULL                    AS PINTERVAPPRO_IFT,
                                    NULL                    AS PINTERVAPPRO_CODE_SEGMENT,
                                    NULL                    AS PINTERVAPPRO_DOSE_REFERENCE, 
                                    NULL                    AS PINTERVAPPRO_UNITE_DOSE_REFERENCE, 
                                    NULL                    AS PINTERVAPPRO_CODE_AVERTISSEMENT,
                                    NULL                    AS PINTERVAPPRO_ID_IFT,
                                    NULL                    AS PINTERVAPPRO_SIGNATURE_IFT,
                                    NULL                    AS PINTERVAPPRO_ETAT_CALCUL_IFT,
                                    NULL                    AS PINTERVAPPRO_TENVN_PRO_CAO,
                                    NULL                    AS PINTERVAPPRO_SPE_SURF,
                                    NULL                    AS PINTERVAPPRO_ZNT_SURF,
                                    NULL                    AS PINTERVAPPRO_QTE_TOTALE_INTERV,
                                    NULL                    AS PINTERVAPPRO_NOM_METHODE_APPLICATION_FERTILISANT,
                                    NULL                    AS PINTERVAPPRO_APPLICATION_BOUES,
                                    NULL                    AS PINTERVAPPRO_NOM_PRODUCTEUR_EFFLUENT,
                                    NULL                    AS PINTERVAPPRO_IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT,
                                    NULL                    AS PINTERVAPPRO_POURCENTAGE_ORIGINE_ELEVAGE ";

            // Fills the CMR column slot that Load adds under the same flag.
            if (useCmrLevel)
            {
                request += @",        NULL                    AS PINTERVAPPRO_CMR_NIVEAU ";
            }

            // Matches the three price columns that Load adds when a harvest year is given.
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
            {
                request += @" ,
                                        NULL                    AS PINTERVAPPRO_PMP,
                                        NULL                    AS PINTERVAPPRO_PU,
                                        NULL                    AS PINTERVAPPRO_VALEUR_STOCK_FIN ";
            }
            // The supply line is left-joined here, and the WHERE clause keeps only supports where
            // it is missing. Plot_2 is the plain PV.Plot table, not the CTE, so selected plots are
            // enforced by an IN test further down.
            request += @"						
                                FROM    
	                                PV.ActionSupport    										
	                                INNER JOIN PV.Action ON  (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)										
	                                LEFT OUTER JOIN PV.ActionSupport_Supply ON ( PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId
		                                AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId
		                                AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId)	
				                    LEFT OUTER JOIN PV.Plot AS Plot_2 ON (Plot_2.DomainId = PV.ActionSupport.DomainId AND Plot_2.SupportId = PV.ActionSupport.SupportId) "
                               ;

            // Jointure pour retrouver la parcelle principale
            if (filter.SupportId != null && filter.SupportId != Guid.Empty)
            {
                // Only the display shape calls this method, so Main_Plot is joined whenever a
                // non-empty SupportId is given, as in Load.
                request += "   LEFT OUTER JOIN PV.Plot AS Main_Plot  ON (Main_Plot.DomainId = PV.ActionSupport.DomainId AND Main_Plot.SupportId =  @SupportId) ";
            }

            // Jointure pour retrouver la parcelle de cultures associées
            if (filter.SupportId != null && filter.SupportId != Guid.Empty && isUndersownActionIncluded)
            {
                request += @"   
								LEFT OUTER JOIN PV.Plot AS UnderSown_Plot  ON (UnderSown_Plot.DomainId = PV.ActionSupport.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
            }
            // SupplyId IS NULL after the LEFT JOIN keeps only supports that have no supply line at
            // all for that action.
            request += @" WHERE
										PV.ActionSupport.DomainId = @DomainId
                                        AND
                                        PV.ActionSupport_Supply.SupplyId IS NULL ";
            // Mirrors the support test of the main WHERE clause, including the OR on undersown
            // supports, so both halves cover the same supports.
            if (filter.SupportId != null)
            {
                request += @" AND 
										(PV.ActionSupport.SupportId = @SupportId ";
                if (isUndersownActionIncluded)
                {
                    request += @"    OR PV.ActionSupport.SupportId = UnderSown_Plot.SupportId ";
                }
                request += ")";
            }

            if (filter.ActionId != null)
            {
                request += " AND PV.ActionSupport.ActionId = @ActionId ";
            }

            // Because Plot_2 is left-joined here, the IN test also drops supports that have no
            // plot row.
            if (filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0)
            {
                request += @" AND Plot_2.Id IN ((SELECT Id FROM @SelectedPlotIds)) ";
            }

            // Farm and crop are tested on Plot_2 only. Rows without a matching plot are dropped by
            // these conditions.
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                request += @" AND Plot_2.FarmId = @FarmId ";
            }

            if (!GuidHelper.IsNullOrEmpty(filter.CropId))
            {
                request += @" AND Plot_2.CropId = @CropId ";
            }

            // Appends the status ids again to the list shared with Load. Load creates
            // @ActionStatusIds from that list after this method returns.
            if (filter.ActionStatus != ActionStates.ALL)
            {
                if ((filter.ActionStatus & ActionStates.GIVEN) == ActionStates.GIVEN)
                {
                    actionStatusIds.Add((int)ActionStates.GIVEN);
                }

                if ((filter.ActionStatus & ActionStates.RETURNED) == ActionStates.RETURNED)
                {
                    actionStatusIds.Add((int)ActionStates.RETURNED);
                }

                if ((filter.ActionStatus & ActionStates.INPROCESS) == ActionStates.INPROCESS)
                {
                    actionStatusIds.Add((int)ActionStates.INPROCESS);
                }

                request += @" AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
            }

            // Returns the extended string. Load then appends orderBy and binds the parameters that
            // both halves use.
            return request;
        }
    }
}
