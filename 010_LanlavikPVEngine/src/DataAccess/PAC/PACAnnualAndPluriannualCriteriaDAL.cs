/*
 * Answers, for one farm and harvest year, the database questions behind the PAC annual and
 * pluriannual criteria: whether the SAU is fully under organic conduct, two surface totals,
 * whether each eligible plot's previous plot and PAC crop are known, and whether any plot repeats
 * its previous plot's crop grouping. Each of the five query methods follows the same path: open a
 * DataAccessSession on Connect and BR, bind both domain ids plus @FarmId and @HYId, read the first
 * result row, and complete the session only while BR reports success.
 * GetArableSurfaceAndUsedAgriSurfaceWithPayment instead reads precomputed farm properties through
 * DataAccessDalService. The static CreateDataReaderWithValues packs computed flags and a
 * percentage into a one-row reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;


namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    /// <summary>
    /// Each instance method hands Connect and BR to its session or service, so both are shared by
    /// every call made on one instance.
    /// </summary>
    public sealed class PACAnnualAndPluriannualCriteriaDAL
	{
        #region Properties

        #region BusinessResult
        private BusinessResult _br;
		/// <summary>
		/// Created on first read when unset, so BR is never null for callers; assigning one lets a
		/// caller supply its own result object and inspect it after the calls, and assigning null
		/// makes the next read create a fresh one.
		/// </summary>
		public BusinessResult BR {
			get {
				if (_br == null) { _br = new BusinessResult();}
				return _br;
			}
			set { _br = value; }
		}
		#endregion

        #region Connect
        public ConnectBase Connect { get; set; }
		#endregion

        #endregion
        
        #region Queries

        /// <summary>
        /// Result is 0 when the farm has no kind-1 plot in the year whose PAC crop is flagged
        /// IsSAU, or when at least one such plot has a PlotDescription row with no
        /// OrganicAgricultureConductId; otherwise 1. The IF/ELSE always yields exactly one row, so
        /// a farm with no SAU plot reads as false rather than as no answer.
        /// </summary>
        const string IsSAUFullOrganicConductQuery = @"IF NOT EXISTS (
SELECT 1 
FROM PV.Plot P
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
INNER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HYId
AND P.PVPlotKindId = 1
AND PC.IsSAU = 1
) OR EXISTS (
SELECT 1 
FROM PV.Plot P
INNER JOIN PV.PlotDescription PD ON P.Id = PD.PlotId AND P.DomainId = PD.DomainId
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
INNER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HYId
AND P.PVPlotKindId = 1
AND PC.IsSAU = 1
AND PD.OrganicAgricultureConductId IS NULL
)
SELECT CAST(0 AS BIT) AS Result
ELSE
SELECT CAST(1 AS BIT) AS Result;";        

        /// <summary>
        /// Sums the surfaces of plots whose PAC crop has surface category code 'TA' and one of the
        /// listed crop category ids. ISNULL turns the empty-set SUM into 0, and an aggregate
        /// without GROUP BY always returns one row, so the caller's Read succeeds even when nothing
        /// matches.
        /// </summary>
        const string GetArableSurfaceForSomeCropCategoriesQuery = @"SELECT ISNULL(SUM(P.Surface), 0) AS Surface
FROM PV.Plot P
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
INNER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
INNER JOIN PV_System.AgriculturalSurfaceCategory AgriSC ON PC.AgriculturalSurfaceCategoryId = AgriSC.Id AND AgriSC.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
AND P.HarvestYearId = @HYId
AND P.FarmId = @FarmId
AND P.PVPlotKindId = 1
AND AgriSC.Code = 'TA'
AND PC.PACCropCategoryId IN (7, 9, 11, 12, 13, 20);";

        /// <summary>
        /// Sums the surfaces of plots whose PAC crop is flagged IsDPB and either has code 'RIZ' or
        /// crop category 17. The parentheses stop the OR from bypassing the farm, year and kind
        /// filters. Like the previous query, it returns one row, holding 0 when nothing matches.
        /// </summary>
        const string GetUsedAgriSurfaceForRiceAndPastureQuery = @"SELECT ISNULL(SUM(P.Surface), 0) AS Surface
FROM PV.Plot P
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
INNER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
AND P.HarvestYearId = @HYId
AND P.FarmId = @FarmId
AND P.PVPlotKindId = 1
AND PC.IsDPB = 1
AND (PC.Code = 'RIZ' OR PC.PACCropCategoryId = 17)";

        
        /// <summary>
        /// Result is 0 when the farm has no kind-1 plot in the year, or when an eligible plot
        /// (category TA, not IsPRT, IsJAC or IsMultiAnnual, code not RIZ or SAG) has no previous
        /// plot or a previous plot without a PAC crop. The LEFT JOINs keep such plots so the IS
        /// NULL test can catch them. Otherwise 1, so a farm whose plots are all ineligible counts
        /// as complete.
        /// </summary>
        const string IsAllHistoryCompleteQuery = @"IF NOT EXISTS (
SELECT 1
FROM PV.Plot P
WHERE P.DomainId = @DomainId
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HYId
AND P.PVPlotKindId = 1
) OR EXISTS (
SELECT 1
FROM PV.Plot P
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
INNER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
INNER JOIN PV_System.AgriculturalSurfaceCategory AgriSC ON PC.AgriculturalSurfaceCategoryId = AgriSC.Id AND AgriSC.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.Plot P_Prev ON P.PreviousPlotId = P_Prev.Id AND P.DomainId = P_Prev.DomainId
LEFT OUTER JOIN PV.PlotPAC PP_Prev ON P_Prev.Id = PP_Prev.PlotPACId AND P_Prev.DomainId = PP_Prev.DomainId
WHERE P.DomainId = @DomainId
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HYId
AND P.PVPlotKindId = 1
AND AgriSC.Code = 'TA' -- Les cultures PAC des parcelles doivent appartenir aux catégories de surface agricole TA, IR ou BA.
AND PC.IsPRT != 1 -- Les cultures PAC des parcelles ne sont pas de type prairie permanente.
AND PC.IsJAC != 1 -- Les cultures PAC des parcelles ne sont pas de type jachère.
AND PC.Code NOT IN ('RIZ', 'SAG') -- Les cultures PAC des parcelles n'ont pas pour code RIZ ou SAG.
AND PC.IsMultiAnnual != 1 -- Les parcelles avec des cultures PAC pluriannuelles sont exclues.
AND (P_Prev.Id IS NULL OR PP_Prev.PACCropId IS NULL)
)
SELECT CAST(0 AS BIT) AS Result
ELSE
SELECT CAST(1 AS BIT) AS Result;";

        /// <summary>
        /// Result is 1 as soon as one eligible plot's PAC crop shares its DiversityGroupingCropId
        /// with the previous plot's PAC crop, provided that previous plot has no secondary crop.
        /// The INNER JOINs drop plots without a previous plot or crop, and the GROUP BY inside
        /// EXISTS does not change the answer. Joins and filters match the query in
        /// PACAnnualCriteriaMonocultureDAL, so this is 1 exactly when that listing has rows.
        /// </summary>
        const string HasMonoculturesQuery = @"IF EXISTS (
SELECT 1
FROM PV.Plot P
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
INNER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
INNER JOIN PV_System.AgriculturalSurfaceCategory AgriSC ON PC.AgriculturalSurfaceCategoryId = AgriSC.Id AND AgriSC.DomainId = @LanlavikDomainId
INNER JOIN PV.DiversityGroupingCrop DGC ON PC.DiversityGroupingCropId = DGC.Id AND PC.DomainId = DGC.DomainId
INNER JOIN PV.Plot P_Prev ON P.PreviousPlotId = P_Prev.Id AND P.DomainId = P_Prev.DomainId
INNER JOIN PV.PlotPAC PP_Prev ON P_Prev.Id = PP_Prev.PlotPACId AND P_Prev.DomainId = PP_Prev.DomainId
INNER JOIN PV.PACCrop PC_Prev ON PP_Prev.PACCropId = PC_Prev.Id AND PC_Prev.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HYId
AND P.PVPlotKindId = 1
AND AgriSC.Code IN ('TA') -- Les cultures PAC des parcelles doivent appartenir aux catégories de surface agricole TA.
AND PC.IsPRT != 1 -- Les cultures PAC des parcelles ne sont pas de type prairie permanente.
AND PC.IsJAC != 1 -- Les cultures PAC des parcelles ne sont pas de type jachère.
AND PC.Code NOT IN ('RIZ', 'SAG') -- Les cultures PAC des parcelles n'ont pas pour code RIZ ou SAG.
AND PC.IsMultiAnnual != 1 -- Les parcelles avec des cultures PAC pluriannuelles sont exclues.
AND PP_Prev.SecondaryPACCropId IS NULL -- La parcelle PAC N-1 ne doit pas avoir de culture secondaire.
AND PC.DiversityGroupingCropId = PC_Prev.DiversityGroupingCropId -- Le groupe de culture PAC des parcelles N et N-1 est le même.
GROUP BY DGC.Name
)
SELECT CAST(1 AS BIT) AS Result
ELSE
SELECT CAST(0 AS BIT) AS Result;";

        /// <summary>
        /// Builds a single-row in-memory table from the four values and returns a reader over it.
        /// The reader starts before that row, so the caller must call Read once before reading the
        /// columns. Being static, it uses neither Connect nor BR.
        /// </summary>
        public static IDataReader CreateDataReaderWithValues(short hasMonocultures, short annualCriteriaExemption, short isAllHistoryComplete, decimal annualCriteriaMaxPercent)
		{
			var dtTmp = new DataTable
			{
				Locale = CultureInfo.CurrentCulture,
				Columns = { {"A_MONOCULTURES", typeof (short)},
							{"EXEMPTE_CRITERE_ANNUEL", typeof (short)},
							{"HISTORIQUE_COMPLET", typeof (short)},
							{"POURCENTAGE_MAX_CRITERE_ANNUEL", typeof (decimal)},
						  }
			};
			var row = dtTmp.NewRow();

			row["A_MONOCULTURES"] = hasMonocultures;
			row["EXEMPTE_CRITERE_ANNUEL"] = annualCriteriaExemption;
			row["HISTORIQUE_COMPLET"] = isAllHistoryComplete;
			row["POURCENTAGE_MAX_CRITERE_ANNUEL"] = annualCriteriaMaxPercent;
			dtTmp.Rows.Add(row);
			return dtTmp.CreateDataReader();
		}

        #endregion Queries

        #region Methods

        #region IsSAUFullOrganicConduct
        /// <summary>
		/// Détermine si l'exploitation possède une SAU qui est totalement sous cahier des charges AB : conduite de toute la SAU 
		/// </summary>
		/// <param name="farmId">Identifiant de l'exploitation</param>
		/// <param name="hyId">Identifiant de campagne</param>
		public bool IsSAUFullOrganicConduct(Guid farmId, Guid hyId)
		{
			bool isSAUFullOrganicConduct = false;

			using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>>(Connect, BR))
			{
				using (var cmd = session.CreateSqlCommand(IsSAUFullOrganicConductQuery))
				{
					// The plots are filtered on the domain id, while PAC crop and surface category
					// rows are joined on the separate @LanlavikDomainId, so both parameters must
					// be bound.
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					cmd.SetParam("@FarmId", farmId);
					cmd.SetParam("@HYId", hyId);
					using (var dataReader = cmd.ExecuteReader())
					{
						if (dataReader.Read())
						{
                            isSAUFullOrganicConduct = dataReader.GetValue<bool>("Result");
						}
					}
				}
				// Once BR reports failure, including from an earlier call, since BR is shared and
				// nothing here resets it, no later session in this class is completed.
				if (BR.IsSuccess)
				{
					session.Complete();
				}
			}
			return isSAUFullOrganicConduct;
		}
        #endregion

        #region GetArableSurfaceAndUsedAgriSurfaceWithPayment
        /// <summary>
        /// Reads both values from the farm's calculated properties through DataAccessDalService
        /// rather than a local query, with UsedFields limiting the load to the two needed columns.
        /// Both outs start at 0, so they stay 0 when no row comes back.
        /// </summary>
        public void GetArableSurfaceAndUsedAgriSurfaceWithPayment(Guid farmId, Guid hyId, out decimal arableSurface, out decimal usedAgriSurfaceWithPayment)
        {
            arableSurface = 0;
            usedAgriSurfaceWithPayment = 0;

            var filter = new global::PV.Engine.Entities.Printing.DalFilters.FarmCalculatedPropertiesPrintingFilter
            {
                FarmId = farmId,
                HarvestYearId = hyId
            };
            ((PrintingFilterBase)filter).UsedFields = new List<string> { "PAC_SURFACE_TERRE_ARABLE", "PAC_SURFACE_ADMISSIBLE_ESTIMEE" };
            var dal = new DataAccessDalService();
            // The double cast through object compiles whatever Connect's declared type is, but at
            // run time a non-null Connect that is not a Lanlavik.Progiciel.Data.Connect throws
            // InvalidCastException.
            using (var dataReader = dal.LoadFarmCalculatedProperties(filter, (Lanlavik.Progiciel.Data.Connect)(object)Connect, BR))
            {
                if (dataReader.Read())
                {
                    // Negative values are clamped to 0, so neither output is ever negative: -1
                    // becomes 0 while 12.5 is kept.
                    arableSurface = dataReader.GetDecimal(dataReader.GetOrdinal("PAC_SURFACE_TERRE_ARABLE")) >= 0 ? dataReader.GetDecimal(dataReader.GetOrdinal("PAC_SURFACE_TERRE_ARABLE")) : 0;
                    usedAgriSurfaceWithPayment = dataReader.GetDecimal(dataReader.GetOrdinal("PAC_SURFACE_ADMISSIBLE_ESTIMEE")) >= 0 ? dataReader.GetDecimal(dataReader.GetOrdinal("PAC_SURFACE_ADMISSIBLE_ESTIMEE")) : 0;
                }
            }
        }
        #endregion

        #region GetArableSurfaceForSomeCropCategories
        /// <summary>
		/// Récupère la surface sur les cultures qui est de catégories terrainArableHorFourrageMaraich ou terrainArableFourMaraich.
		/// </summary>
		/// <param name="farmId">Identifiant de l'exploitation</param>
		/// <param name="hyId">Identifiant de campagne</param>
		public decimal GetArableSurfaceForSomeCropCategories(Guid farmId, Guid hyId)
        {
            decimal surface = 0;

			using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>>(Connect, BR))
			{
				using (var cmd = session.CreateSqlCommand(GetArableSurfaceForSomeCropCategoriesQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					cmd.SetParam("@FarmId", farmId);
					cmd.SetParam("@HYId", hyId);
					using (var dataReader = cmd.ExecuteReader())
					{
						if (dataReader.Read())
						{
							// Zero is kept only if Read finds no row, which the query's one-row
							// aggregate shape does not allow.
							surface = dataReader.GetValue<decimal>("Surface");
						}
					}
				}
				if (BR.IsSuccess)
				{
					session.Complete();
				}
			}
			return surface;
		}
        #endregion

        #region GetUsedAgriSurfaceForRiceAndPasture
        /// <summary>
		/// Récupère la surface agricole utiliée qui est de type rice ou prairie.
		/// </summary>
		/// <param name="farmId">Identifiant de l'exploitation</param>
		/// <param name="hyId">Identifiant de campagne</param>
		public decimal GetUsedAgriSurfaceForRiceAndPasture(Guid farmId, Guid hyId)
        {
            decimal surface = 0;

			using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>>(Connect, BR))
			{
				using (var cmd = session.CreateSqlCommand(GetUsedAgriSurfaceForRiceAndPastureQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					cmd.SetParam("@FarmId", farmId);
					cmd.SetParam("@HYId", hyId);
					using (var dataReader = cmd.ExecuteReader())
					{
						if (dataReader.Read())
						{
							surface = dataReader.GetValue<decimal>("Surface");
						}
					}
				}
				if (BR.IsSuccess)
				{
					session.Complete();
				}
			}
			return surface;
		}
        #endregion

        #region IsAllHistoryComplete
        /// <summary>
		/// Vérifie si l'historique parcellaire pour l'année en cours est complet.
		/// Pour chacune des parcelles de la rotation N, il faut que la parcelle de la rotation N-1 soit identifiée ainsi que sa culture PAC.
		/// </summary>
		/// <param name="farmId">Identifiant de l'exploitation</param>
		/// <param name="hyId">Identifiant de campagne</param>
		public bool IsAllHistoryComplete(Guid farmId, Guid hyId)
		{
			var isAllHistoryComplete = false;

			using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>>(Connect, BR))
			{
				using (var cmd = session.CreateSqlCommand(IsAllHistoryCompleteQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					cmd.SetParam("@FarmId", farmId);
					cmd.SetParam("@HYId", hyId);
					using (var dataReader = cmd.ExecuteReader())
					{
						if (dataReader.Read())
						{
                            isAllHistoryComplete = dataReader.GetValue<bool>("Result");
						}
					}
				}
				if (BR.IsSuccess)
				{
					session.Complete();
				}
			}
			return isAllHistoryComplete;
		}
        #endregion

        #region HasMonoCultures
        /// <summary>
		/// Vérifie si l'exploitation a des parcelles mono cultures.
		/// </summary>
		/// <param name="farmId">Identifiant de l'exploitation</param>
		/// <param name="hyId">Identifiant de campagne</param>
		public bool HasMonoCultures(Guid farmId, Guid hyId)
		{
			var hasMonoCultures = false;

			using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>>(Connect, BR))
			{
				using (var cmd = session.CreateSqlCommand(HasMonoculturesQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					cmd.SetParam("@FarmId", farmId);
					cmd.SetParam("@HYId", hyId);
					using (var dataReader = cmd.ExecuteReader())
					{
						if (dataReader.Read())
						{
                            // True means at least one repeated grouping exists;
                            // PACAnnualCriteriaMonocultureDAL.Load lists those groupings with
                            // their surfaces.
                            hasMonoCultures = dataReader.GetValue<bool>("Result");
						}
					}
				}
				if (BR.IsSuccess)
				{
					session.Complete();
				}
			}
			return hasMonoCultures;
		}
        #endregion

        #endregion Methods
    }
}
