/*
 * Builds and runs one SQL Server batch that reads fertilization plots for printing, and returns an
 * open data reader whose columns carry fixed aliases such as PARC_FUM_NOM. LoadFertiPlot builds
 * the query text from a literal plus fragments returned by SqlQueryService.GetResourceString. It
 * then appends a filter on the requested plot ids and the caller's ordering text, and binds the
 * domain, reference-domain, plot-kind and id-table parameters before executing. Only plots listed
 * in the filter are returned, and a missing or empty list yields an empty result set. A
 * SqlException is handed to a handler together with a BusinessResult and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Each returned row joins a FertiPlot with its Plot, crop and variety names, previous and
        /// penultimate crops, unit symbols and conversions, per-element result figures and
        /// FertiPlotOAD settings. PARC_FUM_DATE_RECOLTE takes PV.Plot.HarvestingDate instead of the
        /// FertiPlot's own date when FN.MainFormulaCode is F_X_CAUPrairie or F_X_GBRET_PRAIRIE.
        /// When FN is absent, the FertiPlot date is used. PARC_FUM_PARC_N_MOINS_UN_DATE_RECOLTE
        /// applies the same switch using FNPrec and PreviousPlot.HarvestingDate. Unit symbol
        /// columns use a GetResourceString expression and fall back to the unit's Symbol when that
        /// expression is NULL.
        /// </summary>
        public IDataReader LoadFertiPlot(FertiPlotPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // filter is required because its FertiPlotIds property is read a few lines below,
            // where a null filter would otherwise fail with a NullReferenceException.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // A null businessResult is replaced by a local instance so the catch block always has
            // an object to pass to Analyze. The parameter is not ref, so a caller that passed null
            // never sees what gets recorded on that local instance.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // ids stays null when the filter has no list, while a non-null empty list is kept as
            // it is. Both cases reach the same Count check later and produce a query that returns
            // no plots.
            List<Guid> ids = null;
            if (filter.FertiPlotIds != null)
            {
                // ids refers to the same list object as filter.FertiPlotIds, and no copy is made
                // here.
                ids = filter.FertiPlotIds;
            }

            // Every later step uses connectLocal rather than connect: the command is created on
            // it, and the reader returned below is tied to its connection.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            // Only SqlException is caught. Any other exception propagates without passing through
            // the handler and without anything being recorded on businessResult.
            try
            {
                // The batch first fills @NFertiMethod, @PFertiMethod and @KFertiMethod with the
                // FertiMethod ids whose FertiElementId is 1, 2 and 3. The FMN, FMP and FMK joins
                // keep only the plot-method links found in the matching set, so FN, FP and FK
                // expose the plot's method for that element. FertiPlotResult is joined six times
                // by FertiElementId: id 1 unaliased, then _P, _K, _MG, _S and _CaO for ids 2 to 6.
                // A plot linked to several methods of the same element comes back once per
                // combination.
                string query = @"
DECLARE @NFertiMethod TABLE (Id uniqueidentifier)
INSERT INTO @NFertiMethod 
	SELECT PV.FertiMethod.Id 
	FROM PV.FertiMethod 
	WHERE PV.FertiMethod.FertiElementId = 1

DECLARE @PFertiMethod TABLE (Id uniqueidentifier)
INSERT INTO @PFertiMethod 
	SELECT PV.FertiMethod.Id 
	FROM PV.FertiMethod 
	WHERE PV.FertiMethod.FertiElementId = 2

DECLARE @KFertiMethod TABLE (Id uniqueidentifier)
INSERT INTO @KFertiMethod 
	SELECT PV.FertiMethod.Id 
	FROM PV.FertiMethod 
	WHERE PV.FertiMethod.FertiElementId = 3

SELECT
	PV.FertiPlot.Id                     AS PARC_FUM_IDT,  --pas utile en import
	PV.FertiPlot.PlotId                 AS PARC_FUM_PARC_CULT_IDT, --pas utile en import
    PV.FertiPlot.IsChecked              AS CONSEIL_EST_TERMINE,
	PV.FertiPlot.SowingDate             AS PARC_FUM_DATE_IMPLANTATION,
    CASE 
	    WHEN FN.MainFormulaCode IN ('F_X_CAUPrairie', 'F_X_GBRET_PRAIRIE') 
            THEN PV.Plot.HarvestingDate
	    ELSE PV.FertiPlot.HarvestingDate
    END                                 AS PARC_FUM_DATE_RECOLTE,
	PV.FertiPlot.HaulmStrippingDate     AS PARC_FUM_DATE_DEFANAGE,
	PV.Plot.SupportId                   AS PARC_FUM_SUPPORTID,
	PV.Plot.Name                        AS PARC_FUM_NOM,
    PV.FertiPlot.Comment		        AS PARC_FUM_COMMENTAIRE,
	PV.Plot.Surface                     AS PARC_FUM_SURF,
	PV.Plot.SPEManureSurface            AS PARC_SPEFUMIER,
	PV.Plot.SPELiquidManureSurface      AS PARC_SPELISIER,
	PV.Plot.SPEOtherSurface             AS PARC_SPEAUTRE,
	Harvest_2.Name                      AS PARC_FUM_VARIETE,
	PV.Islet.Code                       AS PARC_FUM_ILOT,
	PV.Harvest.Name                     AS PARC_FUM_NOMCULT,
    PV.Harvest.Name                     AS PARC_FUM_NOMCULT_TRI_OBLIGATOIRE,
	PV_System.BotanicalSpecies.EDIBotanicalSpeciesCode		AS PARC_FUM_CODEESPECE,
	PV.SoilKind.Name                    AS PARC_FUM_TYPESOL,
	PV.FertiPlot.ObjectiveYield         AS PARC_FUM_RDT_OBJECTIF,
    (CASE  ISNULL(PV.FertiPlot.ObjectiveYield, '99.99') WHEN 99.99 THEN 1 ELSE 0 END) AS PARC_FUM_RDT_OBJECTIF_EST_NULL,
	ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol )  AS PARC_FUM_UNITE_RDT_OBJECTIF,
	PV.Unit.Conversion                  AS PARC_FUM_COEFFUNITE_RDT_OBJECTIF,
	PreviousPlot.Name                   AS PARC_FUM_PARC_N_MOINS_UN_NOM,
	Harvest_4.Name                      AS PARC_FUM_PARC_N_MOINS_UN_NOMCULT," + SqlQueryService.GetResourceString("Residues_3.NameResourceId", "PARC_FUM_RESIDUS") + ", " + SqlQueryService.GetResourceString("Residues_3.NameResourceId", "PARC_FUM_RESIDUS_TRI_OBLIGATOIRE") + ", " + SqlQueryService.GetResourceString("PV_System.Residues.NameResourceId", "PARC_FUM_PARC_N_MOINS_UN_RESIDUS") + @",
	Harvest_6.Name                      AS PARC_FUM_PARC_N_MOINS_DEUX_NOMCULT," + SqlQueryService.GetResourceString("Residues_2.NameResourceId", "PARC_FUM_PARC_N_MOINS_DEUX_RESIDUS") + @",
	PV.FertiPlot.UndersownCropSowingDate    AS PARC_FUM_PARC_INTER_PREC_DATE_IMPLANTATION,
	PV.FertiPlot.UndersownCropDestructionDate   AS PARC_FUM_PARC_INTER_PREC_DATE_DESTRUCTION,
    PV.FertiPlot.SoilDepth              AS PARC_FUM_PROFONDEUR_SOL,
	Harvest_3.Name                      AS PARC_FUM_PARC_INTER_PREC_NOMCULT,
	PV.FertiPlot.NBalanceStartingDate   AS PARC_FUM_DATE_OUVERTURE_BILAN_N,
	FN.MainFormulaCode  AS PARC_FUM_FORMULE_POSTE_PRINC,
	FP.MainFormulaCode   AS PARC_FUM_MTH_P,
	FK.MainFormulaCode           AS PARC_FUM_MTH_K,
	PV.FertiPlotResult.CropNeeds                AS PARC_FUM_BESOIN_PLANTE,
	PV.FertiPlotResult.RemainsAfterHarvest      AS PARC_FUM_RESTE_A_LA_RECOLTE,
	PV.FertiPlotResult.NBalanceStartNAbsorbed   AS PARC_FUM_N_ABSORBE_DATE_OUVERT_BILAN,
	PV.FertiPlotResult.MeadowDestrEffect        AS PARC_FUM_RETOURNEMENT_PRAIRIE,
	ISNULL(PV.FertiPlotResult.PreviousMineralisation, 0)   AS PARC_FUM_PRECEDENT,
	PV.FertiPlotResult.MeadowDestrEffect        AS PARC_FUM_PRECEDENT_DONT_EFFET_PRAIRIE,
	ISNULL(PV.FertiPlotResult.UndersownCropEffect, 0)      AS PARC_FUM_CIPAN,
	PV.FertiPlotResult.RemainsAfterWinter       AS PARC_FUM_RELIQUAT_DATE_OUVERT_BILAN,
	PV.FertiPlotResult.HumusMineralisation      AS PARC_FUM_MINERALISATION_HUMUS,
	PV.FertiPlotResult.IrrigationIntakes        AS PARC_FUM_IRRIGATION,
	PV.FertiPlotResult.DoseBeforeIntake         AS PARC_FUM_DOSE_AVANT_APPORT,
    PV.FertiPlotResult.DoseAfterIntake          AS PARC_FUM_DOSE_N_A_APPORTER,
	PV.FertiPlotResult.UseApparentCoeff         AS PARC_FUM_CAU,
	PV.FertiPlotResult.PastureIntake            AS PARC_FUM_APPORT_PATURAGE,
	PV.FertiPlotResult.PulseCropEffect          AS PARC_FUM_EFFET_LEGUMINEUSE,
    FN.Code               AS PARC_FUM_CODE_MTH,
	PV.FertiCrop.Code                           AS PARC_FUM_CODE_CULT_FUMURE,
	Harvest_5.Name                              AS PARC_FUM_PARC_INTER_SUIV_NOMCULT,
	NextUndersownPlot.SowingDate                AS PARC_FUM_PARC_INTER_SUIV_DATE_IMPLANTATION,
	PV.FertiPlot.IrrigationQuantity             AS PARC_FUM_IRRIGATION_QTE_EAU_PREVUE,
	PV.FertiPlot.IrrigationConcentrationNO3     AS PARC_FUM_IRRIGATION_CONCENTRATION_NITRATE,
    PV.FertiPlot.IrrigationConcentrationP2O5    AS PARC_FUM_IRRIGATION_CONCENTRATION_PHOSPHORE,
	PV.FertiPlotResult.NeedsCoeff               AS PARC_FUM_COEFFICIENT_BESOIN,
    FertiPlotResult_P.IrrigationIntakes         AS PARC_FUM_IRRIGATION_PHOSPHORE, 
	FertiPlotResult_P.TotalDose                 AS PARC_FUM_BESOIN_P,
	FertiPlotResult_K.TotalDose                 AS PARC_FUM_BESOIN_K,
	FertiPlotResult_MG.TotalDose                AS PARC_FUM_BESOIN_MG,
	FertiPlotResult_P.PreviousPostponement      AS PARC_FUM_P_REPORT_EXCEDENT_N_MOINS_UN,
	FertiPlotResult_K.PreviousPostponement      AS PARC_FUM_K_REPORT_EXCEDENT_N_MOINS_UN,
	FertiPlotResult_MG.PreviousPostponement     AS PARC_FUM_MG_REPORT_EXCEDENT_N_MOINS_UN,
	FertiPlotResult_P.DoseBeforeIntake          AS PARC_FUM_DOSE_P_AVANT_APPORT,
	FertiPlotResult_K.DoseBeforeIntake          AS PARC_FUM_DOSE_K_AVANT_APPORT,
	FertiPlotResult_MG.DoseBeforeIntake         AS PARC_FUM_DOSE_MG_AVANT_APPORT,
    FertiPlotResult_P.DoseAfterIntake           AS PARC_FUM_DOSE_P_A_APPORTER,
	FertiPlotResult_K.DoseAfterIntake           AS PARC_FUM_DOSE_K_A_APPORTER,
	FertiPlotResult_MG.DoseAfterIntake          AS PARC_FUM_DOSE_MG_A_APPORTER,
	PV.FertiPlotResult.NeedsKindCode            AS PARC_FUM_CODE_TYPE_DE_BESOIN,
	PV.FertiPlot.TheoricYield                   AS PARC_FUM_RDT_THEORIQUE,
	PV.FertiPlotResult.MeadowIncDoseBeforeIntake        AS PARC_FUM_BESOIN_FORFAITAIRE_PRAIRIE,
	PV.FertiPlotResult.InclusiveDoseBeforeIntakeCrop    AS PARC_FUM_BESOIN_FORFAITAIRE,
    CAST(PV.FertiPlotResult.IsInclusiveDoseModified AS smallint)  AS PARC_FUM_BESOIN_FORFAITAIRE_MODIFIE,
	PV.Plot.PVPlotKindId                               AS PARC_FUM_TYPE_CULT,
	ISNULL(" + SqlQueryService.GetResourceString("Unit_2.SymbolResourceId") + @", Unit_2.Symbol ) AS PARC_FUM_UNITE_RDT_CULTURE,
    Unit_2.Conversion                                   AS PARC_FUM_COEFF_UNITE_RDT_CULTURE,
    PV.FertiPlot.CanolaFreshWeightBegWinter             AS PARC_FUM_POIDS_FRAIS_ENTREE_HIVER,
    PV.FertiPlot.CanolaFreshWeightEndWinter             AS PARC_FUM_POIDS_FRAIS_SORTIE_HIVER,
    ISNULL(PV.FertiPlotResult.SoilSupplies, 0)             AS PARC_FUM_FOURNITURE_SOL,
    PV.FertiPlot.PreviousYield                  AS PARC_FUM_RDT_OBTENU,
    (CASE  ISNULL(PV.FertiPlot.PreviousYield, '99.99') WHEN 99.99 THEN 1 ELSE 0 END) AS PARC_FUM_RDT_OBTENU_EST_NULL,
    ISNULL(" + SqlQueryService.GetResourceString("Unit_3.SymbolResourceId") + @", Unit_3.Symbol ) AS PARC_FUM_UNITE_RDT_OBTENU,
    Unit_3.Conversion                           AS PARC_FUM_COEFF_UNITE_RDT_OBTENU,
    PV.FertiPlotResult.PrevOrgMatterIntakeEffect    AS PARC_FUM_ARRIERE_EFFET_ORG,
	PV.FertiPlot.ObjectiveYieldDistribRate1     AS PARC_FUM_OBJ_RDT_MODE_EXPL_1,
	PV.FertiPlot.ObjectiveYieldDistribRate2     AS PARC_FUM_OBJ_RDT_MODE_EXPL_2,
	PV.FertiPlot.ObjectiveYieldDistribRate3     AS PARC_FUM_OBJ_RDT_MODE_EXPL_3,
    PV.FertiPlot.IsFrostRivenPulseCropAsso       AS PARC_FUM_ESTASSOLEGUMINEUSE,
    PV.FertiPlotOAD.Code                        AS OAD_CODE,
    PV.FertiPlotOAD.SpaceBetweenRanks           AS OAD_ESPACEMENT_RANGS,
    PV.FertiPlotOAD.FertilizingWidth            AS OAD_LARGEUR_TRAVAIL,
    PV.FertiPlotOAD.OADFertilizingId            AS OAD_IDT_PILOTAGE_N,
    PV.OADFertilizing.Name                      AS OAD_NOM_PILOTAGE_N,
    PV.FertiPlotOAD.SowingDensity               AS OAD_DENSITE_SEMIS,
	PV.FertiPlotOAD.ModulationFile              AS OAD_FICHIER_MODULATION,
	PV.FertiPlotOAD.AbelioOption               AS OAD_OPTION_ABELIO,
    PV.FertiPlotOAD.OrganicInputFrequencyNResult AS OAD_APPORTMO,
    PV.FertiPlotOAD.Plowing                     AS OAD_LABOUR,
    PV.FertiPlotOAD.IsFarmstarEco               AS OAD_ESTFARMSTARECO,
    PV_System.OADCommandKind.Code               AS OAD_TYPE_COMMANDE,
    PV.FertiPlotOAD.FarmStarRecoveryEstimateId AS OAD_ESTIM_RECOUVREMENT_ID,
    PV.FertiPlotOAD.FarmstarCropAssociatedId AS OAD_BASE_COUVERT_ID," + SqlQueryService.GetResourceString("PV_System.FarmstarRecoveryEstimate.ResourceId") + " AS OAD_ESTIM_RECOUVREMENT," + SqlQueryService.GetResourceString("PV_System.FarmstarCropAssociated.ResourceId") + " AS OAD_BASE_COUVERT," + SqlQueryService.GetResourceString("PV_System.OADCommandKind.NameResourceId") + " AS OAD_TYPE_COMMANDE_NOM," + SqlQueryService.GetResourceString("PV_System.VarietyOutlet.NameResourceId") + @" AS OAD_DEBOUCHE_VARIETE,
    PV_System.FarmstarVariety.Name AS OAD_CULTURE_VARIETE,
    PV.FertiPlotPreviousInputDescription.PreviousMineralIntakeDoseN     AS PARC_FUM_AZOTE_MIN_PRECEDENT,
    PV.FertiPlot.PreviousResiduesId             AS PARC_FUM_PARC_N_MOINS_UN_RESIDUSID,
    PV.FertiPlot.OrganicMatter                  AS PARC_FUM_MO_SOL,
    PV.FertiPlot.IsIrrigated                    AS PARC_FUM_ESTIRRIGUE,
    ISNULL(FertiPlotPrec.IsIrrigated, 0)        AS PARC_FUM_IRRIGATION_PRECEDENT,
    PV.FertiPlot.PrevUndersownCropDestructDate  AS PARC_FUM_DATE_DESTRUCTION_CIPAN_N_MOINS_UN,
    PV.FertiPlot.PreviousDestructionDate        AS PARC_FUM_DATE_RETOURNEMENT_PRAIRIE_N_MOINS_1,
    PV.FertiPlot.MeadowDestrSince10Years        AS PARC_FUM_RETOURNEMENT_PRAIRIE_REGULIER,
    FertiCropPrec.Code                          AS PARC_CODE_CULT_FUMURE_N_MOINS_UN,
    FertiCropPrec2.Code                         AS PARC_CODE_CULT_FUMURE_N_MOINS_2,
    FertiCropUndersown.Code                     AS PARC_FUM_CODE_CULT_INTER_PRECEDENT,
    FertiCropPreviousUndersown.Code             AS PARC_FUM_CODE_CULT_INTER_PRECEDENT_N_MOINS_UN,
    PV.SoilKind.Code                            AS PARC_FUM_TYPESOLCODE,
    PV.FertiPlot.LastModificationDate           AS PARC_FUM_DATEMODIF,
    ISNULL(PV.FertiPlotResult.FrostRivenPulseCropAssociated, 0)	AS PARC_FUM_LEG_ASSO,
    FertiPlotResult_S.DoseBeforeIntake          AS PARC_FUM_DOSE_S_AVANT_APPORT,
    FertiPlotResult_S.DoseAfterIntake           AS PARC_FUM_DOSE_S_A_APPORTER,
    FertiPlotResult_CaO.DoseBeforeIntake        AS PARC_FUM_DOSE_CaO_AVANT_APPORT,
    FertiPlotResult_CaO.DoseAfterIntake         AS PARC_FUM_DOSE_CaO_A_APPORTER,
    Harvest_7.Name                              AS PARC_FUM_PARC_N_PLUS_UN_NOMCULT,
    CASE 
	    WHEN FNPrec.MainFormulaCode IN ('F_X_CAUPrairie', 'F_X_GBRET_PRAIRIE')
            THEN PreviousPlot.HarvestingDate
	    ELSE PV.FertiPlot.PreviousHarvestingDate
    END                                 AS PARC_FUM_PARC_N_MOINS_UN_DATE_RECOLTE,
	PV.FertiPlotRemains.InputRemainsNO3Horizon1        AS PARC_FUM_RELIQUAT_NO3_HORIZON_1,
	PV.FertiPlotRemains.InputRemainsNO3Horizon2        AS PARC_FUM_RELIQUAT_NO3_HORIZON_2,
	PV.FertiPlotRemains.InputRemainsNO3Horizon3        AS PARC_FUM_RELIQUAT_NO3_HORIZON_3,
	PV.FertiPlotRemains.InputRemainsNO3Horizon4        AS PARC_FUM_RELIQUAT_NO3_HORIZON_4,
	PV.FertiPlotRemains.InputRemainsNH4Horizon1        AS PARC_FUM_RELIQUAT_NH4_HORIZON_1,
	PV.FertiPlotRemains.InputRemainsNH4Horizon2        AS PARC_FUM_RELIQUAT_NH4_HORIZON_2,
    FertiPlotResult_P.CropMajorFertiContent     AS TENEUR_P,
    FertiPlotResult_K.CropMajorFertiContent     AS TENEUR_K,
    FertiPlotResult_P.EMC                       AS CME_P,
    FertiPlotResult_K.EMC                       AS CME_K,
    FertiPlotResult_P.PreviousResiduesOffset    AS EXPORT_RES_PREC_P,
    FertiPlotResult_K.PreviousResiduesOffset    AS EXPORT_RES_PREC_K,
    FertiPlotResult_P.CropRequirement           AS EXIGENCE_CULTURE_P,
    FertiPlotResult_K.CropRequirement           AS EXIGENCE_CULTURE_K,
    FertiPlotResult_P.YearsWithoutP2O5Intake            AS TEMPS_SANS_APPORT_P,
    FertiPlotResult_K.YearsWithoutK2OIntake             AS TEMPS_SANS_APPORT_K,
    FertiPlotResult_P.LessThanReinfTreshContentEMC      AS TENEUR_SOL_INF_TENEUR_RENF_P,
    FertiPlotResult_P.BetwReinfAndImpassMinus10EMC      AS TENEUR_SOL_COMPR_TENEUR_RENF_ET_TENEUR_IMP_MOINS10_P,
    FertiPlotResult_P.BetwImpassMinus10AndImpassEMC     AS TENEUR_SOL_COMPR_TENEUR_IMP_MOINS10_ET_TENEUR_IMP_P,
    FertiPlotResult_P.BetwImpassAndImpassAnd10EMC       AS TENEUR_SOL_COMPR_TENEUR_IMP_ET_TENEUR_IMP_PLUS10_P,
    FertiPlotResult_P.BetwImpassAnd10And2xImpassEMC     AS TENEUR_SOL_COMPR_TENEUR_IMP_PLUS10_ET_2FOIS_TENEUR_IMP_P,
    FertiPlotResult_P.Betw2xImpassAnd3xImpassEMC        AS TENEUR_SOL_COMPR_2FOIS_TENEUR_IMP_ET_3FOIS_TENEUR_IMP_P,
    FertiPlotResult_P.GreaterMaxSoilContentEMC          AS TENEUR_SOL_SUP_TENEUR_MAX_SOL_P,
    FertiPlotResult_P.Greater3xImpassEMC                AS TENEUR_SOL_SUP_3FOIS_TENEUR_IMPASSE_P,
    FertiPlotResult_P.NullEMC                           AS TENEUR_SOL_NON_RENSEIGNEE_P,
    FertiPlotResult_K.LessThanReinfTreshContentEMC      AS TENEUR_SOL_INF_TENEUR_RENF_K,
    FertiPlotResult_K.BetwReinfAndImpassMinus10EMC      AS TENEUR_SOL_COMPR_TENEUR_RENF_ET_TENEUR_IMP_MOINS10_K,
    FertiPlotResult_K.BetwImpassMinus10AndImpassEMC     AS TENEUR_SOL_COMPR_TENEUR_IMP_MOINS10_ET_TENEUR_IMP_K,
    FertiPlotResult_K.BetwImpassAndImpassAnd10EMC       AS TENEUR_SOL_COMPR_TENEUR_IMP_ET_TENEUR_IMP_PLUS10_K,
    FertiPlotResult_K.BetwImpassAnd10And2xImpassEMC     AS TENEUR_SOL_COMPR_TENEUR_IMP_PLUS10_ET_2FOIS_TENEUR_IMP_K,
    FertiPlotResult_K.Betw2xImpassAnd3xImpassEMC        AS TENEUR_SOL_COMPR_2FOIS_TENEUR_IMP_ET_3FOIS_TENEUR_IMP_K,
    FertiPlotResult_K.GreaterMaxSoilContentEMC          AS TENEUR_SOL_SUP_TENEUR_MAX_SOL_K,
    FertiPlotResult_K.Greater3xImpassEMC                AS TENEUR_SOL_SUP_3FOIS_TENEUR_IMPASSE_K,
    FertiPlotResult_K.NullEMC                           AS TENEUR_SOL_NON_RENSEIGNEE_K,
    PV.FertiPlot.ResidueYield                   AS PARC_FUM_RDT_RESIDUS,
    CASE WHEN PV.FertiPlot.ResidueYield IS NULL THEN 1 ELSE 0 END AS PARC_FUM_RDT_RESIDUS_EST_NULL,
	ISNULL(" + SqlQueryService.GetResourceString("Unit_4.SymbolResourceId") + @", Unit_4.Symbol ) AS PARC_FUM_UNITE_RDT_RESIDUS_CULTURE,
	Unit_4.Conversion                           AS PARC_FUM_COEFF_UNITE_RDT_RESIDUS_CULTURE,
	Unit_5.Conversion                           AS PARC_FUM_COEFF_UNITE_RDT_RESIDUS,
    PV.FertiPlotDescription.ComputeToolUse      AS PARC_FUM_UTILISATION_OUTIL_CALCUL
FROM PV.FertiPlot
INNER JOIN PV.FertiPlotPreviousInputDescription ON (PV.FertiPlotPreviousInputDescription.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlotPreviousInputDescription.FertiPlotId = PV.FertiPlot.Id)
INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.FertiPlot.DomainId AND PV.Plot.Id = PV.FertiPlot.PlotId)
INNER JOIN PV_System.PVPlotKind ON (PV_System.PVPlotKind.Id = PV.Plot.PVPlotKindId AND PV_System.PVPlotKind.DomainId = @LanlavikDomainId)
LEFT OUTER JOIN PV.FertiPlotDescription ON (PV.FertiPlot.DomainId = PV.FertiPlotDescription.DomainId AND PV.FertiPlot.Id = PV.FertiPlotDescription.FertiPlotId)
LEFT OUTER JOIN PV.FertiPlotRemains ON (PV.FertiPlotRemains.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlotRemains.FertiPlotId = PV.FertiPlot.Id)
LEFT OUTER JOIN PV.Plot AS PreviousPlot ON (PreviousPlot.DomainId = PV.FertiPlot.DomainId AND PreviousPlot.Id = PV.Plot.PreviousPlotId)
LEFT OUTER JOIN PV.Plot AS NextUndersownPlot ON (NextUndersownPlot.DomainId = PV.FertiPlot.DomainId AND NextUndersownPlot.MainPlotId = PV.FertiPlot.PlotId AND NextUndersownPlot.PVPlotKindId = @PVPlotKindId)
LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.FertiPlot.DomainId AND PV.Harvest.Id = PV.FertiPlot.CropId)
LEFT OUTER JOIN PV_System.BotanicalSpecies ON (PV_System.BotanicalSpecies.DomainId = PV_System.PVPlotKind.DomainId AND PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId)
LEFT OUTER JOIN PV.Harvest AS Harvest_2  ON (Harvest_2.DomainId = PV.FertiPlot.DomainId AND Harvest_2.Id = PV.FertiPlot.VarietyId)
LEFT OUTER JOIN PV.Harvest AS Harvest_3  ON (Harvest_3.DomainId = PV.FertiPlot.DomainId AND Harvest_3.Id = PV.FertiPlot.UndersownCropId)
LEFT OUTER JOIN PV.Harvest AS Harvest_4  ON (Harvest_4.DomainId = PV.FertiPlot.DomainId AND Harvest_4.Id = PV.FertiPlot.PreviousCropId)
LEFT OUTER JOIN PV.Harvest AS Harvest_5  ON (Harvest_5.DomainId = NextUndersownPlot.DomainId AND Harvest_5.Id = NextUndersownPlot.CropId)
LEFT OUTER JOIN PV.Harvest AS Harvest_6  ON (Harvest_6.DomainId = PV.FertiPlot.DomainId AND Harvest_6.Id = PV.FertiPlot.PenultimateCropId)
LEFT OUTER JOIN PV.Islet  ON (PV.Islet.DomainId = PV.Plot.DomainId AND PV.Islet.Id = PV.Plot.IsletId)
LEFT OUTER JOIN PV.SoilKind  ON (PV.SoilKind.Id = PV.FertiPlot.SoilKindId AND PV.SoilKind.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.FertiPlot.YieldUnitId AND PV.Unit.DomainId IN (PV_System.PVPlotKind.DomainId, PV.FertiPlot.DomainId))
LEFT OUTER JOIN PV_System.Residues ON (PV_System.Residues.Id = PV.FertiPlot.PreviousResiduesId AND PV_System.Residues.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV_System.Residues AS Residues_2 ON (Residues_2.Id = PV.FertiPlot.PenultimateResiduesId AND Residues_2.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV_System.Residues AS Residues_3 ON (Residues_3.Id = PV.FertiPlot.ResiduesId AND Residues_3.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.FertiPlotResult ON (PV.FertiPlotResult.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlotResult.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlotResult.FertiElementId = 1)
LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_P ON (FertiPlotResult_P.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_P.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_P.FertiElementId = 2)
LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_K ON (FertiPlotResult_K.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_K.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_K.FertiElementId = 3)
LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_MG ON (FertiPlotResult_MG.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_MG.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_MG.FertiElementId = 4)
LEFT OUTER JOIN PV.Crop CurrentCrop ON (CurrentCrop.DomainId = PV.FertiPlot.DomainId AND CurrentCrop.CropId = PV.FertiPlot.CropId)
LEFT OUTER JOIN PV.FertiCrop ON (PV.FertiCrop.Id = CurrentCrop.FertiCropId AND PV.FertiCrop.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.Crop AS CropPlot ON (CropPlot.DomainId = PV.Plot.DomainId AND CropPlot.CropId = PV.Plot.CropId)
LEFT OUTER JOIN PV.Unit AS Unit_2 ON (Unit_2.Id = CropPlot.UnitId AND Unit_2.DomainId IN (PV_System.PVPlotKind.DomainId, CropPlot.DomainId))
LEFT OUTER JOIN PV.FertiPlotOAD ON (PV.FertiPlotOAD.Id = PV.FertiPlot.FertiPlotOADId AND PV.FertiPlotOAD.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.OADFertilizing ON (PV.OADFertilizing.Id = PV.FertiPlotOAD.OADFertilizingId AND PV.OADFertilizing.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV_System.VarietyOutlet ON (PV_System.VarietyOutlet.Id = PV.FertiPlotOAD.VarietyOutletId AND PV_System.VarietyOutlet.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV_System.FarmstarVariety ON (PV_System.FarmstarVariety.Id = PV.FertiPlotOAD.FarmstarVarietyId AND PV_System.FarmstarVariety.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV_System.FarmstarRecoveryEstimate ON (PV_System.FarmstarRecoveryEstimate.Id = PV.FertiPlotOAD.FarmStarRecoveryEstimateId AND PV_System.FarmstarRecoveryEstimate.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV_System.FarmstarCropAssociated ON (PV_System.FarmstarCropAssociated.Id = PV.FertiPlotOAD.FarmStarCropAssociatedId AND PV_System.FarmstarCropAssociated.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.Unit AS Unit_3 ON (Unit_3.Id = PV.FertiPlot.PreviousYieldUnitId AND Unit_3.DomainId IN (PV_System.PVPlotKind.DomainId, PV.FertiPlot.DomainId))
LEFT OUTER JOIN PV.FertiPlot AS FertiPlotPrec ON (FertiPlotPrec.DomainId = PreviousPlot.DomainId AND FertiPlotPrec.PlotId = PreviousPlot.Id)
LEFT OUTER JOIN PV.Crop AS CropPrec ON (CropPrec.CropId = PV.FertiPlot.PreviousCropId AND CropPrec.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.FertiCrop AS FertiCropPrec ON (FertiCropPrec.Id = CropPrec.FertiCropId AND FertiCropPrec.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.Crop AS CropPrec2 ON  (CropPrec2.CropId = PV.FertiPlot.PenultimateCropId AND CropPrec2.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.FertiCrop AS FertiCropPrec2 ON (FertiCropPrec2.Id = CropPrec2.FertiCropId AND FertiCropPrec2.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.Crop AS CropUndersown ON  (CropUndersown.CropId = PV.FertiPlot.UndersownCropId AND CropUndersown.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.FertiCrop AS FertiCropUndersown ON (FertiCropUndersown.Id = CropUndersown.FertiCropId AND FertiCropUndersown.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.Crop AS CropPreviousUndersown ON (CropPreviousUndersown.CropId = PV.FertiPlot.PreviousUndersownCropId AND CropPreviousUndersown.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.FertiCrop AS FertiCropPreviousUndersown ON (FertiCropPreviousUndersown.Id = CropPreviousUndersown.FertiCropId AND FertiCropPreviousUndersown.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_S ON (FertiPlotResult_S.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_S.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_S.FertiElementId = 5)
LEFT OUTER JOIN PV_System.OADCommandKind ON (PV.FertiPlotOAD.OADCommandKindId = PV_System.OADCommandKind.Id AND PV_System.OADCommandKind.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_CaO ON (FertiPlotResult_CaO.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_CaO.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_CaO.FertiElementId = 6)
LEFT OUTER JOIN PV.Harvest AS Harvest_7  ON (Harvest_7.DomainId = PV.FertiPlot.DomainId AND Harvest_7.Id = PV.FertiPlot.NextCropId)
LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotNResultPrec ON (FertiPlotNResultPrec.DomainId = FertiPlotPrec.DomainId AND FertiPlotNResultPrec.FertiPlotId = FertiPlotPrec.Id AND FertiPlotNResultPrec.FertiElementId = 1)
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMN ON FMN.FertiPlotId = PV.FertiPlot.Id AND FMN.DomainId = PV.FertiPlot.DomainId AND FMN.FertiMethodId IN (SELECT Id FROM @NFertiMethod)
LEFT OUTER JOIN PV.FertiMethod FN ON (FN.Id = FMN.FertiMethodId AND FN.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMP ON FMP.FertiPlotId = PV.FertiPlot.Id AND FMP.DomainId = PV.FertiPlot.DomainId AND FMP.FertiMethodId IN (SELECT Id FROM @PFertiMethod)
LEFT OUTER JOIN PV.FertiMethod FP ON (FP.Id = FMP.FertiMethodId AND FP.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMK ON FMK.FertiPlotId = PV.FertiPlot.Id AND FMK.DomainId = PV.FertiPlot.DomainId AND FMK.FertiMethodId IN (SELECT Id FROM @KFertiMethod)
LEFT OUTER JOIN PV.FertiMethod FK ON (FK.Id = FMK.FertiMethodId AND FK.DomainId = PV_System.PVPlotKind.DomainId) 
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMNPrec ON (	FMNPrec.FertiPlotId = FertiPlotPrec.Id
														AND FMNPrec.DomainId = FertiPlotPrec.DomainId 
														AND FMNPrec.FertiMethodId IN (SELECT Id FROM @NFertiMethod))
LEFT OUTER JOIN PV.FertiMethod FNPrec ON (FNPrec.Id = FMNPrec.FertiMethodId AND FNPrec.DomainId = PV_System.PVPlotKind.DomainId)
LEFT OUTER JOIN PV.Unit AS Unit_4 ON (Unit_4.Id = CurrentCrop.ResidueYieldUnitId AND Unit_4.DomainId IN (PV_System.PVPlotKind.DomainId, CurrentCrop.DomainId))
LEFT OUTER JOIN PV.Unit AS Unit_5 ON (Unit_5.Id = PV.FertiPlot.ResidueYieldUnitId AND Unit_5.DomainId IN (PV_System.PVPlotKind.DomainId, PV.FertiPlot.DomainId))
WHERE PV.FertiPlot.DomainId = @DomainId
";

                // Both branches begin with AND because the literal ends with WHERE
                // PV.FertiPlot.DomainId = @DomainId. Without ids, the filter becomes
                // PV.FertiPlot.Id IS NULL instead of leaving the clause at domain level, which
                // would select every plot in the domain. The reader still exposes the full column
                // layout.
                if (ids != null && ids.Count > 0)
                {
                    // @FertiPlotIds is a table-valued parameter whose Id column is read by this
                    // subquery. It is added to the command only under the same condition, so the
                    // text and the parameter list must change together. Referencing @FertiPlotIds
                    // without binding it makes SQL Server reject the batch as an undeclared
                    // variable. Because IN is used, a repeated id in the list does not repeat the
                    // plot's row.
                    query += " AND PV.FertiPlot.Id IN (SELECT Id FROM @FertiPlotIds) ";
                }
                else
                {
                    // Pas d'IDs a imprimer on renvoi rien.
                    query += " AND PV.FertiPlot.Id IS NULL ";
                }

                // orderBy is raw SQL text appended directly after the filter, so it must be empty
                // or a clause that is valid at the very end of the batch, for example "ORDER BY
                // PARC_FUM_NOM". SQL Server accepts the select aliases in ORDER BY. A null orderBy
                // adds nothing, because C# concatenation treats null as an empty string.
                query += orderBy;

                // The text handed over here includes the GetResourceString fragments produced for
                // this call. The one-argument calls are followed by their own AS alias or are
                // wrapped in ISNULL. The two-argument calls are inserted bare where a whole
                // aliased column is expected, as in the PARC_FUM_RESIDUS columns.
                SqlCommand cmd = connectLocal.CreateSqlCommand(query);
                // Clearing first ensures the command carries exactly the parameters added below:
                // three always, plus @FertiPlotIds when ids exist.
                cmd.Parameters.Clear();
                // @DomainId drives the WHERE clause. The user-data joins follow
                // PV.FertiPlot.DomainId, and the reference joins follow the domain of the
                // PVPlotKind row. The unit joins accept either of the two domains. A plot without
                // a PV.FertiPlotPreviousInputDescription row in its domain is dropped by that
                // inner join.
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @LanlavikDomainId scopes the reference tables through the PVPlotKind inner join.
                // Plots whose kind has no row in that domain are dropped entirely.
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // @PVPlotKindId is used only by the NextUndersownPlot join. That join picks a plot
                // whose MainPlotId is this FertiPlot's plot and whose kind matches the value, and
                // it feeds PARC_FUM_PARC_INTER_SUIV_NOMCULT and
                // PARC_FUM_PARC_INTER_SUIV_DATE_IMPLANTATION. If several plots match, the main
                // plot appears once per match. If none match, those columns are NULL.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", 8)); // 8 : Intercropping Layout

                // This test must stay identical to the one that chose the query filter, so the
                // table parameter exists exactly when the text references it.
                if (ids != null && ids.Count > 0)
                {
                    // The Guid list travels as a table parameter rather than as inline text, so a
                    // single command can carry any number of ids.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", ids));
                }

                // With CommandBehavior.CloseConnection, closing or disposing the reader also
                // closes the command's connection. The caller therefore owns the reader and must
                // dispose it once done reading. A SqlException raised while executing the batch is
                // handled by the catch below.
                IDataReader ret = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                // The reader is returned open and positioned before the first row. Callers advance
                // it with Read() and address columns by the aliases defined in the query.
                return ret;
            }
            catch (SqlException ex)
            {
                // The exception and businessResult are passed to
                // SqlDataExceptionHandler<object>.Analyze before rethrowing. A caller that
                // supplied its own BusinessResult can inspect that object after catching the
                // exception.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                // throw; rethrows the same SqlException with its original stack trace, so callers
                // still receive the database failure after it has gone through Analyze.
                throw;
            }
        }
    }
}
