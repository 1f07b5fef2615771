/*
 * Reads PAC crop codes and plot surface totals from the PV tables for the current domain. Each
 * method builds its SQL text, opens a DataAccessSession on a connection and a BusinessResult,
 * binds parameters and reads the rows. It marks the session complete only when that BusinessResult
 * reports success. The two crop-code loaders are instance methods that use the Connect and BR
 * properties, so Connect must be set before calling them. The surface loaders are static, take the
 * connection and result object as arguments, and filter by farm, harvest year or calendar year,
 * and a plot kind id bound as 1.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.PAC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess.PAC
{
	public sealed class PACDal
	{
		private BusinessResult _br;
		/// <summary>
		/// Result object used by the instance loaders. It is created empty on first read, so the
		/// sessions always receive one, and a caller can replace it to collect the outcome of
		/// several calls in one object.
		/// </summary>
		public BusinessResult BR
		{
			get
			{
				if (_br == null)
				{
					_br = new BusinessResult();
				}

				return _br;
			}
			
			set
			{
				_br = value;
			}
		}

		/// <summary>
		/// Connection used by both LoadPacCropCodes overloads; it is handed to the session as is
		/// and is not checked here.
		/// </summary>
		public ConnectBase Connect { get; set; }

		#region PAC/PRT SECTION 
		/// <summary>
		/// Returns the codes of PAC crops in the current domain, filtered by the JAC and PRT flags.
		/// A null flag is left out of the filter. Two non-null flags are combined with OR, and a
		/// single non-null flag must match on its own. With both flags null, every code of the
		/// domain is returned.
		/// </summary>
		public List<string> LoadPacCropCodes(bool? isJAC, bool? isPRT)
		{
			List<string> pacCodeList = new List<string>();

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(@"SELECT PC.Code 
                            FROM PV.PACCrop PC
                            WHERE PC.DomainId = @DomainId");

			// With both flags given the match is OR, so isJAC true and isPRT false returns crops
			// with IsJAC = 1 or IsPRT = 0.
			if (isJAC != null && isPRT != null)
			{
				sb.AppendLine(" AND (PC.IsJAC = @IsJAC OR PC.IsPRT = @IsPRT)");
			}
			else
			{
				if (isPRT != null)
				{
					sb.AppendLine(" AND PC.IsPRT = @IsPRT");
				}

				if (isJAC != null)
				{
					sb.AppendLine(" AND PC.IsJAC = @IsJAC");
				}
			}

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(sb.ToString()))
				{
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
					// Both flag parameters are always bound, even when the SQL text does not use
					// them; null and false both map to 0, and true maps to 1.
					cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsJAC", (short)(isJAC == true ? 1 : 0)));
					cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPRT", (short)(isPRT == true ? 1 : 0)));
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							pacCodeList.Add(SqlQueryService.GetStringFromDataReader(reader, "Code"));
						}
					}
				}

				// Complete is called only when BR reports success; otherwise the session is
				// disposed at the end of the using block without it.
				if (BR.IsSuccess)
				{
					session.Complete();
				}
			}

			return pacCodeList;
		}
		/// <summary>
		/// Returns the codes of PAC crops in the current domain whose category id is in
		/// pacCropCategoryIds. The ids are sent as an int table parameter and matched in SQL with
		/// IN, so no row is filtered on the client.
		/// </summary>
		public List<string> LoadPacCropCodes(IEnumerable<int> pacCropCategoryIds)
		{
			List<string> pacCodeList = new List<string>();

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(@"SELECT PC.Code 
                            FROM PV.PACCrop PC
                            INNER JOIN     PV_System.PACCropCategory PACCA ON PACCA.Id = PC.PACCropCategoryId
                            WHERE PC.DomainId = @DomainId
                            AND PACCA.Id IN (SELECT Id FROM @PacCropCategoryIds)");

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(sb.ToString()))
				{
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
					cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PacCropCategoryIds", pacCropCategoryIds));
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							pacCodeList.Add(SqlQueryService.GetStringFromDataReader(reader, "Code"));
						}
					}
				}

				if (BR.IsSuccess)
				{
					session.Complete();
				}
			}

			return pacCodeList;
		}

		public static decimal LoadArableSurface(Connect connect, Guid farmId, Guid harvestYearId, BusinessResult businessResult)
		{
			decimal ta = 0;
			// Divisor for each main crop code when a category 2 plot is counted pro rata; a code
			// not listed here contributes nothing in that branch.
			Dictionary<string, int> dictCoef = new Dictionary<string, int>()
			{
				{ "CID", 2 },
				{ "CIT", 3 },
			};

			string sql = @"
									SELECT
                                            PV.Plot.Surface AS SURFACE,
                                            PV.PACCrop.AgriculturalSurfaceCategoryId AS CULT_CAT,
                                            InterplantingPACCrop1.AgriculturalSurfaceCategoryId AS INTER1_CAT,
                                            InterplantingPACCrop2.AgriculturalSurfaceCategoryId AS INTER2_CAT,
                                            InterplantingPACCrop3.AgriculturalSurfaceCategoryId AS INTER3_CAT,
                                            PV.PACCrop.Code AS CULT_PAC_CODE 
									FROM
											PV.Plot
                                            INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId                                            
                                            LEFT OUTER JOIN PV.PACCrop as InterplantingPACCrop1 ON (InterplantingPACCrop1.Id = PV.PlotPAC.InterplantingPACCrop1Id)
                                            LEFT OUTER JOIN PV.PACCrop as InterplantingPACCrop2 ON (InterplantingPACCrop2.Id = PV.PlotPAC.InterplantingPACCrop2Id)
                                            LEFT OUTER JOIN PV.PACCrop as InterplantingPACCrop3 ON (InterplantingPACCrop3.Id = PV.PlotPAC.InterplantingPACCrop3Id)
                                            LEFT OUTER JOIN PV.PlotPAC as AssociatedPlotPAC ON (AssociatedPlotPAC.PlotPACId = PV.PlotPAC.AssociatedSpecificationPlotPACId AND AssociatedPlotPAC.DomainId = PV.PlotPAC.DomainId)
                                            LEFT OUTER JOIN PV.PACCrop as PACCropAssociatedPlotPAC ON PACCropAssociatedPlotPAC.Id = AssociatedPlotPAC.PACCropId 
									WHERE
											PV.Plot.DomainId = @DomainId
											AND
											PV.Plot.HarvestYearId = @HarvestYearId
											AND
											PV.Plot.FarmId = @FarmId
                                            AND
											PV.Plot.PVPlotKindId = @PVPlotKindId
                                            AND PV.Plot.IsletId IS NOT NULL
                                            AND
                                                (PV.PACCrop.AgriculturalSurfaceCategoryId = @TA 
                                                 OR (PV.PACCrop.AgriculturalSurfaceCategoryId = @IR AND (InterplantingPACCrop1.AgriculturalSurfaceCategoryId = @TA OR InterplantingPACCrop2.AgriculturalSurfaceCategoryId = @TA OR InterplantingPACCrop3.AgriculturalSurfaceCategoryId = @TA))
                                                 OR (PV.PACCrop.AgriculturalSurfaceCategoryId = @BA AND PACCropAssociatedPlotPAC.AgriculturalSurfaceCategoryId = @TA))
                                            AND
                                            PV.PACCrop.Code <> 'TCR'
                                            AND
                                                (PV.PACCrop.Code <> 'SBO'
                                                OR
                                                (PV.PACCrop.Code = 'SBO' AND PV.PlotPAC.AgroforestryId NOT IN (@RDR2, @RDR3))) ";

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
					// The category ids bound here must match the literals tested in the read loop:
					// CULT_CAT 2 selects the pro rata branch, and an interplanted category of 1 is
					// counted.
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@TA", 1));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IR", 2));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BA", 3));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@RDR2", 2));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@RDR3", 1));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", 1));
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							// oneCoef is the interplanted category that is counted, the same value
							// bound to @TA; temp counts how many of the three interplanted crops
							// carry it.
							int oneCoef = 1;
							int temp = 0;

							int? ArableCATILRorTA = SqlQueryService.GetNullableIntFromDataReader(reader, "CULT_CAT");
							string cultPacCode = SqlQueryService.GetStringFromDataReader(reader, "CULT_PAC_CODE");
							// Example: a plot with surface 6, CULT_CAT 2, code CIT and two
							// interplanted crops of category 1 adds 6 × 2 / 3 = 4; the same plot
							// with a code outside dictCoef adds 0.
							if (ArableCATILRorTA == 2)
							{
								if (dictCoef.Keys.Contains(cultPacCode))
								{
									int? InterSpecificCategory1 = SqlQueryService.GetNullableIntFromDataReader(reader, "INTER1_CAT");
									if (InterSpecificCategory1 == oneCoef)
									{
										temp++;
									}
									InterSpecificCategory1 = SqlQueryService.GetNullableIntFromDataReader(reader, "INTER2_CAT");
									if (InterSpecificCategory1 == oneCoef)
									{
										temp++;
									}
									InterSpecificCategory1 = SqlQueryService.GetNullableIntFromDataReader(reader, "INTER3_CAT");
									if (InterSpecificCategory1 == oneCoef)
									{
										temp++;
									}
									// decimal.Divide keeps the fraction, so one counted
									// interplanted crop out of a divisor of 3 gives a factor of
									// about 0.333 instead of 0.
									ta += SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE") * decimal.Divide(temp, dictCoef[cultPacCode]);
								}
							}
							else
							{
								// Every other row that passed the SQL filter, which means category
								// @TA or @BA, adds its full surface.
								ta += SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE");
							}
						}
					}
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return ta;
		}

		/// <summary>
		/// Returns the summed surface of the farm's plots for the harvest year whose crop is
		/// flagged IsSAU, for plot kind 1. The SUM yields one row, so the loop assigns sau once.
		/// </summary>
		public static decimal LoadSauSurface(Guid farmId, Guid harvestYearId, Connect connect, BusinessResult businessResult)
		{
			decimal sau = 0;
			string sql = @"   SELECT 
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
											PV.PACCrop.IsSAU = 1                                            
									        AND
											PV.Plot.FarmId = @FarmId 
                                            AND
											PV.Plot.PVPlotKindId = @PVPlotKindId";

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", 1));
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							sau = SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return sau;
		}

		public static decimal LoadSauSurfaceForAYear(Guid farmId, int yearId, Connect connect, BusinessResult businessResult)
		{
			decimal sau = 0;
			string sql = @"   SELECT 	SUM(P.Surface) AS SURFACE
								FROM	PV.Plot P
                                    INNER JOIN PV.PlotPAC PP ON (PP.PlotPACId = P.Id AND PP.DomainId = P.DomainId)
                                    INNER JOIN PV.PACCrop PC ON PC.Id = PP.PACCropId
                                    LEFT OUTER JOIN PV.HarvestYear HY ON (HY.Id = P.HarvestYearId AND HY.DomainId = P.DomainId)
								WHERE   P.DomainId = @DomainId
								AND     PC.IsSAU = 1       
                                AND     HY.YearId = @YearId
								AND     P.FarmId = @FarmId 
                                AND     P.PVPlotKindId = @PVPlotKindId";
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", yearId));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", 1));
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						// Only the single aggregate row is read; sau stays 0 if the reader returns
						// no row.
						if (reader.Read())
						{
							sau = SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return sau;
		}

		/// <summary>
		/// Sums surface for the farm and calendar year in the same way as LoadSauSurfaceForAYear,
		/// but over crops flagged IsPRP instead of IsSAU; the local variable keeps the name sau.
		/// </summary>
		public static decimal LoadPermanentMeadowSurfaceForAYear(Guid farmId, int yearId, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
		{
			decimal sau = 0;
			string sql = @"   SELECT SUM(P.Surface) AS SURFACE
								FROM    PV.Plot P
                                    INNER JOIN PV.PlotPAC PP ON (PP.PlotPACId = P.Id AND PP.DomainId = P.DomainId)
                                    INNER JOIN PV.PACCrop PC ON PC.Id = PP.PACCropId
                                    LEFT OUTER JOIN PV.HarvestYear HY ON (HY.Id = P.HarvestYearId AND HY.DomainId = P.DomainId)
								WHERE   P.DomainId = @DomainId
								AND     PC.IsPRP = 1       
                                AND     HY.YearId = @YearId
								AND     P.FarmId = @FarmId
                                AND		P.PVPlotKindId = @PVPlotKindId";
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", yearId));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", 1));
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							sau = SqlQueryService.GetDecimalFromDataReader(reader, "SURFACE");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return sau;
		}
		#endregion

	}
}
