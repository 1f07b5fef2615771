/*
 * Collects the surface figures that feed a PACIndicator for one farm and harvest year in the
 * current domain. Load creates the indicator and its ReadData, then fills each figure from its own
 * query: excluded arable surface, organic surface, surfaces for a fixed list of PAC crop
 * categories, permanent meadow, grass production and temporary grass. Each query runs in its own
 * DataAccessSession bound to the shared BR. Once BR reports a failure, each later surface step
 * skips its query and leaves its figure at zero. A session is completed only if BR still succeeds
 * after its command. Every query reads Connect, FarmId and HarvestYearId, so these must be set
 * before Load.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.PAC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.DataAccess.PAC
{
	/// <summary>
	/// Dal d'accès aux données pour PAC
	/// </summary>
	public sealed class PACIndicatorDal
	{
		/// <summary>
		/// Stays null until BR is first read, when the getter creates a new BusinessResult; a
		/// caller can set BR before Load to collect errors into its own result.
		/// </summary>
		BusinessResult _br;
		/// <summary>
		/// Liste des colonnes utilisées dans le calcul de l'indicateur
		/// </summary>
		public static List<String> UsedFields
		{ 
			// Builds a new list on each read, so changing the returned list does not affect later
			// reads.
			get
			{
				return new List<String> { 
						"PAC_SURFACE_TERRE_ARABLE_CULTIVEE",
						"PAC_SURFACE_AGRI_BIOLOGIQUE",
						"PAC_SURFACE_PRAIRIE_PERMANENTE",						
						"PAC_OBLIGATION_RESPECT_RATIO_SIE",
                        "PAC_OBLIGATION_RESPECT_RATIO_SIE",
                        
                    };
			} 
		}
		#region Propriétés

		/// <summary>
        /// Le BR déjà renseigné ou un nouveau BR
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                    _br = new BusinessResult();
                return _br;
            }
            set { _br = value; }
        }
        /// <summary>
        /// Connection
        /// </summary>
        public ConnectBase Connect { get; set; }
        /// <summary>
        /// Current Id
        /// </summary>
        public Guid FarmId { get; set; }
        /// <summary>
        /// Current harvest year
        /// </summary>
        public Guid HarvestYearId { get; set; }
		#endregion


		/// <summary>
		/// The steps share BR, so their order matters: if an early step records an error, every
		/// later surface figure reads 0 instead of being queried.
		/// </summary>
		public PACIndicator Load()
		{
			var indicator = new PACIndicator();
			indicator.ReadData = new PACIndicatorReadData();
            indicator.ReadData.ExcludedCultivatedArableSurface = ExcludedCultivatedArableSurfaceLoad();
            indicator.ReadData.OrganicFarmingSurface = OrganicFarmingSurfaceLoad();           
            // Each listed category id becomes one key in the resulting dictionary, in this order.
            indicator.ReadData.PacCropCategorySurface = PacCropCategorySurfaceLoad([20, 11, 12, 9, 13, 17]);
            //Surface prairie permanente françaises
            indicator.ReadData.PermanentMeadowSurface = PermanentMeadowSurfaceLoad();
            indicator.ReadData.GrassProductionSurface = GrassProductionSurfaceLoad();
            indicator.ReadData.TemporaryGrassSurface = TemporaryGrassSurfaceLoad();


            return indicator;
		}

        /// <summary>
        /// Runs one scalar query per category id. For input [20, 11] with no surface in category
        /// 11, the result is {20: surface, 11: 0}. A repeated id makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<int, decimal> PacCropCategorySurfaceLoad(List<int> pacCropCategoryIds)
        {
            var dictionary = new Dictionary<int, decimal>();
            foreach (var pacCropCategoryId in pacCropCategoryIds)
            {

                // Passes the current id, through Yield, as the category argument; the code
                // argument and the next one are null, and both flags are false.
                var query = new PACEcoPlanDal().BuildSurfaceQuery(pacCropCategoryId.Yield(), null, null, false, false);

                // A null result, from a failed BR or no rows, or a DBNull reads as 0.
                var value = ExecuteQuery(query);

                // Only a boxed decimal is kept as is; any other scalar reads as 0.
                dictionary.Add(pacCropCategoryId, value is decimal surface ? surface : 0);
            }
            return dictionary;
        }

        private decimal OrganicFarmingSurfaceLoad()
        {
            // Starts at 0 and is returned unchanged when BR had already failed before this step.
            decimal result = default;
            // Sums the surface of plots in the farm and year that have a PlotDescription with an
            // organic conduct set, a PlotPAC row and an islet.
            const string query = @"SELECT
                                   SUM(PV.Plot.Surface) AS SURFACE
                             FROM
                                    PV.Plot
                             INNER JOIN 
                                    PV.PlotDescription ON(PV.PlotDescription.PlotId = PV.Plot.Id AND PV.PlotDescription.DomainId = PV.Plot.DomainId)    
                             INNER JOIN 
                                    PV.PlotPAC ON(PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                             WHERE
                                    PV.Plot.DomainId = @DomainId
                             AND
                                    PV.Plot.HarvestYearId = @HarvestYearId
                             AND
                                    PV.Plot.FarmId = @FarmId
                             AND
                                    PV.PlotDescription.OrganicAgricultureConductId IS NOT NULL
                             AND
                                    PV.Plot.IsletId IS NOT NULL";

            // Skipped once an earlier step has failed, so no session or command is created after
            // an error.
            if (BR.IsSuccess)
            {
                using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
                {
                    using (var command = dataAccessSession.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                        // SUM over no matching plots yields NULL; GetValueOrDefault gives 0
                        // whenever the nullable result has no value.
                        result = command.ExecuteScalar().CommandResultAsDecimal.GetValueOrDefault();
                    }

                    // Completion depends on BR after the command, so an error recorded by the
                    // handler during execution leaves the session uncompleted when it is disposed.
                    if (BR.IsSuccess)
                        dataAccessSession.Complete();
                }
            }

            return result;
        }

        private decimal GrassProductionSurfaceLoad()
        {
            decimal result = default;
            // Counts plots of kind 1 that have an islet and whose PAC crop is flagged IsPRP or has
            // the code PTR or MLG.
            const string query = @"SELECT 
											SUM(PV.Plot.Surface) AS SURFACE
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											(PV.PACCrop.IsPRP = 1 OR PV.PACCrop.Code IN ('PTR', 'MLG'))                                         
									        AND
											PV.Plot.FarmId = @FarmId
                                            AND
											PV.Plot.PVPlotKindId = 1
                                            AND PV.Plot.IsletId IS NOT NULL";

            if (BR.IsSuccess)
            {
                using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
                {
                    using (var command = dataAccessSession.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                        // As in the organic surface load, an empty SUM reads as 0.
                        result = command.ExecuteScalar().CommandResultAsDecimal.GetValueOrDefault();
                    }

                    if (BR.IsSuccess)
                        dataAccessSession.Complete();
                }
            }

            return result;
        }

        private decimal TemporaryGrassSurfaceLoad()
        {
            decimal result = default;
            // Matches codes PTR, JAC and MLG without looking at IsPRP, so PTR and MLG plots enter
            // both this sum and the grass production sum.
            const string query = @"SELECT 
											SUM(PV.Plot.Surface) AS SURFACE
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.PACCrop.Code IN ('PTR', 'JAC', 'MLG')                                    
									        AND
											PV.Plot.FarmId = @FarmId
                                            AND
											PV.Plot.PVPlotKindId = 1
                                            AND PV.Plot.IsletId IS NOT NULL";

            if (BR.IsSuccess)
            {
                using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
                {
                    using (var command = dataAccessSession.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                        result = command.ExecuteScalar().CommandResultAsDecimal.GetValueOrDefault();
                    }

                    if (BR.IsSuccess)
                        dataAccessSession.Complete();
                }
            }

            return result;
        }

        private decimal PermanentMeadowSurfaceLoad()
        {
            decimal result = default;
            // Unlike the two grass queries, this one has no IsletId condition, so it also counts
            // plots without an islet.
            const string query = @"SELECT 
											SUM(PV.Plot.Surface) AS SURFACE
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.PACCrop.IsPRP = 1                                            
									        AND
											PV.Plot.FarmId = @FarmId
                                            AND
											PV.Plot.PVPlotKindId = 1";

            if (BR.IsSuccess)
            {
                using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
                {
                    using (var command = dataAccessSession.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                        result = command.ExecuteScalar().CommandResultAsDecimal.GetValueOrDefault();
                    }

                    if (BR.IsSuccess)
                        dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Gathers crop codes from LoadPacCropCodes(true, true), then RIZ, then the multi-annual
        /// arable codes, and sums the surface through BuildSurfaceQuery with that list passed as
        /// the code argument.
        /// </summary>
        private decimal ExcludedCultivatedArableSurfaceLoad()
        {
            var pacCropDal = new PACDal();
            var pacCropCodeList = pacCropDal.LoadPacCropCodes(true, true);

            // Appended after the loaded codes; no step removes duplicates from the list before it
            // reaches the query.
            pacCropCodeList.Add("RIZ");

            // This list is read even if BR has already failed; ExecuteQuery will then return null,
            // and the surface below reads as 0.
            pacCropCodeList.AddRange(IsPluriAnualCropsList());

            // The category argument is null here, so the selection relies on the code list alone.
            string query = new PACEcoPlanDal().BuildSurfaceQuery(null, pacCropCodeList.ToArray(), null, false, false);

            // A null or DBNull scalar reads as 0, as in the other surface loads.
            var value = ExecuteQuery(query);
            return value is decimal surface ? surface : 0;
        }

        /// <summary>
        /// return: Liste de culture qui est pluriannuelle et appartient à la surface agricole et qui ne correspond pas à SAG
        /// </summary>
        private List<string> IsPluriAnualCropsList()
        {
            List<string> list = new List<string>();
            const string query = @"   SELECT PAAC.Code 
                                FROM PV.PACCrop PAAC
                                WHERE PAAC.DomainId = @DomainId
                                AND PAAC.IsMultiAnnual = 1
                                AND PAAC.AgriculturalSurfaceCategoryId = @TA 
                                AND PAAC.Code <> 'SAG'";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            {
                using (var command = dataAccessSession.CreateSqlCommand(query))
                {
                    // The domain parameter here comes from CreateLanlavikDomainIdParameter, not
                    // from CreateDomainIdParameter.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@TA", (int)PACProductionCategory.TA));

                    // Adds one code per row in query order; an empty result adds nothing to the
                    // caller's code list.
                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                            list.Add(result.GetStringFromDataReader("Code"));
                    }
                }

                // As elsewhere, the session is completed only if BR is still successful after the
                // reader has run.
                if (BR.IsSuccess)
                    dataAccessSession.Complete();
            }

            return list;
        }

        /// <summary>
        /// Runs a built query as a scalar and returns the raw value, or null when BR had already
        /// failed. It always binds the same parameters: both domain ids, farm, year, the main plot
        /// kind, five production categories, and the two-crop and three-crop purposes. Any
        /// placeholder in the built text must therefore use one of these names.
        /// </summary>
        private object ExecuteQuery(string query)
        {
            object result = null;

            if (BR.IsSuccess)
            {
                using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
                {
                    using (var command = dataAccessSession.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@MainPVPlotKindId", (int)MainPVPlotKind.Main));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@TA", (int)PACProductionCategory.TA));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IR", (int)PACProductionCategory.IR));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@BA", (int)PACProductionCategory.BA));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PP", (int)PACProductionCategory.PP));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CP", (int)PACProductionCategory.CP));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@TwoCrops", (int)PlotPurpose.TwoCrops));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThreeCrops", (int)PlotPurpose.ThreeCrops));

                        // Returned untyped; each caller decides how to read it, and the callers
                        // here treat anything other than a decimal as 0.
                        result = command.ExecuteScalar().CommandResult;
                    }

                    if (BR.IsSuccess)
                        dataAccessSession.Complete();
                }
            }

            return result;
        }

    }
}
