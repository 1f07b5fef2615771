/*
 * Works out calcium (CaO) amendment doses and several fertilizer intake quantities for the plot
 * held in _plotId, reading its inputs from the shared _dictionaryCriteria and from SQL queries
 * against the PV schema. Mineral CaO intakes come from criteria entries named "CaO" + prefix +
 * "MineralIntake", while organic CaO intakes multiply each previous fertilizer's yearly dose by
 * its neutralizing content; CalcAnalysisBasicAmendment adds both. GetValueOfReferenceTableOrGroup
 * looks up a reference value by matching the ordered criteria values against numbered
 * CriteriaValue columns, after AddUnknownCriteriasInDictionary has loaded any criteria not yet in
 * the dictionary. CalcPreviousOrganicIntakeDose also writes and removes dictionary entries, and
 * these changes stay in place after it returns. Most methods also fill a list of French trace
 * lines describing each step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System.Text;
using System.Data.Common;

namespace Lanlavik.PV.Engine.Fertilizing;

public partial class BellatroFertiEngineService
{
    #region calc calcium amendment

    /// <summary>
    /// Calculate the dose of amendment
    /// </summary>
    /// <param name="yearOld"></param>
    /// <param name="connect">Database connexion</param>
    /// <param name="detailsCalc"></param>
    /// <returns></returns>
    private decimal GetRecommendedDoseCaO(int yearOld, Connect connect, out List<string> detailsCalc)
    {
        detailsCalc = new List<string>();

        // The result is indexed by yearOld below. A failed lookup or an empty collection gives a
        // zero dose without any query being run.
        var plotIdPrev = GetPreviousPlotIds(yearOld,_plotId, connect);
        if (!plotIdPrev.IsSuccess || plotIdPrev.Value.IsNullOrEmpty())
        {
            return 0.0M;
        }

        // This is the plot id recorded for the requested earlier year. When that id is empty there
        // is no earlier plot to read, so the dose is zero.
        var prevPlotId = plotIdPrev.Value[yearOld];
        if (prevPlotId.IsNullOrEmpty())
        {
            return 0.0M;
        }

        decimal? recommendedDoseCaO = 0.0M;
        var result = new BusinessResult();
        using (var da = new DataAccessSession<SqlDataExceptionHandler<Plot>>(connect, result))
        {
            // Reads the CaO recommended dose stored in the fertilization results of the earlier
            // plot, within the current domain. ExecuteScalar keeps only the first column of the
            // first row, so if several results match, only one is used.
            var sql = @"SELECT FPR.RecommendedDose
FROM PV.FertiPlotResult FPR
    INNER JOIN PV.FertiPlot FP
        ON FP.Id = FPR.FertiPlotId AND FP.DomainId = FPR.DomainID
WHERE FP.PlotId = @PlotId
    AND FPR.FertiElementId = @FertiElementId
    AND FPR.DomainId = @DomainId";

            using (var command = da.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", prevPlotId.Value));
                // The element id is the data value of FertiElements.CaO1, parsed as an
                // invariant-culture integer.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId",
                    int.Parse(FertiElements.CaO1.GetDataValue(), CultureInfo.InvariantCulture)));
                recommendedDoseCaO = command.ExecuteScalar().CommandResultAsDecimal;
            }

            // Complete is called only when the BusinessResult still reports success, so the
            // session is disposed without completing if an error was recorded.
            if (result.IsSuccess)
            {
                da.Complete();
            }
        }

        // A null scalar, meaning no matching result, becomes 0.
        return recommendedDoseCaO.GetValueOrDefault();
    }

    /// <summary>
    /// Calculate the Doise of the CaO Basic amendment
    /// </summary>
    /// <param name="calcToMinus5HarvestYear">True if calc must start in 1-5, else 1-1</param>
    /// <param name="detailsCalc"></param>
    /// <returns></returns>
    private decimal CalcAnalysisBasicAmendment(bool calcToMinus5HarvestYear, out List<string> detailsCalc)
    {
        detailsCalc = new List<string>();

        // Intrants
        var totalDose = CalcPreviousMineralIntakeTotalDoseCa(calcToMinus5HarvestYear, out detailsCalc);
        // Organic intakes are added only when the PreviousFertilizerDatas entry exists and carries
        // a non-null value. Example: mineral N-1 and N-2 summing to 120 plus organic 45 returns
        // 165.
        if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas"))
        {
            if (_dictionaryCriteria["PreviousFertilizerDatas"]?.Value != null)
            {
                totalDose += CalcPreviousOrganicIntakeTotalDoseCa(calcToMinus5HarvestYear, out var dose1Detail);
                // Union removes duplicates, so identical trace lines from the mineral and organic
                // parts appear only once in the merged list.
                detailsCalc = detailsCalc.Union(dose1Detail).ToList();
            }
        }

        return totalDose;
    }
    /// <summary>
    /// Calcul the Total dose of mineral intake for the previous and penultimate harvest years
    /// If calcToMinus5HarvestYear, calculate also the N-3, N-4, N-5
    /// </summary>
    /// <param name="calcToMinus5HarvestYear">True to calculate until N-5 annee de recolte</param>
    /// <returns>TotalDose</returns>
    private decimal CalcPreviousMineralIntakeTotalDoseCa(bool calcToMinus5HarvestYear, out List<string> detailsCalc)
    {
        detailsCalc = new List<string>();

        var totalDose = 0.0M;
        // Each harvest year counts only when its criteria entry exists with a non-empty Id. The
        // dose itself is read from a separate CaO…MineralIntake entry, so a year with an Id but no
        // dose entry adds 0 and still logs its line.
        if (_dictionaryCriteria.ContainsKey("PreviousHarvestYear") &&
            !_dictionaryCriteria["PreviousHarvestYear"].Id.IsNullOrEmpty())
        {
            var doseN1 = GetMineralIntakeDoseCa("Previous");
            totalDose += doseN1;
            detailsCalc.Add("      -  Apports précédent minéraux N-1 = " + doseN1);
        }

        if (_dictionaryCriteria.ContainsKey("PenultimateHarvestYear") &&
            !_dictionaryCriteria["PenultimateHarvestYear"].Id.IsNullOrEmpty())
        {
            var doseN2 = GetMineralIntakeDoseCa("Penultimate");
            totalDose += doseN2;
            detailsCalc.Add("      -  Apports précédent minéraux N-2 = " + doseN2);
        }

        // Without the flag, only N-1 and N-2 are summed. Example: N-1 = 200 and N-2 = 50 gives
        // 250, even if N-3 to N-5 are set.
        if (!calcToMinus5HarvestYear)
        {
            return totalDose;
        }

        if (_dictionaryCriteria.ContainsKey("AntePenultimateHarvestYear") &&
            !_dictionaryCriteria["AntePenultimateHarvestYear"].Id.IsNullOrEmpty())
        {
            // The ante-penultimate year is read with the prefix "Minus3", so its dose key is
            // "CaOMinus3MineralIntake" and not an AntePenultimate name.
            var doseN3 = GetMineralIntakeDoseCa("Minus3");
            totalDose += doseN3;
            detailsCalc.Add("      -  Apports précédent minéraux N-3 = " + doseN3);
        }

        if (_dictionaryCriteria.ContainsKey("Minus4HarvestYear") &&
            !_dictionaryCriteria["Minus4HarvestYear"].Id.IsNullOrEmpty())
        {
            var doseN4 = GetMineralIntakeDoseCa("Minus4");
            totalDose += doseN4;
            detailsCalc.Add("      -  Apports précédent minéraux N-4 = " + doseN4);
        }

        if (_dictionaryCriteria.ContainsKey("Minus5HarvestYear") &&
            !_dictionaryCriteria["Minus5HarvestYear"].Id.IsNullOrEmpty())
        {
            var doseN5 = GetMineralIntakeDoseCa("Minus5");
            totalDose += doseN5;
            detailsCalc.Add("      -  Apports précédent minéraux N-5 = " + doseN5);
        }

        return totalDose;
    }

    /// <summary>
    /// Calcul the Total dose of organic
    /// </summary>
    /// <param name="calcToMinus5HarvestYear">True to calculate until N-5 annee de recolte</param>
    /// <returns>TotalDose</returns>
    private decimal CalcPreviousOrganicIntakeTotalDoseCa(bool calcToMinus5HarvestYear, out List<string> detailsCalc)
    {
        detailsCalc = new List<string>();
        // The key is read with the indexer directly. The only caller in view first checks that the
        // key exists and that its value is not null. A value that is not a
        // PreviousFertilizerDataCollection, or an empty one, gives 0.
        if (_dictionaryCriteria["PreviousFertilizerDatas"].Value is not PreviousFertilizerDataCollection previousFertilizerDatas ||
            !previousFertilizerDatas.Any())
        {
            return 0.0M;
        }

        var totalDose = 0.0M;
        // This buffer is reused for every fertilizer. It is copied after that fertilizer's summary
        // line and then cleared, so each fertilizer's detail lines follow its own total.
        var detail = new List<string>(4);
        foreach (var previousFertilizerData in previousFertilizerDatas)
        {
            var intakeDoseN1 = 0.0M;
            var neutralizingContent = GetNeutralizingContent(previousFertilizerData.FertiFertilizerId);
            detail.Add("           * TenVN_Pro = " + neutralizingContent);
            // A neutralizing content of zero or less skips every year, so that fertilizer adds 0.
            // Its summary line and TenVN_Pro line are still written. Example: content 0.3,
            // previous 10 and penultimate 20 gives 3 + 6 = 9.
            if (neutralizingContent > 0.0M)
            {
                intakeDoseN1 += CalcOrganicIntakeTotalDoseCa(1, previousFertilizerData.PreviousDose,
                    neutralizingContent, detail);
                intakeDoseN1 += CalcOrganicIntakeTotalDoseCa(2, previousFertilizerData.PenultimateDose,
                    neutralizingContent, detail);
                // N-3 to N-5 are included only when the five-year calculation is requested, the
                // same rule as for mineral intakes.
                if (calcToMinus5HarvestYear)
                {
                    intakeDoseN1 += CalcOrganicIntakeTotalDoseCa(3, previousFertilizerData.Minus3Dose,
                        neutralizingContent, detail);
                    intakeDoseN1 += CalcOrganicIntakeTotalDoseCa(4, previousFertilizerData.Minus4Dose,
                        neutralizingContent, detail);
                    intakeDoseN1 += CalcOrganicIntakeTotalDoseCa(5, previousFertilizerData.Minus5Dose,
                        neutralizingContent, detail);
                }
            }

            detailsCalc.Add("      -  Apports précédent organiques pour \"" + previousFertilizerData.FertilizerName + "\" = " + intakeDoseN1);
            detailsCalc.AddRange(detail);
            detail.Clear();

            totalDose += intakeDoseN1;
        }

        return totalDose;
    }

    /// <summary>
    /// Calculate the dose for an intake
    /// </summary>
    /// <param name="yearOld"></param>
    /// <param name="dose">Dose for the year</param>
    /// <param name="neutralizingContent">Content of the neutralizing element</param>
    /// <param name="details"></param>
    /// <returns>Dose for the year</returns>
    private static decimal CalcOrganicIntakeTotalDoseCa(int yearOld, decimal? dose, decimal neutralizingContent, List<string> details)
    {
        // A null dose adds 0 and writes no detail line, while a zero dose writes a line showing a
        // product of 0.
        if (dose.HasValue)
        {
            var doseWithNeutralizingContent = dose.Value * neutralizingContent;
            details.Add("           * N-" + yearOld + " = " + dose.Value + " * " + neutralizingContent + " = " + doseWithNeutralizingContent);
            return doseWithNeutralizingContent;
        }

        return 0.0M;
    }

    /// <summary>
    /// Get mineral intake dose for Caoxyde element
    /// </summary>
    /// <param name="prefix">Cao mineral intake prefix : CaOPreviousMineralIntake, CaOPenultimateMineralIntake</param>
    /// <returns>decimal.Zero if dose not found</returns>
    private decimal GetMineralIntakeDoseCa(string prefix)
    {
        // Example: prefix "Penultimate" reads the entry "CaOPenultimateMineralIntake".
        var name = "CaO" + prefix + "MineralIntake";
        if (!_dictionaryCriteria.ContainsKey(name) || _dictionaryCriteria[name]?.Value == null)
        {
            return 0.0M;
        }

        // The value is turned into a string and parsed with the invariant culture. Any text that
        // fails to parse gives 0 instead of an error.
        if (decimal.TryParse(_dictionaryCriteria[name].Value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture,
            out var dose))
        {
            return dose;
        }

        return 0.0M;
    }

    private object GetValueOfReferenceTableOrGroup(string fertiVariableCode, CriteriaCollection criteriaCodes,
        Connect connectLocal, out Dictionary<string, string> criteriaResults)
    {
        // Stays null when the variable has no description for this method or when no reference row
        // matches.
        object referenceValue = null;

        criteriaResults = new Dictionary<string, string>(1);
        // An id of 0 means no variable description was found for this code and MethodId, so null
        // is returned and criteriaResults stays empty.
        var referenceTableId = GetFertiVariableDescriptionId(fertiVariableCode, MethodId, connectLocal);
        if (referenceTableId == 0)
        {
            return referenceValue;
        }

        // When the caller passes no criteria list, the criteria of the reference table are loaded.
        // Otherwise the caller's list and its order are used as given.
        criteriaCodes = criteriaCodes ?? GetCriteriaCodes(referenceTableId, connectLocal);
        // This must run before the loop so that every criteria code can be found in the dictionary
        // where a value exists.
        AddUnknownCriteriasInDictionary(criteriaCodes, connectLocal);

        var criteriaValues = new List<string>(1);
        // Each criteria adds exactly one entry to criteriaValues in list order. Position i is
        // later compared with column CriteriaValue{i}, so the order of criteriaCodes decides which
        // column each value is matched against.
        foreach (var criteria in criteriaCodes)
        {
            var criteriaValue = string.Empty;
            if (_dictionaryCriteria.ContainsKey(criteria.CriteriaCode) &&
                !_dictionaryCriteria[criteria.CriteriaCode].Id.IsNullOrEmpty())
            {
                // When the entry has an Id, the Id is what is matched in SQL, while
                // criteriaResults records the entry's Value text, or "" if Value is null.
                criteriaValues.Add(_dictionaryCriteria[criteria.CriteriaCode].Id.Value.ToString());
                criteriaValue = _dictionaryCriteria[criteria.CriteriaCode].Value == null
                    ? ""
                    : _dictionaryCriteria[criteria.CriteriaCode].Value.ToString();
            }
            else if (_dictionaryCriteria.ContainsKey(criteria.CriteriaCode) &&
                     _dictionaryCriteria[criteria.CriteriaCode].Value != null)
            {
                // Convert date to short string
                if (_dictionaryCriteria[criteria.CriteriaCode].Value is DateTime)
                {
                    // For a DateTime value, only the first five characters of its string form are
                    // kept and matched.
                    criteriaValue = _dictionaryCriteria[criteria.CriteriaCode].Value.ToString()?.Substring(0, 5);
                }
                else
                {
                    criteriaValue = _dictionaryCriteria[criteria.CriteriaCode].Value.ToString();
                }

                criteriaValues.Add(criteriaValue);
            }
            else
            {
                // A criteria with no usable value still adds an empty string, so later values keep
                // their column positions.
                criteriaValues.Add(criteriaValue);
            }

            // criteriaResults is keyed by criteria code, and Dictionary.Add throws if the same
            // code appears twice in criteriaCodes.
            criteriaResults.Add(criteria.CriteriaCode, criteriaValue);
        }

        // Request
        var sql = @"SELECT FRD.ReferenceValue AS ReferenceValue
FROM PV.FertiReferenceData FRD
WHERE FRD.DomainId = @DomainId
    AND FRD.FertiVariableDescriptionId = @FertiVariableDescriptionId";

        var sqlConditions = new StringBuilder();
        // Example: three criteria values append " AND FRD.CriteriaValue1 = @CriteriaValue1"
        // through "CriteriaValue3", which match the three parameters added below in the same
        // order.
        for (var indexCriteria = 1; indexCriteria <= criteriaValues.Count; indexCriteria++)
        {
            sqlConditions.Append(" AND FRD.CriteriaValue" + indexCriteria + " = @CriteriaValue" + indexCriteria);
        }

        sql += sqlConditions + ";";
        using (var command = connectLocal.CreateSqlCommand(sql))
        {
            // Add parameters
            var paramIndex = 0;
            // Parameter numbers start at 1 and follow criteriaValues, which keeps them aligned
            // with the numbered conditions built above.
            foreach (var value in criteriaValues)
            {
                paramIndex++;
                command.Parameters.Add(
                    SqlQueryService.CreateStringParameter("@CriteriaValue" + paramIndex, value, false));
            }

            command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiVariableDescriptionId",
                referenceTableId));
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            using (var reader = command.ExecuteReader())
            {
                // Only the first returned row is read. No row leaves the value null.
                if (reader.Read())
                {
                    referenceValue = SqlQueryService.GetObjectFromDataReader(reader, "ReferenceValue");
                }
            }
        }

        return referenceValue;
    }

    private void AddUnknownCriteriasInDictionary(CriteriaCollection criteriaCodes, Connect connectLocal)
    {
        var missingCriteriaCodes = new CriteriaCollection();
        // Collects only the codes with no key at all. Codes whose entry exists with an empty value
        // are not reloaded.
        foreach (var criteria in criteriaCodes)
        {
            if (!_dictionaryCriteria.ContainsKey(criteria.CriteriaCode))
            {
                missingCriteriaCodes.Add(criteria);
            }
        }

        // With nothing missing, no database call is made.
        if (missingCriteriaCodes.IsNullOrEmpty())
        {
            return;
        }

        var missingCriteria = GetCriteriaValues(missingCriteriaCodes, connectLocal);
        if (missingCriteria.IsNullOrEmpty())
        {
            return;
        }

        // Loaded values replace any entry already under the same code and are added for new codes,
        // so the dictionary ends up with every code that was found.
        foreach (var code in missingCriteria.Keys)
        {
            if (_dictionaryCriteria.ContainsKey(code))
            {
                _dictionaryCriteria[code] = missingCriteria[code];
            }
            else
            {
                _dictionaryCriteria.Add(code, missingCriteria[code]);
            }
        }
    }

    private decimal CalcOrganicIntakeDose(out List<string> detailsCalc)
    {
        // Stays null when there is no ActionStatus criteria. In that case no intake is calculated
        // and the dose is 0.
        detailsCalc = null;
        var dose = 0.0M;

        if (_dictionaryCriteria.ContainsKey("ActionStatus") &&
            _dictionaryCriteria["ActionStatus"].Value != null)
        {
            // The ActionStatus value is turned into an ActionStatuses member by its name. The
            // request covers only organic fertilizer quantities for the current plot and element.
            var intakeDoseParameters = new IntakeDoseParameters
            {
                ActionStatus =
                    EnumHelperPV.GetEnumByName<ActionStatuses>(_dictionaryCriteria["ActionStatus"].Value.ToString()),
                FertiElements = _fertiElement,
                FertilizerKinds = FertilizerKinds.Organic,
                IntakeDoseKinds = IntakeDoseKinds.FertilizerQuantity,
                PlotIds = new HashSet<Guid> {_plotId}
            };

            var planAndRealIntakeDoseCollectionsResult = CalcIntakeDose(intakeDoseParameters, null, out detailsCalc);

            if (planAndRealIntakeDoseCollectionsResult != null &&
                planAndRealIntakeDoseCollectionsResult.IsSuccess &&
                planAndRealIntakeDoseCollectionsResult.Value.IsNotNullOrEmpty())
            {
                // Only the first intake entry for the current plot is used, even if CalcIntakeDose
                // returns several.
                dose = planAndRealIntakeDoseCollectionsResult.Value[_plotId][0].IntakeDoseValue;
            }
        }

        return dose;
    }

    /// <summary>
    /// Follows the same steps as CalcOrganicIntakeDose, but for mineral fertilizers. It returns 0
    /// and a null detail list when there is no ActionStatus.
    /// </summary>
    private decimal CalcMineralIntakeDose(out List<string> detailsCalc)
    {
        detailsCalc = null;
        var dose = 0.0M;

        if (_dictionaryCriteria.ContainsKey("ActionStatus") &&
            _dictionaryCriteria["ActionStatus"].Value != null)
        {
            var intakeDoseParameters = new IntakeDoseParameters
            {
                ActionStatus =
                    EnumHelperPV.GetEnumByName<ActionStatuses>(_dictionaryCriteria["ActionStatus"].Value.ToString()),
                FertiElements = _fertiElement,
                FertilizerKinds = FertilizerKinds.Mineral,
                IntakeDoseKinds = IntakeDoseKinds.FertilizerQuantity,
                PlotIds = new HashSet<Guid> {_plotId}
            };

            var planAndRealIntakeDoseCollectionsResult = CalcIntakeDose(intakeDoseParameters, null, out detailsCalc);

            if (planAndRealIntakeDoseCollectionsResult != null &&
                planAndRealIntakeDoseCollectionsResult.IsSuccess &&
                planAndRealIntakeDoseCollectionsResult.Value.IsNotNullOrEmpty())
            {
                dose = planAndRealIntakeDoseCollectionsResult.Value[_plotId][0].IntakeDoseValue;
            }
        }

        return dose;
    }

    private decimal CalcPreviousOrganicIntakeDose(Connect connect, out List<string> detailsCalc)
    {
        detailsCalc = new List<string>();
        var dose = 0.0M;

        // A previous harvest year with an Id and a non-null PreviousFertilizerDatas value are both
        // required. Otherwise the dose is 0 and the detail list is empty.
        if (_dictionaryCriteria.ContainsKey("PreviousHarvestYear") &&
            !_dictionaryCriteria["PreviousHarvestYear"].Id.IsNullOrEmpty() &&
            _dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") &&
            _dictionaryCriteria["PreviousFertilizerDatas"] != null &&
            _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
        {
            var previousFertilizerDataCollection =
                _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;
            if (previousFertilizerDataCollection != null && previousFertilizerDataCollection.Any())
            {
                var indice = 1;
                foreach (var fertiPreviousFertilizerData in previousFertilizerDataCollection)
                {
                    // Only fertilizers with a positive previous dose count. Each one adds
                    // converted dose × N content × equivalence coefficient. Example: 30 × 0.005 ×
                    // 0.4 = 0.06.
                    if (fertiPreviousFertilizerData.PreviousDose != null)
                    {
                        if (fertiPreviousFertilizerData.PreviousDose.Value > 0.0M)
                        {
                            var doseConvert = GetConvertedDose(fertiPreviousFertilizerData,
                                ConvertedDoseInfoLevels.Previous);
                            // The N content is read for the previous harvest year's Id, not the
                            // current year's.
                            var percentageN = GetContentFertilizer(connect, FertiElements.N1,
                                fertiPreviousFertilizerData, _dictionaryCriteria["PreviousHarvestYear"].Id.Value);
                            var criteriaTarget = new CriteriaCollection
                            {
                                new() {CriteriaCode = "PreviousOrganicSupply", CriteriaLocalCode = "ApproOrganiq_Prec"},
                                new()
                                    {CriteriaCode = "PrevCropFertiEquiCoefGp", CriteriaLocalCode = "Gpe_Culture_Prec_keqN_Cycle"},
                                new()
                                    {CriteriaCode = "PrevActionStartingDateFertiEquiCoefGp", CriteriaLocalCode = "Gpe_Dap_Prec_keqN_Cycle"}
                            };
                            // These entries are written into the shared dictionary so that the
                            // GetVariableValue lookup sees this fertilizer and its intake date.
                            // They are overwritten for each fertilizer and remain after the method
                            // returns.
                            _dictionaryCriteria["PreviousOrganicSupply"] = new FertiEngineDataValue
                            {
                                Id = fertiPreviousFertilizerData.FertiFertilizerId,
                                Value = fertiPreviousFertilizerData.FertiFertilizerId
                            };
                            _dictionaryCriteria["PreviousIntakeDate"] = new FertiEngineDataValue
                                {Value = fertiPreviousFertilizerData.PreviousIntakeDate};
                            // Removes any earlier value under this key before the coefficient
                            // lookup below.
                            _dictionaryCriteria.Remove("PrevActionStartingDateFertiEquiCoefGp");

                            string variableName;
                            // The injected coefficient applies only to a per-volume unit with
                            // PreviousDoseInjected equal to 1. Every other case uses the
                            // non-injected variable.
                            if (fertiPreviousFertilizerData.UnitKind == UnitKinds.PerVolume &&
                                fertiPreviousFertilizerData.PreviousDoseInjected == 1)
                            {
                                variableName = "PrevFertilizerEquivCoeffInjected";
                            }
                            else
                            {
                                variableName = "PrevFertilizerEquivCoeffNoInjected";
                            }

                            var keqN = 0.0M;
                            var result = GetVariableValue(variableName, criteriaTarget);
                            // When no coefficient is found, keqN stays 0, so this fertilizer adds
                            // nothing but is still logged and numbered.
                            if (result != null)
                            {
                                keqN = Convert.ToDecimal(result, CultureInfo.InvariantCulture);
                            }

                            // The "Apport n°" line shows the raw lookup result, while the
                            // "Cee_Prec" line shows the converted keqN.
                            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "Apport n°" + indice + " = " + result));
                            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - DoseApproOrganiq = " + doseConvert));
                            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - TeneurN[CampagnePrec] = " + percentageN));
                            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - Cee_Prec = " + keqN));

                            dose += doseConvert * percentageN * keqN;
                            // indice counts only fertilizers that passed the positive-dose check,
                            // so the numbering has no gaps.
                            indice++;
                        }
                    }
                }
            }
        }

        return dose;
    }

    private decimal CalcOrganicsContributionRemainsAfterWinter(Connect connect)
    {
        var result = 0.0M;
        // Without a previous harvest year Id, no query runs and the result is 0.
        if (_dictionaryCriteria.ContainsKey("PreviousHarvestYear") &&
            !_dictionaryCriteria["PreviousHarvestYear"].Id.IsNullOrEmpty())
        {
            // Sums, over completed actions on this plot, quantity × unit conversion / 100 × N
            // content / content unit conversion × remains-after-winter coefficient, then divides
            // by the plot surface. The N content comes from the current HarvestYear data set.
            var sql =
                @"SELECT CAST(
                           SUM(
                               ((AS_S.Quantity * U2.Conversion / 100) * (FDS.N / U1.Conversion) * AS_S.RemainsAfterWinterCoef)
                           ) / P.Surface AS DECIMAL(18,7)
                       ) AS OrganicsContributionRemainsAfterWinter
FROM PV.ActionSupport_Supply AS_S
    INNER JOIN PV.ActionSupport ASu ON (AS_S.SupportId = ASu.SupportId AND AS_S.ActionId = ASu.ActionId AND ASu.DomainId = AS_S.DomainId)
    INNER JOIN PV.Plot P ON (ASu.SupportId = P.SupportId AND P.DomainId = AS_S.DomainId)
    INNER JOIN PV.Action A ON (ASu.ActionId = A.Id AND A.DomainId = AS_S.DomainId)
    INNER JOIN PV.Fertilizer F ON (AS_S.SupplyId = F.FertilizerId AND AS_S.DomainId = F.DomainId)
    INNER JOIN PV.Supply S ON (F.FertilizerId = S.Id)
    INNER JOIN PV.FertilizerDataSet FDS ON (F.FertilizerId = FDS.FertilizerSupplyId AND AS_S.DomainId = FDS.DomainId)
    INNER JOIN PV_System.SupplyKind SK ON (S.SupplyKindId = SK.Id)
    INNER JOIN PV.Unit U1 ON (SK.ComponentDataUnitId = U1.Id)
    INNER JOIN PV.Unit U2 ON (S.UnitId = U2.Id)
WHERE AS_S.DomainId = @DomainId
    AND P.Id = @PlotId
    AND A.StartingDate <= @MaxActionStartingDate
    AND FDS.HarvestYearId = @HarvestYearId
    AND A.ActionStatusId = @ActionStatusId
GROUP BY P.Surface;";

            using (var command = connect.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", _plotId));
                // The previous harvest year's Value is cast to int as a year number, so actions up
                // to 31 December of that year are included.
                command.Parameters.Add(SqlQueryService.CreateDateParameter("@MaxActionStartingDate",
                    new DateTime((int) _dictionaryCriteria["PreviousHarvestYear"].Value, 12, 31)));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId",
                    _dictionaryCriteria["HarvestYear"].Id.Value));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId",
                    int.Parse(ActionStatuses.Completed.GetDataValue(), CultureInfo.InvariantCulture)));
                using (var reader = command.ExecuteReader())
                {
                    // No matching actions means no row, and a NULL sum becomes 0.
                    if (reader.Read())
                    {
                        result = SqlQueryService.GetNullableDecimalFromDataReader(reader, "OrganicsContributionRemainsAfterWinter")
                            .GetValueOrDefault();
                    }
                }
            }
        }

        return result;
    }

    private decimal CalcPrevOrgMatterIntakeEffect(Connect connect, out List<string> detailsCalc)
    {
        // Stays null when there are no previous fertilizer data, and the result is then 0.
        detailsCalc = null;
        var result = 0.0M;

        if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") &&
            _dictionaryCriteria["PreviousFertilizerDatas"] != null &&
            _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
        {
            var previousFertilizerDataCollection =
                _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;
            if (previousFertilizerDataCollection != null && previousFertilizerDataCollection.Any())
            {
                // The GBRET_GC calculation is used only for that main formula code. Every other
                // formula uses the BRET calculation.
                if (object.Equals(_fertiMethod.MainFormulaCode, FertiMainFormulaCode.F_X_GBRET_GC))
                {
                    result = CalcPrevOrgMatterIntakeEffect_GBRET_GC(
                        connect, previousFertilizerDataCollection,out detailsCalc);
                }
                else
                {
                    result = CalcPrevOrgMatterIntakeEffect_BRET(
                        connect, previousFertilizerDataCollection, out detailsCalc);
                }
            }
        }

        return result;
    }

    private decimal CalcPrevOrgMatterIntakeEffect_BRET(Connect connect,
        PreviousFertilizerDataCollection previousFertilizerDatas, out List<string> detailsCalc)
    {
        // 1 initial + 4 per input
        detailsCalc = new List<string>(1 + 4 * previousFertilizerDatas.Count);

        // The crop time coefficient is read once and applied to every fertilizer. If it is missing
        // it is 0, and every effect becomes 0.
        var coefTps = GetTimeCropCoeff();
        detailsCalc.Add("Coef_TempsBRET[Culture] = " + coefTps);

        // Sum((De[in the N-1, N-2, N-3] * Ten[N in the N-1] * F°(Ten[C in the N-1], Ten[N in the N-1])))
        var effects = 0.0M;

        var sqlN = @"SELECT FDS.N AS NContent
FROM PV.FertilizerDataSet FDS
    INNER JOIN PV.Fertilizer F ON ((FDS.FertilizerSupplyId = F.FertilizerId) AND (FDS.DomainId = F.DomainId))
WHERE FDS.DomainId = @DomainId
    AND FDS.FertilizerSupplyId = @FertilizerId
    AND FDS.HarvestYearId = @HarvestYearId;";

        var indice = 1;
        foreach (var previousFertilizerData in previousFertilizerDatas)
        {
            var effectTotal = GetPrevOrgMatterIntakeEffectTab(previousFertilizerData);

            // dans la N-1
            var percentageN = GetNContent(connect, sqlN, previousFertilizerData.FertilizerId);

            // Calcul de la moyenne des doses
            var doseMean = 0.0M;
            // The mean counts only positive doses among the three years, and this check ensures at
            // least one exists, so nb is at least 1. Example: 20, null and 40 give a sum of 60, nb
            // 2 and a mean of 30.
            if (previousFertilizerData.PreviousDose > 0.0M || previousFertilizerData.PenultimateDose > 0.0M ||
                previousFertilizerData.AntePenultimateDose > 0.0M)
            {
                // Null doses count as 0 in the sum but are left out of nb.
                var sum = previousFertilizerData.PreviousDose.GetValueOrDefault() +
                          previousFertilizerData.PenultimateDose.GetValueOrDefault() +
                          previousFertilizerData.AntePenultimateDose.GetValueOrDefault();

                var nb = (previousFertilizerData.PreviousDose > 0.0M ? 1 : 0) +
                         (previousFertilizerData.PenultimateDose > 0.0M ? 1 : 0) +
                         (previousFertilizerData.AntePenultimateDose > 0.0M ? 1 : 0);

                doseMean = sum / nb;
            }

            // Example: coefTps 1, N content 5, mean dose 30 and table effect 100 give 15000 /
            // 1000000 = 0.015 for this fertilizer.
            var prevOrgMatterIntakeEffect = (coefTps * percentageN * doseMean * effectTotal) / 1000000;
            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "Apport n°" + indice + " = " + prevOrgMatterIntakeEffect));
            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - Teneur[Campagne N-1] = " + percentageN));
            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - Moyenne des doses = " + doseMean));
            detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - ArrEffetPRO_Tab = " + effectTotal));

            effects += prevOrgMatterIntakeEffect;
            indice++;
        }

        return effects;
    }

    private decimal GetTimeCropCoeff()
    {
        var result = 0.0M;
        // The variable is looked up with no target criteria list. A null lookup leaves the
        // coefficient at 0.
        var resultCoefTimeCrop = GetVariableValue("TimeCropCoeff", null);
        if (resultCoefTimeCrop != null)
        {
            result = Convert.ToDecimal(resultCoefTimeCrop, CultureInfo.InvariantCulture);
        }

        return result;
    }

    #endregion
}
