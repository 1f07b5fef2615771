/*
 * Builds a single print row of computed fields for one ferti plot. Each group of fields is loaded
 * by its own block, and a block runs only when UsedFields names one of its fields. Every block
 * uses the same local connection, obtained through DalHelper inside one transaction scope, and
 * reuses the shared sqlCommand and dataReader variables, closing its reader before the next block
 * starts. Results go into locals declared at the top. Some blocks depend on earlier ones: the
 * realized need reads the meadow-inclusive flag, and the P2O5 and K2O exports reuse the
 * destination chosen in the N export block. Once the connection is released, the locals are copied
 * in a fixed order into a one-row DataTable, and a reader over that table is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using Microsoft.Data.SqlClient;

using Lanlavik.PV.Engine.Printing.DalFilters;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Contracts;

namespace Lanlavik.PV.Engine.DataAccess {
	public partial class DataAccessDalService {
		/// <summary>
		/// Charge la propriété d'une fiche parcelle engrais.
		/// </summary>
		/// <param name="filter">Filtre pour charger la propriété d'une fiche parcelle engrais.</param>
		/// <param name="connect">Connexion.</param>
		/// <param name="businessResult">Résultat de l'opération.</param>
		/// <returns>Une propriété chargée.</returns>
		public IDataReader LoadFertiPlotCalculatedProperties(FertiPlotCalculatedPropertiesPrintingFilter filter, Connect connect, BusinessResult businessResult) {
			// Only the filter is checked. A null connection is handed to DalHelper, which supplies
			// its own.
			ParameterHelper.CheckNullParameter(filter, "filter");

			// Assigned from DalHelper inside the transaction scope. The finally block there
			// releases it whether or not the queries succeed.
			Connect connectLocal;
			// sqlQuery, sqlCommand and dataReader are shared by every block below. Each block
			// overwrites them and closes its reader before the next command is created on the same
			// local connection.
			string sqlQuery = string.Empty;
			SqlCommand sqlCommand = null;
			SqlDataReader dataReader = null;
			Guid fertiPlotId = Guid.Empty;
			Guid harvestYearId = Guid.Empty;
			// Built only after the using block has ended, from the locals filled during the
			// queries.
			DataTable dataTable;

			string legumeRate = string.Empty;
			// These three flags become 1 only when their IF EXISTS query returns 1. Otherwise they
			// stay 0.
			int hasActionWithNContent = 0;
			int hasActionWithNpkContent = 0;
			int hasActionWithNpkCaMgSContent = 0;
			// Set by the meadow block and then read by the realized-need block. A 1 here stands
			// for a stored coefficient of exactly 0.
			int meadowMethodIsInclusive = 0;
			// A 1 means that no variety of the same botanical species with the OAD variety's name
			// was found. A 0 is both the found case and the default.
			int varietyLinkOad = 0;
			// Per-hectare sums for N, P2O5 and K2O from completed organic intakes, filled together
			// by one query.
			decimal controllableOrganicN = 0;
			decimal controllableOrganicP = 0;
			decimal controllableOrganicK = 0;
			// N per hectare from completed mineral intakes, computed with the same formula as the
			// organic sums.
			decimal mineralIntakes = 0;
			// Unlike the other sums, these two are nullable, so they can carry a null value into
			// the row.
			decimal? effectiveOrganicNIntake = 0;
			decimal? effectiveMineralNIntake = 0;
			// The defaults of 1 here and for the conversions below are what prints when nothing is
			// found.
			decimal interplantingCoeff = 1;
			// Filled only by the realized-need block. The coefficient is set to null for an empty
			// or unhandled need kind.
			decimal? achievedNeed = 0;
			decimal? achievedNeedCoeff = 0;
			// Main-product and residue exports per yield unit for each element. Pasture species
			// set only the main-product values, so their residue values stay 0.
			decimal exportNPerYieldUnit = 0;
			decimal exportNResiduesPerYieldUnit = 0;
			decimal exportP2O5PerYieldUnit = 0;
			decimal exportP2O5ResiduesPerYieldUnit = 0;
			decimal exportK2OPerYieldUnit = 0;
			decimal exportK2OResiduesPerYieldUnit = 0;
			// Name and id of the crop destination found by the lookup at the end of the N export
			// block.
			string destinationName = string.Empty;
			int printedDestinationId = 0;
			// Set to 1 as soon as the N export block finds any farming-mode code for a pasture
			// species.
			int hasFarmingMode = 0;
			// The three farming-mode names, filled by the farming-mode block.
			string farmingMode1 = string.Empty;
			string farmingMode2 = string.Empty;
			string farmingMode3 = string.Empty;
			string organicIntakeFrequency = string.Empty;
			// Unlike organicIntakeFrequency, the list kind of this value depends on the plot's N
			// method.
			string organicIntakeFrequencyNf = string.Empty;
			// summerGrowthLevel is the name of the list value of kind LevelOfPushOfGrassInAutumn.
			// summerGrowthStop comes from FertiValueDataGroup through the plot's
			// LammasShootStopId.
			string summerGrowthLevel = string.Empty;
			string summerGrowthStop = string.Empty;
			// The code and name of one list value, loaded by a single query. The catch-crop pairs
			// below follow the same pattern.
			string residuesAverage = string.Empty;
			string residuesAverageName = string.Empty;
			string catchCropBiomass = string.Empty;
			string catchCropBiomassName = string.Empty;
			string regularCatchCrop = string.Empty;
			string regularCatchCropName = string.Empty;
			// Previous-year values, each read from the plot's list value of its own kind.
			string catchCropBiomassPreviousYear = string.Empty;
			string pastureTurningTypePreviousYear = string.Empty;
			string pastureUsePreviousYear = string.Empty;
			string pastureTurningAgePreviousYear = string.Empty;
			// Nullable, so a null result of the dose query can reach the row.
			decimal? doseBeforeWinter = 0;
			string organicIntakeFrequencyGbret = string.Empty;
			string pastureTurningAgePreviousYearGbret = string.Empty;
			string pastureUsePreviousYearGbret = string.Empty;
			// GBRET values: the pasture use, the organic intake frequency and the legume rate.
			// Each is filled by its own block.
			string gbretPastureUse = string.Empty;
			string gbretIntakeFrequency = string.Empty;
			string gbretLegumeRate = string.Empty;
			// Four slots, matching the TOP 4 of the organic supply query. Unused slots keep null
			// names and default(DateTime) dates.
			string[] organicSupplyNames = new string[4];
			DateTime[] organicIntakeDates = new DateTime[4];
			// Surface-weighted N doses from completed actions. They are nullable, so a SUM with no
			// value can reach the row as it is.
			decimal? organicNDose = 0;
			decimal? mineralNDose = 0;
			// Five slots for the first five N-carrying fertilizer intakes, matching the TOP 5 of
			// their query. Slot 0 prints in the PREMIER columns and slot 4 in the CINQUIEME
			// columns.
			string[] intakeTypes = new string[5];
			decimal[] intakeQuantities = new decimal[5];
			decimal[] intakeWorkedSurfaces = new decimal[5];
			DateTime[] intakeDates = new DateTime[5];
			decimal[] intakeNEfficiencyCoeffs = new decimal[5];
			decimal[] intakeNContents = new decimal[5];
			// Sum of efficient N from organic intakes before winter. It stays 0 when the query
			// returns no group.
			decimal efficientNBeforeWinter = 0;
			// Eight slots, matching the TOP 8 of the mineral supply query. Each slot prints as
			// name, dose and unit.
			string[] mineralSupplyNames = new string[8];
			string[] mineralSupplyUnits = new string[8];
			decimal[] mineralSupplyDoses = new decimal[8];
			// The preceding secondary crop. When no crop is chosen, the yield conversion keeps its
			// default of 1 and the dates stay null.
			string previousSecondaryCropName = string.Empty;
			decimal previousSecondaryObjectiveYield = 0;
			// 1 when the chosen crop has no objective yield. It is also set to 1 for an undersown
			// crop, which has no yield here.
			int previousSecondaryYieldIsNull = 0;
			string previousSecondaryYieldUnit = string.Empty;
			decimal previousSecondaryYieldConversion = 1;
			DateTime? previousSecondaryHarvestDate = null;
			DateTime? previousSecondarySowingDate = null;
			// The following secondary crop, with the same defaults. It has no harvest date field.
			string nextSecondaryCropName = string.Empty;
			decimal nextSecondaryObjectiveYield = 0;
			int nextSecondaryYieldIsNull = 0;
			string nextSecondaryYieldUnit = string.Empty;
			decimal nextSecondaryYieldConversion = 1;
			DateTime? nextSecondarySowingDate = null;
			// Names of the plot's specifications that have a fertilization ceiling, joined with ",
			// ".
			string specificationNames = string.Empty;
			// The labelling flag and the N exported per hectare come from helper calls near the
			// end of the try block.
			int isLabeledPrevNComifer = 0;
			int fruitsNExportedPerHa = 0;
			// Printed in the PARC_FUM_CULT_A_EXPORTATION_N_RDT_PROD_PRINC_ET_RESIDUS column. It is
			// also passed to GetExportsN, GetExportsP and GetExportsK.
			int hasNExportWithResidues = 0;

			// A missing result is replaced by a local one, so the merges and the error analysis
			// below always have a target. Callers that pass null do not see it.
			if (businessResult == null)
				businessResult = new BusinessResult();

			// An empty id is left as Guid.Empty, and the queries then match no plot.
			if (!GuidHelper.IsNullOrEmpty(filter.FertiPlotId))
				fertiPlotId = filter.FertiPlotId;

			// Guid.Empty stands for "no harvest year". Each block then either drops the year
			// condition or keeps only data with no year.
			if (filter.HarvestYearId.HasValue)
				harvestYearId = filter.HarvestYearId.Value;

			// Every query below runs on the same local connection inside one transaction scope,
			// whose option is derived from the caller's connection. The scope is never completed
			// in this method, which suits reads only.
			using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))) {
				// The same object is later handed back, together with the caller's connection, to
				// DalHelper.DisposeConnectLocal in the finally block.
				connectLocal = DalHelper.GetConnectLocal(connect);
				// Every block runs inside this try. A SqlException from any query stops the
				// remaining blocks, and no reader is returned.
				try {
					#region Propriétés calculées de la classe FertiPlot.

					#region Objet PARC_FUM_TAUX_LEGUMINEUSE

					// Each block below runs only when the report asks for one of its fields. A
					// null UsedFields means every field is wanted, so every block runs.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_TAUX_LEGUMINEUSE"))) {
						#region Requête SQL

						// The join on both kind and id lets a link row match only a list value of
						// its own kind. Only the first row returned is read, so a plot linked to
						// several values of this kind prints one of them.
						sqlQuery = @" SELECT PV.FertiListData.Name AS PARC_FUM_TAUX_LEGUMINEUSE
									 FROM PV.FertiListData
											INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataKindId = PV.FertiListData.FertiListDataKindId AND PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id)
									 WHERE PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// GetFertiListDataKindId turns the enum member into the stored kind id
						// compared in the WHERE clause.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.LegumeRate)));

						// With no row, legumeRate keeps its empty default.
						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							legumeRate = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_TAUX_LEGUMINEUSE");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_NIVEAU_POUSSE_ESTIVAL

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_NIVEAU_POUSSE_ESTIVAL"))) {
						#region Requête SQL

						// Same shape as the legume-rate query, for the list kind
						// LevelOfPushOfGrassInAutumn.
						sqlQuery = @" SELECT
											PV.FertiListData.Name AS PARC_FUM_NIVEAU_POUSSE_ESTIVAL
									 FROM
											PV.FertiListData
											INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataKindId = PV.FertiListData.FertiListDataKindId AND PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id)
									 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.LevelOfPushOfGrassInAutumn)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							summerGrowthLevel = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_NIVEAU_POUSSE_ESTIVAL");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_MODE_EXPL_1 / PARC_FUM_MODE_EXPL_2 / PARC_FUM_MODE_EXPL_3

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_MODE_EXPL_1") || filter.UsedFields.Contains("PARC_FUM_MODE_EXPL_2") || filter.UsedFields.Contains("PARC_FUM_MODE_EXPL_3"))) {
						#region Requête SQL
						// One row comes back for each list link of the plot, of any kind. Each
						// outer join matches only when the link has its own kind, so a row of
						// another kind gives three nulls and changes nothing in the loop below.
						sqlQuery = @" SELECT
										FertiListData_1.Name AS PARC_FUM_MODE_EXPL_1,
                                        FertiListData_2.Name AS PARC_FUM_MODE_EXPL_2,
                                        FertiListData_3.Name AS PARC_FUM_MODE_EXPL_3
									 FROM
									    PV.FertiPlot
                                        INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlot_FertiListData.DomainId = PV.FertiPlot.DomainId)
                                        LEFT OUTER JOIN PV.FertiListData AS FertiListData_1 ON (FertiListData_1.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId1)
                                        LEFT OUTER JOIN PV.FertiListData AS FertiListData_2 ON (FertiListData_2.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId2)
                                        LEFT OUTER JOIN PV.FertiListData AS FertiListData_3 ON (FertiListData_3.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId3)
									 WHERE
									    PV.FertiPlot.DomainId = @DomainId
										AND
										PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId"; // DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The three kinds map, in order, to modes 1, 2 and 3.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId1", GetFertiListDataKindId(FertiListDataKind.OAD_ModeExpl)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId2", GetFertiListDataKindId(FertiListDataKind.OAD_ModeExplA2)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId3", GetFertiListDataKindId(FertiListDataKind.OAD_ModeExplA3)));

						// Example: a row for mode 2 followed by a row for mode 1 fills
						// farmingMode2 from the first row and farmingMode1 from the second.
						dataReader = sqlCommand.ExecuteReader();
						// Each row matches at most one of the three kinds, so every mode takes the
						// first non-empty name met.
						while (dataReader.Read()) {
							if (string.IsNullOrEmpty(farmingMode1))
								farmingMode1 = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_MODE_EXPL_1");
							if (string.IsNullOrEmpty(farmingMode2))
								farmingMode2 = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_MODE_EXPL_2");
							if (string.IsNullOrEmpty(farmingMode3))
								farmingMode3 = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_MODE_EXPL_3");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_FREQ_APPORTS_ORGA

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_FREQ_APPORTS_ORGA"))) {
						#region Requête SQL
						// Same shape as the legume-rate query, for the kind
						// PARC_FUM_FREQ_APPORTS_ORGA.
						sqlQuery = @" SELECT
                                        FertiListData.Name AS PARC_FUM_FREQ_APPORTS_ORGA
									 FROM
											PV.FertiListData
											INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataKindId = PV.FertiListData.FertiListDataKindId AND PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id)
										 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.PARC_FUM_FREQ_APPORTS_ORGA)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							organicIntakeFrequency = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_FREQ_APPORTS_ORGA");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_FREQ_APPORTS_ORGA_NF

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_FREQ_APPORTS_ORGA_NF"))) {
						#region Requête SQL
						// The kind of list read depends on the plot's N method: one for
						// HNORMANDIE, another for all other methods.
						sqlQuery = @" 
SELECT FertiListData.Name AS PARC_FUM_FREQ_APPORTS_ORGA_NF
FROM PV.FertiListData
	INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataKindId = PV.FertiListData.FertiListDataKindId AND PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id)
	INNER JOIN PV.FertiPlot_FertiMethod ON (PV.FertiPlot_FertiMethod.FertiPlotId = PV.FertiPlot_FertiListData.FertiPlotId AND PV.FertiPlot_FertiMethod.DomainId =  PV.FertiPlot_FertiListData.DomainId)
	INNER JOIN PV.FertiMethod ON (PV.FertiMethod.Id = PV.FertiPlot_FertiMethod.FertiMethodId AND PV.FertiMethod.FertiElementId = @FertiElementNId AND PV.FertiMethod.DomainId = @LanlavikDomainId)
WHERE
	PV.FertiPlot_FertiListData.DomainId = @DomainId
	AND	PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
	AND PV.FertiPlot_FertiListData.FertiListDataKindId = CASE WHEN (PV.FertiMethod.Code = 'HNORMANDIE') THEN @HNorFertiListDataKindId ELSE @OtherFertiListDataKindId END";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						// The FertiMethod rows are matched in the shared domain, while the plot's
						// list links are filtered by the user's domain.
						sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// Only the plot's N method is joined. A plot without an N method returns
						// no row, and the field stays empty.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementNId", GetFertiElementId(FertiElements.N)));
						// For each row, the CASE in the WHERE picks one of these two kind ids from
						// the method code, and the link's kind must equal it.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@HNorFertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.PARC_FUM_FREQ_APPORTS_ORGA_HNORM)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OtherFertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.PARC_FUM_FREQ_APPORTS_ORGA_AUTRES)));

						dataReader = sqlCommand.ExecuteReader();
						// Only the first row is read.
						if (dataReader.Read()) {
							organicIntakeFrequencyNf = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_FREQ_APPORTS_ORGA_NF");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_ARRET_POUSSE_ESTIVAL

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_ARRET_POUSSE_ESTIVAL"))) {
						#region Requête SQL
						// The left join yields a row even when no stop value is set, and the name
						// then comes back null.
						sqlQuery = @" SELECT
                                          FV.Name AS PARC_FUM_ARRET_POUSSE_ESTIVAL
                                     FROM
                                          PV.FertiPlot FP
                                          LEFT OUTER JOIN PV.FertiValueDataGroup FV ON FV.Id = FP.LammasShootStopId
									 WHERE
									    FP.DomainId = @DomainId
										AND
										FP.Id = @FertiPlotId "; // DomainId
						#endregion

						// The query starts from the ferti plot itself, so an existing plot gives
						// one row. An unknown plot id gives none, and the field stays empty.
						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							summerGrowthStop = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_ARRET_POUSSE_ESTIVAL");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_A_INTERV_AVEC_TENEUR_N_SUP_ZERO
					// The WHERE conditions on PV.FertiPlot.Id and PV.FertilizerDataSet.N discard
					// rows where those outer joins found nothing. Only supplies that have
					// fertilizer data and are on a support whose plot carries this ferti plot can
					// count. The supply is tied to the plot through
					// ActionSupport_Supply.SupportId.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_A_INTERV_AVEC_TENEUR_N_SUP_ZERO"))) {
						#region Requête SQL
						// IF EXISTS returns 1 or 0 as a single int, which ExecuteScalar hands back
						// boxed, and the cast to int relies on that. Only completed actions count,
						// and the harvest-year condition is added only when a year is given.
						sqlQuery = @"IF EXISTS(
										SELECT
											PV.Supply.Id
										FROM
											PV.Action 
											INNER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
											INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Action.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
											LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.ActionSupport_Supply.SupplyId)
											LEFT OUTER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)  
											LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)                     
										WHERE 
											PV.Action.DomainId = @DomainId
											AND
											PV.FertiPlot.Id = @FertiPlotId
											AND                                            
											PV.FertilizerDataSet.N > 0
											AND
											PV.Action.ActionStatusId = @ActionStatusId ";
						// The condition and its parameter are added under the same test, so the
						// SQL text and the parameter list always agree.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND PV.Action.HarvestYearId = @HarvestYearId ";

						// The closing parenthesis of EXISTS is appended after the optional
						// harvest-year condition, so that condition stays inside the subquery.
						sqlQuery += @")
							select 1
							else
							select 0";
						// DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// GetActionStatusesId turns the Done status into its stored id, so only
						// completed actions are checked.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						// A result of 0 leaves the flag at its default of 0.
						if ((int)sqlCommand.ExecuteScalar() > 0)
							hasActionWithNContent = 1;
					}
					#endregion

					#region Objet PARC_FUM_A_INTERV_AVEC_TENEUR_NPK_SUP_ZERO
					// Each comparison with a NULL content is not true. A supply whose N, P2O5 and
					// K2O are all NULL or 0 therefore does not count.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_A_INTERV_AVEC_TENEUR_NPK_SUP_ZERO"))) {
						#region Requête SQL
						sqlQuery = @"IF EXISTS(
										SELECT
											PV.Supply.Id
										FROM
											PV.Action 
											INNER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
											INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Action.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
											LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.ActionSupport_Supply.SupplyId)
											LEFT OUTER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)                       
											LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id) 
										WHERE 
											PV.Action.DomainId = @DomainId
											AND
											PV.FertiPlot.Id = @FertiPlotId
											AND                                            
											(PV.FertilizerDataSet.N > 0 OR PV.FertilizerDataSet.P2O5 > 0 OR PV.FertilizerDataSet.K2O > 0)
											AND
											PV.Action.ActionStatusId = @ActionStatusId ";
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND PV.Action.HarvestYearId = @HarvestYearId ";

						// This works as in the N block, with any of N, P2O5 or K2O above 0.
						sqlQuery += @")
							select 1
							else
							select 0";
						// DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						// As in the N block, the year parameter is added only when the year
						// condition was appended.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						// Example: a completed action whose supply has a K2O content of 300 and no
						// N gives 1 here and 0 in the N block.
						if ((int)sqlCommand.ExecuteScalar() > 0)
							hasActionWithNpkContent = 1;
					}
					#endregion

					#region Objet PARC_FUM_A_INTERV_AVEC_TENEUR_NPK_CaMgS_SUP_ZERO
					// A supply counts when at least one of its six contents is above 0. NULL
					// contents never count.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_A_INTERV_AVEC_TENEUR_NPK_CaMgS_SUP_ZERO"))) {
						#region Requête SQL
						sqlQuery = @"IF EXISTS(
										SELECT
											PV.Supply.Id
										FROM
											PV.Action 
											INNER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
											INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Action.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
											LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.ActionSupport_Supply.SupplyId)
											LEFT OUTER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)                       
											LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id) 
										WHERE 
											PV.Action.DomainId = @DomainId
											AND
											PV.FertiPlot.Id = @FertiPlotId
											AND                                            
											(PV.FertilizerDataSet.N > 0 OR PV.FertilizerDataSet.P2O5 > 0 OR PV.FertilizerDataSet.K2O > 0
                                            OR PV.FertilizerDataSet.CaO > 0 OR PV.FertilizerDataSet.MgO > 0 OR PV.FertilizerDataSet.SO3 > 0)
											AND
											PV.Action.ActionStatusId = @ActionStatusId ";
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND PV.Action.HarvestYearId = @HarvestYearId ";

						// This works as in the N block, with any of the six elements above 0.
						sqlQuery += @")
							select 1
							else
							select 0";
						// DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						// Its condition contains the NPK condition with the same joins and year,
						// so this flag is 1 whenever the NPK flag is 1.
						if ((int)sqlCommand.ExecuteScalar() > 0)
							hasActionWithNpkCaMgSContent = 1;
					}
					#endregion

					#region Objet PARC_FUM_MTH_PRAIRIE_EST_FORFAITAIRE

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_MTH_PRAIRIE_EST_FORFAITAIRE") || filter.UsedFields.Contains("PARC_FUM_BESOIN_REALISE"))) {
						#region Requête SQL
						// Reads the stored N result of the plot. Only the first row is read.
						sqlQuery = @" SELECT
											PV.FertiPlotResult.MeadowInclusiveDoseCoeff AS PARC_FUM_MTH_PRAIRIE_EST_FORFAITAIRE
									 FROM
											PV.FertiPlotResult
									 WHERE
											PV.FertiPlotResult.DomainId = @DomainId
											AND
											PV.FertiPlotResult.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlotResult.FertiElementId = @FertiElementNId "; // DomainId,
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The N element id restricts the result to the plot's N row.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementNId", GetFertiElementId(FertiElements.N)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							// Only a stored value of exactly 0 marks the meadow method as
							// inclusive. A null value or any other value leaves the flag at 0.
							int? meadowInclusiveDoseCoeff = SqlQueryService.GetNullableIntFromDataReader(dataReader, "PARC_FUM_MTH_PRAIRIE_EST_FORFAITAIRE");
							if (meadowInclusiveDoseCoeff == 0)
								meadowMethodIsInclusive = 1;
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_N_MAITRISABLE_ORGA / PARC_FUM_P_MAITRISABLE_ORGA / PARC_FUM_K_MAITRISABLE_ORGA

					// Only completed actions with organic supplies enter these sums. The
					// per-hectare formula is the one described in the query comment below.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_N_MAITRISABLE_ORGA") || filter.UsedFields.Contains("PARC_FUM_P_MAITRISABLE_ORGA") || filter.UsedFields.Contains("PARC_FUM_K_MAITRISABLE_ORGA"))) {
						#region Requête SQL
						// The quantity times the content divided by 1,000,000, over the surface in
						// hectares, gives the element per hectare. Example: a content of 40,000, a
						// quantity of 25,000 and a surface of 50,000 give 0.04 × 25,000 / 5 = 200.
						// Plot.Surface is divided by 10,000, so it is stored in square metres.
						sqlQuery = @"SELECT 
										PV.FertiPlot.Id AS PARC_FUM_ID,
										SUM(((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity) / (PV.Plot.Surface / 10000)) AS PARC_FUM_N_MAITRISABLE_ORGA,
                                        SUM(((PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity) / (PV.Plot.Surface / 10000)) AS PARC_FUM_P_MAITRISABLE_ORGA,
                                        SUM(((PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity) / (PV.Plot.Surface / 10000)) AS PARC_FUM_K_MAITRISABLE_ORGA
									   FROM
										PV.Action
										LEFT OUTER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
										INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
										LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId)                                        
										LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Plot.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
										INNER JOIN PV_System.SupplyKind  ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id
										INNER JOIN PV_System.SupplyFertilizerKind  ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
										LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id) ";
						// With a harvest year, fertilizer data for that year and data with no year
						// are both joined. Without a harvest year, only data with no year is
						// joined, so supplies that have only year-specific data add nothing to the
						// sum.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)) ";
						else
							sqlQuery += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND PV.FertilizerDataSet.HarvestYearId IS NULL) ";

						// The condition on PV.FertiPlot.Id makes the outer join to the ferti plot
						// act as an inner one. A row survives only if its plot carries this ferti
						// plot.
						sqlQuery += @" WHERE
										 PV.FertiPlot.Id = @FertiPlotId
										 AND
										 PV.Action.ActionStatusId = @ActionStatusId
										 AND
										 PV_System.SupplyFertilizerKind.Id = @SupplyFertilizerKindId
										 AND
										 PV.Action.DomainId = @DomainId  ";// DomainId
						// The action's own year is filtered here, in addition to the fertilizer
						// data year chosen in the join.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND PV.Action.HarvestYearId = @HarvestYearId ";
						// Grouping on the single ferti plot gives at most one row. With no
						// matching action there is no row.
						sqlQuery += " GROUP BY PV.FertiPlot.Id ";// DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						// Organic supplies only. The mineral block below differs in using the Min
						// kind.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyFertilizerKindId", GetSupplyFertilizerKindId(SupplyFertilizerKinds.Organic)));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();
						// With no completed organic action there is no group and no row, so all
						// three values stay 0.
						if (dataReader.Read()) {
							controllableOrganicN = SqlQueryService.GetDecimalFromDataReader(dataReader, "PARC_FUM_N_MAITRISABLE_ORGA");
							controllableOrganicP = SqlQueryService.GetDecimalFromDataReader(dataReader, "PARC_FUM_P_MAITRISABLE_ORGA");
							controllableOrganicK = SqlQueryService.GetDecimalFromDataReader(dataReader, "PARC_FUM_K_MAITRISABLE_ORGA");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_APPORTS_MINERAUX

					// This uses the same sum as the organic N block, restricted to mineral
					// supplies.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_APPORTS_MINERAUX"))) {
						#region Requête SQL
						sqlQuery = @"SELECT 
										PV.FertiPlot.Id AS PARC_FUM_ID,
										SUM(((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity) / (PV.Plot.Surface / 10000)) AS PARC_FUM_APPORTS_MINERAUX
									   FROM
										PV.Action
										LEFT OUTER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
										INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
										LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId)
										LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Plot.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
										INNER JOIN PV_System.SupplyKind  ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id
										INNER JOIN PV_System.SupplyFertilizerKind  ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
										LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id) ";
						// The harvest-year handling of the fertilizer data is the same as in the
						// organic block.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)) ";
						else
							sqlQuery += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND PV.FertilizerDataSet.HarvestYearId IS NULL) ";

						sqlQuery += @" WHERE
										 PV.FertiPlot.Id = @FertiPlotId
										 AND
										 PV.Action.ActionStatusId = @ActionStatusId
										 AND
										 PV_System.SupplyFertilizerKind.Id = @SupplyFertilizerKindId
										 AND
										 PV.Action.DomainId = @DomainId  ";// DomainId
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND PV.Action.HarvestYearId = @HarvestYearId ";
						sqlQuery += " GROUP BY PV.FertiPlot.Id";// DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						// Min selects mineral supplies. This is the only parameter that differs
						// from the organic block.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyFertilizerKindId", GetSupplyFertilizerKindId(SupplyFertilizerKinds.Min)));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();
						// With no completed mineral action, mineralIntakes stays at 0.
						if (dataReader.Read())
							mineralIntakes = SqlQueryService.GetDecimalFromDataReader(dataReader, "PARC_FUM_APPORTS_MINERAUX");
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_APPORT_N_EFFICACE_ORGA

					// Example: an N content of 50,000, a quantity of 20,000, an equivalence
					// coefficient of 0.5 and a surface of 10,000 give 0.05 × 20,000 × 0.5 / 1 =
					// 500.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_APPORT_N_EFFICACE_ORGA"))) {
						#region Requête SQL
						// The apparent efficiency is the N supplied times the equivalence
						// coefficient of the intake, taken as 1.00 when it is missing.
						sqlQuery = @"SELECT 
									PV.FertiPlot.Id AS PARC_FUM_ID,
									SUM((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity *  COALESCE(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffN, 1.00) / (PV.Plot.Surface / 10000)) AS PARC_FUM_APPORT_N_EFFICACE_ORGA
							   FROM
								   PV.Action
									LEFT OUTER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
									LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId)
									INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
									INNER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)
									INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Action.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
									INNER JOIN PV_System.SupplyKind  ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id
									INNER JOIN PV_System.SupplyFertilizerKind  ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
									LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Action.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
									LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Action.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id)
							   WHERE
									PV.FertiPlot.Id = @FertiPlotId
									AND
									PV.Action.ActionStatusId = @ActionStatusId
									AND
									PV_System.SupplyFertilizerKind.Id = @SupplyFertilizerKindId
									AND
									PV.Action.DomainId = @DomainId  ";// DomainId
						// Here the fertilizer data must match the harvest year exactly, unlike the
						// controllable N block, which also accepts data with no year. Without a
						// harvest year, every fertilizer data row of the supply is joined.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId)) {
							// Both year conditions go into the WHERE. A supply whose fertilizer
							// data has no row for that year, or only a row with no year, drops out
							// of the sum instead of counting as 0.
							sqlQuery += " AND PV.Action.HarvestYearId = @HarvestYearId ";
							sqlQuery += " AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId )";
						}
						sqlQuery += " GROUP BY PV.FertiPlot.Id "; // DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyFertilizerKindId", GetSupplyFertilizerKindId(SupplyFertilizerKinds.Organic)));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();
						// With no group, the default of 0 stays. Otherwise the value is read as a
						// nullable decimal.
						if (dataReader.Read())
							effectiveOrganicNIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PARC_FUM_APPORT_N_EFFICACE_ORGA");
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_APPORT_N_EFFICACE_MIN

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_APPORT_N_EFFICACE_MIN"))) {
						#region Requête SQL
						// Adds the apparent-use coefficient UseApparentCoeffN, which is also taken
						// as 1.00 when missing. The fertilizer data is joined with no year
						// condition, and only the action year is filtered. Example: an N content
						// of 300,000, a quantity of 1,000, coefficients of 1 and 0.8 and a surface
						// of 20,000 give 0.3 × 1,000 × 1 × 0.8 / 2 = 120.
						sqlQuery = @"SELECT 
									PV.FertiPlot.Id AS PARC_FUM_ID,
									SUM((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity *  COALESCE(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffN, 1.00) * COALESCE(PV.ActionSupport_Supply.UseApparentCoeffN, 1.00) / (PV.Plot.Surface/ 10000)) AS PARC_FUM_APPORT_N_EFFICACE_MIN
							   FROM
									PV.Action
									LEFT OUTER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
									LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId)
									INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
									INNER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)
									INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Plot.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
									INNER JOIN PV_System.SupplyKind  ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id
									INNER JOIN PV_System.SupplyFertilizerKind  ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
									LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Action.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
									LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Action.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id)
							   WHERE
									PV.FertiPlot.Id = @FertiPlotId
									AND
									PV.Action.ActionStatusId = @ActionStatusId
									AND
									PV_System.SupplyFertilizerKind.Id = @SupplyFertilizerKindId
									AND
									PV.Action.DomainId = @DomainId  ";// DomainId
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND PV.Action.HarvestYearId = @HarvestYearId ";
						sqlQuery += " GROUP BY PV.FertiPlot.Id ";// DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						// Mineral supplies only, through the Min kind.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyFertilizerKindId", GetSupplyFertilizerKindId(SupplyFertilizerKinds.Min)));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read())
							effectiveMineralNIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PARC_FUM_APPORT_N_EFFICACE_MIN");
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_COEF_INTERPLANTING / PARC_FUM_BESOIN_REALISE

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_COEF_INTERPLANTING") || filter.UsedFields.Contains("PARC_FUM_BESOIN_REALISE"))) {
						#region Requête SQL
						// Reference rows are keyed by CriteriaValue1, which holds the text form of
						// a list value id, hence the CAST of the id to varchar(36). The list value
						// must be of the InterplantingCoeff kind and be linked to this plot.
						sqlQuery = @"SELECT 
										FRD.ReferenceValue AS PARC_FUM_COEF_INTERPLANTING
									FROM 
										PV.FertiReferenceData FRD
										INNER JOIN PV.FertiListData FLD ON (CAST(FLD.Id AS varchar(36)) = FRD.CriteriaValue1)
										INNER JOIN PV.FertiPlot_FertiListData FP_FLD ON FP_FLD.FertiListDataId = FLD.Id
									WHERE FLD.FertiListDataKindId =  @FertiListDataKindId
									AND FP_FLD.DomainId = @DomainId AND FP_FLD.FertiPlotId = @FertiPlotId
								";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The InterplantingCoeff kind selects both the list value and the
						// reference row.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.InterplantingCoeff)));

						dataReader = sqlCommand.ExecuteReader();
						// Only the first row is used.
						if (dataReader.Read()) {
							// The text is parsed with the invariant culture, so a decimal point is
							// expected whatever the server culture. A null or empty value leaves
							// the default of 1 only when no row is returned.
							interplantingCoeff = Convert.ToDecimal(SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_COEF_INTERPLANTING"), CultureInfo.InvariantCulture);
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_BESOIN_REALISE / PARC_FUM_COEF_BESOIN_REALISE

					// The realized need depends on meadowMethodIsInclusive. That is why the
					// inclusive-method block above also runs when PARC_FUM_BESOIN_REALISE is
					// requested.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_BESOIN_REALISE"))) {
						// The whole block, coefficient included, runs only when
						// PARC_FUM_BESOIN_REALISE is requested or UsedFields is null. A report
						// asking only for PARC_FUM_COEF_BESOIN_REALISE prints that coefficient as
						// 0.
						string fertiCropNeedsKindCode = string.Empty;
						// Starts at 1, so that a division by it cannot divide by zero when the
						// plot row was not read.
						decimal surfaceHa = 1;
						// The N method's formula code and the stored N results decide where the
						// realized need comes from.
						string mainFormulaCode = string.Empty;
						decimal? meadowIncDoseBeforeIntake = 0;
						decimal? inclusiveDoseBeforeIntakeCrop = 0;
						decimal? needsCoeff = 0;
						decimal? cropNeeds = 0;
						// Starts as the plot's own objective yield. The harvested or realized
						// yield may replace it before the engine runs.
						decimal? objectiveYield = 0;
						decimal? realizedYield = 0;
						decimal totalHarvestQuantity = 0;
						// The engine input is filled from the plot and then run for CropNeeds
						// only. Its output gives the need and its coefficients for formulas that
						// do not store them.
						FertiEngineData fertiEngineData = new FertiEngineData();

						#region Requête SQL
						// One ferti plot row, joined to its crop, variety, soil, location, N
						// method, stored N result and several list values. The outer joins on list
						// links can produce more than one row, and only the first is read.
						// PV.GetFertiReferenceValue receives the code from @FertiCropNeedsKindCode
						// and the crop's FertiCropId as text, and returns the need-kind code
						// compared further down.
						sqlQuery = @"SELECT 
									PV.Crop.CropId,
									PV.FertiCrop.Code AS FertiCropCode,
									PV.Crop.FertiCropId,
									PV.FertiPlot.PlotId,
									PV.HarvestYear.YearId,
									(PV.Plot.Surface / 10000) AS SurfHa,
									NationalVariety.VarietyId,
									NationalVariety.Code AS VarietyCode,
									PV.FertiPlot.SoilKindId,
									PV.SoilKind.Code AS SoilCode,
									PV.FertiPlot.CityId,
									PV.RegionLevel2.LocationId AS R2LocationId,
									PV.RegionLevel2.Code AS R2Code,
									PV_System.RegionLevel1.LocationId AS R1LocationId,
									PV_System.RegionLevel1.Code AS R1Code,
									PV.FertiPlot.HaulmStrippingDate,
									PV.FertiPlot.SowingDate,
									PV.FertiPlot.IsIrrigated,
									PV.GetFertiReferenceValue(@FertiCropNeedsKindCode, CAST(PV.Crop.FertiCropId AS nvarchar(36)), @LanlavikDomainId, @DomainId) AS FertiCropNeedsKindCode,
									PV.FertiMethod.MainFormulaCode,
									PV.FertiPlotResult.MeadowIncDoseBeforeIntake,
									PV.FertiPlotResult.InclusiveDoseBeforeIntakeCrop,
                                    PV.FertiPlotResult.NeedsCoeff,
                                    PV.FertiPlotResult.CropNeeds,
                                    PV.FertiPlot.ObjectiveYield,
                                    FertiListData_1.Code as VarietyOutlet,
                                    PV.Plot.RealizedYield,
                                    FLD_Cof.Id AS CornFemaleOccupancyCoeffLabelId,
                                    FLD_CofCz.Id AS RapeFemaleOccupancyCoeffLabelId
							   FROM
									PV.FertiPlot
									INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.FertiPlot.DomainId AND PV.Plot.Id = PV.FertiPlot.PlotId)
									INNER JOIN PV.HarvestYear ON (PV.HarvestYear.DomainId = PV.FertiPlot.DomainId AND PV.HarvestYear.Id = PV.FertiPlot.HarvestYearId)
									LEFT OUTER JOIN PV.Crop ON (PV.Crop.DomainId = PV.FertiPlot.DomainId AND PV.Crop.CropId = PV.Plot.CropId)
									LEFT OUTER JOIN PV.FertiCrop ON (PV.FertiCrop.Id = PV.Crop.FertiCropId)
									LEFT OUTER JOIN PV.SoilKind ON ( PV.SoilKind.Id = PV.FertiPlot.SoilKindId)
									LEFT OUTER JOIN PV.City ON (PV.City.Id = PV.FertiPlot.CityId)
									LEFT OUTER JOIN PV.RegionLevel2 ON (PV.RegionLevel2.LocationId = PV.City.RegionLevel2LocationId)
									LEFT OUTER JOIN PV_System.RegionLevel1 ON (PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId)
									LEFT OUTER JOIN PV.Variety ON (PV.Variety.DomainId = PV.FertiPlot.DomainId AND PV.Variety.VarietyId = PV.Plot.VarietyId)
									LEFT OUTER JOIN PV.Variety AS NationalVariety ON (NationalVariety.VarietyId = PV.Variety.NationalVarietyId)
									LEFT OUTER JOIN PV.FertiPlotResult ON (PV.FertiPlotResult.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlotResult.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlotResult.FertiElementId = @FertiElementNId)
                                    LEFT OUTER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlot_FertiListData.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId1)
                                    LEFT OUTER JOIN PV.FertiListData AS FertiListData_1 ON (FertiListData_1.Id = PV.FertiPlot_FertiListData.FertiListDataId)
                                    LEFT OUTER JOIN PV.FertiPlot_FertiMethod ON PV.FertiPlot_FertiMethod.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlot_FertiMethod.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlot_FertiMethod.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementNId)
                                    LEFT OUTER JOIN PV.FertiMethod ON PV.FertiPlot_FertiMethod.FertiMethodId = PV.FertiMethod.Id
                                    LEFT OUTER JOIN PV.FertiPlot_FertiListData FPFLD_Cof ON (FPFLD_Cof.FertiPlotId = PV.FertiPlot.Id AND FPFLD_Cof.DomainId = PV.FertiPlot.DomainId AND FPFLD_Cof.FertiListDataKindId = @FPFLD_CofId)
                                    LEFT OUTER JOIN PV.FertiListData AS FLD_Cof ON (FLD_Cof.Id = FPFLD_Cof.FertiListDataId)
                                    LEFT OUTER JOIN PV.FertiPlot_FertiListData FPFLD_CofCz ON (FPFLD_CofCz.FertiPlotId = PV.FertiPlot.Id AND FPFLD_CofCz.DomainId = PV.FertiPlot.DomainId AND FPFLD_CofCz.FertiListDataKindId = @FPFLD_CofCzId)
                                    LEFT OUTER JOIN PV.FertiListData AS FLD_CofCz ON (FLD_CofCz.Id = FPFLD_CofCz.FertiListDataId)
							   WHERE
									(PV.FertiPlot.DomainId = @DomainId AND PV.FertiPlot.Id = @FertiPlotId) 
                            ";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// This is the reference code passed to PV.GetFertiReferenceValue, not a
						// column name.
						sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FertiCropNeedsKindCode", "TypeDeBesoinN", false));
						// The N element id restricts both the stored result and the method join to
						// N.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementNId", GetFertiElementId(FertiElements.N)));
						// The VarietyOutlet, InterplantingCoeff and RapeFemaleOccupancyCoeff kinds
						// pick the list values handed to the engine.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId1", GetFertiListDataKindId(FertiListDataKind.VarietyOutlet)));
						// The list value linked with the InterplantingCoeff kind is what the
						// engine receives as CornFemaleOccupancyCoeffLabel.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FPFLD_CofId", GetFertiListDataKindId(FertiListDataKind.InterplantingCoeff)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FPFLD_CofCzId", GetFertiListDataKindId(FertiListDataKind.RapeFemaleOccupancyCoeff)));

						dataReader = sqlCommand.ExecuteReader();
						// With no row, the engine input keeps only the fields set after this read,
						// and the engine still runs below.
						if (dataReader.Read()) {
							Guid cropId = SqlQueryService.GetGuidFromDataReader(dataReader, "CropId");
							Guid plotId = SqlQueryService.GetGuidFromDataReader(dataReader, "PlotId");
							Guid? varietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "VarietyId");
							string varietyCode = SqlQueryService.GetStringFromDataReader(dataReader, "VarietyCode");
							Guid? soilKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SoilKindId");
							string soilCode = SqlQueryService.GetStringFromDataReader(dataReader, "SoilCode");
							Guid? fertiCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "FertiCropId");
							string fertiCropCode = SqlQueryService.GetStringFromDataReader(dataReader, "FertiCropCode");
							// yearId is the YearId of the ferti plot's own harvest year.
							int yearId = SqlQueryService.GetIntFromDataReader(dataReader, "YearId");
							Guid? cityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CityId");
							DateTime? haulmStrippingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "HaulmStrippingDate", DateTimeKind.Unspecified);
							DateTime? plotSowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "SowingDate", DateTimeKind.Unspecified);
							string regionLevel1Code = SqlQueryService.GetStringFromDataReader(dataReader, "R1Code");
							string regionLevel2Code = SqlQueryService.GetStringFromDataReader(dataReader, "R2Code");
							Guid regionLevel1LocationId = SqlQueryService.GetGuidFromDataReader(dataReader, "R1LocationId");
							Guid regionLevel2LocationId = SqlQueryService.GetGuidFromDataReader(dataReader, "R2LocationId");
							// Stored as a small integer. Only the value 1 becomes true for the
							// engine.
							short isIrrigated = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsIrrigated");
							fertiCropNeedsKindCode = SqlQueryService.GetStringFromDataReader(dataReader, "FertiCropNeedsKindCode");
							// SurfHa is Plot.Surface divided by 10,000, so 40,000 gives 4 ha.
							surfaceHa = SqlQueryService.GetDecimalFromDataReader(dataReader, "SurfHa");
							mainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, "MainFormulaCode");
							meadowIncDoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowIncDoseBeforeIntake");
							inclusiveDoseBeforeIntakeCrop = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InclusiveDoseBeforeIntakeCrop");
							needsCoeff = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NeedsCoeff");
							cropNeeds = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropNeeds");
							objectiveYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYield");
							string varietyOutlet = SqlQueryService.GetStringFromDataReader(dataReader, "VarietyOutlet");
							realizedYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RealizedYield");

							// Used only for the 29 February handling of the two dates below.
							CommonRule commonRule = new CommonRule();
							fertiEngineData.CityId = cityId;
							fertiEngineData.CropId = cropId;
							fertiEngineData.PlotId = plotId;
							fertiEngineData.FertiEngineDataIn = new FertiEngineDataIn();
							// This is the harvest year from the filter, or Guid.Empty when none
							// was given. It is not the plot's own harvest year.
							fertiEngineData.FertiEngineDataIn.HarvestYear.Id = harvestYearId;
							// Value is the year number of the ferti plot's own harvest year, while
							// the Id set just above comes from the filter.
							fertiEngineData.FertiEngineDataIn.HarvestYear.Value = yearId;
							fertiEngineData.FertiEngineDataIn.PlotDataValue.Id = plotId;
							fertiEngineData.FertiEngineDataIn.Crop.Id = fertiCropId;
							fertiEngineData.FertiEngineDataIn.Crop.Value = fertiCropCode;
							// The engine receives two crop ids: the FertiCropId with its code as
							// Crop, and the plot's CropId as CropDataValue.
							fertiEngineData.FertiEngineDataIn.CropDataValue.Value = cropId;
							fertiEngineData.FertiEngineDataIn.Variety.Id = varietyId;
							fertiEngineData.FertiEngineDataIn.Variety.Value = varietyCode;
							fertiEngineData.FertiEngineDataIn.CityDataValue.Value = cityId;
							// The second region level is passed as the department, and the first
							// as RegionLevel1.
							fertiEngineData.FertiEngineDataIn.Department.Id = regionLevel2LocationId;
							fertiEngineData.FertiEngineDataIn.Department.Value = regionLevel2Code;
							fertiEngineData.FertiEngineDataIn.RegionLevel1.Id = regionLevel1LocationId;
							fertiEngineData.FertiEngineDataIn.RegionLevel1.Value = regionLevel1Code;
							fertiEngineData.FertiEngineDataIn.SoilKind.Id = soilKindId;
							fertiEngineData.FertiEngineDataIn.SoilKind.Value = soilCode;
							fertiEngineData.FertiEngineDataIn.IsIrrigated.Value = (isIrrigated == 1);
							// Provisional value. The harvest query and the realized yield below
							// can replace it.
							fertiEngineData.FertiEngineDataIn.ObjectiveYield.Value = objectiveYield;
							fertiEngineData.FertiEngineDataIn.VarietyOutlet.Value = varietyOutlet;
							// Ids of the linked list values, or null when the plot has no link of
							// that kind.
							fertiEngineData.FertiEngineDataIn.CornFemaleOccupancyCoeffLabel.Id = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CornFemaleOccupancyCoeffLabelId");
							fertiEngineData.FertiEngineDataIn.RapeFemaleOccupancyCoeffLabel.Id = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "RapeFemaleOccupancyCoeffLabelId");

							// 29 February is passed through CommonRule before reaching the engine.
							// Missing dates leave the engine fields unset.
							if (haulmStrippingDate.HasValue)
								fertiEngineData.FertiEngineDataIn.HaulmStrippingDate.Value = commonRule.Replace29February(haulmStrippingDate);
							if (plotSowingDate.HasValue)
								fertiEngineData.FertiEngineDataIn.SowingDate.Value = commonRule.Replace29February(plotSowingDate);
						}
						// The plot reader is closed before the harvest query runs on the same
						// connection.
						dataReader.Close();

						#region Requête SQL
						// The main-product harvest quantity of the plot's own harvest year is
						// summed over the actions with the Done status. The sum is then turned
						// into a yield per hectare.
						sqlQuery = @"SELECT 
									PV.FertiPlot.PlotId,
									SUM(PV.ActionSupport_HarvestMovement.Quantity) AS TOTAL_QTY
							   FROM
									PV.FertiPlot
									INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.FertiPlot.DomainId AND PV.Plot.Id = PV.FertiPlot.PlotId)
                                    LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.Plot.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.Plot.SupportId)
									INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.Plot.DomainId AND PV.Action.Id = PV.ActionSupport_HarvestMovement.ActionId AND PV.Action.HarvestYearId = PV.FertiPlot.HarvestYearId)
									INNER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.ActionSupport_HarvestMovement.HarvestId)
									INNER JOIN PV_System.HarvestKind  ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id
							   WHERE
									(PV.FertiPlot.DomainId = @DomainId AND PV.FertiPlot.Id = @FertiPlotId)
									AND
									PV.Harvest.HarvestKindId = @HarvestKindId
									AND
									PV.Action.DomainId = @DomainId
									AND
									PV.Action.ActionStatusId = @ActionStatusId 
								GROUP BY 
									PV.FertiPlot.PlotId
								";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The main-product kind id is the enum's string value, parsed as an
						// integer with the invariant culture.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(HarvestKinds.MainProduct), CultureInfo.InvariantCulture)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));

						dataReader = sqlCommand.ExecuteReader();
						// PV.Action is inner-joined after the outer join to the harvest movements.
						// A plot with no harvest movement from a completed action therefore gives
						// no group and no row, and the objective yield stays as read above.
						if (dataReader.Read()) {
							// The default of 0 applies when TOTAL_QTY has no value.
							totalHarvestQuantity = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "TOTAL_QTY", 0);
							// The harvested total per hectare replaces the objective yield read
							// above whenever the sum query returns a row. Example: 120 over 4 ha
							// gives 30.
							fertiEngineData.FertiEngineDataIn.ObjectiveYield.Value = totalHarvestQuantity / surfaceHa;
						}
						dataReader.Close();

						// When no harvest was found but a realized yield is stored, the realized
						// yield becomes the objective. A null realizedYield makes this comparison
						// false.
						if (totalHarvestQuantity == 0 && realizedYield > 0)
							fertiEngineData.FertiEngineDataIn.ObjectiveYield.Value = realizedYield;

						FertiElements fertiElement = FertiElements.N;
						// The engine computes only the fields listed. NeedsCoeff and its variants
						// are read below from the same run.
						FertiEngineBase fertiEngine = FertiFactory.GetEngine(false);
						// The plot id is stored on the engine data and also passed to Calc.
						fertiEngineData.FertiPlotId = fertiPlotId;
						List<string> calculatedFields = new List<string>() { "CropNeeds" };
						// After Calc, FertiEngineDataOut is read for CropNeeds and for the
						// coefficient variants. Nothing else in this method uses the engine.
						fertiEngine.Calc(fertiPlotId, fertiElement, fertiEngineData, calculatedFields);

						// Meadow formulas take the stored need: the inclusive dose before intake
						// when the method is inclusive, the crop needs otherwise. Inclusive
						// formulas take the inclusive dose before intake. Every other formula
						// takes the need just computed by the engine.
						if (mainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie || mainFormulaCode == "F_X_GBRET_PRAIRIE") {
							// F_X_GBRET_PRAIRIE is compared as a literal string, while the other
							// formula codes come from FertiMainFormulaCode.
							if (meadowMethodIsInclusive == 1)
								achievedNeed = meadowIncDoseBeforeIntake;
							else
								achievedNeed = cropNeeds;
						} else if (mainFormulaCode == FertiMainFormulaCode.F_X_Forfaitaire || mainFormulaCode == FertiMainFormulaCode.F_X_Autre_F || mainFormulaCode == FertiMainFormulaCode.F_X_Autre_F_Inter_N) {
							// Example: a plot with the F_X_Forfaitaire formula prints
							// InclusiveDoseBeforeIntakeCrop, even when the engine returned a
							// different CropNeeds.
							achievedNeed = inclusiveDoseBeforeIntakeCrop;
						} else {
							achievedNeed = fertiEngineData.FertiEngineDataOut.CropNeeds;
						}

						// The need kind is read from the reference data for the crop. An empty
						// code, or a code not handled here, prints no coefficient.
						if (string.IsNullOrEmpty(fertiCropNeedsKindCode)) {
							achievedNeedCoeff = null;
						} else if (fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPORTIONAL)) {
							// PROPORTIONAL uses only the general coefficient, with no fallback.
							achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
						} else if (fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPVARDEPT)) {
							// The variety and geography coefficient takes priority, and the
							// general coefficient is the fallback.
							if (fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarietyGeography.HasValue)
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarietyGeography;
							else
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
						} else if (fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPVARIETY)) {
							// These are tried in this order: quality by variety, then by variety,
							// then durum wheat, and finally the general coefficient.
							if (fertiEngineData.FertiEngineDataOut.NeedsCoeffQualityByVariety.HasValue)
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffQualityByVariety;
							else if (fertiEngineData.FertiEngineDataOut.NeedsCoeffByVariety.HasValue)
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByVariety;
							else if (fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarDurumWheat.HasValue)
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarDurumWheat;
							else
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
						} else if (fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPVARYIELDDEPT)) {
							// When neither the variety, yield and geography coefficient nor the
							// general one is set, the fixed value 0.025 is printed.
							if (fertiEngineData.FertiEngineDataOut.NeedsCoefByVarietyYieldGeography.HasValue)
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoefByVarietyYieldGeography;
							else if (fertiEngineData.FertiEngineDataOut.NeedsCoeff.HasValue)
								achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
							else
								achievedNeedCoeff = 0.025m;
						} else if (fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPYIELD)) {
							// PROPYIELD has no fallback either. A missing NeedsCoeffByYield prints
							// null.
							achievedNeedCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByYield;
						} else if (fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.MEADOW)) {
							// The meadow kind prints the coefficient stored on the plot result,
							// not one recomputed by the engine.
							achievedNeedCoeff = needsCoeff;
						} else {
							achievedNeedCoeff = null;
						}
					}
					#endregion

					// These two are shared by the N, P2O5 and K2O export blocks. The P and K
					// blocks look up the meadow export by the destination chosen in the N block.
					// If the N block did not run, cropDestinationId stays 0 and the dictionary
					// stays empty, so no meadow P or K export is read.
					Dictionary<string, decimal> harvestDestinationCodes = new Dictionary<string, decimal>();
					// Set only in the pasture branch of the N export block. The non-pasture branch
					// passes the crop's own destination to GetExportsN instead.
					int cropDestinationId = 0;

					#region Objet PARC_FUM_EXPORTATION_KgN_PAR_UNITE_RDT
					
					// One block serves the N exports, the destination name and id, the
					// farming-mode flag and the residue flag. Asking for any one of them runs all
					// of it.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EXPORTATION_KgN_PAR_UNITE_RDT") 
						|| filter.UsedFields.Contains("PARC_FUM_EXPORTATION_KgN_PAR_UNITE_RDT_RESIDUS") 
						|| filter.UsedFields.Contains("PARC_FUM_DESTINATION") || filter.UsedFields.Contains("PARC_FUM_IDT_DESTINATION")
						|| filter.UsedFields.Contains("PARC_FUM_A_UN_MODE_EXPL") || filter.UsedFields.Contains("PARC_FUM_CULT_A_EXPORTATION_N_RDT_PROD_PRINC_ET_RESIDUS"))) {

						// Out values of GetCropExport. The botanical species code decides the
						// pasture branch, and the crop's destination id is used only outside that
						// branch.
						string botanicalSpeciesCode;
						int? exportCropDestinationId;
						// hasNExportWithResidues is written again by the P2O5 and K2O calls below,
						// so the printed flag comes from the last of these blocks that ran.
						BusinessResult<CropExport> cropExportResult = GetCropExport(connectLocal, null, fertiPlotId, out botanicalSpeciesCode, out exportCropDestinationId, out hasNExportWithResidues, FertiElements.N);
						// Merge carries any messages from the lookup into the caller's result.
						businessResult.Merge(cropExportResult);
						CropExport cropExport = cropExportResult.Value;

						// Pasture species take their destination from the farming modes chosen on
						// the plot. Other species take it from the crop export itself.
						if (FertilizingRule.IsPPFPastureFertilizationSpecies(botanicalSpeciesCode)) {
							// Null codes mean that no mode of that kind is set on the plot.
							string meadowFarmingMode1Code = null;
							string meadowFarmingMode2Code = null;
							string meadowFarmingMode3Code = null;
							string meadowFarmingMode4Code = null;
							// Distribution rates of the first three modes, read from the ferti
							// plot row.
							decimal? fmCoeff1 = null;
							decimal? fmCoeff2 = null;
							decimal? fmCoeff3 = null;

							// The condition on PV.FertiPlot_FertiListData.FertiPlotId in the WHERE
							// makes that outer join act as an inner one. A plot with no list link
							// returns no row, and the dictionary stays empty.
							sqlQuery = @" SELECT 
												PV.FertiPlot.Id,
												PV.FertiPlot.ObjectiveYieldDistribRate1,
												PV.FertiPlot.ObjectiveYieldDistribRate2,
												PV.FertiPlot.ObjectiveYieldDistribRate3,
												FertiListData_1.Code as Code1,
												FertiListData_2.Code as Code2,
												FertiListData_3.Code as Code3,
                                                FertiListData_4.Code as Code4
										FROM
												PV.FertiPlot
												LEFT OUTER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlot_FertiListData.DomainId = PV.FertiPlot.DomainId)
												LEFT OUTER JOIN PV.FertiListData AS FertiListData_1 ON (FertiListData_1.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId1)
												LEFT OUTER JOIN PV.FertiListData AS FertiListData_2 ON (FertiListData_2.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId2)
												LEFT OUTER JOIN PV.FertiListData AS FertiListData_3 ON (FertiListData_3.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId3)
                                                LEFT OUTER JOIN PV.FertiListData AS FertiListData_4 ON (FertiListData_4.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId4)
										WHERE
												PV.FertiPlot_FertiListData.FertiPlotId =  @FertiPlotId
												AND
												PV.FertiPlot.DomainId = @DomainId";

							sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);
							sqlCommand.Parameters.Clear();
							sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
							// The first three kinds are the farming modes also read by the
							// farming-mode block. The fourth is GbRetourneMode, which the GBRET
							// pasture-use block also prints.
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId1", GetFertiListDataKindId(FertiListDataKind.OAD_ModeExpl)));
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId2", GetFertiListDataKindId(FertiListDataKind.OAD_ModeExplA2)));
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId3", GetFertiListDataKindId(FertiListDataKind.OAD_ModeExplA3)));
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId4", GetFertiListDataKindId(FertiListDataKind.GbRetourneMode)));

							dataReader = sqlCommand.ExecuteReader();

							// The query returns one row per list entry of the plot. In each row at
							// most one of the four outer joins matches, so each code is non-null
							// on only one row. The distribution rates are read again on every row,
							// so the values of the last row are kept.
							while (dataReader.Read()) {
								fmCoeff1 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate1");
								fmCoeff2 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate2");
								fmCoeff3 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate3");

								meadowFarmingMode1Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code1");
								meadowFarmingMode2Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code2");
								meadowFarmingMode3Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code3");
								meadowFarmingMode4Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code4");

								// Dictionary.Add throws ArgumentException if the same code is met
								// a second time, so each code must appear only once among the
								// plot's modes.
								if (meadowFarmingMode1Code != null) {
									if (fmCoeff1 == null)
										fmCoeff1 = 0;
									// A missing rate counts as 0, so a mode with no rate only wins
									// the yield comparison when every rate is 0.
									harvestDestinationCodes.Add(meadowFarmingMode1Code, fmCoeff1.Value);
									// The flag is set by whichever of the four codes is found
									// first.
									hasFarmingMode = 1;
								}

								if (meadowFarmingMode2Code != null) {
									if (fmCoeff2 == null)
										fmCoeff2 = 0;
									harvestDestinationCodes.Add(meadowFarmingMode2Code, fmCoeff2.Value);
									hasFarmingMode = 1;
								}

								if (meadowFarmingMode3Code != null) {
									if (fmCoeff3 == null)
										fmCoeff3 = 0;
									harvestDestinationCodes.Add(meadowFarmingMode3Code, fmCoeff3.Value);
									hasFarmingMode = 1;
								}
								
								if (meadowFarmingMode4Code != null) {
									// The fourth mode has no distribution rate and is given a
									// weight of 1 in the comparison.
									harvestDestinationCodes.Add(meadowFarmingMode4Code, 1);
									hasFarmingMode = 1;
								}
							}
							dataReader.Close();

							// Stays null in the pasture-code case below, where the destination id
							// is set directly without a code.
							string destinationCodeToUse = null;
							// With no code, cropDestinationId stays 0 and the N export stays 0.
							if (harvestDestinationCodes.Count > 0) {
								// When exactly one farming mode is set, that mode is used
								// directly.
								if (harvestDestinationCodes.Count == 1) {
									// Un seul mode d'exploitation, on prend ce mode.
									destinationCodeToUse = new List<string>(harvestDestinationCodes.Keys)[0];
									// GetCropDestinationId maps a farming-mode code to a crop
									// destination id.
									cropDestinationId = GetCropDestinationId(destinationCodeToUse);
								} else if (!string.IsNullOrEmpty(new List<string>(harvestDestinationCodes.Keys).Find(
									(item => ((item == MeadowFarmingModeCode.FASTROTATIONPASTURE)
										|| (item == MeadowFarmingModeCode.FREEINTENSIVEPASTURE)
										|| (item == MeadowFarmingModeCode.SLOWROTATIONPASTURE)
										|| (item == MeadowFarmingModeCode.FASTROTATIONGRAZING)
										|| (item == MeadowFarmingModeCode.SLOWROTATIONGRAZING)))))) {
									// When several modes are set and any of them is one of the
									// five pasture or grazing codes, the destination is fixed to
									// GrasslandShortGrassPasture whatever the rates, and the rate
									// comparison is skipped.
									cropDestinationId = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.GrasslandShortGrassPasture), CultureInfo.InvariantCulture);
								} else {

									// Otherwise the mode with the highest distribution rate is
									// kept. On an exact tie, the first mode met in the dictionary
									// keeps its place. Example: rates 0.6 and 0.4 keep the first
									// mode. Rates 0.5 and 0.5 go to the tie-break below.
									string destinationCodeByMostYield = string.Empty;
									// Starts at 0. The empty-name test below lets the first entry
									// win whatever its rate.
									decimal mostYieldValue = new decimal();
									foreach (KeyValuePair<string, decimal> destinationCode in harvestDestinationCodes) {
										string key = destinationCode.Key;
										decimal value = destinationCode.Value;

										// The strict comparison keeps the earlier mode when the
										// rates are equal.
										if ((string.IsNullOrEmpty(destinationCodeByMostYield)) || value > mostYieldValue) {
											destinationCodeByMostYield = key;
											mostYieldValue = value;
										}
									}

									// On vérifie les égalités des pourcentages.
									if (new List<decimal>(harvestDestinationCodes.Values).FindAll(item => item.Equals(mostYieldValue)).Count > 1) {
										// Certaines valeurs sont égales, on retient celle avec l'exportation en N la plus faible.
										decimal? minExportValue = null;
										// Among the modes tied at the highest rate, those whose
										// destination has no meadow export are skipped. Example:
										// two tied modes with N exports of 3.2 and 2.8 keep the
										// second.
										foreach (KeyValuePair<string, decimal> destinationCode in harvestDestinationCodes) {
											string key = destinationCode.Key;

											if (destinationCode.Value.Equals(mostYieldValue)) {
												decimal exportValueToCompare;
												MeadowExport meadowExport;
												int destinationId = 0;
												destinationId = GetCropDestinationId(key);
												meadowExport = cropExport.MeadowExports.Find(item => item.CropDestinationId == destinationId);
												if (meadowExport != null) {
													exportValueToCompare = meadowExport.MeadowExportNValue.Value;
													// Only a strictly lower value replaces the current
													// choice, so on equal exports the earlier mode
													// stays.
													if ((minExportValue != null) && (!(exportValueToCompare < (decimal)minExportValue)))
														continue;
													minExportValue = exportValueToCompare;
													destinationCodeToUse = key;
												}
											}
										}
										// If none of the tied modes has a meadow export, the first
										// key of the dictionary is used.
										if (string.IsNullOrEmpty(destinationCodeToUse))
											destinationCodeToUse = new List<string>(harvestDestinationCodes.Keys)[0];

									} else {
										destinationCodeToUse = destinationCodeByMostYield;
									}

									// The chosen code is mapped to its destination id once,
									// whichever way it was picked.
									cropDestinationId = GetCropDestinationId(destinationCodeToUse);
								}

								// A destination with no matching meadow export leaves the N export
								// at 0.
								MeadowExport meadowExportResult = cropExport.MeadowExports.Find((item => item.CropDestinationId == cropDestinationId));
								if (meadowExportResult != null) {
									// The P2O5 and K2O blocks later look up the same meadow export
									// row through cropDestinationId.
									exportNPerYieldUnit = meadowExportResult.MeadowExportNValue.Value;
								}
							}
						} else {
							// Non-pasture species take the N export for the main product and for
							// residues from the crop export, with the residue flag and the crop's
							// own destination.
							GetExportsN(cropExport, hasNExportWithResidues, exportCropDestinationId, out exportNPerYieldUnit, out exportNResiduesPerYieldUnit);
						}

						#region Requete SQL
						// This looks up the localised name of the chosen destination. For pasture
						// species without farming modes, cropDestinationId is still 0 here and
						// normally no row comes back, so the name stays empty and the id stays 0.
						sqlQuery = @" SELECT
											" + SqlQueryService.GetResourceStringFromTarget("PV_System.CropDestination.NameResourceId", "PARC_FUM_DESTINATION") + @",
											PV_System.CropDestination.Id
									 FROM
											PV_System.CropDestination
									 WHERE
											PV_System.CropDestination.DomainId = @LanlavikDomainId
											AND
											PV_System.CropDestination.Id = @CropDestinationId ";// LanlavikDomainId
						#endregion

						// GetResourceStringFromTarget builds the select expression for the
						// localised destination name under the alias PARC_FUM_DESTINATION.
						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						// In the non-pasture branch, cropDestinationId is also still 0 at this
						// point. The crop's own destination from GetCropExport goes only to
						// GetExportsN, not to this lookup.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CropDestinationId", cropDestinationId));

						dataReader = sqlCommand.ExecuteReader();
						// If several rows came back, the last one read would win.
						while (dataReader.Read()) {
							destinationName = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_DESTINATION");
							printedDestinationId = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_EXPORTATION_KgP2O5_PAR_UNITE_RDT

					// A separate GetCropExport call for P205 supplies the P2O5 export data. Its
					// out values replace those of the N block.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EXPORTATION_KgP2O5_PAR_UNITE_RDT")
						|| filter.UsedFields.Contains("PARC_FUM_EXPORTATION_KgP2O5_PAR_UNITE_RDT_RESIDUS"))) {

						string botanicalSpeciesCode;
						int? exportCropDestinationId;
						// hasNExportWithResidues is overwritten here and passed straight to
						// GetExportsP.
						BusinessResult<CropExport> cropExportResult = GetCropExport(connectLocal, null, fertiPlotId, out botanicalSpeciesCode, out exportCropDestinationId, out hasNExportWithResidues, FertiElements.P205);
						businessResult.Merge(cropExportResult);
						CropExport cropExport = cropExportResult.Value;
												
						// Pasture species reuse the destination picked in the N export block and
						// get no residue export for P2O5.
						if (FertilizingRule.IsPPFPastureFertilizationSpecies(botanicalSpeciesCode)) {
							if (harvestDestinationCodes.Count > 0) {
								MeadowExport meadowExportResult = cropExport.MeadowExports.Find((item => item.CropDestinationId == cropDestinationId));
								if (meadowExportResult != null) {
									// This reads MeadowExportPValue from the export row of the
									// destination the N block chose.
									exportP2O5PerYieldUnit = meadowExportResult.MeadowExportPValue.Value;
								}
							}
						} else {
							// Non-pasture species get both the main-product and the residue P2O5
							// exports.
							GetExportsP(cropExport, hasNExportWithResidues, exportCropDestinationId, out exportP2O5PerYieldUnit, out exportP2O5ResiduesPerYieldUnit);
						}
					}
					#endregion

					#region Objet PARC_FUM_EXPORTATION_KgK2O_PAR_UNITE_RDT

					// Same steps as the P2O5 block, for the K20 element.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EXPORTATION_KgK2O_PAR_UNITE_RDT")
						|| filter.UsedFields.Contains("PARC_FUM_EXPORTATION_KgK2O_PAR_UNITE_RDT_RESIDUS"))) {
						
						string botanicalSpeciesCode;
						int? exportCropDestinationId;
						// hasNExportWithResidues is overwritten once more. When this block runs,
						// its value is the one printed.
						BusinessResult<CropExport> cropExportResult = GetCropExport(connectLocal, null, fertiPlotId, out botanicalSpeciesCode, out exportCropDestinationId, out hasNExportWithResidues, FertiElements.K20);
						businessResult.Merge(cropExportResult);
						CropExport cropExport = cropExportResult.Value;
						
						// Pasture species reuse the destination picked in the N export block and
						// get no residue export for K2O.
						if (FertilizingRule.IsPPFPastureFertilizationSpecies(botanicalSpeciesCode)) {
							if (harvestDestinationCodes.Count > 0) {
								MeadowExport meadowExportResult = cropExport.MeadowExports.Find((item => item.CropDestinationId == cropDestinationId));
								if (meadowExportResult != null) {
									// This reads MeadowExportKValue from the export row of the
									// destination the N block chose.
									exportK2OPerYieldUnit = meadowExportResult.MeadowExportKValue.Value;
								}
							}
						} else {
							// Non-pasture species get both the main-product and the residue K2O
							// exports.
							GetExportsK(cropExport, hasNExportWithResidues, exportCropDestinationId, out exportK2OPerYieldUnit, out exportK2OResiduesPerYieldUnit);
						}
					}
					#endregion


					#region Objet OAD_RATTACHEMENT_VARIETE
					// The OAD variety is reached through PV.FertiPlot.FertiPlotOADId. When the
					// plot has none, the name comparison fails in both branches and 1 is returned.
					// A plot with no variety fails both outer tests and also gets 1.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("OAD_RATTACHEMENT_VARIETE"))) {

						#region Requête 

						// Two cases are tested. When the variety attaches to the crop through the
						// plot's own CropId, the first branch is taken. Otherwise the crop is
						// reached through the Plot and must also equal FertiCropId. Either way, 0
						// is returned when a variety of the same botanical species with the OAD
						// variety's name exists, and 1 is returned otherwise.
						sqlQuery =
								@"IF EXISTS (SELECT PV.Harvest.Name
                                            FROM PV.Variety 
                                                    INNER JOIN PV.Harvest ON Variety.VarietyId = PV.Harvest.Id 	AND PV.Harvest.DomainId = PV.Variety.DomainId
                                                    INNER JOIN PV.FertiPlot ON FertiPlot.Id = @FertiPlotId AND FertiPlot.VarietyId = Variety.VarietyId 	AND PV.FertiPlot.DomainId = PV.Variety.DomainId
                                                    INNER JOIN PV.Crop ON Crop.CropId = FertiPlot.CropId AND PV.Crop.DomainId = PV.Variety.DomainId
                                                    INNER JOIN PV.Harvest As HarverstCrop ON HarverstCrop.Id = PV.Crop.CropId AND PV.Harvest.DomainId = PV.Variety.DomainId
                                            WHERE PV.Variety.DomainId = @DomainId
                                                  )  
                                        IF EXISTS(SELECT PV.Harvest.Name
                                            FROM PV.Variety 
		                                            INNER JOIN PV.Harvest ON Variety.VarietyId = PV.Harvest.Id 	AND PV.Harvest.DomainId = PV.Variety.DomainId	
		                                            INNER JOIN PV.FertiPlot ON FertiPlot.Id = @FertiPlotId AND FertiPlot.VarietyId = Variety.VarietyId AND PV.FertiPlot.DomainId = PV.Variety.DomainId
		                                            INNEr JOIN PV.Crop ON Crop.CropId = FertiPlot.CropId AND PV.Crop.DomainId = PV.Variety.DomainId
		                                            INNER JOIN PV.Harvest As HarverstCrop ON HarverstCrop.Id = PV.Crop.CropId AND PV.Harvest.DomainId = PV.Variety.DomainId
		                                            LEFT OUTER JOIN PV.FertiPlotOAD ON PV.FertiPlotOAD.Id = PV.FertiPlot.FertiPlotOADId AND PV.FertiPlotOAD.DomainId = PV.Variety.DomainId
		                                            LEFT OUTER JOIN PV_System.FarmstarVariety ON (PV_System.FarmstarVariety.Id = PV.FertiPlotOAD.FarmstarVarietyId)                                                  
		                                    WHERE
		                                            PV.Variety.DomainId = @DomainId
                                                    AND PV.Harvest.BotanicalSpeciesId = HarverstCrop.BotanicalSpeciesId 
		                                            AND	PV.Harvest.Name = PV_System.FarmstarVariety.Name)
		                                    SELECT 0 as OAD_RATTACHEMENT_VARIETE
		                                    ELSE 
                                            SELECT 1 as OAD_RATTACHEMENT_VARIETE
                                        ELSE  IF EXISTS(SELECT PV.Harvest.Name
                                                FROM PV.Variety 
                                                        INNER JOIN PV.Harvest ON Variety.VarietyId = PV.Harvest.Id AND PV.Harvest.DomainId = PV.Variety.DomainId		 		
                                                        INNER JOIN PV.FertiPlot ON FertiPlot.Id = @FertiPlotId AND FertiPlot.VarietyId = Variety.VarietyId AND PV.FertiPlot.DomainId = PV.Variety.DomainId
                                                        INNER JOIN PV.Plot ON Plot.Id = FertiPlot.PlotId AND PV.Plot.DomainId = PV.Variety.DomainId           
                                                        INNEr JOIN PV.Crop ON Crop.CropId = Plot.CropId and Plot.CropId = FertiCropId AND PV.Crop.DomainId = PV.Variety.DomainId
                                                        INNER JOIN PV.Harvest As HarverstCrop ON HarverstCrop.Id = PV.Crop.CropId AND PV.Harvest.DomainId = PV.Variety.DomainId
                                                        LEFT OUTER JOIN PV.FertiPlotOAD ON PV.FertiPlotOAD.Id = PV.FertiPlot.FertiPlotOADId   AND PV.FertiPlotOAD.DomainId = PV.Variety.DomainId
                                                        LEFT OUTER JOIN PV_System.FarmstarVariety ON (PV_System.FarmstarVariety.Id = PV.FertiPlotOAD.FarmstarVarietyId)                                                  
                                                WHERE
                                                         PV.Variety.DomainId = @DomainId
                                                        AND PV.Harvest.BotanicalSpeciesId = HarverstCrop.BotanicalSpeciesId 
                                                        AND	PV.Harvest.Name = PV_System.FarmstarVariety.Name)
                                                SELECT 0 as OAD_RATTACHEMENT_VARIETE
                                                ELSE 
                                                SELECT 1 as OAD_RATTACHEMENT_VARIETE;";

						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						// Only the user's domain id and the plot id are needed, because every
						// other table is tied to the variety's domain.
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));

						dataReader = sqlCommand.ExecuteReader();
						// With no row returned, the value stays 0, the same as "attached".
						if (dataReader.Read()) {
							// 1 means no match was found, and 0 means a match exists.
							varietyLinkOad = SqlQueryService.GetIntFromDataReader(dataReader, "OAD_RATTACHEMENT_VARIETE");
						}

						dataReader.Close();
					}
					#endregion


					#region Objet PARC_FUM_MOY_RESIDUS / PARC_FUM_MOY_RESIDUS_NOM

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_MOY_RESIDUS") || filter.UsedFields.Contains("PARC_FUM_MOY_RESIDUS_NOM"))) {

						#region Requête sql
						// Code and name of the plot's list value of kind ExportationCoeff, read
						// from one row.
						sqlQuery = @" SELECT
											PV.FertiListData.Code AS PARC_FUM_MOY_RESIDUS,
                                            PV.FertiListData.Name As PARC_FUM_MOY_RESIDUS_NOM
									 FROM
											PV.FertiListData
											INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataKindId = PV.FertiListData.FertiListDataKindId AND PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id)
									 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.ExportationCoeff)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							residuesAverage = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_MOY_RESIDUS");
							residuesAverageName = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_MOY_RESIDUS_NOM");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_BIOMASSE_CIPAN / PARC_FUM_BIOMASSE_CIPAN_NOM

					// The block runs only when the code field PARC_FUM_BIOMASSE_CIPAN is requested
					// or UsedFields is null. Requesting only the name field leaves both values
					// empty. The list value is joined by id alone, and the kind is checked on the
					// link row.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_BIOMASSE_CIPAN"))) {
						#region Requête sql
						sqlQuery = @" SELECT
											PV.FertiListData.Code AS PARC_FUM_BIOMASSE_CIPAN,
                                            PV.FertiListData.Name AS PARC_FUM_BIOMASSE_CIPAN_NOM
									 FROM
											PV.FertiListData
												INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id )			
									 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The OAD_BiomCIPAN kind selects the link.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.OAD_BiomCIPAN)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							catchCropBiomass = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_BIOMASSE_CIPAN");
							catchCropBiomassName = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_BIOMASSE_CIPAN_NOM");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_CIPAN_REGULIER / PARC_FUM_CIPAN_REGULIER_NOM

					// Same shape as the biomass block, for the OAD_CIPANReg kind. The name is
					// loaded only together with the code.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_CIPAN_REGULIER"))) {

						#region Requête sql
						sqlQuery = @" SELECT
											PV.FertiListData.Code AS PARC_FUM_CIPAN_REGULIER,
                                            PV.FertiListData.Name AS PARC_FUM_CIPAN_REGULIER_NOM            
									 FROM
											PV.FertiListData
												INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id )			
									 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.OAD_CIPANReg)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							regularCatchCrop = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_CIPAN_REGULIER");
							regularCatchCropName = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_CIPAN_REGULIER_NOM");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1
					// Only the code is read, for the OAD_BiomN_1 kind.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1"))) {
						#region Requête sql
						sqlQuery = @" SELECT
											PV.FertiListData.Code AS PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1
									 FROM
											PV.FertiListData
												INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id )			
									 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId"; // DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.OAD_BiomN_1)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							catchCropBiomassPreviousYear = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1
					// The type is read as the name of the list value of kind
					// AgeRetournementPrairieYearMinus1.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1"))) {
						#region Requête sql
						sqlQuery = @" SELECT
											PV.FertiListData.Name AS PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1
									 FROM
											PV.FertiListData
											INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id )
									 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId"; // DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.AgeRetournementPrairieYearMinus1)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							pastureTurningTypePreviousYear = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1
					// Name of the list value of kind OAD_ExpN_1.
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1"))) {
						#region Requête sql
						sqlQuery = @" SELECT
											PV.FertiListData.Name AS PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1
									 FROM
											PV.FertiListData
													INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id )					
									 WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId"; // DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.OAD_ExpN_1)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							pastureUsePreviousYear = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1"))) {
						#region Requête sql
						// The FertiValueDataGroup name is preferred. The GBRET list value is used
						// only when that name is missing.
						sqlQuery = @"
SELECT ISNULL(FV.Name, FLD.Name) AS PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1
FROM PV.FertiPlot FP
    LEFT OUTER JOIN PV.FertiValueDataGroup FV ON FV.Id = FP.PreviousPastureAgeGpId AND FV.DomainId = @LanlavikDomainId
	/* Cas GBRET */
	LEFT OUTER JOIN PV.FertiPlot_FertiListData FP_FLD ON FP_FLD.FertiPlotId = FP.Id AND FP_FLD.FertiListDataKindId = @FertiListDataKindId AND FP_FLD.DomainId = FP.DomainId
	LEFT OUTER JOIN PV.FertiListData FLD ON FLD.Id = FP_FLD.FertiListDataId AND FLD.DomainId = @LanlavikDomainId
