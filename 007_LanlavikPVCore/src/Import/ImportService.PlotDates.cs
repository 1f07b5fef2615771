/*
 * Completes the crop dates of an imported plot, and also offers a unit conversion lookup for the
 * import service. UpdateDatePlot first resolves the plot's harvest year through a cache kept
 * across calls. Then, depending on the plot kind, it fills each missing sowing, harvesting or
 * destruction date. The value comes from the crop's default date read by GetDate, or else from a
 * fallback built from the harvest year or from the main plot's dates. It then compares sowing with
 * the end date and moves one of them by days or a whole year so sowing comes first. GetDate reads
 * one named date column of the crop row and keeps only its month and day, rebuilt on the target
 * year.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Microsoft.Data.SqlClient;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Implementation du service d'import d'ilot
    /// </summary>
    public partial class ImportService : ServiceBase, IImportService
    {
        /// <summary>
        /// Works in place on plotToAdd.PlotCrop and only reads mainPlot, in the kind 4, 8 and 2
        /// fallbacks. Kinds other than 1, 2, 4 and 8 leave the dates untouched. Nullable date
        /// comparisons are false whenever either side is null, so a check against a missing
        /// estimate never fires. The BusinessResult outputs are never read here, and a failed
        /// GetDate returns null, so it simply leads to the fallback dates.
        /// </summary>
        private void UpdateDatePlot(Plot plotToAdd, Plot mainPlot)
        {
            BusinessResult br;
            DateTime? date = null;
            int harvestYearName = 0;
            if (_dicHarvestYear == null)
            {
                _dicHarvestYear = new Dictionary<Guid, int>();
            }
            if (!_dicHarvestYear.Keys.Contains(plotToAdd.PlotDescription.HarvestYearId))
            {
                // Whatever LoadHarvestYearName returns is cached without looking at its
                // BusinessResult. Later plots with the same harvest year id reuse it without
                // another load.
                _dicHarvestYear.Add(plotToAdd.PlotDescription.HarvestYearId, LoadHarvestYearName(plotToAdd.PlotDescription.HarvestYearId, out br));
            }
            // Used as a calendar year below; the fixed fallbacks build dates on harvestYearName -
            // 1, so where they are reached DateTime needs it to be at least 2 or the constructor
            // throws ArgumentOutOfRangeException.
            harvestYearName = _dicHarvestYear[plotToAdd.PlotDescription.HarvestYearId];

            //Mettre à jour les valeur des dates a la fin de l'import (support contrainte sur les culture precedent)
            if (plotToAdd.PlotCrop.PVPlotKindId == 1) //grandes culture
            {
                //si les dates "Sowing" ne sont pas remplies
                if (plotToAdd.PlotCrop.SowingDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        // date stays null when the crop id is empty, which selects the fallback.
                        // It is reused in the harvesting step, where it is either reassigned by a
                        // new lookup or still null for the same empty crop id.
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedSowingDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        plotToAdd.PlotCrop.EstimatedSowingDate = date;
                        plotToAdd.PlotCrop.SowingDate = date;
                    }
                    else
                    {
                        // Without a crop default only the estimate is set and the real sowing date
                        // stays null; harvest year 2024 gives 2023-10-01.
                        plotToAdd.PlotCrop.EstimatedSowingDate = new DateTime(harvestYearName - 1, 10, 1);
                    }
                }
                //si les dates "Havesting" ne sont pas remplies
                if (plotToAdd.PlotCrop.HarvestingDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedHarvestDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        plotToAdd.PlotCrop.EstimatedHarvestingDate = date;
                        plotToAdd.PlotCrop.HarvestingDate = date;
                    }
                    else
                    {
                        // Fallback harvest estimate is 31 July of the harvest year itself, e.g.
                        // 2024-07-31 for harvest year 2024.
                        plotToAdd.PlotCrop.EstimatedHarvestingDate = new DateTime(harvestYearName, 7, 31);
                    }
                }
                //Verification des données
                if (plotToAdd.PlotCrop.SowingDate != null)
                {

                    if (plotToAdd.PlotCrop.HarvestingDate == null)
                    {
                        // A known sowing later than the estimated harvest pushes the estimate to
                        // sowing plus ten days: sowing 2024-08-05 against 2024-07-31 gives
                        // 2024-08-15.
                        if (plotToAdd.PlotCrop.SowingDate > plotToAdd.PlotCrop.EstimatedHarvestingDate)
                        {
                            plotToAdd.PlotCrop.EstimatedHarvestingDate = plotToAdd.PlotCrop.SowingDate.Value.AddDays(10);
                        }
                    }
                    else
                    {
                        // For kind 1, when both real dates exist and sowing is not before harvest,
                        // sowing and its estimate move back a year while harvest stays; sowing
                        // 2024-10-10 with harvest 2024-07-20 becomes 2023-10-10.
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.HarvestingDate)
                        {
                            plotToAdd.PlotCrop.SowingDate = plotToAdd.PlotCrop.SowingDate.Value.AddYears(-1);
                            plotToAdd.PlotCrop.EstimatedSowingDate = plotToAdd.PlotCrop.EstimatedSowingDate?.AddYears(-1);

                        }
                    }
                }
                // Repeats the comparison from the harvest side on the values already adjusted
                // above. When both dates exist, a sowing still not before harvest moves back one
                // more year.
                if (plotToAdd.PlotCrop.HarvestingDate != null)
                {
                    if (plotToAdd.PlotCrop.SowingDate == null)
                    {
                        if (plotToAdd.PlotCrop.EstimatedSowingDate > plotToAdd.PlotCrop.HarvestingDate)
                        {
                            // With only a harvest date known, an estimated sowing after it is
                            // pulled to ten days before the harvest.
                            plotToAdd.PlotCrop.EstimatedSowingDate = plotToAdd.PlotCrop.HarvestingDate.Value.AddDays(-10);
                        }
                    }
                    else
                    {
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.HarvestingDate)
                        {
                            plotToAdd.PlotCrop.SowingDate = plotToAdd.PlotCrop.SowingDate.Value.AddYears(-1);
                            plotToAdd.PlotCrop.EstimatedSowingDate = plotToAdd.PlotCrop.EstimatedSowingDate?.AddYears(-1);
                        }
                    }
                }

            }
            else if (plotToAdd.PlotCrop.PVPlotKindId == 4) //CIPAN
            {
                if (plotToAdd.PlotCrop.SowingDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedSowingDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        // For kind 4 the default built on the harvest year is moved one year back,
                        // so it lands in the year before the harvest.
                        plotToAdd.PlotCrop.EstimatedSowingDate = date.Value.AddYears(-1);
                        plotToAdd.PlotCrop.SowingDate = date.Value.AddYears(-1);
                    }
                    else
                    {
                        // Without a default, the estimate is three months before the main plot's
                        // real sowing date, or its estimated one; main sowing 2023-10-01 gives
                        // 2023-07-01. If the main plot has neither, .Value throws
                        // InvalidOperationException.
                        plotToAdd.PlotCrop.EstimatedSowingDate = mainPlot.PlotCrop.SowingDate != null ? mainPlot.PlotCrop.SowingDate.Value.AddMonths(-3) : mainPlot.PlotCrop.EstimatedSowingDate.Value.AddMonths(-3);
                    }
                }
                if (plotToAdd.PlotCrop.DestructionDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedHarvestDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        // The crop's harvest default serves as destruction date and is moved back
                        // a year like the sowing default.
                        plotToAdd.PlotCrop.EstimatedDestructionDate = date.Value.AddYears(-1);
                        plotToAdd.PlotCrop.DestructionDate = date.Value.AddYears(-1);
                    }
                    else
                    {
                        // Three months after the estimated sowing. It needs EstimatedSowingDate to
                        // hold a value, which is certain only when the sowing step above ran;
                        // otherwise .Value throws.
                        plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.EstimatedSowingDate.Value.AddMonths(3);
                    }
                }
                //Verification des données
                if (plotToAdd.PlotCrop.SowingDate != null)
                {

                    if (plotToAdd.PlotCrop.DestructionDate == null)
                    {
                        if (plotToAdd.PlotCrop.SowingDate > plotToAdd.PlotCrop.EstimatedDestructionDate)
                        {
                            plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.SowingDate.Value.AddDays(10);
                        }
                    }
                    else
                    {
                        // Unlike kind 1, the end date moves here: destruction and its estimate go
                        // forward a year when sowing is not before destruction. Sowing 2023-09-01
                        // with destruction 2023-08-15 gives 2024-08-15.
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.DestructionDate)
                        {
                            plotToAdd.PlotCrop.DestructionDate = plotToAdd.PlotCrop.DestructionDate.Value.AddYears(1);
                            plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.EstimatedDestructionDate.Value.AddYears(1);

                        }
                    }
                }
                if (plotToAdd.PlotCrop.DestructionDate != null)
                {
                    if (plotToAdd.PlotCrop.SowingDate == null)
                    {
                        if (plotToAdd.PlotCrop.EstimatedSowingDate > plotToAdd.PlotCrop.DestructionDate)
                        {
                            plotToAdd.PlotCrop.EstimatedSowingDate = plotToAdd.PlotCrop.DestructionDate.Value.AddDays(-10);
                        }
                    }
                    else
                    {
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.DestructionDate)
                        {
                            // Second pass from the destruction side on already adjusted values: a
                            // destruction still not after sowing moves forward another year.
                            plotToAdd.PlotCrop.DestructionDate = plotToAdd.PlotCrop.DestructionDate.Value.AddYears(1);
                            plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.EstimatedDestructionDate.Value.AddYears(1);
                        }
                    }
                }
                if (plotToAdd.PlotCrop.SowingDate == null)
                {
                    if (plotToAdd.PlotCrop.DestructionDate == null)
                    {
                        // With neither real date, an estimated destruction on or before 1 July of
                        // the previous year resets the window. For harvest year 2024 the sowing
                        // estimate becomes 2023-07-01 and the destruction estimate 2023-10-01. A
                        // null estimate makes the test false.
                        if (plotToAdd.PlotCrop.EstimatedDestructionDate <= new DateTime(harvestYearName - 1, 7, 1))
                        {
                            plotToAdd.PlotCrop.EstimatedSowingDate = new DateTime(harvestYearName - 1, 7, 1);
                            plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.EstimatedSowingDate.Value.AddMonths(3);
                        }
                    }

                }
            }
            else if (plotToAdd.PlotCrop.PVPlotKindId == 8) //CIVE
            {
                if (plotToAdd.PlotCrop.SowingDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedSowingDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        // For kind 8 the crop defaults are kept on the harvest year as returned,
                        // without the one-year shift used for kinds 4 and 2.
                        plotToAdd.PlotCrop.EstimatedSowingDate = date;
                        plotToAdd.PlotCrop.SowingDate = date;
                    }
                    else
                    {
                        // Without a default, sowing is estimated fifteen days after the main
                        // plot's real harvest, or its estimated harvest: 2024-07-31 gives
                        // 2024-08-15. If the main plot has neither date, .Value throws.
                        plotToAdd.PlotCrop.EstimatedSowingDate = mainPlot.PlotCrop.HarvestingDate != null ? mainPlot.PlotCrop.HarvestingDate.Value.AddDays(15) : mainPlot.PlotCrop.EstimatedHarvestingDate.Value.AddDays(15);
                    }
                }
                if (plotToAdd.PlotCrop.DestructionDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedHarvestDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        plotToAdd.PlotCrop.EstimatedDestructionDate = date;
                        plotToAdd.PlotCrop.DestructionDate = date;
                    }
                    else
                    {
                        // Three months after the estimated sowing: 2024-08-15 gives 2024-11-15.
                        plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.EstimatedSowingDate.Value.AddMonths(3);
                    }
                }
                //Verification des données
                if (plotToAdd.PlotCrop.SowingDate != null)
                {

                    if (plotToAdd.PlotCrop.DestructionDate == null)
                    {
                        if (plotToAdd.PlotCrop.SowingDate > plotToAdd.PlotCrop.EstimatedDestructionDate)
                        {
                            plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.SowingDate.Value.AddDays(10);
                        }
                    }
                    else
                    {
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.DestructionDate)
                        {
                            plotToAdd.PlotCrop.DestructionDate = plotToAdd.PlotCrop.DestructionDate.Value.AddYears(1);
                            plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.EstimatedDestructionDate.Value.AddYears(1);
                        }
                    }
                }
                if (plotToAdd.PlotCrop.DestructionDate != null)
                {
                    if (plotToAdd.PlotCrop.SowingDate == null)
                    {
                        if (plotToAdd.PlotCrop.EstimatedSowingDate > plotToAdd.PlotCrop.DestructionDate)
                        {
                            plotToAdd.PlotCrop.EstimatedSowingDate = plotToAdd.PlotCrop.DestructionDate.Value.AddDays(-10);
                        }
                    }
                    else
                    {
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.DestructionDate)
                        {
                            plotToAdd.PlotCrop.DestructionDate = plotToAdd.PlotCrop.DestructionDate.Value.AddYears(1);
                            plotToAdd.PlotCrop.EstimatedDestructionDate = plotToAdd.PlotCrop.EstimatedDestructionDate.Value.AddYears(1);
                        }
                    }
                }
                if (plotToAdd.PlotCrop.SowingDate == null)
                {
                    if (plotToAdd.PlotCrop.DestructionDate == null)
                    {
                        // With neither real date, an estimated sowing on or after 31 December of
                        // the harvest year clamps the window to end that day. Sowing becomes three
                        // months earlier, 2024-09-30 for 2024, because AddMonths keeps the day
                        // within the shorter month.
                        if (plotToAdd.PlotCrop.EstimatedSowingDate >= new DateTime(harvestYearName, 12, 31))
                        {
                            plotToAdd.PlotCrop.EstimatedDestructionDate = new DateTime(harvestYearName, 12, 31);
                            plotToAdd.PlotCrop.EstimatedSowingDate = plotToAdd.PlotCrop.EstimatedDestructionDate.Value.AddMonths(-3);
                        }
                    }

                }
            }
            else if (plotToAdd.PlotCrop.PVPlotKindId == 2) //PRAIRIE
            {
                // Kind 2 follows the kind 4 rules (one-year-back defaults, sowing three months
                // before the main plot) but stores its end as a harvesting date.
                if (plotToAdd.PlotCrop.SowingDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedSowingDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        plotToAdd.PlotCrop.EstimatedSowingDate = date.Value.AddYears(-1);
                        plotToAdd.PlotCrop.SowingDate = date.Value.AddYears(-1);
                    }
                    else
                    {
                        plotToAdd.PlotCrop.EstimatedSowingDate = mainPlot.PlotCrop.SowingDate != null ? mainPlot.PlotCrop.SowingDate.Value.AddMonths(-3) : mainPlot.PlotCrop.EstimatedSowingDate.Value.AddMonths(-3);
                    }
                }

                if (plotToAdd.PlotCrop.HarvestingDate == null)
                {
                    //on recupere les dates estimées par défault voir si elles existent.
                    if (!plotToAdd.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        date = GetDate(plotToAdd.PlotCrop.CropId.Value, "EstimatedHarvestDate", harvestYearName, out br);
                    }

                    //si elle ont ete modifier et non saisie on leur met ces dates
                    //sinon on met les dates de base. 
                    if (date != null)
                    {
                        plotToAdd.PlotCrop.EstimatedHarvestingDate = date.Value.AddYears(-1);
                        plotToAdd.PlotCrop.HarvestingDate = date.Value.AddYears(-1);
                    }
                    else
                    {
                        // Three months after the estimated sowing; it requires EstimatedSowingDate
                        // to have a value.
                        plotToAdd.PlotCrop.EstimatedHarvestingDate = plotToAdd.PlotCrop.EstimatedSowingDate.Value.AddMonths(3);
                    }
                }
                //Verification des données
                if (plotToAdd.PlotCrop.SowingDate != null)
                {

                    if (plotToAdd.PlotCrop.HarvestingDate == null)
                    {
                        if (plotToAdd.PlotCrop.SowingDate > plotToAdd.PlotCrop.EstimatedHarvestingDate)
                        {
                            plotToAdd.PlotCrop.EstimatedHarvestingDate = plotToAdd.PlotCrop.SowingDate.Value.AddDays(10);
                        }
                    }
                    else
                    {
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.HarvestingDate)
                        {
                            // As for kinds 4 and 8, the harvesting date and its estimate move
                            // forward a year, not the sowing.
                            plotToAdd.PlotCrop.HarvestingDate = plotToAdd.PlotCrop.HarvestingDate.Value.AddYears(1);
                            plotToAdd.PlotCrop.EstimatedHarvestingDate = plotToAdd.PlotCrop.EstimatedHarvestingDate.Value.AddYears(1);

                        }
                    }
                }
                if (plotToAdd.PlotCrop.HarvestingDate != null)
                {
                    if (plotToAdd.PlotCrop.SowingDate == null)
                    {
                        if (plotToAdd.PlotCrop.EstimatedSowingDate > plotToAdd.PlotCrop.HarvestingDate)
                        {
                            plotToAdd.PlotCrop.EstimatedSowingDate = plotToAdd.PlotCrop.HarvestingDate.Value.AddDays(-10);
                        }
                    }
                    else
                    {
                        if (plotToAdd.PlotCrop.SowingDate >= plotToAdd.PlotCrop.HarvestingDate)
                        {
                            plotToAdd.PlotCrop.HarvestingDate = plotToAdd.PlotCrop.HarvestingDate.Value.AddYears(1);
                            plotToAdd.PlotCrop.EstimatedHarvestingDate = plotToAdd.PlotCrop.EstimatedHarvestingDate.Value.AddYears(1);
                        }
                    }
                }
                if (plotToAdd.PlotCrop.SowingDate == null)
                {
                    if (plotToAdd.PlotCrop.HarvestingDate == null)
                    {
                        if (plotToAdd.PlotCrop.EstimatedHarvestingDate <= new DateTime(harvestYearName - 1, 7, 1))
                        {
                            // Same reset as kind 4, applied to harvesting. An estimate on or
                            // before 1 July of the previous year gives 2023-07-01 to 2023-10-01
                            // for harvest year 2024.
                            plotToAdd.PlotCrop.EstimatedSowingDate = new DateTime(harvestYearName - 1, 7, 1);
                            plotToAdd.PlotCrop.EstimatedHarvestingDate = plotToAdd.PlotCrop.EstimatedSowingDate.Value.AddMonths(3);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns the crop's default for the given column, rebuilt on year. It returns null when
        /// the name is not a plain identifier, no row matches, the stored value is null, or a
        /// SqlException occurs; br then holds the analysis of that error.
        /// </summary>
        private DateTime? GetDate(Guid cropId, string date, int year, out BusinessResult br)
        {
            DateTime? dateEntite = null;
            br = new BusinessResult();
            SqlCommand cmd;
            String cmdString;

            // Le nom de colonne est inséré dans la requête : seul un identifiant simple est accepté
            if (date == null || !Regex.IsMatch(date, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                return null;

            using (var sco = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope())
            {
                using (var DBConnect = new Lanlavik.Progiciel.Data.Connect())
                {
                    DBConnect.Open();
                    // The column name is concatenated only after passing the identifier check,
                    // while the crop id and domain go through parameters. The alias Date lets the
                    // reader use one fixed column name whatever column is asked for.
                    cmdString = @"SELECT PV.Crop." + date + @" AS Date FROM PV.Crop WHERE PV.Crop.CropId = @CropID AND DomainId = @DomainId;";

                    try
                    {
                        using (cmd = DBConnect.CreateSqlCommand(cmdString))
                        {
                            cmd.Parameters.Clear();

                            // Ajout des parametres de base
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropID", cropId));

                            var sqlDataReader = cmd.ExecuteReader();
                            // If several rows match, the last one read wins; with no row
                            // dateEntite stays null.
                            while (sqlDataReader.Read())
                            {
                                dateEntite = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "Date");
                            }
                            // Reached only when execution and reading did not throw; a
                            // SqlException skips it and goes to the handler below.
                            sco.Complete();
                        }
                        // Only month and day are kept and the stored year is dropped: a stored 15
                        // September with year 2024 is passed as (2024, 9, 15).
                        if (dateEntite.HasValue)
                            dateEntite = PlotRule.ConvertDate(year, dateEntite.Value.Month, dateEntite.Value.Day);

                        return dateEntite;
                    }
                    catch (SqlException sqlEx)
                    {
                        // The exception is analyzed into br instead of being rethrown, and null
                        // sends callers to their fallbacks; other exception types are not caught
                        // here.
                        new SqlDataExceptionHandlerHarvestYear().Analyze(sqlEx, br);
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// A fresh BusinessResult is handed to the unit helper, with null as its second argument,
        /// and the caller gets that result back through the out parameter.
        /// </summary>
        public decimal GetConvertionValue(Guid unitId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return UnitHelperService.GetConvertionValue(unitId, null, businessResult);
        }
    }
}
