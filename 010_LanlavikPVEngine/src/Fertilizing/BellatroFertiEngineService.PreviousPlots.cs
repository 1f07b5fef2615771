/*
 * Works out a plot's fertilizing history for the engine. It walks the chain of previous plots by
 * repeated self-joins and adds each one's GrowingDuringWintering child plots. It then sums
 * realized mineral doses, averages organic intake over up to three past years, and carries the
 * neutralizing value forward over five past years. The methods share _plotId, _fertiElement and
 * the _dictionaryCriteria dictionary. That dictionary supplies the harvest-year ids, the CaO
 * intakes and the previous fertilizer data, and GetNeutralizingContent briefly adds an
 * "OrganicSupply" entry to it before each evaluation. Along the way, each calculation fills a list
 * of French detail lines that traces its result.
 */
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.Fertilizing
{
    public partial class BellatroFertiEngineService
    {
        /// <summary>
        /// Returns the ids of the plots 1 to yearOld hops back along PreviousPlotId from plotId,
        /// keyed by hop count, all read in one query. For yearOld 2 it selects P1.Id and P2.Id,
        /// joining P1 on P0.PreviousPlotId and P2 on P1.PreviousPlotId. A yearOld below 1 leaves
        /// the select list empty.
        /// </summary>
        public static BusinessResult<Dictionary<int, Guid?>> GetPreviousPlotIds(int yearOld, Guid? plotId, Connect connect)
        {
            BusinessResult<Dictionary<int, Guid?>> result = new BusinessResult<Dictionary<int, Guid?>>();

            // With no plot id it returns before any query, leaving Value unset, so callers must
            // treat a null Value as having no history.
            if (GuidHelper.IsNullOrEmpty(plotId))
            {
                return result;
            }
            // The session is given the result, and Complete is called below only when the result
            // is still successful after reading.
            using (DataAccessSession<SqlDataExceptionHandler<Plot>> session = new DataAccessSession<SqlDataExceptionHandler<Plot>>(connect, result))
            {
                StringBuilder query = new StringBuilder();
                query.Append(@"SELECT ");

                // Builds one aliased column per year back, separated by commas, with none after
                // the last, e.g. " P1.Id AS P1Id,  P2.Id AS P2Id".
                for (int j = 1; j <= yearOld; j++)
                {
                    query.Append(string.Format(@" P{0}.Id AS P{0}Id", j));
                    if (j < yearOld)
                    {
                        query.Append(@", ");
                    }
                }
                // P0 is the starting plot itself; it is only filtered on and never selected.
                query.Append(@" FROM PV.Plot P0 ");
                // Each hop joins P{j} on P{j-1}.PreviousPlotId within the same domain. Because the
                // joins are LEFT OUTER, a break in the chain gives NULL for that year and for
                // every later year, instead of losing the row.
                for (int j = 1; j <= yearOld; j++)
                {
                    query.Append(string.Format(@"
    LEFT OUTER JOIN PV.Plot P{0} ON P{0}.Id = P{1}.PreviousPlotId AND P{0}.DomainId = P{1}.DomainId", j, j - 1));
                }

                // The starting plot must belong to the current domain; otherwise no row comes
                // back.
                query.Append(@"
WHERE P0.Id = @PlotId
	AND P0.DomainId = @DomainId");

                using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", plotId));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // The dictionary is created before reading. If no row matches, it stays
                        // empty with no keys at all, so callers check emptiness before indexing.
                        result.Value = new Dictionary<int, Guid?>();
                        // Only the first row is read.
                        if (reader.Read())
                        {
                            // Every key from 1 to yearOld is added, with null where the chain
                            // ended, so indexing any of those keys is valid once a row was read.
                            for (int j = 1; j <= yearOld; j++)
                            {
                                Guid? plotGuidId = reader.GetNullableValue<Guid>(string.Format("P{0}Id", j));
                                result.Value.Add(j, plotGuidId);
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the plots whose MainPlotId is one of plotIds and whose PVPlotKindId is among the
        /// flags selected in pvPlotKindIds, within the current domain. The input ids are returned
        /// only if they are themselves children of another id in the set.
        /// </summary>
        private static BusinessResult<HashSet<Guid>> GetPlotIdsByPlotKind(HashSet<Guid> plotIds, PVPlotKinds pvPlotKindIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            ParameterHelper.CheckNullParameter(pvPlotKindIds, "pvPlotKindIds");

            // Value starts as an empty set, so no match, or a query that adds nothing, gives an
            // empty set rather than null.
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>
            {
                Value = new HashSet<Guid>()
            };

            using (DataAccessSession<SqlDataExceptionHandler<Plot>> session = new DataAccessSession<SqlDataExceptionHandler<Plot>>(connect, result))
            {
                const string query = @"SELECT P.Id
FROM PV.Plot P
WHERE P.MainPlotId IN (SELECT Id FROM @PlotIds)
    AND P.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)
    AND P.DomainId = @DomainId";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    // The flags value is expanded into its selected items, cast to int and sent as
                    // an int table parameter. A single flag such as GrowingDuringWintering gives a
                    // one-element list.
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKindIds.GetAllSelectedItems<PVPlotKinds>().Select(item => (int)item).ToList()));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Adding to a HashSet drops any duplicate ids.
                            result.Value.Add(reader.GetGuidValue("Id"));
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sums the realized solid-mineral intake of _fertiElement for the one plot exactly
        /// previousYearsOld hops back, plus its GrowingDuringWintering child plots. The plots in
        /// between are not included. It returns 0 when the history lookup fails, is empty, or has
        /// no plot at that depth. detailsCalc stays null unless CalcIntakeDose runs.
        /// </summary>
        private decimal CalcIntakeCIPSecondaryandMainPlot(int previousYearsOld, Connect connect, out List<string> detailsCalc)
        {
            detailsCalc = null;
            decimal result = 0;
            HashSet<Guid> plotIds = new HashSet<Guid>();
            BusinessResult<Dictionary<int, Guid?>> previousPlotIdResult = GetPreviousPlotIds(previousYearsOld, _plotId, connect);

            if (previousPlotIdResult.IsSuccess && previousPlotIdResult.Value.IsNotNullOrEmpty())
            {
                // The key previousYearsOld is present here, because a non-empty dictionary means
                // the row was read and every key from 1 to previousYearsOld was added.
                Guid? previousPlotId = previousPlotIdResult.Value[previousYearsOld];
                if (GuidHelper.IsNullOrEmpty(previousPlotId))
                {
                    return result;
                }

                plotIds.Add(previousPlotId.Value);

                BusinessResult<HashSet<Guid>> secondaryPlotIdResult = GetPlotIdsByPlotKind(plotIds, PVPlotKinds.GrowingDuringWintering, connect);

                // If the child-plot lookup fails or finds nothing, the sum covers the previous
                // plot alone.
                if (secondaryPlotIdResult.IsSuccess && secondaryPlotIdResult.Value.Count > 0)
                {
                    plotIds.UnionWith(secondaryPlotIdResult.Value);
                }

                BusinessResult<Dictionary<Guid, IntakeDoseCollection>> intakeDertailsResult = CalcIntakeDose(new IntakeDoseParameters
                {
                    PlotIds = plotIds,
                    IntakeDoseKinds = IntakeDoseKinds.MineralPart,
                    ActionStatus = ActionStatuses.Realized,
                    FertiElements = _fertiElement,
                    FertilizerKinds = FertilizerKinds.SolidMineral
                }, connect, out detailsCalc);

                if (intakeDertailsResult.IsSuccess)
                {
                    // Every id in plotIds is indexed in the CalcIntakeDose result, and its first
                    // two entries are summed. Example: previous plot entries 30 and 10, plus one
                    // child plot with 5 and 0, gives 45.
                    foreach (var plotId in plotIds)
                    {
                        result += intakeDertailsResult.Value[plotId][0].IntakeDoseValue + intakeDertailsResult.Value[plotId][1].IntakeDoseValue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sums the realized solid-mineral nitrogen intake of the N-1 and N-2 plots and of their
        /// GrowingDuringWintering children. Without an N-1 plot it returns 0. This loses nothing,
        /// because the chained joins make N-2 null whenever N-1 is null.
        /// </summary>
        private decimal CalcNEffectiveIntakeSinceTwoYears(Connect connect, out List<string> detailsCalc)
        {
            detailsCalc = null;
            decimal result = 0;
            // Depth 2 guarantees that keys 1 and 2 both exist once the dictionary is non-empty.
            BusinessResult<Dictionary<int, Guid?>> previousPlotIdResult = GetPreviousPlotIds(2, _plotId, connect);

            if (!previousPlotIdResult.IsSuccess || previousPlotIdResult.Value.IsNullOrEmpty())
            {
                return result;
            }

            Guid? previousPlotId = previousPlotIdResult.Value[1];
            if (GuidHelper.IsNullOrEmpty(previousPlotId))
            {
                return result;
            }

            HashSet<Guid> plotIds = new HashSet<Guid>
            {
                previousPlotId.Value
            };

            // The N-2 plot is optional; when it is absent, only N-1 and its children are summed.
            Guid? previousMinus2PlotId = previousPlotIdResult.Value[2];
            if (!GuidHelper.IsNullOrEmpty(previousMinus2PlotId))
            {
                plotIds.Add(previousMinus2PlotId.Value);
            }

            // Children of both years are found in a single query, because plotIds already holds
            // both parents.
            BusinessResult<HashSet<Guid>> secondaryPlotIdResult = GetPlotIdsByPlotKind(plotIds, PVPlotKinds.GrowingDuringWintering, connect);

            if (secondaryPlotIdResult.IsSuccess && secondaryPlotIdResult.Value.Count > 0)
            {
                plotIds.UnionWith(secondaryPlotIdResult.Value);
            }

            BusinessResult<Dictionary<Guid, IntakeDoseCollection>> intakeDertailsResult = CalcIntakeDose(new IntakeDoseParameters
            {
                PlotIds = plotIds,
                IntakeDoseKinds = IntakeDoseKinds.MineralPart,
                ActionStatus = ActionStatuses.Realized,
                FertiElements = FertiElements.Nitrogen,
                FertilizerKinds = FertilizerKinds.SolidMineral
            }, connect, out detailsCalc);

            if (intakeDertailsResult.IsSuccess)
            {
                // Each plot adds its first two intake entries. Example: N-1 gives 40+0, N-2 gives
                // 25+5, and one child gives 10+0, for a total of 80.
                foreach (var plotId in plotIds)
                {
                    result += intakeDertailsResult.Value[plotId][0].IntakeDoseValue + intakeDertailsResult.Value[plotId][1].IntakeDoseValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Averages the organic intake of one supply over the N-1, N-2 and before-N-2 doses, each
        /// computed as dose × content / 1000. Only years with a positive dose count toward the
        /// average. Example: N-1 dose 20000 with content 5 gives 100; N-2 is null; the earlier dose
        /// 10000 with content 4 gives 40; the average is (100+40)/2 = 70. detailsCalc must be a
        /// non-null list supplied by the caller.
        /// </summary>
        private decimal CalcPreviousOrganicIntake(PreviousFertilizerData previousFertilizerData, FertiElements fertiElement, Connect connect, List<string> detailsCalc)
        {
            decimal result = 0;
            // Counts the years that contributed, and serves as the divisor. When it is zero, the
            // result stays 0 instead of dividing.
            short nbLoop = 0;

            if (previousFertilizerData == null)
            {
                return result;
            }

            // A "HarvestYear" entry with a non-null Id is required; it is the last fallback year
            // for content lookups.
            Guid harvestYearId = _dictionaryCriteria["HarvestYear"].Id.Value;
            decimal calcFertiValue;
            // These three caches are passed by ref between the content getters, so that a value
            // found for one year is reused by the next, older year instead of being looked up
            // again.
            decimal? contentFertilizer = null;
            decimal? penultimateContentFertilizer = null;
            decimal? previousContentFertilizer = null;

            // A null, zero or negative dose is reported as "no intake entered" and left out of the
            // average.
            if (previousFertilizerData.PreviousDose != null && previousFertilizerData.PreviousDose > 0)
            {
                // The N-1 content is kept in previousContentFertilizer so the N-2 and earlier
                // lookups can fall back to it.
                previousContentFertilizer = GetPreviousContentFertilizer(connect, previousFertilizerData, harvestYearId, fertiElement, ref contentFertilizer);
                calcFertiValue = previousFertilizerData.PreviousDose.Value * previousContentFertilizer.Value / 1000;
                result += calcFertiValue;
                nbLoop++;
                detailsCalc.Add("   - N-1 = " + calcFertiValue);
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "     - Teneur = " + previousContentFertilizer));
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "     - Dose = " + previousFertilizerData.PreviousDose / 1000));
            }
            else
            {
                detailsCalc.Add("   - N-1 = Pas d'apport renseigné");
            }

            if (previousFertilizerData.PenultimateDose != null && previousFertilizerData.PenultimateDose > 0)
            {
                penultimateContentFertilizer = GetPenultimateContentFertilizer(connect, previousFertilizerData, harvestYearId, fertiElement, ref previousContentFertilizer, ref contentFertilizer);
                calcFertiValue = previousFertilizerData.PenultimateDose.Value * penultimateContentFertilizer.Value / 1000;
                result += calcFertiValue;
                nbLoop++;
                detailsCalc.Add("   - N-2 = " + calcFertiValue);
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "     - Teneur = " + penultimateContentFertilizer));
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "     - Dose = " + previousFertilizerData.PenultimateDose / 1000));
            }
            else
            {
                detailsCalc.Add("   - N-2 = Pas d'apport renseigné");
            }

            if (previousFertilizerData.AntePenultimateDose != null && previousFertilizerData.AntePenultimateDose > 0)
            {
                // This is the last year, so the caches are passed by value; nothing reads them
                // afterwards.
                decimal antePenultimateContentFertilizer = GetAntePenultimateContentFertilizer(connect, previousFertilizerData, harvestYearId, fertiElement, penultimateContentFertilizer, previousContentFertilizer, contentFertilizer);
                calcFertiValue = previousFertilizerData.AntePenultimateDose.Value * antePenultimateContentFertilizer / 1000;
                result += calcFertiValue;
                nbLoop++;
                detailsCalc.Add("   - Avant N-2 = " + calcFertiValue);
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "     - Teneur = " + antePenultimateContentFertilizer));
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "     - Dose = " + previousFertilizerData.AntePenultimateDose / 1000));
            }
            else
            {
                detailsCalc.Add("   - Avant N-2 = Pas d'apport renseigné");
            }

            // Example: two contributing years summing to 140 give 140 / 2 = 70.
            if (nbLoop != 0)
            {
                result /= nbLoop;
            }

            // The summary line is inserted at index 0, so it appears above the per-year lines
            // added earlier.
            detailsCalc.Insert(0, " - Calcul de DoseApproOrganique_Prec_GBRET = " + result);

            return result;
        }

        /// <summary>
        /// Content for N-1. It takes the value recorded for the "PreviousHarvestYear" when that
        /// year exists and has one. Otherwise it falls back to the current harvest year's content,
        /// which is fetched only once and cached through contentFertilizer. A value found for N-1
        /// is returned but not stored here; the caller keeps it.
        /// </summary>
        private decimal GetPreviousContentFertilizer(
            Connect connect,
            PreviousFertilizerData previousFertilizerData,
            Guid harvestYearId,
            FertiElements fertiElement,
            ref decimal? contentFertilizer)
        {
            decimal? noSaisiePrec = null;

            // The "PreviousHarvestYear" key must exist in _dictionaryCriteria; only an empty Id
            // skips straight to the fallback.
            if (!GuidHelper.IsNullOrEmpty(_dictionaryCriteria["PreviousHarvestYear"].Id))
            {
                Guid prevHarvestYearId = _dictionaryCriteria["PreviousHarvestYear"].Id.Value;
                noSaisiePrec = GetNullableContentFertilizer(connect, fertiElement, previousFertilizerData, prevHarvestYearId);
                if (noSaisiePrec != null)
                {
                    return noSaisiePrec.Value;
                }
            }

            // The current-year content is fetched only when no earlier call has filled the cache.
            if (contentFertilizer == null)
            {
                contentFertilizer = GetContentFertilizer(connect, fertiElement, previousFertilizerData, harvestYearId);
            }

            return contentFertilizer.Value;
        }

        /// <summary>
        /// Content for N-2. It is tried in this order: the "PenultimateHarvestYear" value, then the
        /// cached N-1 content, then the whole N-1 lookup. Example: no N-2 value and no N-1 dose
        /// leaves previousContentFertilizer null, so the N-1 year and then the current year are
        /// queried.
        /// </summary>
        private decimal GetPenultimateContentFertilizer(
            Connect connect,
            PreviousFertilizerData previousFertilizerData,
            Guid harvestYearId,
            FertiElements fertiElement,
            ref decimal? previousContentFertilizer,
            ref decimal? contentFertilizer)
        {
            decimal? noSaisiePenult = null;

            if (!GuidHelper.IsNullOrEmpty(_dictionaryCriteria["PenultimateHarvestYear"].Id))
            {
                Guid penultimateHarvestYearId = _dictionaryCriteria["PenultimateHarvestYear"].Id.Value;
                noSaisiePenult = GetNullableContentFertilizer(connect, fertiElement, previousFertilizerData, penultimateHarvestYearId);
                if (noSaisiePenult != null)
                {
                    return noSaisiePenult.Value;
                }
            }

            // The N-1 content is reused only if the N-1 dose was positive, because only then was
            // it computed.
            if (previousContentFertilizer != null)
            {
                return previousContentFertilizer.Value;
            }

            // Falls back through the N-1 chain. Its result is not written back into
            // previousContentFertilizer, though contentFertilizer may be filled.
            return GetPreviousContentFertilizer(connect, previousFertilizerData, harvestYearId, fertiElement, ref contentFertilizer);
        }

        /// <summary>
        /// Content for the year before N-2. The order is: its own year's value, the cached N-2
        /// content, then the full N-2 chain, which can descend to N-1 and finally the current year.
        /// </summary>
        private decimal GetAntePenultimateContentFertilizer(
            Connect connect,
            PreviousFertilizerData previousFertilizerData,
            Guid harvestYearId,
            FertiElements fertiElement,
            decimal? penultimateContentFertilizer,
            decimal? previousContentFertilizer,
            decimal? contentFertilizer)
        {
            decimal? noSaisieAntePenult = null;

            if (!GuidHelper.IsNullOrEmpty(_dictionaryCriteria["AntePenultimateHarvestYear"].Id))
            {
                Guid antePenultimateHarvestYearId = _dictionaryCriteria["AntePenultimateHarvestYear"].Id.Value;
                noSaisieAntePenult = GetNullableContentFertilizer(connect, fertiElement, previousFertilizerData, antePenultimateHarvestYearId);
                if (noSaisieAntePenult != null)
                {
                    return noSaisieAntePenult.Value;
                }
            }

            if (penultimateContentFertilizer != null)
            {
                return penultimateContentFertilizer.Value;
            }

            return GetPenultimateContentFertilizer(connect, previousFertilizerData, harvestYearId, fertiElement, ref previousContentFertilizer, ref contentFertilizer);
        }

        /// <summary>
        /// Scores the organic matter of each previous supply as its averaged N intake divided by a
        /// reference intake, times a reference score, rounded to a whole number, and adds the
        /// scores together. Example: intake 70, reference 140 and reference score 10 give 5.
        /// detailsCalc stays null and the result is 0 when "PreviousFertilizerDatas" is missing or
        /// empty.
        /// </summary>
        private decimal CalcNoteOrgMatterIntake(Connect connectLocal, out List<string> detailsCalc)
        {
            detailsCalc = null;
            decimal result = 0;
            if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") && _dictionaryCriteria["PreviousFertilizerDatas"] != null && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
            {
                PreviousFertilizerDataCollection previousFertilizerDatas = (PreviousFertilizerDataCollection)_dictionaryCriteria["PreviousFertilizerDatas"].Value;
                // The capacity allows about five detail lines per supply.
                detailsCalc = new List<string>(previousFertilizerDatas.Count * 5);
                int count = 1;
                foreach (PreviousFertilizerData previousFertilizerData in previousFertilizerDatas)
                {
                    // Each supply's lines are gathered on their own, so that its score line can be
                    // written before them.
                    List<string> detailsPreviousOrgMatterIntake = new List<string>();
                    decimal previousOrgMatterIntake = CalcPreviousOrganicIntake(previousFertilizerData, FertiElements.Nitrogen, connectLocal, detailsPreviousOrgMatterIntake);
                    // Both reference lookups append to the same per-supply list, after the intake
                    // lines.
                    decimal refOrgMatterIntake = GetRefOrgMatterIntake(previousFertilizerData, detailsPreviousOrgMatterIntake, true);
                    decimal refNoteOrgMatterIntake = GetRefNoteOrgMatterIntake(previousFertilizerData, detailsPreviousOrgMatterIntake);
                    decimal noteOrgMatterIntake = Math.Round(Math.RoundKind.Normal, ((previousOrgMatterIntake / refOrgMatterIntake) * refNoteOrgMatterIntake), 0);
                    detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "Apport n°" + count + " = " + noteOrgMatterIntake.ToString()));
                    detailsCalc.AddRange(detailsPreviousOrgMatterIntake);

                    result += noteOrgMatterIntake;
                    count++;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds up the amendment for the year yearOld back (1 to 5): the mineral CaO intake from
        /// the criteria, plus each organic supply's positive dose times its neutralizing content.
        /// Any other yearOld returns 0 with empty details, and so does a year missing from the
        /// criteria. Example: mineral intake 200, one supply with dose 10 and content 30 giving
        /// 300, and one with dose 0 that is skipped, totals 500.
        /// </summary>
        private decimal CalcBasicAmendment(int yearOld, out List<string> detailsCalc)
        {
            detailsCalc = new List<string>();
            decimal result = 0;

            string harvestYear;
            string keyPreviousMineralIntake;

            // Each depth selects both the key for the harvest year that must exist and the key for
            // that year's mineral CaO intake.
            switch (yearOld)
            {
                case 1:
                    harvestYear = "PreviousHarvestYear";
                    keyPreviousMineralIntake = "CaOPreviousMineralIntake";
                    break;
                case 2:
                    harvestYear = "PenultimateHarvestYear";
                    keyPreviousMineralIntake = "CaOPenultimateMineralIntake";
                    break;
                case 3:
                    harvestYear = "AntePenultimateHarvestYear";
                    keyPreviousMineralIntake = "CaOMinus3MineralIntake";
                    break;
                case 4:
                    harvestYear = "Minus4HarvestYear";
                    keyPreviousMineralIntake = "CaOMinus4MineralIntake";
                    break;
                case 5:
                    harvestYear = "Minus5HarvestYear";
                    keyPreviousMineralIntake = "CaOMinus5MineralIntake";
                    break;
                default:
                    return result;
            }

            if (_dictionaryCriteria.ContainsKey(harvestYear) && !GuidHelper.IsNullOrEmpty(_dictionaryCriteria[harvestYear].Id))
            {
                if (_dictionaryCriteria.ContainsKey(keyPreviousMineralIntake))
                {
                    if (_dictionaryCriteria[keyPreviousMineralIntake]?.Value != null)
                    {
                        // $CaOPrecMineral_NJ-yearOld = //FertilisationSurface/Annee[@YearOld=$YearOld]/CaOPrecMineral
                        result += Convert.ToDecimal(_dictionaryCriteria[keyPreviousMineralIntake].Value, CultureInfo.InvariantCulture);
                        // At this point result holds only the mineral intake, so the line shows
                        // that value alone.
                        detailsCalc.Add("      -  Apports précédent minéraux = " + result);
                    }
                }

                if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas"))
                {
                    if (_dictionaryCriteria["PreviousFertilizerDatas"]?.Value != null)
                    {
                        // The `as` cast gives null if the value is of another type; the
                        // IsNotNullOrEmpty check then decides whether the supplies are read.
                        PreviousFertilizerDataCollection previousFertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;

                        if (previousFertilizerDatas.IsNotNullOrEmpty())
                        {
                            int idx = 1;
                            List<string> detailsAmbOrg = new List<string>(previousFertilizerDatas.Count);
                            decimal noteAmbOrg = 0;
                            foreach (PreviousFertilizerData fertilizerData in previousFertilizerDatas)
                            {
                                // $DoseApproOrganique = //FertilisationSurface/Annee[@YearOld=$YearOld]/Intrants/DoseApport
                                decimal? doseApproOrganique = GetDose(fertilizerData, yearOld);
                                if (doseApproOrganique.HasValue && doseApproOrganique.Value > (decimal).0)
                                {
                                    // $TenVN_Pro = Dictionaire de données[FertiFertilizerId = //FertilisationSurface/Annee[@YearOld=$YearOld]/Intrants/Intrant/Fertilisant/@RefFertilizantId]
                                    decimal neutralizingContent = GetNeutralizingContent(fertilizerData.FertiFertilizerId);
                                    // Amb_OrgN-yearOld = $DoseApproOrganique * $TenVN_Pro
                                    decimal ambOrgValue = doseApproOrganique.Value * neutralizingContent;
                                    detailsAmbOrg.Add(string.Format(CultureInfo.InvariantCulture, "            - Apport n°" + idx + " = " + ambOrgValue + " (DoseApproOrganiq = " + doseApproOrganique + " et TenVN_Pro = " + neutralizingContent + ")"));
                                    // idx counts only the supplies that contributed, so numbering
                                    // skips supplies with no dose.
                                    idx++;
                                    // AmbOrg = Sum(Amb_Org of each supply)
                                    noteAmbOrg += ambOrgValue;
                                }
                            }

                            detailsCalc.Add("      -  Apports précédent organiques = " + noteAmbOrg);
                            // Union keeps only distinct strings, so two identical detail lines
                            // show up once.
                            detailsCalc = detailsCalc.Union(detailsAmbOrg).ToList();

                            result += noteAmbOrg;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a depth to the dose field of that year: 3 reads Minus3Dose, which is a different
        /// field from the AntePenultimateDose used by the organic average. Any other depth gives
        /// null.
        /// </summary>
        private static decimal? GetDose(PreviousFertilizerData previousFertilizerData, int yearOld)
        {
            switch (yearOld)
            {
                case 1:
                    return previousFertilizerData.PreviousDose;

                case 2:
                    return previousFertilizerData.PenultimateDose;

                case 3:
                    return previousFertilizerData.Minus3Dose;

                case 4:
                    return previousFertilizerData.Minus4Dose;

                case 5:
                    return previousFertilizerData.Minus5Dose;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Evaluates the "NeutralizingContent" variable for one fertilizer. It places the
        /// fertilizer in the shared criteria as "OrganicSupply" for the length of the evaluation,
        /// then removes it so the entry does not linger for other evaluations. It returns 0 when
        /// the variable has no value.
        /// </summary>
        private decimal GetNeutralizingContent(Guid? fertiFertilizerId)
        {
            _dictionaryCriteria["OrganicSupply"] = new FertiEngineDataValue
            {
                Id = fertiFertilizerId,
                Value = fertiFertilizerId
            };
            object currentValue = GetVariableValue("NeutralizingContent", (CriteriaCollection)null);
            _dictionaryCriteria.Remove("OrganicSupply");
            if (currentValue != null)
            {
                return Convert.ToDecimal(currentValue, CultureInfo.InvariantCulture);
            }

            return new decimal();
        }

        /// <summary>
        /// Works out the neutralizing-value carry-over for the year yearOld back as amendment minus
        /// recommended CaO dose plus the carry-over of the next older year. It recurses down to
        /// yearOld 5, which has no older term. A negative result returns null, and a result
        /// strictly between 0 and 100 returns 0. Example: at yearOld 1, amendment 400, dose 250 and
        /// an older carry-over of 0 give 150, which is returned as is.
        /// </summary>
        private decimal? CalcNeutralizingValueReport(int yearOld, Connect connectLocal, out List<string> detailsCalc)
        {
            int optimalVN = 100;
            detailsCalc = new List<string>();

            // Si on calcule ReportVN(n)
            if (yearOld == 1)
            {
                // The formula lines and the previous-crop check happen only at the top level,
                // yearOld 1, not in the recursive calls.
                detailsCalc.Add(" - ReportVN(n) = App_AMB(n-1) – Dose_ConsCaO(n-1) + ReportVN(n-1)");
                detailsCalc.Add(" - ReportVN(n-1) = App_AMB(n-2) – Dose_ConsCaO(n-2) + ReportVN(n-2)");
                detailsCalc.Add(" - ReportVN(n-2) = App_AMB(n-3) – Dose_ConsCaO(n-3) + ReportVN(n-3)");
                detailsCalc.Add(" - ReportVN(n-3) = App_AMB(n-4) – Dose_ConsCaO(n-4) + ReportVN(n-4)");
                detailsCalc.Add(" - ReportVN(n-4) = App_AMB(n-5) – Dose_ConsCaO(n-5)");

                // Without a previous crop having an Id, the whole calculation stops at 0 before
                // anything is computed.
                if (!_dictionaryCriteria.ContainsKey("PreviousCrop") || _dictionaryCriteria["PreviousCrop"] == null || !_dictionaryCriteria["PreviousCrop"].Id.HasValue)
                {
                    detailsCalc.Add(" - Pas de culture N-1 renseignée => On retourne 0");
                    return 0;
                }
            }

            decimal? reportVNOld = 0;
            decimal amendment = CalcBasicAmendment(yearOld, out List<string> amendmentDetail);
            detailsCalc.Add(string.Format(" - App_AMB(n-" + yearOld + ") = " + amendment));
            detailsCalc = detailsCalc.Union(amendmentDetail).ToList();

            decimal? doseRecommendedCaO = GetRecommendedDoseCaO(yearOld, connectLocal, out List<string> doseCaODetails);
            detailsCalc.Add(string.Format(" - Dose_ConsCaO(n-" + yearOld + ") = " + doseRecommendedCaO));

            if (yearOld < 5)
            {
                // On ne stop pas le calcul si on n'a pas de reports VN antérieur
                reportVNOld = CalcNeutralizingValueReport(yearOld + 1, connectLocal, out doseCaODetails);
                reportVNOld = reportVNOld == null ? 0 : reportVNOld;
                detailsCalc.Add(string.Format(" - ReportVN(n-" + yearOld + ") = " + reportVNOld));
                // Union merges the older year's detail lines and drops any exact duplicates.
                detailsCalc = detailsCalc.Union(doseCaODetails).ToList();
            }

            decimal diffAmendmentAndDoseRecommendedCaO = amendment - (decimal)doseRecommendedCaO;
            decimal? neutralizingValueReport = reportVNOld == null ? (decimal?)null : (diffAmendmentAndDoseRecommendedCaO + (decimal)reportVNOld);

            // Example: amendment 0, dose 150 and an older carry-over of 100 give -50, so null is
            // returned.
            if (neutralizingValueReport < 0)
            {
                if (yearOld == 1)
                {
                    detailsCalc.Add(" - ReportVN(n) = " + neutralizingValueReport + " => Valeur négative donc on retourne null");
                }

                return null;
            }

            // Values from 1 to 99.99 collapse to 0. Exactly 0 also returns 0 through the final
            // return, and 100 or more is kept.
            if (neutralizingValueReport > 0 && neutralizingValueReport < optimalVN)
            {
                if (yearOld == 1)
                {
                    detailsCalc.Add(" - ReportVN(n) = " + neutralizingValueReport + " => Valeur < 100 kg VN donc on retourne 0");
                }

                return 0;
            }

            return neutralizingValueReport;
        }
    }
}
