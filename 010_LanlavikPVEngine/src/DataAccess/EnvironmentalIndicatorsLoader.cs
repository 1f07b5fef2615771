/*
 * Computes whole-unit N, P and K indicators for one farm and one harvest year by running a series
 * of aggregate SQL queries, and returns them as a single-row DataTableReader. Load checks the ids,
 * opens a local connection inside a transaction scope and calls the Compute methods in a fixed
 * order. Each Compute method first checks UsedFields, then queries with the same DomainId, FarmId
 * and HarvestYearId parameters, rounds each sum to 0 decimals and writes it into the shared
 * _result object. Realized and previsional variants, and import and export variants, share private
 * query helpers that return their values through out parameters. CreateDataReader then copies
 * _result, position by position, into a fixed set of columns.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using System.Globalization;
using Lanlavik.PV.Common;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    ///   This class aims to load and compute all environmental indicators (IE) "d'un ilôt"
    /// This class IS NOT a DalService 
    /// </summary>
    public class EnvironmentalIndicatorsLoader
    {
        /// <summary>
        /// Local connection taken from Connect during Load and disposed in its finally block. Every
        /// Compute method creates its command on it, so these methods only work while Load is
        /// between those two points.
        /// </summary>
        Connect _connectLocal;
        /// <summary>
        /// Holds every indicator value. Load recreates it on each call, so values from an earlier
        /// call never reach the next row. A Compute method that is skipped, or whose sum comes back
        /// NULL, leaves its properties at their current value.
        /// </summary>
        EnvironnementIndicatorsData _result;

        /// <summary>
        /// Farm whose indicators are computed. If it is empty, Load returns a row with nothing
        /// computed and does not touch the database.
        /// </summary>
        public Guid FarmId { get; set; }

        /// <summary>
        /// Harvest year bound into every query. As with FarmId, an empty value makes Load return
        /// early.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Indicator column names the caller wants. Null means compute everything. Otherwise a
        /// Compute method runs its query only when at least one of its own names is present, using
        /// List.Contains, which is an exact, case-sensitive match. Columns that are not requested
        /// still appear in the output with whatever value _result holds.
        /// </summary>
        public List<string> UsedFields { get; set; }
        /// <summary>
        /// Collects errors from the rights lookup and from SQL exception analysis. When both ids
        /// are set it must be non-null, because Load reads IsSuccess and passes it to the exception
        /// handler.
        /// </summary>
        public BusinessResult BusinessResult { get; set; }

        /// <summary>
        /// Caller's connection context. DalHelper derives both the transaction scope option and the
        /// local connection from it, and uses it again when disposing.
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Load all environmental indicatos
        /// </summary>
        /// <returns>a Datareader</returns>
        /// <exception cref="SqlException"/>
        public DataTableReader Load()
        {
            // Stays null unless the computation runs to the end, so the early return after a
            // failed rights lookup gives the caller null instead of a table.
            DataTableReader dataReader = null;
            // Reset before the id check, so even the empty-id path builds its row from a fresh
            // result whose properties are all unset.
            _result = new EnvironnementIndicatorsData();

            // If either id is empty, no query runs: numeric indicators and comments are null and
            // the stock-variation flag becomes 0 in the returned row.
            if (GuidHelper.IsNullOrEmpty(HarvestYearId) || GuidHelper.IsNullOrEmpty(FarmId))
            {
                dataReader = CreateDataReader();
                return dataReader;
            }

            // One transaction scope covers every query below, with its option chosen from Connect.
            // The connection is fetched inside it.
            using (TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(Connect)))
            {
                // Fetched only after the id check, so no connection is taken when the ids are
                // missing.
                _connectLocal = DalHelper.GetConnectLocal(Connect);
                // The try/finally guarantees the local connection is released on normal
                // completion, on the IsSuccess early return and on exceptions.
                try
                {
                    // Production totals come only from livestock rows and use no other Compute
                    // result. Within this block, order matters only because of the IsSuccess check
                    // that follows the stock-variation step.
                    Compute_IE_UNITES_PRODUITES_TOTALES_MAITRISABLES();

                    // This one call also fills the N, P and K *_Bret treated values, which are
                    // copies of the plain ones.
                    Compute_IE_UNITES_ELIMINEES_TRAITEMENT();

                    // Fills both the import and the export totals, plain and hors élevage, from a
                    // single query, so no separate export call exists for these columns.
                    Compute_IE_UNITES_IMPORTEES();
                    // The BRET import and export steps share one helper and differ only in the
                    // quantity column they sum.
                    Compute_IE_UNITES_IMPORTEES_BRET();
                    Compute_IE_UNITES_EXPORTEES_BRET();

                    // The only step in this sequence that can make BusinessResult fail without
                    // throwing: it merges the result of the rights lookup.
                    Compute_IE_VARIATION_STOCK_BRET();

                    // Placed right after the step that merges rights errors. On failure the
                    // fertilizer steps below are skipped and Load returns null because dataReader
                    // was never assigned. A failure already recorded in BusinessResult before Load
                    // was called also stops here.
                    if (!BusinessResult.IsSuccess)
                    {
                        return dataReader;
                    }

                    // Each fertilizer indicator is computed twice, once for Realized actions and
                    // once for Previsional ones, through a shared helper that takes the action
                    // status.
                    Compute_IE_FERTI_MIN_APPORTES_REELS();
                    Compute_IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS();
                    Compute_IE_FERTI_MIN_APPORTES_PPF();
                    Compute_IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF();

                    Compute_IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS();
                    Compute_IE_FERTI_ORGA_APPORTES_REELS_BRET();
                    Compute_IE_FERTI_ORGA_APPORTES_PPF_BRET();
                    Compute_IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF();

                    // A plain lookup of stored comments and the stock-variation flag, with no
                    // aggregation.
                    Compute_IE_COMMENTAIRE_IE_EST_CALCULE_AVEC_VARIATION_DE_STOCK();
                }
                catch (SqlException ex)
                {
                    // Records the SQL error in BusinessResult and then rethrows, so the caller
                    // gets both the business message and the exception. Other exception types are
                    // not caught here but still pass through the finally block.
                    new SqlDataExceptionHandler<object>().Analyze(ex, BusinessResult);
                    throw;
                }
                finally
                {
                    // Runs on every exit path, so the local connection never outlives Load.
                    DalHelper.DisposeConnectLocal(_connectLocal, Connect);
                }

                // Called after the connection is disposed. CreateDataReader reads only _result and
                // never the database.
                dataReader = CreateDataReader();
                return dataReader;
            }
        }
        /// <summary>
        /// Compute totals produits and manageable
        /// </summary>
        private void Compute_IE_UNITES_PRODUITES_TOTALES_MAITRISABLES()
        {
            // Compute N_Total_produit, N_Produit_maitrisable, P_Total_produit, P_Produit_maitrisable, K_Total_produit, K_Produit_maitrisable
            if (UsedFields == null ||
                UsedFields.Contains("IE_UNITES_PRODUITES_TOTALES_N") ||
                UsedFields.Contains("IE_UNITES_PRODUITES_TOTALES_P") ||
                UsedFields.Contains("IE_UNITES_PRODUITES_TOTALES_K") ||
                UsedFields.Contains("IE_UNITES_PRODUITES_MAITRISABLES_N") ||
                UsedFields.Contains("IE_UNITES_PRODUITES_MAITRISABLES_P") ||
                UsedFields.Contains("IE_UNITES_PRODUITES_MAITRISABLES_K"))
            {

                // Sums over every livestock row of the farm and year. Totals weight by
                // AttendanceTime; the manageable variants weight by BuildingPresence; and for N
                // only, NManageable replaces N when it is not NULL. Example: Quantity 10, N 6,
                // AttendanceTime 12, BuildingPresence 6 gives a total of 10*6*12/12 = 60 and a
                // manageable amount of 10*6*6/12 = 30.
                string commandText = @" SELECT
										SUM((PV.AverageLivestock.Quantity * PV.AverageLivestock.N * PV.AverageLivestock.AttendanceTime)/12) AS QUANTITE_N,
										SUM((PV.AverageLivestock.Quantity * ISNULL(PV.AverageLivestock.NManageable, PV.AverageLivestock.N) * PV.AverageLivestock.BuildingPresence)/12) AS QUANTITE_N_MAITRISABLE,
										SUM((PV.AverageLivestock.Quantity * PV.AverageLivestock.P * PV.AverageLivestock.AttendanceTime)/12) AS QUANTITE_P,
										SUM((PV.AverageLivestock.Quantity * PV.AverageLivestock.P * PV.AverageLivestock.BuildingPresence)/12) AS QUANTITE_P_MAITRISABLE,
										SUM((PV.AverageLivestock.Quantity * PV.AverageLivestock.K * PV.AverageLivestock.AttendanceTime)/12) AS QUANTITE_K,
										SUM((PV.AverageLivestock.Quantity * PV.AverageLivestock.K * PV.AverageLivestock.BuildingPresence)/12) AS QUANTITE_K_MAITRISABLE
									 FROM
										PV.AverageLivestock
										
									 WHERE
										PV.AverageLivestock.DomainId = @DomainId
										AND
										PV.AverageLivestock.FarmId = @FarmId
										AND
										PV.AverageLivestock.HarvestYearId = @HarvestYearId ;";

                // The domain comes from a helper-built parameter, while farm and year come from
                // the properties. Every query in the class uses this same three-parameter pattern.
                SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                // The reader is disposed before the next Compute method creates its own command on
                // the same connection.
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    // An aggregate with no GROUP BY still yields one row when nothing matches,
                    // with NULL sums. The NULL case is handled by the checks below, which leave
                    // the properties untouched.
                    if (!dr.Read())
                    {
                        return;
                    }
                    // Each column is read as a nullable decimal so a NULL sum is distinguishable
                    // from 0.
                    decimal? quantity = SqlQueryService.GetNullableDecimalFromDataReader(dr, "QUANTITE_N");
                    if (quantity != null)
                    {
                        // Math.Round on a decimal with 0 digits uses banker's rounding: 12.5
                        // becomes 12 and 13.5 becomes 14.
                        _result.N_total_produit = Math.Round(quantity.Value, 0);
                    }
                    // The same two variables are reused for P and K, and each value is read and
                    // checked before it is overwritten.
                    decimal? quantityManageable = SqlQueryService.GetNullableDecimalFromDataReader(dr, "QUANTITE_N_MAITRISABLE");
                    if (quantityManageable != null)
                    {
                        _result.N_produit_maitrisable = Math.Round(quantityManageable.Value, 0);
                    }
                    quantity = SqlQueryService.GetNullableDecimalFromDataReader(dr, "QUANTITE_P");
                    if (quantity != null)
                    {
                        _result.P_total_produit = Math.Round(quantity.Value, 0);
                    }
                    quantityManageable = SqlQueryService.GetNullableDecimalFromDataReader(dr, "QUANTITE_P_MAITRISABLE");
                    if (quantityManageable != null)
                    {
                        _result.P_produit_maitrisable = Math.Round(quantityManageable.Value, 0);
                    }
                    quantity = SqlQueryService.GetNullableDecimalFromDataReader(dr, "QUANTITE_K");
                    if (quantity != null)
                    {
                        _result.K_total_produit = Math.Round(quantity.Value, 0);
                    }
                    quantityManageable = SqlQueryService.GetNullableDecimalFromDataReader(dr, "QUANTITE_K_MAITRISABLE");
                    if (quantityManageable != null)
                    {
                        _result.K_produit_maitrisable = Math.Round(quantityManageable.Value, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Compute the total of elements treated 
        /// </summary>
        private void Compute_IE_UNITES_ELIMINEES_TRAITEMENT()
        {
            //N_Ram_eliminees_traitement
            if (UsedFields == null ||
                UsedFields.Contains("IE_UNITES_ELIMINEES_TRAITEMENT_N")||
                UsedFields.Contains("IE_UNITES_ELIMINEES_TRAITEMENT_P")||
                UsedFields.Contains("IE_UNITES_ELIMINEES_TRAITEMENT_K") ||
                UsedFields.Contains("IE_UNITES_ELIMINEES_TRAITEMENT_N_BRET") ||
                UsedFields.Contains("IE_UNITES_ELIMINEES_TRAITEMENT_P_BRET") ||
                UsedFields.Contains("IE_UNITES_ELIMINEES_TRAITEMENT_K_BRET")
                )
            {
                // Only livestock rows linked to a fertilizer that has an effluent stock row for
                // the same farm and year take part, because both joins are INNER. The CASE returns
                // 0 when AttendanceTime is 0, which also avoids dividing by it. Example for N: N
                // 5, Quantity 10, AttendanceTime 12, BuildingPresence 6, Distribution 50,
                // Treatment 20 gives 5*10*1 = 50, *6/12 = 25, *50/100 = 12.5, *20/100 = 2.5, which
                // rounds to 2.
                string commandText = @"
SELECT
    SUM(CASE PV.AverageLivestock.AttendanceTime 
        WHEN 0 THEN 0
        ELSE ((((ISNULL(PV.AverageLivestock.NManageable, PV.AverageLivestock.N) * PV.AverageLivestock.Quantity * (PV.AverageLivestock.AttendanceTime / 12)) * PV.AverageLivestock.BuildingPresence / PV.AverageLivestock.AttendanceTime) * PV.AverageLivestock_Fertilizer.Distribution) / 100) * PV.EffluentStock.Treatment / CONVERT(decimal(18,7),100)
        END
    ) AS N_ELIMINE_TRAITEMENT,
    SUM(CASE PV.AverageLivestock.AttendanceTime 
        WHEN 0 THEN 0
        ELSE ((((PV.AverageLivestock.P * PV.AverageLivestock.Quantity * (PV.AverageLivestock.AttendanceTime / 12)) * PV.AverageLivestock.BuildingPresence / PV.AverageLivestock.AttendanceTime) * PV.AverageLivestock_Fertilizer.Distribution) / 100) * PV.EffluentStock.Treatment / CONVERT(decimal(18,7),100)
        END
    ) AS P_ELIMINE_TRAITEMENT,
    SUM(CASE PV.AverageLivestock.AttendanceTime 
        WHEN 0 THEN 0
        ELSE ((((PV.AverageLivestock.K * PV.AverageLivestock.Quantity * (PV.AverageLivestock.AttendanceTime / 12)) * PV.AverageLivestock.BuildingPresence / PV.AverageLivestock.AttendanceTime) * PV.AverageLivestock_Fertilizer.Distribution) / 100) * PV.EffluentStock.Treatment / CONVERT(decimal(18,7),100)
        END
    ) AS K_ELIMINE_TRAITEMENT
FROM
    PV.AverageLivestock
    INNER JOIN PV.AverageLivestock_Fertilizer ON (PV.AverageLivestock_Fertilizer.AverageLivestockId = PV.AverageLivestock.Id AND PV.AverageLivestock_Fertilizer.DomainId = PV.AverageLivestock.DomainId)
    INNER JOIN PV.EffluentStock ON (PV.EffluentStock.FertilizerId = PV.AverageLivestock_Fertilizer.FertilizerId AND PV.EffluentStock.DomainId = PV.AverageLivestock_Fertilizer.DomainId AND PV.EffluentStock.HarvestYearId = PV.AverageLivestock.HarvestYearId AND PV.EffluentStock.FarmId = PV.AverageLivestock.FarmId)
WHERE
    PV.AverageLivestock.DomainId = @DomainId
    AND PV.AverageLivestock.FarmId = @FarmId
    AND PV.AverageLivestock.HarvestYearId = @HarvestYearId ;";

                SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                // The same one-row aggregate rule applies: when no livestock row matches, the sums
                // come back NULL and the treated values keep their previous state.
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    if (!dr.Read())
                    {
                        return;
                    }
                    var resultN = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_ELIMINE_TRAITEMENT");
                    if (resultN != null)
                    {
                        // Rounded here, before the copy below, so the BRET value receives the
                        // rounded figure.
                        _result.NTotalTreated = Math.Round(resultN.Value, 0);
                    }
                    // The BRET value is copied after the null check, so it holds the same figure
                    // as NTotalTreated in every case, null included. The same holds for P and K
                    // below.
                    _result.NTotalTreatedBret = _result.NTotalTreated;
                    var resultP = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_ELIMINE_TRAITEMENT");
                    if (resultP != null)
                    {
                        _result.PTotalTreated = Math.Round(resultP.Value, 0);
                    }
                    _result.PTotalTreatedBret = _result.PTotalTreated;
                    var resultK = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_ELIMINE_TRAITEMENT");
                    if (resultK != null)
                    {
                        _result.KTotalTreated = Math.Round(resultK.Value, 0);
                    }
                    _result.KTotalTreatedBret = _result.KTotalTreated;
                }
            }
        }

        /// <summary>
        /// Fills imported and exported totals from one pass over the farm's effluent stock rows for
        /// the year. Each is split into a livestock share, weighted by LivestockOrigin/100, and the
        /// remainder, labelled hors élevage. Unlike the BRET helper, it does not filter by
        /// fertilizer kind or by the standardized flag, and it does not require a PV.Fertilizer
        /// row.
        /// </summary>
        private void Compute_IE_UNITES_IMPORTEES()
        {
            //Écran "Indicateurs environnementaux" - "Unités par colonnes"
            if (UsedFields == null ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_N") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_P") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_K") ||
               UsedFields.Contains("IE_UNITES_IMPORTEES_N_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_P_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_K_HORS_ELEVAGE") ||

                UsedFields.Contains("IE_UNITES_EXPORTEES_N") ||
                UsedFields.Contains("IE_UNITES_EXPORTEES_P") ||
                UsedFields.Contains("IE_UNITES_EXPORTEES_K") ||
                UsedFields.Contains("IE_UNITES_EXPORTEES_N_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_UNITES_EXPORTEES_P_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_UNITES_EXPORTEES_K_HORS_ELEVAGE")
                )
            {
                // Each product is divided by 1,000,000 and multiplied by LivestockOrigin/100 or by
                // its complement, so for each row the two shares add up to the whole. Example:
                // ImportedQuantity 20,000, N 5,000, LivestockOrigin 40 gives
                // 20,000*5,000/1,000,000 = 100, of which 40 is the livestock share and 60 the hors
                // élevage share. The data set row for the year comes from
                // FertilizerDataSetYearMatch, whose text is inserted into the join.
                string commandText = @"
SELECT
    SUM((ES.ImportedQuantity * FDS.N) / 1000000 * (FDS.LivestockOrigin / 100)) AS N_IMPORTES,
    SUM((ES.ImportedQuantity * FDS.N) / 1000000 * (1 - (FDS.LivestockOrigin / 100))) AS N_IMPORTES_HORS_ELEVAGE,
    SUM((ES.ExportedQuantity * FDS.N) / 1000000 * (FDS.LivestockOrigin / 100)) AS N_EXPORTES,
    SUM((ES.ExportedQuantity * FDS.N) / 1000000 * (1 - (FDS.LivestockOrigin / 100))) AS N_EXPORTES_HORS_ELEVAGE,
    SUM((ES.ImportedQuantity * FDS.P2O5) / 1000000 * (FDS.LivestockOrigin / 100)) AS P_IMPORTES,
    SUM((ES.ImportedQuantity * FDS.P2O5) / 1000000 * (1 - (FDS.LivestockOrigin / 100))) AS P_IMPORTES_HORS_ELEVAGE,
    SUM((ES.ExportedQuantity * FDS.P2O5) / 1000000 * (FDS.LivestockOrigin / 100)) AS P_EXPORTES,
    SUM((ES.ExportedQuantity * FDS.P2O5) / 1000000 * (1 - (FDS.LivestockOrigin / 100))) AS P_EXPORTES_HORS_ELEVAGE,
    SUM((ES.ImportedQuantity * FDS.K2O) / 1000000 * (FDS.LivestockOrigin / 100)) AS K_IMPORTES,
    SUM((ES.ImportedQuantity * FDS.K2O) / 1000000 * (1 - (FDS.LivestockOrigin / 100))) AS K_IMPORTES_HORS_ELEVAGE,
    SUM((ES.ExportedQuantity * FDS.K2O) / 1000000 * (FDS.LivestockOrigin / 100)) AS K_EXPORTES,
    SUM((ES.ExportedQuantity * FDS.K2O) / 1000000 * (1 - (FDS.LivestockOrigin / 100))) AS K_EXPORTES_HORS_ELEVAGE
FROM
    PV.EffluentStock ES
    INNER JOIN PV.FertilizerDataSet FDS ON FDS.DomainId = ES.DomainId AND FDS.FertilizerSupplyId = ES.FertilizerId AND " + DataAccessDalService.FertilizerDataSetYearMatch("FDS", "ES.DomainId", "ES.FertilizerId", "ES.HarvestYearId") + @"
    INNER JOIN PV.Supply S ON S.Id = ES.FertilizerId AND S.DomainId = ES.DomainId									
WHERE
    ES.DomainId = @DomainId
    AND ES.FarmId = @FarmId
    AND ES.HarvestYearId = @HarvestYearId;";

                // Only the three shared parameters are bound, because this query has no kind-code
                // or status filter.
                SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                using (SqlDataReader dr = command.ExecuteReader())
                {
                    // When the farm has no stock rows, the single row holds NULLs and all twelve
                    // properties keep their previous values.
                    if (!dr.Read())
                    {
                        return;
                    }
                    decimal? n_importes = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_IMPORTES");
                    if (n_importes != null)
                    {
                        _result.N_importe = Math.Round(n_importes.Value, 0);
                    }

                    decimal? p_importes = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_IMPORTES");
                    if (p_importes != null)
                    {
                        _result.P_importe = Math.Round(p_importes.Value, 0);
                    }

                    decimal? k_importes = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_IMPORTES");
                    if (k_importes != null)
                    {
                        _result.K_importe = Math.Round(k_importes.Value, 0);
                    }

                    // Exported values come from the same row as the imported ones and use
                    // ExportedQuantity in place of ImportedQuantity.
                    decimal? n_exportes = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_EXPORTES");
                    if (n_exportes != null)
                    {
                        _result.N_exporte = Math.Round(n_exportes.Value, 0);
                    }

                    decimal? p_exportes = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_EXPORTES");
                    if (p_exportes != null)
                    {
                        _result.P_exporte = Math.Round(p_exportes.Value, 0);
                    }

                    decimal? k_exportes = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_EXPORTES");
                    if (k_exportes != null)
                    {
                        _result.K_exporte = Math.Round(k_exportes.Value, 0);
                    }

                    //hors elevage
                    decimal? n_importesHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_IMPORTES_HORS_ELEVAGE");
                    // Each share is rounded on its own, so the rounded shares need not add up to
                    // the rounded whole. Example: livestock 2.5 and hors élevage 2.5 round to 2
                    // and 2, while their whole, 5, would stay 5.
                    if (n_importesHorsElevage != null)
                    {
                        _result.N_importeHorsElevage = Math.Round(n_importesHorsElevage.Value, 0);
                    }

                    decimal? p_importesHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_IMPORTES_HORS_ELEVAGE");
                    if (p_importesHorsElevage != null)
                    {
                        _result.P_importeHorsElevage = Math.Round(p_importesHorsElevage.Value, 0);
                    }

                    decimal? k_importesHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_IMPORTES_HORS_ELEVAGE");
                    if (k_importesHorsElevage != null)
                    {
                        _result.K_importeHorsElevage = Math.Round(k_importesHorsElevage.Value, 0);
                    }

                    decimal? n_exportesHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_EXPORTES_HORS_ELEVAGE");
                    if (n_exportesHorsElevage != null)
                    {
                        _result.N_exporteHorsElevage = Math.Round(n_exportesHorsElevage.Value, 0);
                    }

                    decimal? p_exportesHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_EXPORTES_HORS_ELEVAGE");
                    if (p_exportesHorsElevage != null)
                    {
                        _result.P_exporteHorsElevage = Math.Round(p_exportesHorsElevage.Value, 0);
                    }

                    decimal? k_exportesHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_EXPORTES_HORS_ELEVAGE");
                    if (k_exportesHorsElevage != null)
                    {
                        _result.K_exporteHorsElevage = Math.Round(k_exportesHorsElevage.Value, 0);
                    }
                }
            }
        }

		/// <summary>
		/// Compute output Imported for IE_UNITES_IMPORTEES_XX_BRET fields
		/// </summary>
		private void Compute_IE_UNITES_IMPORTEES_BRET()
        {
            //Écran "Indicateurs environnementaux" - "Unités par colonnes"
            //fertilizantOrganiqueNBret
            //N_IMPORTES_BRET
            if (UsedFields == null ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_N_BRET") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_N_BRET_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_P_BRET") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_P_BRET_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_K_BRET") ||
                UsedFields.Contains("IE_UNITES_IMPORTEES_K_BRET_HORS_ELEVAGE"))

            {
                // The locals only carry the helper's out values. All six are then written to
                // _result even when null.
                decimal? importedN_field;
                decimal? importedNHorsElevage_field;
                decimal? importedP_field;
                decimal? importedPHorsElevage_field;
                decimal? importedK_field;
                decimal? importedKHorsElevage_field;

                // "ImportedQuantity" selects which EffluentStock column the helper sums.
                Compute_IE_UNITES_IMPORTEES_EXPORTEES_BRET("ImportedQuantity", out importedN_field, out importedNHorsElevage_field, out importedP_field, out importedPHorsElevage_field, out importedK_field, out importedKHorsElevage_field);

                // Assignment is unconditional, so a NULL sum from the helper clears any earlier
                // value in these properties.
                _result.N_importeBret = importedN_field;
                _result.N_importeBretHorsElevage = importedNHorsElevage_field;
                _result.P_importeBret = importedP_field;
                _result.P_importeBretHorsElevage = importedPHorsElevage_field;
                _result.K_importeBret = importedK_field;
                _result.K_importeBretHorsElevage = importedKHorsElevage_field;
            }
        }

        /// <summary>
        /// Compute output exported for IE_UNITES_EXPORTEES_XX_BRET fields
        /// </summary>
        private void Compute_IE_UNITES_EXPORTEES_BRET()
        {
            //fertilizantOrganiqueNBret
            //N_EXPORTES_BRET
            if (UsedFields == null ||
                                UsedFields.Contains("IE_UNITES_EXPORTEES_N_BRET") ||
                                UsedFields.Contains("IE_UNITES_EXPORTEES_N_BRET_HORS_ELEVAGE") ||
                                UsedFields.Contains("IE_UNITES_EXPORTEES_P_BRET") ||
                                UsedFields.Contains("IE_UNITES_EXPORTEES_P_BRET_HORS_ELEVAGE") ||
                                UsedFields.Contains("IE_UNITES_EXPORTEES_K_BRET") ||
                                UsedFields.Contains("IE_UNITES_EXPORTEES_K_BRET_HORS_ELEVAGE"))

            {
                decimal? exportedN_field;
                decimal? exportedNHorsElevage_field;
                decimal? exportedP_field;
                decimal? exportedPHorsElevage_field;
                decimal? exportedK_field;
                decimal? exportedKHorsElevage_field;

                // Same helper as the import step, with "ExportedQuantity" as the summed column.
                Compute_IE_UNITES_IMPORTEES_EXPORTEES_BRET("ExportedQuantity", out exportedN_field, out exportedNHorsElevage_field, out exportedP_field, out exportedPHorsElevage_field, out exportedK_field, out exportedKHorsElevage_field);

                // The out order is N, N hors élevage, P, P hors élevage, K, K hors élevage. These
                // assignments follow that order.
                _result.N_exporteBret = exportedN_field;
                _result.N_exporteBretHorsElevage = exportedNHorsElevage_field;
                _result.P_exporteBret = exportedP_field;
                _result.P_exporteBretHorsElevage = exportedPHorsElevage_field;
                _result.K_exporteBret = exportedK_field;
                _result.K_exporteBretHorsElevage = exportedKHorsElevage_field;
            }
        }

        /// <summary>
        /// Compute output Imported and exported for IE_UNITES_IMPORTEES_XX_BRET and  IE_UNITES_EXPORTEES_XX_BRET fields
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="nField"></param>
        /// <param name="nHorsElevageField"></param>
        /// <param name="pField"></param>
        /// <param name="pHorsElevageField"></param>
        /// <param name="kField"></param>
        /// <param name="kHorsElevageField"></param>
        private void Compute_IE_UNITES_IMPORTEES_EXPORTEES_BRET(string columnName, out decimal? nField, out decimal? nHorsElevageField, out decimal? pField, out decimal? pHorsElevageField, out decimal? kField, out decimal? kHorsElevageField)
        {
            //This function is used for IE_UNITES_IMPORTEES_XX_BRET and IE_UNITES_EXPORTEES_XX_BRET fields
            //
            //fertilizantOrganiqueNBret
            //N_IMPORTES_BRET Or N_EXPORTES_BRET
            nField = null;
            // All six outputs start as null, so the early return and any NULL sum leave them null.
            nHorsElevageField = null;
            pField = null;
            pHorsElevageField = null;
            kField = null;
            kHorsElevageField = null;

            // columnName is inserted into the SQL text as a column name, not bound as a parameter.
            // Callers pass the literals ImportedQuantity and ExportedQuantity. Compared with the
            // plain import query, this one also requires a PV.Fertilizer row, the kind code bound
            // below and IsStandardizedOrApproved different from 1. Rows where that flag is NULL
            // are excluded too, since NULL != 1 is not true in SQL.
            string commandText = $@"
SELECT
    SUM((ES.{columnName} * FDS.N) / 1000000 * (FDS.LivestockOrigin / 100)) AS N_VALUE,
    SUM((ES.{columnName} * FDS.N) / 1000000 * (1-(FDS.LivestockOrigin / 100))) AS N_HORS_ELEVAGE,
    SUM((ES.{columnName} * FDS.P2O5) / 1000000 * (FDS.LivestockOrigin / 100)) AS P_VALUE,
    SUM((ES.{columnName} * FDS.P2O5) / 1000000 * (1-(FDS.LivestockOrigin / 100))) AS P_HORS_ELEVAGE,
    SUM((ES.{columnName} * FDS.K2O) / 1000000 * (FDS.LivestockOrigin / 100)) AS K_VALUE,
    SUM((ES.{columnName} * FDS.K2O) / 1000000 * (1-(FDS.LivestockOrigin / 100))) AS K_HORS_ELEVAGE
FROM
    PV.EffluentStock ES
    INNER JOIN PV.Fertilizer F ON F.DomainId = ES.DomainId AND F.FertilizerId = ES.FertilizerId
    INNER JOIN PV.FertilizerDataSet FDS ON FDS.DomainId = ES.DomainId AND FDS.FertilizerSupplyId = ES.FertilizerId AND {DataAccessDalService.FertilizerDataSetYearMatch("FDS", "ES.DomainId", "ES.FertilizerId", "ES.HarvestYearId")}
    INNER JOIN PV.Supply S ON S.Id = ES.FertilizerId AND S.DomainId = ES.DomainId
    INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = S.SupplyKindId
    INNER JOIN PV_System.SupplyFertilizerKind ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
WHERE
    ES.DomainId = @DomainId
    AND ES.FarmId = @FarmId
    AND ES.HarvestYearId = @HarvestYearId
    AND PV_System.SupplyFertilizerKind.Code = @SupplyFertilizerKindCode
    AND F.IsStandardizedOrApproved != 1 ";

            // Domain, farm and year are bound as in the other queries, and the kind code is bound
            // as a fourth parameter.
            SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
            // The kind code "ORG" limits the sum to supplies whose SupplyFertilizerKind has that
            // code.
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@SupplyFertilizerKindCode", "ORG", false));

            using (SqlDataReader dr = command.ExecuteReader())
            {
                // As with the other aggregates, a farm with no matching stock still yields one row
                // with NULL sums.
                if (!dr.Read())
                {
                    return;
                }
                // Rounded values go to the out parameters, and the caller decides which _result
                // properties receive them.
                decimal? resultN = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_VALUE");
                if (resultN != null)
                {
                    nField = Math.Round(resultN.Value, 0);
                }
                decimal? resultNHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_HORS_ELEVAGE");
                if (resultNHorsElevage != null)
                {
                    nHorsElevageField = Math.Round(resultNHorsElevage.Value, 0);
                }
                decimal? resultP = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_VALUE");
                if (resultP != null)
                {
                    pField = Math.Round(resultP.Value, 0);
                }
                decimal? resultPHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_HORS_ELEVAGE");
                if (resultPHorsElevage != null)
                {
                    pHorsElevageField = Math.Round(resultPHorsElevage.Value, 0);
                }
                decimal? resultK = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_VALUE");
                if (resultK != null)
                {
                    kField = Math.Round(resultK.Value, 0);
                }
                decimal? resultKHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_HORS_ELEVAGE");
                if (resultKHorsElevage != null)
                {
                    kHorsElevageField = Math.Round(resultKHorsElevage.Value, 0);
                }
            }
        }

        /// <summary>
        /// Computes the organic stock variation per fertilizer: previous-year stock minus ending
        /// stock, times the element content over 1,000,000, times the livestock share. It is the
        /// only method that reads user rights. It merges the lookup result into BusinessResult and
        /// returns before building any query when that lookup fails.
        /// </summary>
        private void Compute_IE_VARIATION_STOCK_BRET()
        {
            //N_Org_Stock_Var
            if (UsedFields == null ||
                UsedFields.Contains("IE_VARIATION_STOCK_N_BRET") ||
                UsedFields.Contains("IE_VARIATION_STOCK_P_BRET") ||
                UsedFields.Contains("IE_VARIATION_STOCK_K_BRET")
                )

            {
                // Lookup errors are collected in a fresh BusinessResult and then merged, so the
                // shared BusinessResult reports them and Load's IsSuccess check can stop the run.
                BusinessResult businessResult = new BusinessResult();
                FunctionManager functions = ComputeRightDalService.GetFunctions(_connectLocal, businessResult, false);
                // After the merge, IsSuccess reflects both the caller's earlier state and the
                // rights lookup, so an earlier failure also skips this query.
                BusinessResult.Merge(businessResult);
                if (!BusinessResult.IsSuccess)
                {
                    return;
                }

                // N_Ferti_Org_Stock_Debut - N_Ferti_Org_Stock_Exploit
                StringBuilder commandText = new StringBuilder();
                // A NULL EndingStock counts as 0, so the variation is then the whole previous
                // stock. Example: PreviousHarvestYearStock 30,000, EndingStock 10,000, N 5,000,
                // LivestockOrigin 100 gives 20,000 * 0.005 * 1 = 100. A negative result means
                // stock grew. Farm and year are filtered in the EffluentStock join condition
                // rather than in WHERE, which has the same effect for an INNER JOIN.
                commandText.Append(@"
SELECT 
	SUM((PV.EffluentStock.PreviousHarvestYearStock - ISNULL(PV.EffluentStock.EndingStock, 0)) * (PV.FertilizerDataSet.N / 1000000) * (PV.FertilizerDataSet.LivestockOrigin / 100)) AS VARIATION_STOCK_N,
	SUM((PV.EffluentStock.PreviousHarvestYearStock - ISNULL(PV.EffluentStock.EndingStock, 0)) * (PV.FertilizerDataSet.P2O5 / 1000000) * (PV.FertilizerDataSet.LivestockOrigin / 100)) AS VARIATION_STOCK_P,
	SUM((PV.EffluentStock.PreviousHarvestYearStock - ISNULL(PV.EffluentStock.EndingStock, 0)) * (PV.FertilizerDataSet.K2O / 1000000) * (PV.FertilizerDataSet.LivestockOrigin / 100)) AS VARIATION_STOCK_K
FROM
    PV.Supply
    INNER JOIN PV.Fertilizer ON PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId
    INNER JOIN PV.EffluentStock ON (PV.Supply.Id = PV.EffluentStock.FertilizerId AND PV.Supply.DomainId = PV.EffluentStock.DomainId AND PV.EffluentStock.HarvestYearId = @HarvestYearId AND PV.EffluentStock.FarmId = @FarmId)
    INNER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "@HarvestYearId") + @")
    INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
    INNER JOIN PV_System.SupplyFertilizerKind ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
WHERE
	PV.Supply.DomainId = @DomainId 
	AND	PV_System.SupplyFertilizerKind.Code = @SupplyFertilizerKindCode
    AND PV.Fertilizer.IsStandardizedOrApproved != 1 ");

                // When function "41" exists as a FunctionPV and is denied, only fertilizers
                // without a FarmGroupId are summed. If the function is missing or of another type,
                // no filter is added.
                FunctionPV organizationGroupFunction = functions.GetFunction("41") as FunctionPV;
                if (organizationGroupFunction != null && organizationGroupFunction.RightType == RightType.Deny)
                {
                    commandText.AppendLine("    AND PV.Fertilizer.FarmGroupId IS NULL");
                }

                // When function "42" is denied, only fertilizers with a FarmGroupId are summed. If
                // both functions are denied, the two conditions exclude every row, the sums come
                // back NULL and the three variation properties stay unset.
                FunctionPV farmGroupFunction = functions.GetFunction("42") as FunctionPV;
                if (farmGroupFunction != null && farmGroupFunction.RightType == RightType.Deny)
                {
                    commandText.AppendLine("    AND PV.Fertilizer.FarmGroupId IS NOT NULL");
                }

                // The text is built only after both optional filters are appended, since
                // AppendLine adds them to the end of the WHERE clause.
                SqlCommand command = _connectLocal.CreateSqlCommand(commandText.ToString());
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@SupplyFertilizerKindCode", "ORG", false));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                // Parameters are bound by name, so the order in which they are added does not need
                // to match their order in the text.
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    if (!dr.Read())
                    {
                        return;
                    }
                    // One variable is reused for N, P and K, and each value is checked before it
                    // is overwritten.
                    decimal? output = SqlQueryService.GetNullableDecimalFromDataReader(dr, "VARIATION_STOCK_N");
                    if (output != null)
                    {
                        _result.NOrgStockVar = Math.Round(output.Value, 0);
                    }
                    output = SqlQueryService.GetNullableDecimalFromDataReader(dr, "VARIATION_STOCK_P");
                    if (output != null)
                    {
                        _result.POrgStockVar = Math.Round(output.Value, 0);
                    }
                    output = SqlQueryService.GetNullableDecimalFromDataReader(dr, "VARIATION_STOCK_K");
                    if (output != null)
                    {
                        _result.KOrgStockVar = Math.Round(output.Value, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the realized and previsional "autre" callers. It sums, over actions with the
        /// given status on this farm's plots, organic supply quantity times element content,
        /// keeping only the non-livestock share, 1 - LivestockOrigin/100.
        /// </summary>
        private void Compute_IE_FERTI_AUTRE_FERTI_ORGA_APPORTES(out decimal? nField, out decimal? pField, out decimal? kField, ActionStatuses actionStatuses)
        {
            // The outputs start as null, so an early return or a NULL sum leaves them null.
            nField = null;
            pField = null;
            kField = null;

            //fertilizantOrganiqueNAutreEpandage
            //N_Ferti_Org_Exploit_Autre
            string commandText = @"
SELECT 
    SUM((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity * (1 - PV.FertilizerDataSet.LivestockOrigin / 100)) AS N_VALUE,
    SUM((PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity * (1 - PV.FertilizerDataSet.LivestockOrigin / 100)) AS P_VALUE,
    SUM((PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity * (1 - PV.FertilizerDataSet.LivestockOrigin / 100)) AS K_VALUE
FROM
    PV.Action 
    LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id)
    INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId  AND PV.Plot.FarmId = @FarmId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
    INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Plot.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
    INNER JOIN PV_System.SupplyKind  ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id
    INNER JOIN PV_System.SupplyFertilizerKind  ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
    LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
    LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "PV.Action.HarvestYearId") + @")
WHERE
    PV.Action.DomainId = @DomainId
    AND PV.Action.HarvestYearId = @HarvestYearId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV_System.SupplyFertilizerKind.Code = @SupplyFertilizerKindCode ";



            // The LEFT JOIN to ActionSupport_Supply acts as an inner join, because the Plot join
            // needs its SupportId. That Plot join is what restricts actions to this farm, since
            // PV.Action is filtered only by domain, year and status. A supply with no matching
            // data set gives NULL terms, which SUM ignores. Example: N 4,000, Quantity 1,000,
            // LivestockOrigin 25 gives 4,000/1,000,000*1,000 = 4, and 4*0.75 = 3.
            SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // GetActionStatusesId turns the enum into the stored status id. This value is the only
            // difference between the realized and previsional results.
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", DataAccessDalService.GetActionStatusesId(actionStatuses)));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@SupplyFertilizerKindCode", "ORG", false));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

            // The reader yields one aggregate row, with NULL sums when no action matches.
            using (SqlDataReader dr = command.ExecuteReader())
            {
                if (!dr.Read())
                {
                    return;
                }
                // Rounded to whole units like every other indicator.
                decimal? resultN = SqlQueryService.GetNullableDecimalFromDataReader(dr, "N_VALUE");
                if (resultN != null)
                {
                    nField = Math.Round(resultN.Value, 0);
                }
                decimal? resultP = SqlQueryService.GetNullableDecimalFromDataReader(dr, "P_VALUE");
                if (resultP != null)
                {
                    pField = Math.Round(resultP.Value, 0);
                }
                decimal? resultK = SqlQueryService.GetNullableDecimalFromDataReader(dr, "K_VALUE");
                if (resultK != null)
                {
                    kField = Math.Round(resultK.Value, 0);
                }
            }
        }
        /// <summary>
        /// Realized variant: the three results go to the NRealized/PRealized/KRealizedOtherOrgFerti
        /// properties, even when null.
        /// </summary>
        private void Compute_IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS()
        {
            //N_Ferti_Org_Exploit_Autre
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS_N") ||
                UsedFields.Contains("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS_P") ||
                UsedFields.Contains("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS_K"))
            {

                decimal? nOrgApporteReelAutresEpandages_field;
                decimal? pOrgApporteReelAutresEpandages_field;
                decimal? kOrgApporteReelAutresEpandages_field;

                // ActionStatuses.Realized selects the realized actions. Apart from this argument,
                // this wrapper and the previsional one are identical.
                Compute_IE_FERTI_AUTRE_FERTI_ORGA_APPORTES(out nOrgApporteReelAutresEpandages_field, out pOrgApporteReelAutresEpandages_field, out kOrgApporteReelAutresEpandages_field, ActionStatuses.Realized);
                _result.NRealizedOtherOrgFerti = nOrgApporteReelAutresEpandages_field;
                _result.PRealizedOtherOrgFerti = pOrgApporteReelAutresEpandages_field;
                _result.KRealizedOtherOrgFerti = kOrgApporteReelAutresEpandages_field;
            }
        }

        /// <summary>
        /// Previsional variant: despite the local names, the status passed is Previsional, and the
        /// values go to the Advice properties.
        /// </summary>
        private void Compute_IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF()
        {
            //N_Ferti_Org_Exploit_Autre
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF_N") ||
                UsedFields.Contains("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF_P") ||
                UsedFields.Contains("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF_K"))
            {

                decimal? nOrgApporteReelAutresEpandages_field;
                decimal? pOrgApporteReelAutresEpandages_field;
                decimal? kOrgApporteReelAutresEpandages_field;


                Compute_IE_FERTI_AUTRE_FERTI_ORGA_APPORTES(out nOrgApporteReelAutresEpandages_field, out pOrgApporteReelAutresEpandages_field, out kOrgApporteReelAutresEpandages_field, ActionStatuses.Previsional);
                _result.NAdviceOtherOrgFerti = nOrgApporteReelAutresEpandages_field;
                _result.PAdviceOtherOrgFerti = pOrgApporteReelAutresEpandages_field;
                _result.KAdviceOtherOrgFerti = kOrgApporteReelAutresEpandages_field;
            }
        }

        /// <summary>
        /// Mineral helper. It uses the same joins and farm restriction as the "autre" helper, but
        /// with kind code "MIN" and no LivestockOrigin factor, so the full content counts. Example:
        /// N 150,000, Quantity 200 gives 150,000/1,000,000*200 = 30.
        /// </summary>
        private void Compute_IE_FERTI_MIN_APPORTES(out decimal? nMin, out decimal? pMin, out decimal? kMin, ActionStatuses actionStatus)
        {
            nMin = null;
            pMin = null;
            kMin = null;

            string commandText = @"SELECT 
        SUM((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity ) AS EXPLOIT_N_MIN,
        SUM((PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity ) AS EXPLOIT_P_MIN,
        SUM((PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity ) AS EXPLOIT_K_MIN
    FROM
        PV.Action 
        LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id)
        INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId  AND PV.Plot.FarmId = @FarmId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId) 
        INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Plot.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
        INNER JOIN PV_System.SupplyKind  ON PV.Supply.SupplyKindId = PV_System.SupplyKind.Id
        INNER JOIN PV_System.SupplyFertilizerKind  ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
        LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
        LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "PV.Action.HarvestYearId") + @")
    WHERE
        PV.Action.DomainId = @DomainId AND PV.Action.HarvestYearId = @HarvestYearId
        AND
        PV.Action.ActionStatusId = @ActionStatusId
        AND
        PV_System.SupplyFertilizerKind.Code = @SupplyFertilizerKindCode ";

            // As in the "autre" helper, the farm is enforced only through the Plot join, not in
            // WHERE.
            SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", DataAccessDalService.GetActionStatusesId(actionStatus)));
            // "MIN" is the only change in the bound values compared with the organic helpers,
            // which bind "ORG".
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@SupplyFertilizerKindCode", "MIN", false));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

            // When no mineral action matches, one row of NULL sums comes back and all three
            // outputs stay null.
            using (SqlDataReader dr = command.ExecuteReader())
            {
                if (!dr.Read())
                {
                    return;
                }
                decimal? nMinValue = SqlQueryService.GetNullableDecimalFromDataReader(dr, "EXPLOIT_N_MIN");
                if (nMinValue != null)
                {
                    nMin = Math.Round(nMinValue.Value, 0);
                }
                decimal? pMinValue = SqlQueryService.GetNullableDecimalFromDataReader(dr, "EXPLOIT_P_MIN");
                if (pMinValue != null)
                {
                    pMin = Math.Round(pMinValue.Value, 0);
                }
                decimal? kMinValue = SqlQueryService.GetNullableDecimalFromDataReader(dr, "EXPLOIT_K_MIN");
                if (kMinValue != null)
                {
                    kMin = Math.Round(kMinValue.Value, 0);
                }
            }
        }
        /// <summary>
        /// Realized mineral inputs. The results are assigned even when null.
        /// </summary>
        private void Compute_IE_FERTI_MIN_APPORTES_REELS()
        {
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_MIN_APPORTES_REELS_N") ||
                UsedFields.Contains("IE_FERTI_MIN_APPORTES_REELS_P") ||
                UsedFields.Contains("IE_FERTI_MIN_APPORTES_REELS_K"))
            {

                decimal? nMin_field;
                decimal? pMin_field;
                decimal? kMin_field;

                Compute_IE_FERTI_MIN_APPORTES(out nMin_field, out pMin_field, out kMin_field, ActionStatuses.Realized);
                _result.N_min_apporte_reel = nMin_field;
                _result.P_min_apporte_reel = pMin_field;
                _result.K_min_apporte_reel = kMin_field;
            }
        }
        /// <summary>
        /// Previsional mineral inputs, sent to the *_min_apporte_previsionnel properties.
        /// </summary>
        private void Compute_IE_FERTI_MIN_APPORTES_PPF()
        {
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_MIN_APPORTES_PPF_N") ||
                UsedFields.Contains("IE_FERTI_MIN_APPORTES_PPF_P") ||
                UsedFields.Contains("IE_FERTI_MIN_APPORTES_PPF_K"))
            {

                decimal? nMin_field;
                decimal? pMin_field;
                decimal? kMin_field;

                Compute_IE_FERTI_MIN_APPORTES(out nMin_field, out pMin_field, out kMin_field, ActionStatuses.Previsional);
                _result.N_min_apporte_previsionnel = nMin_field;
                _result.P_min_apporte_previsionnel = pMin_field;
                _result.K_min_apporte_previsionnel = kMin_field;
            }
        }
        /// <summary>
        /// Amendment helper. Unlike the others, it uses inner joins throughout and filters on one
        /// SupplyKindId instead of a fertilizer kind code. It also matches the data set by
        /// HarvestYearId in WHERE instead of through FertilizerDataSetYearMatch, so a fertilizer
        /// without a data set row for exactly this year contributes nothing. No LivestockOrigin
        /// factor applies.
        /// </summary>
        private void Compute_IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES(out decimal? n_AmendementEtEngrais_Orga, out decimal? p_AmendementEtEngrais_Orga, out decimal? k_AmendementEtEngrais_Orga, ActionStatuses actionStatus)
        {
            n_AmendementEtEngrais_Orga = null;
            p_AmendementEtEngrais_Orga = null;
            k_AmendementEtEngrais_Orga = null;

            string commandText = @"SELECT 
        SUM((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity ) AS EXPLOIT_N_AMENDEMENT_ET_ENGRAIS_ORGA,
        SUM((PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity ) AS EXPLOIT_P_AMENDEMENT_ET_ENGRAIS_ORGA,
        SUM((PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity ) AS EXPLOIT_K_AMENDEMENT_ET_ENGRAIS_ORGA
    FROM
        PV.Action 
        INNER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id)
        INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.FarmId = @FarmId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
        INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Plot.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
        INNER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
        INNER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id)
    WHERE
        PV.Action.DomainId = @DomainId AND PV.Action.HarvestYearId = @HarvestYearId
        AND PV.FertilizerDataSet.DomainId = @DomainId AND PV.FertilizerDataSet.HarvestYearId = @HarvestYearId
        AND PV.Action.ActionStatusId = @ActionStatusId
        AND PV.Supply.SupplyKindId = @SupplyKindId ";

            // The DomainId and HarvestYearId parameters are each used twice in the text, for the
            // action and for the data set.
            SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (DataAccessDalService.GetActionStatusesId(actionStatus))));
            // SupplyKindId comes from the string value attached to
            // SupplyKinds.FertiliserAmendment, parsed with the invariant culture. A non-numeric
            // value would make Convert.ToInt32 throw FormatException.
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.FertiliserAmendment), CultureInfo.InvariantCulture)));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

            // A farm with no amendment action still gets one row, with NULL sums.
            using (SqlDataReader dr = command.ExecuteReader())
            {
                if (!dr.Read())
                {
                    return;
                }
                decimal? nValue = SqlQueryService.GetNullableDecimalFromDataReader(dr, "EXPLOIT_N_AMENDEMENT_ET_ENGRAIS_ORGA");
                if (nValue != null)
                {
                    n_AmendementEtEngrais_Orga = Math.Round(nValue.Value, 0);
                }
                decimal? pValue = SqlQueryService.GetNullableDecimalFromDataReader(dr, "EXPLOIT_P_AMENDEMENT_ET_ENGRAIS_ORGA");
                if (pValue != null)
                {
                    p_AmendementEtEngrais_Orga = Math.Round(pValue.Value, 0);
                }
                decimal? kValue = SqlQueryService.GetNullableDecimalFromDataReader(dr, "EXPLOIT_K_AMENDEMENT_ET_ENGRAIS_ORGA");
                if (kValue != null)
                {
                    k_AmendementEtEngrais_Orga = Math.Round(kValue.Value, 0);
                }
            }
        }
        /// <summary>
        /// Realized amendment and organic fertilizer inputs, written to the *_org_apporte_reel
        /// properties.
        /// </summary>
        private void Compute_IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS()
        {
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS_N") ||
                UsedFields.Contains("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS_P") ||
                UsedFields.Contains("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS_K"))

            {
                decimal? n_AmendementEtEngrais_Orga_field;
                decimal? p_AmendementEtEngrais_Orga_field;
                decimal? k_AmendementEtEngrais_Orga_field;


                Compute_IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES(out n_AmendementEtEngrais_Orga_field, out p_AmendementEtEngrais_Orga_field, out k_AmendementEtEngrais_Orga_field, ActionStatuses.Realized);
                _result.N_org_apporte_reel = n_AmendementEtEngrais_Orga_field;
                _result.P_org_apporte_reel = p_AmendementEtEngrais_Orga_field;
                _result.K_org_apporte_reel = k_AmendementEtEngrais_Orga_field;
            }
        }

        /// <summary>
        /// Previsional counterpart, written to the *_org_apporte_previsionnel properties.
        /// </summary>
        private void Compute_IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF()
        {
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF_N") ||
                UsedFields.Contains("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF_P") ||
                UsedFields.Contains("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF_K"))

            {
                decimal? n_AmendementEtEngrais_Orga_field;
                decimal? p_AmendementEtEngrais_Orga_field;
                decimal? k_AmendementEtEngrais_Orga_field;

                Compute_IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES(out n_AmendementEtEngrais_Orga_field, out p_AmendementEtEngrais_Orga_field, out k_AmendementEtEngrais_Orga_field, ActionStatuses.Previsional);
                _result.N_org_apporte_previsionnel = n_AmendementEtEngrais_Orga_field;
                _result.P_org_apporte_previsionnel = p_AmendementEtEngrais_Orga_field;
                _result.K_org_apporte_previsionnel = k_AmendementEtEngrais_Orga_field;
            }
        }
        /// <summary>
        /// Organic BRET helper. It takes organic supplies applied by actions of the given status
        /// and splits them into a livestock share and a remainder, like the stock-based BRET
        /// queries. It keeps only IsStandardizedOrApproved = 1, the opposite filter to those stock
        /// queries, and a NULL flag is excluded by both. As in the amendment helper, the data set
        /// is matched by year in WHERE.
        /// </summary>
        private void Compute_IE_FERTI_ORGA_APPORTES_BRET(out decimal? nField, out decimal? nHorsElevageField, out decimal? pField, out decimal? pHorsElevageField, out decimal? kField, out decimal? kHorsElevageField, ActionStatuses actionStatus)
        {
            nField = null;
            nHorsElevageField = null;
            pField = null;
            pHorsElevageField = null;
            kField = null;
            kHorsElevageField = null;

            string commandText = @"
SELECT 
    SUM((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity * (PV.FertilizerDataSet.LivestockOrigin / 100)) AS ORGA_APPORTES_N,
    SUM((PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity * (1-(PV.FertilizerDataSet.LivestockOrigin / 100))) AS ORGA_APPORTES_N_HORS_ELEVAGE,
    SUM((PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity * (PV.FertilizerDataSet.LivestockOrigin / 100)) AS ORGA_APPORTES_P,
    SUM((PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity * (1-(PV.FertilizerDataSet.LivestockOrigin / 100))) AS ORGA_APPORTES_P_HORS_ELEVAGE,
    SUM((PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity * (PV.FertilizerDataSet.LivestockOrigin / 100)) AS ORGA_APPORTES_K,
    SUM((PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity * (1-(PV.FertilizerDataSet.LivestockOrigin / 100))) AS ORGA_APPORTES_K_HORS_ELEVAGE
FROM
    PV.Action 
    INNER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id)
    INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.FarmId = @FarmId AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
    INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Plot.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
    INNER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
    INNER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id)
    INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
    INNER JOIN PV_System.SupplyFertilizerKind ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
WHERE
    PV.Action.DomainId = @DomainId AND PV.Action.HarvestYearId = @HarvestYearId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.FertilizerDataSet.DomainId = @DomainId AND PV.FertilizerDataSet.HarvestYearId = @HarvestYearId
    AND PV_System.SupplyFertilizerKind.Code = @SupplyFertilizerKindCode
    AND PV.Fertilizer.IsStandardizedOrApproved = 1 ";

            // Uses the same parameter set as the "autre" helper: status, "ORG" kind code, farm and
            // year.
            SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", DataAccessDalService.GetActionStatusesId(actionStatus)));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@SupplyFertilizerKindCode", "ORG", false));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

            // Per row, the livestock and hors élevage shares add up to the whole before rounding.
            // The two shares are rounded separately.
            using (SqlDataReader dr = command.ExecuteReader())
            {
                if (!dr.Read())
                {
                    return;
                }
                decimal? resultN = SqlQueryService.GetNullableDecimalFromDataReader(dr, "ORGA_APPORTES_N");
                if (resultN != null)
                {
                    nField = Math.Round(resultN.Value, 0);
                }
                decimal? resultNHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "ORGA_APPORTES_N_HORS_ELEVAGE");
                if (resultNHorsElevage != null)
                {
                    nHorsElevageField = Math.Round(resultNHorsElevage.Value, 0);
                }
                decimal? resultP = SqlQueryService.GetNullableDecimalFromDataReader(dr, "ORGA_APPORTES_P");
                if (resultP != null)
                {
                    pField = Math.Round(resultP.Value, 0);
                }
                decimal? resultPHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "ORGA_APPORTES_P_HORS_ELEVAGE");
                if (resultPHorsElevage != null)
                {
                    pHorsElevageField = Math.Round(resultPHorsElevage.Value, 0);
                }
                decimal? resultK = SqlQueryService.GetNullableDecimalFromDataReader(dr, "ORGA_APPORTES_K");
                if (resultK != null)
                {
                    kField = Math.Round(resultK.Value, 0);
                }
                decimal? resultKHorsElevage = SqlQueryService.GetNullableDecimalFromDataReader(dr, "ORGA_APPORTES_K_HORS_ELEVAGE");
                if (resultKHorsElevage != null)
                {
                    kHorsElevageField = Math.Round(resultKHorsElevage.Value, 0);
                }
            }
        }

        private void Compute_IE_FERTI_ORGA_APPORTES_REELS_BRET()
        {
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_REELS_N_BRET")||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_REELS_N_BRET_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_REELS_P_BRET") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_REELS_P_BRET_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_REELS_K_BRET") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_REELS_K_BRET_HORS_ELEVAGE"))
            {

                decimal? field_1;
                decimal? field_2;
                decimal? field_3;
                decimal? field_4;
                decimal? field_5;
                decimal? field_6;
				// field_1 to field_6 follow the helper's out order: N, N hors élevage, P, P hors
				// élevage, K, K hors élevage.
				Compute_IE_FERTI_ORGA_APPORTES_BRET(out field_1, out field_2, out field_3, out field_4, out field_5, out field_6, ActionStatuses.Realized);
				_result.N_org_apporte_reelBret = field_1;
				_result.N_org_apporte_reelBretHorsElevage = field_2;
				_result.P_org_apporte_reelBret = field_3;
				_result.P_org_apporte_reelBretHorsElevage = field_4;
				_result.K_org_apporte_reelBret = field_5;
				_result.K_org_apporte_reelBretHorsElevage = field_6;
            }
        }

        private void Compute_IE_FERTI_ORGA_APPORTES_PPF_BRET()
        {
            if (UsedFields == null ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_PPF_N_BRET")||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_PPF_N_BRET_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_PPF_P_BRET") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_PPF_P_BRET_HORS_ELEVAGE") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_PPF_K_BRET") ||
                UsedFields.Contains("IE_FERTI_ORGA_APPORTES_PPF_K_BRET_HORS_ELEVAGE"))

            {

                decimal? field_1;
                decimal? field_2;
                decimal? field_3;
                decimal? field_4;
                decimal? field_5;
                decimal? field_6;
				// Same mapping as the realized variant, into the previsionnel BRET properties.
				Compute_IE_FERTI_ORGA_APPORTES_BRET(out field_1, out field_2, out field_3, out field_4, out field_5, out field_6, ActionStatuses.Previsional);
				_result.N_org_apporte_previsionnelBret = field_1;
				_result.N_org_apporte_previsionnelBretHorsElevage = field_2;
				_result.P_org_apporte_previsionnelBret = field_3;
				_result.P_org_apporte_previsionnelBretHorsElevage = field_4;
				_result.K_org_apporte_previsionnelBret = field_5;
				_result.K_org_apporte_previsionnelBretHorsElevage = field_6;
			}
        }

        private void Compute_IE_COMMENTAIRE_IE_EST_CALCULE_AVEC_VARIATION_DE_STOCK()
        {
            if (UsedFields == null ||
                UsedFields.Contains("IE_COMMENTAIRE_REALISE") ||
                UsedFields.Contains("IE_COMMENTAIRE_PREVISIONNEL")||
                UsedFields.Contains("IE_EST_CALCULE_AVEC_VARIATION_DE_STOCK")
                )
            {
                // A plain select with no aggregation. A farm and year with no synthesis row return
                // no row at all, unlike the aggregate queries.
                string commandText = @"SELECT 
										PV.EffluentStockSynthesis.RealizedComment AS COMMENTAIRE_REALISE,
                                        PV.EffluentStockSynthesis.PlannedComment AS COMMENTAIRE_PREVISIONNEL,
                                        PV.EffluentStockSynthesis.IsCalculatedWithInventoryChange AS EST_CALCULE_AVEC_VARIATION_DE_STOCK
								   FROM
										PV.EffluentStockSynthesis
								   WHERE
										PV.EffluentStockSynthesis.DomainId = @DomainId 
                                        AND PV.EffluentStockSynthesis.HarvestYearId = @HarvestYearId 
                                        AND PV.EffluentStockSynthesis.FarmId = @FarmId ";

                // The parameters are the shared domain, farm and year set.
                SqlCommand command = _connectLocal.CreateSqlCommand(commandText);
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));

                using (SqlDataReader dr = command.ExecuteReader())
                {
                    // No synthesis row: the comments stay null and the flag keeps its default. If
                    // several rows match, only the first one read is used.
                    if (!dr.Read())
                    {
                        return;
                    }
                    _result.RealizedComment = SqlQueryService.GetStringFromDataReader(dr, "COMMENTAIRE_REALISE");

                    _result.PlannedComment = SqlQueryService.GetStringFromDataReader(dr, "COMMENTAIRE_PREVISIONNEL");

                    // The flag is read as a bool here. CreateDataReader converts it to 1 or 0 for
                    // its short column.
                    _result.IsCalculatedWithInventoryChange = SqlQueryService.GetBoolFromDataReader(dr, "EST_CALCULE_AVEC_VARIATION_DE_STOCK");
                }
            }
        }

        /// <summary>
        /// Builds a one-row table. Its columns are declared in a fixed order and filled by position
        /// from _result: 72 columns and 72 values. Adding an indicator means adding a column and
        /// its value at the same index. The order is not grouped by element; for example, the P and
        /// K treated columns come long after the N one.
        /// </summary>
        private DataTableReader CreateDataReader()
        {
            // The using disposes the DataTable once this method returns. The reader is created
            // from it before that point.
            using (var dt = new DataTable { Locale = CultureInfo.CurrentCulture })
            {
                dt.Columns.Add("IE_UNITES_PRODUITES_TOTALES_N", typeof(decimal));
                dt.Columns.Add("IE_UNITES_PRODUITES_TOTALES_P", typeof(decimal));
                dt.Columns.Add("IE_UNITES_PRODUITES_TOTALES_K", typeof(decimal));
                dt.Columns.Add("IE_UNITES_PRODUITES_MAITRISABLES_N", typeof(decimal));
                dt.Columns.Add("IE_UNITES_PRODUITES_MAITRISABLES_P", typeof(decimal));
                dt.Columns.Add("IE_UNITES_PRODUITES_MAITRISABLES_K", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_N", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_P", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_K", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_N", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_P", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_K", typeof(decimal));
                dt.Columns.Add("IE_FERTI_MIN_APPORTES_REELS_N", typeof(decimal));
                dt.Columns.Add("IE_FERTI_MIN_APPORTES_REELS_P", typeof(decimal));
                dt.Columns.Add("IE_FERTI_MIN_APPORTES_REELS_K", typeof(decimal));
                dt.Columns.Add("IE_FERTI_MIN_APPORTES_PPF_N", typeof(decimal));
                dt.Columns.Add("IE_FERTI_MIN_APPORTES_PPF_P", typeof(decimal));
                dt.Columns.Add("IE_FERTI_MIN_APPORTES_PPF_K", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS_N", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS_P", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_REELS_K", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF_N", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF_P", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AMENDEMENT_ET_ENGRAIS_ORGA_APPORTES_PPF_K", typeof(decimal));
                // Only the N treated column sits here. Its P and K counterparts are declared
                // further down, next to their BRET copies.
                dt.Columns.Add("IE_UNITES_ELIMINEES_TRAITEMENT_N", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS_N", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS_P", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_REELS_K", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF_N", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF_P", typeof(decimal));
                dt.Columns.Add("IE_FERTI_AUTRE_FERTI_ORGA_APPORTES_PPF_K", typeof(decimal));
                dt.Columns.Add("IE_COMMENTAIRE_REALISE", typeof(string));
                dt.Columns.Add("IE_COMMENTAIRE_PREVISIONNEL", typeof(string));
                // Declared as short because it receives the 1/0 value derived from the bool flag.
                dt.Columns.Add("IE_EST_CALCULE_AVEC_VARIATION_DE_STOCK", typeof(short));
                dt.Columns.Add("IE_UNITES_ELIMINEES_TRAITEMENT_N_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_N_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_N_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_P_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_P_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_K_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_K_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_N_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_N_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_P_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_P_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_K_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_K_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_VARIATION_STOCK_N_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_REELS_N_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_REELS_N_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_PPF_N_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_PPF_N_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_ELIMINEES_TRAITEMENT_P", typeof(decimal));
                dt.Columns.Add("IE_UNITES_ELIMINEES_TRAITEMENT_K", typeof(decimal));
                dt.Columns.Add("IE_UNITES_ELIMINEES_TRAITEMENT_P_BRET", typeof(decimal));
                dt.Columns.Add("IE_UNITES_ELIMINEES_TRAITEMENT_K_BRET", typeof(decimal));
                dt.Columns.Add("IE_VARIATION_STOCK_P_BRET", typeof(decimal));
                dt.Columns.Add("IE_VARIATION_STOCK_K_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_REELS_P_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_REELS_P_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_PPF_P_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_PPF_P_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_REELS_K_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_REELS_K_BRET_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_PPF_K_BRET", typeof(decimal));
                dt.Columns.Add("IE_FERTI_ORGA_APPORTES_PPF_K_BRET_HORS_ELEVAGE", typeof(decimal));
                // The plain hors élevage import and export columns come last, matching the last
                // six values in the row.
                dt.Columns.Add("IE_UNITES_IMPORTEES_N_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_P_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_IMPORTEES_K_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_N_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_P_HORS_ELEVAGE", typeof(decimal));
                dt.Columns.Add("IE_UNITES_EXPORTEES_K_HORS_ELEVAGE", typeof(decimal));

                // Values must line up with the columns above by index. For example, index 24 is
                // NTotalTreated for IE_UNITES_ELIMINEES_TRAITEMENT_N, and index 33 is the flag,
                // where both null and false become 0.
                dt.Rows.Add(new object[] {
                    _result.N_total_produit, _result.P_total_produit, _result.K_total_produit,
                    _result.N_produit_maitrisable, _result.P_produit_maitrisable, _result.K_produit_maitrisable,
                    _result.N_importe, _result.P_importe, _result.K_importe,
                    _result.N_exporte, _result.P_exporte, _result.K_exporte,
                    _result.N_min_apporte_reel, _result.P_min_apporte_reel, _result.K_min_apporte_reel,
                    _result.N_min_apporte_previsionnel, _result.P_min_apporte_previsionnel, _result.K_min_apporte_previsionnel,
                    _result.N_org_apporte_reel, _result.P_org_apporte_reel, _result.K_org_apporte_reel,
                    _result.N_org_apporte_previsionnel, _result.P_org_apporte_previsionnel, _result.K_org_apporte_previsionnel,
                    _result.NTotalTreated,
                    _result.NRealizedOtherOrgFerti, _result.PRealizedOtherOrgFerti, _result.KRealizedOtherOrgFerti,
                    _result.NAdviceOtherOrgFerti, _result.PAdviceOtherOrgFerti, _result.KAdviceOtherOrgFerti,
                    _result.RealizedComment,
                    _result.PlannedComment,
                    _result.IsCalculatedWithInventoryChange == true ? 1 : 0,
                    _result.NTotalTreatedBret,
                    _result.N_importeBret, _result.N_importeBretHorsElevage, _result.P_importeBret, _result.P_importeBretHorsElevage, _result.K_importeBret, _result.K_importeBretHorsElevage,
                    _result.N_exporteBret, _result.N_exporteBretHorsElevage, _result.P_exporteBret, _result.P_exporteBretHorsElevage, _result.K_exporteBret, _result.K_exporteBretHorsElevage,
                    _result.NOrgStockVar,
                    _result.N_org_apporte_reelBret, _result.N_org_apporte_reelBretHorsElevage, _result.N_org_apporte_previsionnelBret, _result.N_org_apporte_previsionnelBretHorsElevage,
                    _result.PTotalTreated, _result.KTotalTreated, _result.PTotalTreatedBret, _result.KTotalTreatedBret, _result.POrgStockVar, _result.KOrgStockVar,
                    _result.P_org_apporte_reelBret, _result.P_org_apporte_reelBretHorsElevage, _result.P_org_apporte_previsionnelBret, _result.P_org_apporte_previsionnelBretHorsElevage, 
					_result.K_org_apporte_reelBret, _result.K_org_apporte_reelBretHorsElevage, _result.K_org_apporte_previsionnelBret, _result.K_org_apporte_previsionnelBretHorsElevage,
                    _result.N_importeHorsElevage, _result.P_importeHorsElevage, _result.K_importeHorsElevage,
                    _result.N_exporteHorsElevage, _result.P_exporteHorsElevage, _result.K_exporteHorsElevage
                });

                // The reader exposes the single row of indicators to the caller.
                return dt.CreateDataReader();
            }
        }
    }
}