WHERE FP.DomainId = @DomainId
    AND FP.Id = @FertiPlotId "; // LanlavikDomainId, DomainId

						#endregion

						// The query starts from the plot itself, so a plot with no age value still
						// returns a row. ISNULL then yields null when neither source has a name.
						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The kind used for the GBRET list fallback.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.PrevPrairieRetourneAgeGb)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							pastureTurningAgePreviousYear = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1");
						}

						dataReader.Close();
					}
					#endregion

					#region Objet DOSE_AVT_HIVER

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("DOSE_AVT_HIVER"))) {
						#region Requête
						// The N doses of completed actions whose operation maps nationally to code
						// SEK or SEM are added up, counting only those that start before the
						// plot's N balance date. A plot with no matching action gets null, not 0.
						sqlQuery = @"SELECT SUM(ISNULL(PV.ActionSupport_Supply.ActionOrganicIntakeDoseN, 0)) + SUM(ISNULL(PV.ActionSupport_Supply.ActionMineralIntakeDoseN,0)) AS DOSE_AVT_HIVER
	                                FROM PV.Action
	                                    INNER  JOIN PV.Operation AS OpNational ON ((OpNational.Code = 'SEK' OR OpNational.Code = 'SEM')
																				   AND OpNational.DomainId = @LanlavikDomainId)
	                                    INNER  JOIN PV.Operation ON (Operation.NationalId = OpNational.Id
															         AND PV.Action.OperationId = Operation.Id  
															         AND PV.Action.ActionStatusId = 4
															         AND PV.Operation.DomainId = @DomainId)
	                                    INNER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = PV.Action.Id
																	    AND PV.ActionSupport.DomainId = @DomainId)
	                                    INNER JOIN PV.ActionSupply ON (PV.ActionSupply.ActionId = PV.Action.Id
															           AND PV.ActionSupply.DomainId = @DomainId)
	                                    INNER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.ActionId = PV.Action.Id
		                                                                    AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId
		                                                                    AND PV.ActionSupport_Supply.SupplyId = PV.ActionSupply.SupplyId
                                                                            AND PV.ActionSupport_Supply.DomainId = @DomainId)
	                                    INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId
												               AND PV.Plot.DomainId = @DomainId)
	                                    INNER JOIN PV.FertiPlot ON (PV.FertiPlot.PlotId = PV.Plot.Id
                                                                    AND PV.FertiPlot.HarvestYearId = PV.Action.HarvestYearId
															        AND PV.FertiPlot.DomainId = @DomainId)
                                WHERE PV.Action.StartingDate < PV.FertiPlot.NBalanceStartingDate
	                                AND PV.FertiPlot.Id = @FertiPlotId
	                                AND PV.Action.DomainId = @DomainId;";

						#endregion
						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						// AddWithValue infers the SQL type from the Guid value, while the other
						// blocks build the same parameter through CreateGuidParameter.
						sqlCommand.Parameters.AddWithValue("@FertiPlotId", fertiPlotId);

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							// A SUM without GROUP BY always returns one row, so this read always
							// finds one.
							doseBeforeWinter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DOSE_AVT_HIVER");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_EXPLOITATION_GBRET_PRAIRIE
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EXPLOITATION_GBRET_PRAIRIE"))) {
						#region Requête sql
						// Name of the list value of kind GbRetourneMode. The N export block reads
						// the same kind as a fourth farming mode.
						sqlQuery = @" SELECT
											PV.FertiListData.Name AS PARC_FUM_EXPLOITATION_GBRET_PRAIRIE
									 FROM
											PV.FertiListData
													INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id)
                                     WHERE
											PV.FertiPlot_FertiListData.DomainId = @DomainId
											AND
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId"; // DomainId

						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.GbRetourneMode)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							gbretPastureUse = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_EXPLOITATION_GBRET_PRAIRIE");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_LISTE_FREQUENCE_APPORT_GBRET_PRAIRIE
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_LISTE_FREQUENCE_APPORT_GBRET_PRAIRIE"))) {
						#region Requête sql
						// The GBRET frequency is a reference stored on PV.FertiPlot_Fertilizer,
						// not a list link. The kind is therefore checked on the list value itself.
						sqlQuery = @" SELECT
                        	PV.FertiListData.Name AS PARC_FUM_LISTE_FREQUENCE_APPORT_GBRET_PRAIRIE
                        FROM
                        	PV.FertiListData
                        	INNER JOIN PV.FertiPlot_Fertilizer ON (PV.FertiPlot_Fertilizer.GBRETOrganicIntakeFreqId = PV.FertiListData.Id)
                                                   WHERE
                        	PV.FertiPlot_Fertilizer.DomainId = @DomainId
                        	AND
                        	PV.FertiPlot_Fertilizer.FertiPlotId = @FertiPlotId
                        	AND
                        	PV.FertiListData.FertiListDataKindId = @FertiListDataKindId";

						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.GbretRetourneFrqOrgApp)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							gbretIntakeFrequency = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_LISTE_FREQUENCE_APPORT_GBRET_PRAIRIE");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_TAUX_LEGUMINEUSE_GBRET_PRAIRIE

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_TAUX_LEGUMINEUSE_GBRET_PRAIRIE"))) {
						#region Requête sql
						// Name of the list value of kind GbretLeguPercentLegVal that is linked to
						// the plot.
						sqlQuery = @" SELECT
											PV.FertiListData.Name AS PARC_FUM_TAUX_LEGUMINEUSE_GBRET_PRAIRIE
									 FROM
											PV.FertiListData
													INNER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiListDataId = PV.FertiListData.Id) 
                                     WHERE						
											PV.FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
											AND
											PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.GbretLeguPercentLegVal)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							gbretLegumeRate = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_TAUX_LEGUMINEUSE_GBRET_PRAIRIE");
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET"))) {
						#region Requête sql
						// List values of the user's domain and of the shared domain are both
						// accepted.
						sqlQuery = @"SELECT FertiListData.Name AS PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET
                                    FROM PV.FertiListData AS FertiListData
                                    INNER JOIN PV.FertiPlot_FertiListData AS FertiPlot_FertiListData ON (FertiPlot_FertiListData.FertiListDataId = FertiListData.Id)
                                    WHERE (FertiListData.DomainId = @DomainId OR FertiListData.DomainId = @LanlavikDomainId)
                                    AND FertiPlot_FertiListData.FertiPlotId = @FertiPlotId
                                    AND FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId ;";

						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						// AddWithValue types this parameter from the shared domain id value it is
						// given.
						sqlCommand.Parameters.AddWithValue("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId", GetFertiListDataKindId(FertiListDataKind.GbRetourneExpriYearMinus1)));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read())
							pastureUsePreviousYearGbret = SqlQueryService.GetStringFromDataReader(dataReader, "PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET");
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_INTERV_DOSE_ORGANIQUE_N_APPORTEE

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_INTERV_DOSE_ORGANIQUE_N_APPORTEE"))) {
						#region Requête sql
						// Each organic N dose is weighted by the share of the plot actually
						// worked. Example: a dose of 80 on 3 ha worked of a 4 ha plot counts as
						// 60.
						sqlQuery = @"
					SELECT
						SUM(ASS.ActionOrganicIntakeDoseN * (PV.ActionSupport.WorkedSurface / P.Surface)) PARC_FUM_INTERV_DOSE_ORGANIQUE_N_APPORTEE
					FROM
						PV.ActionSupport_Supply ASS
                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = ASS.ActionId AND PV.ActionSupport.SupportId = ASS.SupportId AND PV.ActionSupport.DomainId = ASS.DomainId)
						INNER JOIN PV.Plot P ON ASS.DomainId = P.DomainId AND ASS.SupportId = P.SupportId
                        INNER JOIN PV.FertiPlot FP ON P.DomainId = FP.DomainId AND P.Id = FP.PlotId
						INNER JOIN PV.Action A ON ASS.DomainId = A.DomainId AND ASS.ActionId = A.Id
					WHERE
						ASS.DomainId = @DomainId
						AND FP.Id = @FertiPlotId
                        AND A.ActionStatusId = @ActionStatusId
					"; //DomainId, FertiPlotId
						// The year condition, its parameter and the closing semicolon follow the
						// same pattern in both dose blocks.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND A.HarvestYearId = @HarvestYearId";
						sqlQuery += ";";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The status id here is the enum's integer value, while the other blocks
						// go through GetActionStatusesId.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActionStatuses.Done));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();
						// A SUM without GROUP BY always returns one row. With no matching action,
						// its value is NULL.
						if (dataReader.Read())
							organicNDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PARC_FUM_INTERV_DOSE_ORGANIQUE_N_APPORTEE");

						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_INTERV_DOSE_MINERALE_N_APPORTEE

					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_INTERV_DOSE_MINERALE_N_APPORTEE"))) {
						#region Requête sql
						// Applies the same weighting to ActionMineralIntakeDoseN. Example: a dose
						// of 50 on a plot worked over half its surface counts as 25.
						sqlQuery = @"
					SELECT
						SUM(ASS.ActionMineralIntakeDoseN * (PV.ActionSupport.WorkedSurface / P.Surface)) PARC_FUM_INTERV_DOSE_MINERALE_N_APPORTEE
					FROM
						PV.ActionSupport_Supply ASS
                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = ASS.ActionId AND PV.ActionSupport.SupportId = ASS.SupportId AND PV.ActionSupport.DomainId = ASS.DomainId)
						INNER JOIN pv.Plot P ON ASS.DomainId = P.DomainId AND ASS.SupportId = P.SupportId
                        INNER JOIN PV.FertiPlot FP ON P.DomainId = FP.DomainId AND P.Id = FP.PlotId
						INNER JOIN PV.Action A ON ASS.DomainId = A.DomainId AND ASS.ActionId = A.Id
					WHERE
						ASS.DomainId = @DomainId
						AND FP.Id = @FertiPlotId
                        AND A.ActionStatusId = @ActionStatusId
					"; //DomainId, FertiPlotId
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += " AND A.HarvestYearId = @HarvestYearId";
						sqlQuery += ";";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// As in the organic dose block, this is the enum's integer value.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActionStatuses.Done));
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();
						// Same single-row behaviour as the organic dose.
						if (dataReader.Read())
							mineralNDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PARC_FUM_INTERV_DOSE_MINERALE_N_APPORTEE");

						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_5_DERNIERS_APPORTS_ORGANIQUES
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("QUANTITE_PREMIER_APPORT_FUM") || filter.UsedFields.Contains("SURF_TRAV_PREMIER_APPORT_FUM") || filter.UsedFields.Contains("DATE_PREMIER_APPORT_FUM") || filter.UsedFields.Contains("TYPE_APPRO_PREMIER_APPORT_FUM") || filter.UsedFields.Contains("TENEUR_N_PREMIER_APPORT_FUM") || filter.UsedFields.Contains("COEFF_EFFICACITE_N_PREMIER_APPORT_FUM") || filter.UsedFields.Contains("QUANTITE_DEUXIEME_APPORT_FUM") || filter.UsedFields.Contains("SURF_TRAV_DEUXIEME_APPORT_FUM") || filter.UsedFields.Contains("DATE_DEUXIEME_APPORT_FUM") || filter.UsedFields.Contains("TYPE_APPRO_DEUXIEME_APPORT_FUM") || filter.UsedFields.Contains("TENEUR_N_DEUXIEME_APPORT_FUM") || filter.UsedFields.Contains("COEFF_EFFICACITE_N_DEUXIEME_APPORT_FUM") || filter.UsedFields.Contains("QUANTITE_TROISIEME_APPORT_FUM") || filter.UsedFields.Contains("SURF_TRAV_TROISIEME_APPORT_FUM") || filter.UsedFields.Contains("DATE_TROISIEME_APPORT_FUM") || filter.UsedFields.Contains("TYPE_APPRO_TROISIEME_APPORT_FUM") || filter.UsedFields.Contains("TENEUR_N_TROISIEME_APPORT_FUM") || filter.UsedFields.Contains("COEFF_EFFICACITE_N_TROISIEME_APPORT_FUM") || filter.UsedFields.Contains("QUANTITE_QUATRIEME_APPORT_FUM") || filter.UsedFields.Contains("SURF_TRAV_QUATRIEME_APPORT_FUM") || filter.UsedFields.Contains("DATE_QUATRIEME_APPORT_FUM") || filter.UsedFields.Contains("TYPE_APPRO_QUATRIEME_APPORT_FUM") || filter.UsedFields.Contains("TENEUR_N_QUATRIEME_APPORT_FUM") || filter.UsedFields.Contains("COEFF_EFFICACITE_N_QUATRIEME_APPORT_FUM") || filter.UsedFields.Contains("QUANTITE_CINQUIEME_APPORT_FUM") || filter.UsedFields.Contains("SURF_TRAV_CINQUIEME_APPORT_FUM") || filter.UsedFields.Contains("DATE_CINQUIEME_APPORT_FUM") || filter.UsedFields.Contains("TYPE_APPRO_CINQUIEME_APPORT_FUM") || filter.UsedFields.Contains("TENEUR_N_CINQUIEME_APPORT_FUM") || filter.UsedFields.Contains("COEFF_EFFICACITE_N_CINQUIEME_APPORT_FUM"))) {
						#region Requete Sql
						// At most five intakes are read, in date order and then by support order,
						// so the fixed arrays of five cannot overflow. Only fertilizer supplies
						// with a non-zero N content count.
						sqlQuery = @"SELECT
                                        TOP 5 
                                        SupplyKind.Id AS SUPPLYKINDID, 
                                        Unit.UnitKindCode AS UNITKINDCODE, 
                                        Action.StartingDate AS DATE_APPORT, 
                                        ActionSupport_Supply.Quantity AS QUANTITE_APPORT,
                                        ActionSupport.WorkedSurface AS SURF_TRAV_APPORT,
                                        SupplyKind.SupplyFertilizerKindId AS SUPPLY_FERTILIZER_KIND_ID,
                                        PV.FertilizerDataSet.N AS TENEUR_N,
                                        COALESCE(ActionSupport_Supply.FertilizerEquivalenceCoeffN, 1.00) AS COEFF_EFFICACITE_N_APPORT
                                    FROM
                                        PV.Action AS Action
                                        INNER JOIN PV.ActionSupport AS ActionSupport ON (Action.DomainId = ActionSupport.DomainId AND Action.Id = ActionSupport.ActionId)
                                        INNER JOIN PV.ActionSupport_Supply AS ActionSupport_Supply ON (ActionSupport.DomainId = ActionSupport_Supply.DomainId AND ActionSupport.SupportId = ActionSupport_Supply.SupportId AND ActionSupport.ActionId = ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Plot AS Plot ON (Plot.DomainId = ActionSupport.DomainId AND Plot.SupportId = ActionSupport.SupportId)
                                        INNER JOIN PV.FertiPlot AS FertiPlot ON (Plot.DomainId = FertiPlot.DomainId AND Plot.Id = FertiPlot.PlotId)
                                        INNER JOIN PV.Supply AS Supply ON (Supply.DomainId = ActionSupport_Supply.DomainId AND Supply.Id = ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind AS SupplyKind ON Supply.SupplyKindId = SupplyKind.Id
                                        INNER JOIN PV.Unit AS Unit ON (Supply.UnitId = Unit.Id)
                                        LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = Supply.Id AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL))
                                    WHERE
                                            Action.DomainId = @DomainId
                                        AND
                                            FertiPlot.Id = @FertiPlotId
                                        AND
                                            SupplyKind.SupplyCategoryId = @SupplyCategoryId
                                        AND
                                            Action.ActionStatusId = @ActionStatusId
                                        AND
                                            PV.FertilizerDataSet.N <> 0
                                    ORDER BY Action.StartingDate, ActionSupport_Supply.SupportOrder";// DomainId,FertiPlotId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// The Fertilizer category id comes from the enum's string value, parsed
						// with the invariant culture. Intakes of every fertilizer kind are read
						// and classified below.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyCategories.Fertilizer), CultureInfo.InvariantCulture)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						// This parameter is always sent. Without a harvest year it is Guid.Empty,
						// and the OR in the join then keeps only the data with no year.
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();

						#region initialisation des tableaux
						// The arrays are reset so that slots with no intake print their default
						// values. The N content array is not reset and keeps its declared default.
						intakeTypes = new string[5];
						intakeQuantities = new decimal[5];
						intakeWorkedSurfaces = new decimal[5];
						intakeDates = new DateTime[5];
						intakeNEfficiencyCoeffs = new decimal[5];
						#endregion

						#region initialisation variables
						// i counts the rows and is the slot being written. The first row fills
						// slot 0, which prints in the PREMIER columns.
						short i = 0;
						string unitKindCode;
						#endregion

						while (dataReader.Read()) {
							// Récupération des données dans le DataReader
							unitKindCode = SqlQueryService.GetStringFromDataReader(dataReader, "UNITKINDCODE");
							// The dates are tagged DateTimeKind.Unspecified, with no time zone
							// attached.
							DateTime date_apport = SqlQueryService.GetDateFromDataReader(dataReader, "DATE_APPORT", DateTimeKind.Unspecified);
							decimal quantite_apport = SqlQueryService.GetDecimalFromDataReader(dataReader, "QUANTITE_APPORT");
							decimal surf_trav_apport = SqlQueryService.GetDecimalFromDataReader(dataReader, "SURF_TRAV_APPORT");
							int supply_fertilizer_kind_id = SqlQueryService.GetIntFromDataReader(dataReader, "SUPPLY_FERTILIZER_KIND_ID");
							// TENEUR_N cannot be null here, because the WHERE requires a non-zero
							// N content.
							decimal teneur_n = SqlQueryService.GetDecimalFromDataReader(dataReader, "TENEUR_N");
							decimal coeff_eff_n_apport = SqlQueryService.GetDecimalFromDataReader(dataReader, "COEFF_EFFICACITE_N_APPORT");

							// Attribution du type d'apport en fonction du type d'appro et du type d'unité
							if (GetSupplyFertilizerKindId(SupplyFertilizerKinds.Organic) == supply_fertilizer_kind_id && unitKindCode.Equals(EnumHelperPV.StringValueOf(UnitKinds.Liquid))) {
								// An organic supply with a liquid unit kind is typed L.
								intakeTypes[i] = "L"; //Liquide
							} else if (GetSupplyFertilizerKindId(SupplyFertilizerKinds.Organic) == supply_fertilizer_kind_id
								&& (unitKindCode.Equals(EnumHelperPV.StringValueOf(UnitKinds.Mass)) || unitKindCode.Equals(EnumHelperPV.StringValueOf(UnitKinds.Volume)) || unitKindCode.Equals(EnumHelperPV.StringValueOf(UnitKinds.Pack)))) {
								// An organic supply with a mass, volume or pack unit kind is typed
								// F.
								intakeTypes[i] = "F"; //Fumier
							} else {
								// Every other case is typed M. That covers mineral supplies and
								// also organic supplies with any other unit kind.
								intakeTypes[i] = "M"; //Minéral
							}

							// Affectation des valeurs aux tableaux
							intakeDates[i] = date_apport;
							intakeQuantities[i] = quantite_apport;
							intakeWorkedSurfaces[i] = surf_trav_apport;
							intakeNContents[i] = teneur_n;
							// A coefficient of 0 or below is printed as 0.
							if (coeff_eff_n_apport > 0) {
								intakeNEfficiencyCoeffs[i] = coeff_eff_n_apport;
							} else {
								intakeNEfficiencyCoeffs[i] = 0;
							}
							i++;
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_NOM_APPRO_x_APPORT_ORG

					if ((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_PREMIER_APPORT_ORG") || filter.UsedFields.Contains("PARC_FUM_DATE_PREMIER_APPORT_ORG") || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_DEUXIEME_APPORT_ORG") || filter.UsedFields.Contains("PARC_FUM_DATE_DEUXIEME_APPORT_ORG")
						|| filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_TROISIEME_APPORT_ORG") || filter.UsedFields.Contains("PARC_FUM_DATE_TROISIEME_APPORT_ORG") || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_QUATRIEME_APPORT_ORG") || filter.UsedFields.Contains("PARC_FUM_DATE_QUATRIEME_APPORT_ORG")) {
						#region Requete Sql
						// At most four organic supplies are kept, matching the four name and date
						// slots. FertiPlot.HarvestYearId must equal the filter year, so with no
						// year nothing is returned.
						sqlQuery = @"SELECT
                                        TOP 4 
                                        Supply.Name AS NOM_APPRO,
                                        Action.StartingDate AS DATE_APPORT 
                                    FROM
                                        PV.Action AS Action
                                        INNER JOIN PV.ActionSupport AS ActionSupport ON (Action.DomainId = ActionSupport.DomainId AND Action.Id = ActionSupport.ActionId)
                                        INNER JOIN PV.ActionSupport_Supply AS ActionSupport_Supply ON (ActionSupport.DomainId = ActionSupport_Supply.DomainId AND ActionSupport.SupportId = ActionSupport_Supply.SupportId AND ActionSupport.ActionId = ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Plot AS Plot ON (Plot.DomainId = Plot.DomainId AND Plot.SupportId = ActionSupport.SupportId)
                                        INNER JOIN PV.FertiPlot AS FertiPlot ON (FertiPlot.DomainId = Plot.DomainId AND FertiPlot.FarmId = Plot.FarmId AND FertiPlot.PlotId = Plot.Id)
                                        INNER JOIN PV.Supply AS Supply ON (Supply.DomainId = ActionSupport_Supply.DomainId AND Supply.Id = ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind AS SupplyKind ON Supply.SupplyKindId = SupplyKind.Id
                                    WHERE
                                            Action.DomainId = @DomainId
                                        AND
                                            FertiPlot.Id = @FertiPlotId
                                        AND
                                            FertiPlot.HarvestYearId = @HarvestYearId
                                        AND
                                            SupplyKind.SupplyFertilizerKindId = @SupplyFertilizerKindId
                                        AND
                                            Action.ActionStatusId = @ActionStatusId
                                    ORDER BY Action.StartingDate, ActionSupport_Supply.SupportOrder";
						//DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// Organic supplies of completed actions only.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyFertilizerKindId", GetSupplyFertilizerKindId(SupplyFertilizerKinds.Organic)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();

						// The first row goes to slot 0, printed in the PREMIER columns. TOP 4
						// keeps the index at 3 or below.
						short i = 0;
						while (dataReader.Read()) {
							organicSupplyNames[i] = SqlQueryService.GetStringFromDataReader(dataReader, "NOM_APPRO");
							organicIntakeDates[i] = SqlQueryService.GetDateFromDataReader(dataReader, "DATE_APPORT", DateTimeKind.Unspecified);
							i++;
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_SOMME_APPORT_N_EFFICACE_AVANT_HIVER

					if ((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_SOMME_APPORT_N_EFFICACE_AVANT_HIVER")) {
						#region Requete SQL
						// Only organic intakes with no organic N dose of their own enter this sum,
						// weighted by the autumn use coefficient, with 1.00 taken as the default.
						sqlQuery = @"SELECT SUM((FDS.N / 1000000) * ASS.Quantity * COALESCE(ASS.AutumnAppCoeffUse, 1.00) / (P.Surface / 10000)) AS PARC_FUM_SOMME_APPORT_N_EFFICACE_AVANT_HIVER
FROM PV.Action A
	LEFT OUTER JOIN PV.ActionSupport ASupp ON (ASupp.DomainId = A.DomainId AND ASupp.ActionId = A.Id)
	LEFT OUTER JOIN PV.ActionSupport_Supply ASS ON (ASS.DomainId = A.DomainId AND ASS.ActionId = A.Id AND ASS.SupportId = ASupp.SupportId)
	INNER JOIN PV.Plot P ON (P.DomainId = ASupp.DomainId AND P.SupportId = ASupp.SupportId)
	INNER JOIN PV.FertiPlot FP ON (FP.DomainId = P.DomainId AND FP.PlotId = P.Id)
	INNER JOIN PV.Supply S ON (S.DomainId = A.DomainId AND S.Id = ASS.SupplyId)
	INNER JOIN PV_System.SupplyKind SK ON S.SupplyKindId = SK.Id
	INNER JOIN PV_System.SupplyFertilizerKind SFK ON SFK.Id = SK.SupplyFertilizerKindId
	LEFT OUTER JOIN PV.Fertilizer F ON (F.DomainId = A.DomainId AND F.FertilizerId = S.Id)
	LEFT OUTER JOIN PV.FertilizerDataSet FDS ON (FDS.DomainId = A.DomainId AND FDS.FertilizerSupplyId = S.Id)
WHERE FP.Id = @FertiPlotId
	AND A.ActionStatusId = @ActionStatusId
	AND SFK.Id = @SupplyFertilizerKindId
	AND A.DomainId = @DomainId 
	AND ASS.ActionOrganicIntakeDoseN IS NULL"; // DomainId
						// With a year, both the action and the fertilizer data must belong to it,
						// so intakes whose data set has no row for that year drop out. Without a
						// year, every data set row of the supply is joined.
						if (!GuidHelper.IsNullOrEmpty(harvestYearId))
							sqlQuery += @"
AND A.HarvestYearId = @HarvestYearId 
AND FDS.HarvestYearId = @HarvestYearId";
						sqlQuery += @"
GROUP BY FP.Id";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyFertilizerKindId", GetSupplyFertilizerKindId(SupplyFertilizerKinds.Organic)));
						// This parameter is always added but is only referenced when a harvest
						// year is given.
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();
						// With no group, efficientNBeforeWinter stays 0.
						if (dataReader.Read())
							efficientNBeforeWinter = SqlQueryService.GetDecimalFromDataReader(dataReader, "PARC_FUM_SOMME_APPORT_N_EFFICACE_AVANT_HIVER");
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_NOM_APPRO_x_APPORT_MIN/PARC_FUM_DOSE_x_APPORT_MIN/PARC_FUM_UNITE_x_APPORT_MIN

					if ((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_PREMIER_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_PREMIER_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_PREMIER_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_DEUXIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_DEUXIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_DEUXIEME_APPORT_MIN")
						|| filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_TROISIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_TROISIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_TROISIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_QUATRIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_QUATRIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_QUATRIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_CINQUIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_CINQUIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_CINQUIEME_APPORT_MIN")
						|| filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_SIXIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_SIXIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_SIXIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_SEPTIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_SEPTIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_SEPTIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_NOM_APPRO_HUITIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_DOSE_HUITIEME_APPORT_MIN") || filter.UsedFields.Contains("PARC_FUM_UNITE_HUITIEME_APPORT_MIN")) {
						#region Requete Sql
						// Out value of GetResourceStringJoin, which supplies the join for the
						// localised unit symbol. The alias UnitResource passed to it must match
						// UnitResource.Text in the select list.
						bool unitResourceExist;
						// The eight most recent mineral supplies fill the eight slots in date
						// order. The dose is the quantity scaled by the share of the plot worked.
						sqlQuery = @"SELECT
                                        TOP 8
                                        Supply.Name AS NOM_APPRO,
                                        ActionSupport_Supply.Quantity * (ActionSupport.WorkedSurface / Plot.Surface ) AS DOSE_APPORT,
                                        ISNULL(UnitResource.Text, PV.Unit.Symbol ) as UNITE_APPRO
                                    FROM
                                        PV.Action AS Action
                                        INNER JOIN PV.ActionSupport AS ActionSupport ON (Action.DomainId = ActionSupport.DomainId AND Action.Id = ActionSupport.ActionId)
                                        INNER JOIN PV.ActionSupport_Supply AS ActionSupport_Supply ON (ActionSupport.DomainId = ActionSupport_Supply.DomainId AND ActionSupport.SupportId = ActionSupport_Supply.SupportId AND ActionSupport.ActionId = ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Plot AS Plot ON (Plot.DomainId = Plot.DomainId AND Plot.SupportId = ActionSupport.SupportId)
                                        INNER JOIN PV.FertiPlot AS FertiPlot ON (FertiPlot.DomainId = Plot.DomainId AND FertiPlot.FarmId = Plot.FarmId AND FertiPlot.PlotId = Plot.Id)
                                        INNER JOIN PV.Supply AS Supply ON (Supply.DomainId = ActionSupport_Supply.DomainId AND Supply.Id = ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind AS SupplyKind ON Supply.SupplyKindId = SupplyKind.Id 
                                        INNER JOIN PV.Unit ON PV.Unit.Id = Supply.UnitId " + SqlQueryService.GetResourceStringJoin("PV.Unit", "UnitResource", "SymbolResourceId", out unitResourceExist) + @"
                                    WHERE
                                            Action.DomainId = @DomainId
                                        AND
                                            FertiPlot.Id = @FertiPlotId
                                        AND
                                            FertiPlot.HarvestYearId = @HarvestYearId
                                        AND
                                            SupplyKind.SupplyFertilizerKindId = @SupplyFertilizerKindId
                                        AND
                                            Action.ActionStatusId = @ActionStatusId
                                    ORDER BY Action.StartingDate, ActionSupport_Supply.SupportOrder";
						//DomainId
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyFertilizerKindId", GetSupplyFertilizerKindId(SupplyFertilizerKinds.Min)));
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Done)));
						// As in the organic supply block, FertiPlot.HarvestYearId must equal this
						// value, so without a year no row is returned.
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

						dataReader = sqlCommand.ExecuteReader();

						short i = 0;
						while (dataReader.Read()) {
							mineralSupplyNames[i] = SqlQueryService.GetStringFromDataReader(dataReader, "NOM_APPRO");
							// Example: a quantity of 200 on 3 ha worked of a 4 ha plot prints as
							// 150.
							mineralSupplyDoses[i] = SqlQueryService.GetDecimalFromDataReader(dataReader, "DOSE_APPORT");
							// Falls back to PV.Unit.Symbol when no localised text exists.
							mineralSupplyUnits[i] = SqlQueryService.GetStringFromDataReader(dataReader, "UNITE_APPRO");
							i++;
						}
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_INTER_SECOND_PREC_*

					if ((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_PREC_CULTURE") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_PREC_RDT_OBJ") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_PREC_UNITE_RDT_OBJ") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_PREC_CONV_UNITE_RDT_OBJ") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_PREC_DATE_REC_DESTR") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_PREC_DATE_IMPL")) {

						// The preceding secondary crop is chosen either as the undersown crop or
						// as the secondary plot whose harvest or destruction falls closest before
						// the sowing date of this plot.
						DateTime? sowingDate = null;
						// The smallest gap in days found so far. It is null until a first
						// candidate is read.
						int? DATE_DIFF_TO_USE = null;
						#region Requête sql

						// Reads this ferti plot's sowing date, which every later query of the
						// block compares against.
						sqlQuery = @" SELECT
                                       PV.FertiPlot.SowingDate
                                 FROM
                                       PV.FertiPlot
                                 WHERE
                                       PV.FertiPlot.DomainId = @DomainId
                                       AND
                                       PV.FertiPlot.Id = @FertiPlotId ;";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							sowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "SowingDate", DateTimeKind.Unspecified);
						}
						dataReader.Close();


						#region Requête sql
						int countPlotSecondary = 0;
						// Only HarvestingDate is tested here. The selection query further down
						// also accepts a destruction date when the harvest date is missing.
						sqlQuery = @"
                                SELECT 
                                    COUNT(FertiPlot_Secondary.Id) 
                                FROM
                                    PV.FertiPlot
                                    LEFT OUTER JOIN PV.Plot as Plot_Secondary ON Plot_Secondary.MainPlotId = PV.FertiPlot.PlotId AND Plot_Secondary.DomainId = PV.FertiPlot.DomainId
                                    LEFT OUTER JOIN PV.FertiPlot as FertiPlot_Secondary ON FertiPlot_Secondary.PlotId = Plot_Secondary.Id AND FertiPlot_Secondary.DomainId = Plot_Secondary.DomainId	                                
                                WHERE
	                                PV.FertiPlot.DomainId = @DomainId
                                    AND
                                    PV.FertiPlot.Id = @FertiPlotId
	                                AND
	                                Plot_Secondary.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)
                                    AND 
                                    FertiPlot_Secondary.HarvestingDate IS NOT NULL
                                    AND
                                    FertiPlot_Secondary.HarvestingDate < @FertiPlotSowingDate ; ";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						// Passed even when sowingDate is null.
						sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@FertiPlotSowingDate", sowingDate));
						// The table parameter holds the single kind CultureSecondaire.
						sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { (int)PlotKindBase.CultureSecondaire }));

						// This counts secondary plots harvested before sowing. With no sowing date
						// the comparison is never true, so the count is 0.
						countPlotSecondary = (int)sqlCommand.ExecuteScalar();

						// nomReport starts as an empty string, so the null tests below are true
						// only when the read sets it to null.
						string nomReport = string.Empty;
						DateTime? undersownCropSowingDate = null;
						DateTime? undersownCropDestructionDate = null;

						#region Requête sql
						// The undersown crop is kept only if it was destroyed before sowing, or if
						// one of the two dates is missing.
						sqlQuery = @"
                                    SELECT 
                                        PV.Harvest.Name,
                                        PV.FertiPlot.UndersownCropSowingDate,
                                        PV.FertiPlot.UndersownCropDestructionDate
                                    FROM
                                        PV.FertiPlot
	                                    LEFT OUTER JOIN PV.Harvest ON PV.Harvest.Id = PV.FertiPlot.UndersownCropId AND PV.Harvest.DomainId = PV.FertiPlot.DomainId	                                
                                    WHERE
	                                    PV.FertiPlot.DomainId = @DomainId
                                        AND
                                        PV.FertiPlot.Id = @FertiPlotId
                                        AND
                                        (@FertiPlotSowingDate IS NULL OR PV.FertiPlot.UndersownCropDestructionDate IS NULL OR PV.FertiPlot.UndersownCropDestructionDate < @FertiPlotSowingDate); ";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
						sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@FertiPlotSowingDate", sowingDate));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							nomReport = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
							undersownCropSowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "UndersownCropSowingDate", DateTimeKind.Unspecified);
							undersownCropDestructionDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "UndersownCropDestructionDate", DateTimeKind.Unspecified);
						}
						dataReader.Close();

						// With no earlier secondary plot, or with no sowing date, the undersown
						// crop is used whenever a row was found. Its yield is flagged as null.
						if ((countPlotSecondary == 0 || !sowingDate.HasValue) && nomReport != null) {
							previousSecondaryCropName = nomReport;
							previousSecondaryHarvestDate = undersownCropDestructionDate;
							previousSecondarySowingDate = undersownCropSowingDate;
							previousSecondaryYieldIsNull = 1;
						} else if (countPlotSecondary == 1 && nomReport == null) {
							#region Requête sql
							// This query has no date condition. Every secondary plot under the
							// main plot is read, and each row overwrites the previous one, so the
							// last row wins.
							sqlQuery = @"
                                SELECT 
                                    PV.Harvest.Name,
                                    FertiPlot_Secondary.SowingDate,
                                    FertiPlot_Secondary.ObjectiveYield,
                                    (CASE  ISNULL(FertiPlot_Secondary.ObjectiveYield, '99.99') WHEN 99.99 THEN 1 ELSE 0 END) AS RDT_OBJ_EST_NULL,
                                    ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) as UNITE,
                                    PV.Unit.Conversion,
                                    ISNULL(FertiPlot_Secondary.HarvestingDate, FertiPlot_Secondary.DestructionDate) as DATE
                                FROM
                                    PV.FertiPlot
                                    LEFT OUTER JOIN PV.Plot as Plot_Secondary ON Plot_Secondary.MainPlotId = PV.FertiPlot.PlotId AND Plot_Secondary.DomainId = PV.FertiPlot.DomainId
                                    LEFT OUTER JOIN PV.FertiPlot as FertiPlot_Secondary ON FertiPlot_Secondary.PlotId = Plot_Secondary.Id AND FertiPlot_Secondary.DomainId = Plot_Secondary.DomainId
	                                LEFT OUTER JOIN PV.Harvest ON PV.Harvest.Id = FertiPlot_Secondary.CropId AND PV.Harvest.DomainId = FertiPlot_Secondary.DomainId
	                                LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = FertiPlot_Secondary.YieldUnitId AND (PV.Unit.DomainId = FertiPlot_Secondary.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))	
                                WHERE
	                                PV.FertiPlot.DomainId = @DomainId
                                    AND
                                    PV.FertiPlot.Id = @FertiPlotId
	                                AND
	                                Plot_Secondary.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ; ";
							#endregion

							sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

							sqlCommand.Parameters.Clear();
							sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { (int)PlotKindBase.CultureSecondaire }));

							dataReader = sqlCommand.ExecuteReader();
							while (dataReader.Read()) {
								previousSecondaryCropName = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
								previousSecondaryObjectiveYield = SqlQueryService.GetDecimalFromDataReader(dataReader, "ObjectiveYield");
								previousSecondaryYieldIsNull = SqlQueryService.GetIntFromDataReader(dataReader, "RDT_OBJ_EST_NULL");
								previousSecondaryYieldUnit = SqlQueryService.GetStringFromDataReader(dataReader, "UNITE");
								previousSecondaryYieldConversion = SqlQueryService.GetDecimalFromDataReader(dataReader, "Conversion");
								previousSecondaryHarvestDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "DATE", DateTimeKind.Unspecified);
								previousSecondarySowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "SowingDate", DateTimeKind.Unspecified);
							}
							dataReader.Close();

						} else if (sowingDate.HasValue) {

							#region Requête sql
							// The end of each secondary crop is its harvest date, or its
							// destruction date when there is none. Only crops that end strictly
							// before sowing are returned, and DATEDIFF gives the gap in days.
							sqlQuery = @"
                                SELECT 
                                    PV.Harvest.Name,
                                    FertiPlot_Secondary.SowingDate,
                                    FertiPlot_Secondary.ObjectiveYield,
                                    (CASE  ISNULL(FertiPlot_Secondary.ObjectiveYield, '99.99') WHEN 99.99 THEN 1 ELSE 0 END) AS RDT_OBJ_EST_NULL,
                                    ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) as UNITE,
                                    PV.Unit.Conversion,
                                    ISNULL(FertiPlot_Secondary.HarvestingDate, FertiPlot_Secondary.DestructionDate) as DATE,
                                    DATEDIFF(dd, ISNULL(FertiPlot_Secondary.HarvestingDate, FertiPlot_Secondary.DestructionDate), @SowingDate) as DATE_DIFF
                                FROM
                                    PV.FertiPlot
                                    LEFT OUTER JOIN PV.Plot as Plot_Secondary ON Plot_Secondary.MainPlotId = PV.FertiPlot.PlotId AND Plot_Secondary.DomainId = PV.FertiPlot.DomainId
                                    LEFT OUTER JOIN PV.FertiPlot as FertiPlot_Secondary ON FertiPlot_Secondary.PlotId = Plot_Secondary.Id AND FertiPlot_Secondary.DomainId = Plot_Secondary.DomainId
	                                LEFT OUTER JOIN PV.Harvest ON PV.Harvest.Id = FertiPlot_Secondary.CropId AND PV.Harvest.DomainId = FertiPlot_Secondary.DomainId
	                                LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = FertiPlot_Secondary.YieldUnitId AND (PV.Unit.DomainId = FertiPlot_Secondary.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))	
                                WHERE
	                                PV.FertiPlot.DomainId = @DomainId
                                    AND
                                    PV.FertiPlot.Id = @FertiPlotId
	                                AND
	                                Plot_Secondary.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)
                                    AND
                                    (FertiPlot_Secondary.HarvestingDate IS NOT NULL OR FertiPlot_Secondary.DestructionDate IS NOT NULL)
                                    AND
                                    ISNULL(FertiPlot_Secondary.HarvestingDate, FertiPlot_Secondary.DestructionDate) < @SowingDate ; ";
							#endregion

							sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

							sqlCommand.Parameters.Clear();
							sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
							// sowingDate always has a value in this branch.
							sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@SowingDate", sowingDate.Value));
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { (int)PlotKindBase.CultureSecondaire }));

							dataReader = sqlCommand.ExecuteReader();
							while (dataReader.Read()) {
								int DATE_DIFF = SqlQueryService.GetIntFromDataReader(dataReader, "DATE_DIFF");
								// The smallest gap in days between the end of the secondary crop
								// and sowing wins. Example: gaps of 20 and 5 keep the 5-day crop.
								// On equal gaps, the first row read is kept.
								if ((DATE_DIFF_TO_USE == null) || (DATE_DIFF < DATE_DIFF_TO_USE)) {
									previousSecondaryCropName = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
									previousSecondaryObjectiveYield = SqlQueryService.GetDecimalFromDataReader(dataReader, "ObjectiveYield");
									previousSecondaryYieldIsNull = SqlQueryService.GetIntFromDataReader(dataReader, "RDT_OBJ_EST_NULL");
									previousSecondaryYieldUnit = SqlQueryService.GetStringFromDataReader(dataReader, "UNITE");
									previousSecondaryYieldConversion = SqlQueryService.GetDecimalFromDataReader(dataReader, "Conversion");
									previousSecondaryHarvestDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "DATE", DateTimeKind.Unspecified);
									previousSecondarySowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "SowingDate", DateTimeKind.Unspecified);
									DATE_DIFF_TO_USE = DATE_DIFF;
								}
							}
							dataReader.Close();

							// An undersown crop destroyed after the chosen secondary crop but
							// before sowing replaces it. It also fills the slot when no secondary
							// crop date was found.
							if (undersownCropDestructionDate != null) {
								if (previousSecondaryHarvestDate == null || (undersownCropDestructionDate > previousSecondaryHarvestDate && undersownCropDestructionDate < sowingDate)) {
									previousSecondaryCropName = nomReport;
									previousSecondaryHarvestDate = undersownCropDestructionDate;
									previousSecondarySowingDate = undersownCropSowingDate;
									previousSecondaryYieldIsNull = 1;
								}
							}
						}
					}
					#endregion

					#region Objet PARC_FUM_INTER_SECOND_SUIV_*
					if ((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_SUIV_CULTURE") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_SUIV_RDT_OBJ") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_SUIV_UNITE_RDT_OBJ") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_SUIV_CONV_UNITE_RDT_OBJ") || filter.UsedFields.Contains("PARC_FUM_INTER_SECOND_SUIV_DATE_IMPL")) {

						// This ferti plot's own harvest date, used as the reference for the
						// following crop.
						DateTime? HarvestingDate = null;
						int? DATE_DIFF_TO_USE = null;
						#region Requête sql

						sqlQuery = @" SELECT
                                       PV.FertiPlot.HarvestingDate
                                 FROM
                                       PV.FertiPlot
                                 WHERE
                                       PV.FertiPlot.DomainId = @DomainId
                                       AND
                                       PV.FertiPlot.Id = @FertiPlotId ;";
						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));

						dataReader = sqlCommand.ExecuteReader();
						if (dataReader.Read()) {
							HarvestingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "HarvestingDate", DateTimeKind.Unspecified);
						}
						dataReader.Close();

						// Without a harvest date on the plot, no following secondary crop is
						// looked for.
						if (HarvestingDate != null) {

							#region Requête sql
							// Only secondary plots sown strictly after this plot's harvest are
							// returned, and DATEDIFF gives the days from harvest to sowing. Unlike
							// the preceding-crop queries, the kind is passed as a single int
							// parameter.
							sqlQuery = @"
                                SELECT 
                                    PV.Harvest.Name,
                                    FertiPlot_Secondary.SowingDate,
                                    FertiPlot_Secondary.ObjectiveYield,
                                    (CASE  ISNULL(FertiPlot_Secondary.ObjectiveYield, '99.99') WHEN 99.99 THEN 1 ELSE 0 END) AS RDT_OBJ_EST_NULL,
                                    ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) as UNITE,
                                    PV.Unit.Conversion,
                                    DATEDIFF(dd, @HarvestingDate, FertiPlot_Secondary.SowingDate) as DATE_DIFF
                                FROM
                                    PV.FertiPlot
                                    LEFT OUTER JOIN PV.Plot as Plot_Secondary ON Plot_Secondary.MainPlotId = PV.FertiPlot.PlotId AND Plot_Secondary.DomainId = PV.FertiPlot.DomainId
                                    LEFT OUTER JOIN PV.FertiPlot as FertiPlot_Secondary ON FertiPlot_Secondary.PlotId = Plot_Secondary.Id AND FertiPlot_Secondary.DomainId = Plot_Secondary.DomainId
	                                LEFT OUTER JOIN PV.Harvest ON PV.Harvest.Id = FertiPlot_Secondary.CropId AND PV.Harvest.DomainId = FertiPlot_Secondary.DomainId
	                                LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = FertiPlot_Secondary.YieldUnitId AND (PV.Unit.DomainId = FertiPlot_Secondary.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))	
                                WHERE
	                                PV.FertiPlot.DomainId = @DomainId
                                    AND
                                    PV.FertiPlot.Id = @FertiPlotId
	                                AND
	                                Plot_Secondary.PVPlotKindId = @PVPlotKindId
                                    AND
                                    FertiPlot_Secondary.SowingDate IS NOT NULL
                                    AND
                                    FertiPlot_Secondary.SowingDate > @HarvestingDate; ";
							#endregion

							sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

							sqlCommand.Parameters.Clear();
							sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
							sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@HarvestingDate", HarvestingDate.Value));
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PlotKindBase.CultureSecondaire));

							dataReader = sqlCommand.ExecuteReader();
							while (dataReader.Read()) {
								int DATE_DIFF = SqlQueryService.GetIntFromDataReader(dataReader, "DATE_DIFF");
								// The first secondary crop sown after this plot's harvest is kept,
								// meaning the smallest gap in days.
								if ((DATE_DIFF_TO_USE == null) || (DATE_DIFF < DATE_DIFF_TO_USE)) {
									nextSecondaryCropName = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
									nextSecondaryObjectiveYield = SqlQueryService.GetDecimalFromDataReader(dataReader, "ObjectiveYield");
									nextSecondaryYieldIsNull = SqlQueryService.GetIntFromDataReader(dataReader, "RDT_OBJ_EST_NULL");
									nextSecondaryYieldUnit = SqlQueryService.GetStringFromDataReader(dataReader, "UNITE");
									nextSecondaryYieldConversion = SqlQueryService.GetDecimalFromDataReader(dataReader, "Conversion");
									nextSecondarySowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "SowingDate", DateTimeKind.Unspecified);
									DATE_DIFF_TO_USE = DATE_DIFF;
								}
							}
							dataReader.Close();
						}
					}
					#endregion

					#region Objet PARC_FUM_CAHIERS_DES_CHARGES
					if (((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_CAHIERS_DES_CHARGES"))) {
						#region Requête sql
						// Each specification of the plot appears once per FertiCeiling row it has,
						// and each row adds its name to the list. Specifications without any
						// ceiling are left out by the inner join.
						sqlQuery = @"    SELECT
                                            PV.Specification.Name AS CDC_NOM
                                        FROM
                                            PV.FertiPlot
                                            INNER JOIN PV.Plot ON (PV.Plot.Id = PV.FertiPlot.PlotId AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                                            INNER JOIN PV.Specification_Plot ON (PV.Plot.DomainId = PV.Specification_Plot.DomainId AND PV.Plot.Id = PV.Specification_Plot.PlotId)
                                            INNER JOIN PV.Specification ON (PV.Specification_Plot.DomainId = PV.Specification.DomainId AND PV.Specification_Plot.SpecificationId = PV.Specification.Id)
                                            INNER JOIN PV.FertiCeiling ON (PV.FertiCeiling.SpecificationId = PV.Specification.Id AND PV.FertiCeiling.DomainId = PV.Specification.DomainId)
                                        WHERE
                                            PV.FertiPlot.DomainId = @DomainId
                                            AND
                                            PV.FertiPlot.Id = @FertiPlotId ";// DomainId, FertiPlotId

						#endregion

						sqlCommand = connectLocal.CreateSqlCommand(sqlQuery);

						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));

						dataReader = sqlCommand.ExecuteReader();

						StringBuilder specificationNamesBuilder = new StringBuilder();

						while (dataReader.Read()) {
							// The names of the specifications with a fertilization ceiling are
							// joined with ", ".
							if (specificationNamesBuilder.Length > 0)
								specificationNamesBuilder.Append(", " + SqlQueryService.GetStringFromDataReader(dataReader, "CDC_NOM"));
							else
								specificationNamesBuilder.Append(SqlQueryService.GetStringFromDataReader(dataReader, "CDC_NOM"));
						}
						// Empty when no specification matched.
						specificationNames = specificationNamesBuilder.ToString();
						dataReader.Close();
					}
					#endregion

					#region Objet PARC_FUM_EST_LABELLISE_PREVN_COMIFER

					if ((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EST_LABELLISE_PREVN_COMIFER")) {

						// The labelling helper runs on the same local connection, inside the same
						// transaction scope.
						isLabeledPrevNComifer = IsLabeledPrevNComifer(connectLocal, null, null, fertiPlotId);
					}

					#endregion

					#region Objet PARC_FUM_EXPORTATION_N_HA_ARBO

					if ((filter.UsedFields == null) || filter.UsedFields.Contains("PARC_FUM_EXPORTATION_N_HA_ARBO")) {

						// The merge keeps any messages from the call in the caller's result.
						BusinessResult<int> fruitsNExportedResult = GetFruitsNExportedPerHa(connectLocal, null, fertiPlotId);
						businessResult.Merge(fruitsNExportedResult);
						// The helper's integer value is printed as it is.
						fruitsNExportedPerHa = fruitsNExportedResult.Value;
					}

					#endregion
					#endregion
				} catch (SqlException sqlException) {
					// The SQL error is recorded in businessResult and then rethrown, so the caller
					// gets the exception and the analysis together.
					new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
					// throw with no argument keeps the original stack trace.
					throw;
				} finally {
					// The local connection is released whether the queries succeed or fail.
					// DalHelper decides from the caller's connection whether it is really closed.
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}

			#region Définition de la classe des enregistrements.

			// The table always has exactly one row. Every column is present whatever UsedFields
			// asked for, so a field that was not requested keeps the default set where its
			// variable is declared: empty string, 0, 1 for the conversion and coefficient values,
			// or null.
			dataTable = new DataTable {Locale = CultureInfo.CurrentCulture} ;
			// Rows.Add below assigns values by position. The order of these Columns.Add calls must
			// match the order of the values in that array exactly, so adding or moving a column
			// means moving its value too.
			dataTable.Columns.Add("PARC_FUM_TAUX_LEGUMINEUSE", typeof(string));
			dataTable.Columns.Add("PARC_FUM_A_INTERV_AVEC_TENEUR_N_SUP_ZERO", typeof(int));
			dataTable.Columns.Add("PARC_FUM_A_INTERV_AVEC_TENEUR_NPK_SUP_ZERO", typeof(int));
			// Receives meadowMethodIsInclusive, which is 1 only when the stored coefficient is 0.
			dataTable.Columns.Add("PARC_FUM_MTH_PRAIRIE_EST_FORFAITAIRE", typeof(int));
			dataTable.Columns.Add("PARC_FUM_N_MAITRISABLE_ORGA", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_P_MAITRISABLE_ORGA", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_K_MAITRISABLE_ORGA", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_APPORTS_MINERAUX", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_APPORT_N_EFFICACE_ORGA", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_APPORT_N_EFFICACE_MIN", typeof(decimal));
			// Prints 1 when its block did not run or found no row.
			dataTable.Columns.Add("PARC_FUM_COEF_INTERPLANTING", typeof(decimal));
			// Null values of the realized need and its coefficient are stored as DBNull, since no
			// column here sets a DefaultValue.
			dataTable.Columns.Add("PARC_FUM_BESOIN_REALISE", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_COEF_BESOIN_REALISE", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_EXPORTATION_KgN_PAR_UNITE_RDT", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_EXPORTATION_KgN_PAR_UNITE_RDT_RESIDUS", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_EXPORTATION_KgP2O5_PAR_UNITE_RDT", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_EXPORTATION_KgP2O5_PAR_UNITE_RDT_RESIDUS", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_EXPORTATION_KgK2O_PAR_UNITE_RDT", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_EXPORTATION_KgK2O_PAR_UNITE_RDT_RESIDUS", typeof(decimal));
			// An empty name and an id of 0 print when no destination was found or the N export
			// block did not run.
			dataTable.Columns.Add("PARC_FUM_DESTINATION", typeof(string));
			dataTable.Columns.Add("PARC_FUM_IDT_DESTINATION", typeof(int));
			dataTable.Columns.Add("PARC_FUM_A_UN_MODE_EXPL", typeof(int));
			// Receives hasNExportWithResidues, as written by whichever export block ran last.
			dataTable.Columns.Add("PARC_FUM_CULT_A_EXPORTATION_N_RDT_PROD_PRINC_ET_RESIDUS", typeof(int));
			dataTable.Columns.Add("PARC_FUM_NIVEAU_POUSSE_ESTIVAL", typeof(string));
			dataTable.Columns.Add("PARC_FUM_MODE_EXPL_1", typeof(string));
			dataTable.Columns.Add("PARC_FUM_MODE_EXPL_2", typeof(string));
			dataTable.Columns.Add("PARC_FUM_MODE_EXPL_3", typeof(string));
			dataTable.Columns.Add("PARC_FUM_FREQ_APPORTS_ORGA", typeof(string));
			dataTable.Columns.Add("PARC_FUM_ARRET_POUSSE_ESTIVAL", typeof(string));
			dataTable.Columns.Add("PARC_FUM_A_INTERV_AVEC_TENEUR_NPK_CaMgS_SUP_ZERO", typeof(int));
			dataTable.Columns.Add("OAD_RATTACHEMENT_VARIETE", typeof(int));
			dataTable.Columns.Add("PARC_FUM_MOY_RESIDUS", typeof(string));
			dataTable.Columns.Add("PARC_FUM_MOY_RESIDUS_NOM", typeof(string));
			dataTable.Columns.Add("PARC_FUM_BIOMASSE_CIPAN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_BIOMASSE_CIPAN_NOM", typeof(string));
			dataTable.Columns.Add("PARC_FUM_CIPAN_REGULIER", typeof(string));
			dataTable.Columns.Add("PARC_FUM_CIPAN_REGULIER_NOM", typeof(string));
			dataTable.Columns.Add("PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1", typeof(string));
			dataTable.Columns.Add("PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1", typeof(string));
			dataTable.Columns.Add("PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1", typeof(string));
			dataTable.Columns.Add("PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1", typeof(string));
			dataTable.Columns.Add("PARC_FUM_FREQ_APPORTS_ORGA_NF", typeof(string));
			// A null dose is stored as DBNull.
			dataTable.Columns.Add("DOSE_AVT_HIVER", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_FREQ_APPORTS_ORGA_GBRET", typeof(string));
			dataTable.Columns.Add("PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1_GBRET", typeof(string));
			dataTable.Columns.Add("PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET", typeof(string));
			dataTable.Columns.Add("PARC_FUM_EXPLOITATION_GBRET_PRAIRIE", typeof(string));
			dataTable.Columns.Add("PARC_FUM_LISTE_FREQUENCE_APPORT_GBRET_PRAIRIE", typeof(string));
			dataTable.Columns.Add("PARC_FUM_TAUX_LEGUMINEUSE_GBRET_PRAIRIE", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_PREMIER_APPORT_ORG", typeof(string));
			// Empty organic slots print default(DateTime), not an empty cell, because the date
			// array holds non-nullable values.
			dataTable.Columns.Add("PARC_FUM_DATE_PREMIER_APPORT_ORG", typeof(DateTime));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_DEUXIEME_APPORT_ORG", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DATE_DEUXIEME_APPORT_ORG", typeof(DateTime));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_TROISIEME_APPORT_ORG", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DATE_TROISIEME_APPORT_ORG", typeof(DateTime));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_QUATRIEME_APPORT_ORG", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DATE_QUATRIEME_APPORT_ORG", typeof(DateTime));
			dataTable.Columns.Add("PARC_FUM_INTERV_DOSE_ORGANIQUE_N_APPORTEE", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_INTERV_DOSE_MINERALE_N_APPORTEE", typeof(decimal));
			// Each intake slot has six columns, in the order quantity, worked surface, date, type,
			// N content and N efficiency coefficient, matching the value order in Rows.Add.
			dataTable.Columns.Add("QUANTITE_PREMIER_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("SURF_TRAV_PREMIER_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("DATE_PREMIER_APPORT_FUM", typeof(DateTime));
			dataTable.Columns.Add("TYPE_APPRO_PREMIER_APPORT_FUM", typeof(string));
			dataTable.Columns.Add("TENEUR_N_PREMIER_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("COEFF_EFFICACITE_N_PREMIER_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("QUANTITE_DEUXIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("SURF_TRAV_DEUXIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("DATE_DEUXIEME_APPORT_FUM", typeof(DateTime));
			dataTable.Columns.Add("TYPE_APPRO_DEUXIEME_APPORT_FUM", typeof(string));
			dataTable.Columns.Add("TENEUR_N_DEUXIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("COEFF_EFFICACITE_N_DEUXIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("QUANTITE_TROISIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("SURF_TRAV_TROISIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("DATE_TROISIEME_APPORT_FUM", typeof(DateTime));
			dataTable.Columns.Add("TYPE_APPRO_TROISIEME_APPORT_FUM", typeof(string));
			dataTable.Columns.Add("TENEUR_N_TROISIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("COEFF_EFFICACITE_N_TROISIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("QUANTITE_QUATRIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("SURF_TRAV_QUATRIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("DATE_QUATRIEME_APPORT_FUM", typeof(DateTime));
			dataTable.Columns.Add("TYPE_APPRO_QUATRIEME_APPORT_FUM", typeof(string));
			dataTable.Columns.Add("TENEUR_N_QUATRIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("COEFF_EFFICACITE_N_QUATRIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("QUANTITE_CINQUIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("SURF_TRAV_CINQUIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("DATE_CINQUIEME_APPORT_FUM", typeof(DateTime));
			dataTable.Columns.Add("TYPE_APPRO_CINQUIEME_APPORT_FUM", typeof(string));
			dataTable.Columns.Add("TENEUR_N_CINQUIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("COEFF_EFFICACITE_N_CINQUIEME_APPORT_FUM", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_SOMME_APPORT_N_EFFICACE_AVANT_HIVER", typeof(decimal));
			// Each mineral slot has three columns: name, dose and unit.
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_PREMIER_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_PREMIER_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_PREMIER_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_DEUXIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_DEUXIEME_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_DEUXIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_TROISIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_TROISIEME_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_TROISIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_QUATRIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_QUATRIEME_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_QUATRIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_CINQUIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_CINQUIEME_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_CINQUIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_SIXIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_SIXIEME_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_SIXIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_SEPTIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_SEPTIEME_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_SEPTIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_NOM_APPRO_HUITIEME_APPORT_MIN", typeof(string));
			dataTable.Columns.Add("PARC_FUM_DOSE_HUITIEME_APPORT_MIN", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_UNITE_HUITIEME_APPORT_MIN", typeof(string));
			// Seven columns for the preceding crop, including the flag set when its objective
			// yield is null.
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_PREC_CULTURE", typeof(string));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_PREC_RDT_OBJ", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_PREC_RDT_OBJ_EST_NULL", typeof(int));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_PREC_UNITE_RDT_OBJ", typeof(string));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_PREC_CONV_UNITE_RDT_OBJ", typeof(decimal));
			// Holds the harvest or destruction date of the chosen crop, or the undersown crop's
			// destruction date. A null date is stored as DBNull.
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_PREC_DATE_REC_DESTR", typeof(DateTime));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_PREC_DATE_IMPL", typeof(DateTime));
			// Six columns for the following crop. There is no harvest or destruction date column
			// for it.
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_SUIV_CULTURE", typeof(string));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_SUIV_RDT_OBJ", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_SUIV_RDT_OBJ_EST_NULL", typeof(int));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_SUIV_UNITE_RDT_OBJ", typeof(string));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_SUIV_CONV_UNITE_RDT_OBJ", typeof(decimal));
			dataTable.Columns.Add("PARC_FUM_INTER_SECOND_SUIV_DATE_IMPL", typeof(DateTime));
			dataTable.Columns.Add("PARC_FUM_CAHIERS_DES_CHARGES", typeof(string));
			dataTable.Columns.Add("PARC_FUM_EST_LABELLISE_PREVN_COMIFER", typeof(int));
			// The value from GetFruitsNExportedPerHa, or 0 when its block did not run.
			dataTable.Columns.Add("PARC_FUM_EXPORTATION_N_HA_ARBO", typeof(int));

			// Ajout d'une ligne.
			dataTable.Rows.Add(new object[] { 
				legumeRate,

				hasActionWithNContent,
				hasActionWithNpkContent,
				meadowMethodIsInclusive,

				controllableOrganicN,
				controllableOrganicP,
				controllableOrganicK,

				mineralIntakes,
				effectiveOrganicNIntake,
				effectiveMineralNIntake,

				interplantingCoeff,
				achievedNeed,
				achievedNeedCoeff,

				exportNPerYieldUnit, 
				exportNResiduesPerYieldUnit, 
				exportP2O5PerYieldUnit, 
				exportP2O5ResiduesPerYieldUnit, 
				exportK2OPerYieldUnit, 
				exportK2OResiduesPerYieldUnit, 
				destinationName, 
				printedDestinationId, 
				hasFarmingMode,
				hasNExportWithResidues,

				summerGrowthLevel, 
				farmingMode1, 
				farmingMode2, 
				farmingMode3, 
				organicIntakeFrequency, 
				summerGrowthStop, 
				hasActionWithNpkCaMgSContent, 
				varietyLinkOad, 
				residuesAverage, 
				residuesAverageName, 
				catchCropBiomass, 
				catchCropBiomassName, 
				regularCatchCrop, 
				regularCatchCropName, 
				catchCropBiomassPreviousYear, 
				pastureTurningTypePreviousYear, 
				pastureUsePreviousYear, 
				pastureTurningAgePreviousYear, 
				organicIntakeFrequencyNf, 
				doseBeforeWinter, 
 
				organicIntakeFrequencyGbret, 
				pastureTurningAgePreviousYearGbret,
				pastureUsePreviousYearGbret,
				gbretPastureUse,
				gbretIntakeFrequency,
				gbretLegumeRate,

				// Objets PARC_FUM_NOM_APPRO_x_APPORT_ORG et PARC_FUM_DATE_x_APPORT_ORG.
				organicSupplyNames[0], organicIntakeDates[0],
				organicSupplyNames[1], organicIntakeDates[1],
				organicSupplyNames[2], organicIntakeDates[2],
				organicSupplyNames[3], organicIntakeDates[3],

				organicNDose,
				mineralNDose,

				intakeQuantities[0], intakeWorkedSurfaces[0], intakeDates[0], intakeTypes[0], intakeNContents[0], intakeNEfficiencyCoeffs[0],
				intakeQuantities[1], intakeWorkedSurfaces[1], intakeDates[1], intakeTypes[1], intakeNContents[1], intakeNEfficiencyCoeffs[1],
				intakeQuantities[2], intakeWorkedSurfaces[2], intakeDates[2], intakeTypes[2], intakeNContents[2], intakeNEfficiencyCoeffs[2],
				intakeQuantities[3], intakeWorkedSurfaces[3], intakeDates[3], intakeTypes[3], intakeNContents[3], intakeNEfficiencyCoeffs[3],
				intakeQuantities[4], intakeWorkedSurfaces[4], intakeDates[4], intakeTypes[4], intakeNContents[4], intakeNEfficiencyCoeffs[4],

				efficientNBeforeWinter,

				// Objets PARC_FUM_NOM_APPRO_x_APPORT_MIN, PARC_FUM_DOSE_x_APPORT_MIN et PARC_FUM_UNITE_x_APPORT_MIN.
				mineralSupplyNames[0], mineralSupplyDoses[0], mineralSupplyUnits[0],
				mineralSupplyNames[1], mineralSupplyDoses[1], mineralSupplyUnits[1],
				mineralSupplyNames[2], mineralSupplyDoses[2], mineralSupplyUnits[2],
				mineralSupplyNames[3], mineralSupplyDoses[3], mineralSupplyUnits[3],
				mineralSupplyNames[4], mineralSupplyDoses[4], mineralSupplyUnits[4],
				mineralSupplyNames[5], mineralSupplyDoses[5], mineralSupplyUnits[5],
				mineralSupplyNames[6], mineralSupplyDoses[6], mineralSupplyUnits[6],
				mineralSupplyNames[7], mineralSupplyDoses[7], mineralSupplyUnits[7],

				// Objets  PARC_FUM_INTER_SECOND_PREC_*.
				previousSecondaryCropName, previousSecondaryObjectiveYield, previousSecondaryYieldIsNull, previousSecondaryYieldUnit, previousSecondaryYieldConversion, previousSecondaryHarvestDate, 
				previousSecondarySowingDate,

				// Objets  PARC_FUM_INTER_SECOND_SUIV_*.
				nextSecondaryCropName, nextSecondaryObjectiveYield, nextSecondaryYieldIsNull, nextSecondaryYieldUnit, nextSecondaryYieldConversion, nextSecondarySowingDate,

				specificationNames, 
				isLabeledPrevNComifer, 
				fruitsNExportedPerHa
			});

			#endregion

			// The reader is built over a detached DataTable, so it stays readable after the
			// connection has been released in the finally block above.
			return dataTable.CreateDataReader();
		}
	}
}
