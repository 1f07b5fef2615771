/*
 * Computes a plot's past fertilizer contributions: the nitrogen effect of past organic intakes,
 * the last and second-to-last effective intakes of P2O5, K2O and Mg, the autumn organic nitrogen
 * dose, and a 0/1 recent-organic-intake flag. Inputs come from the shared _dictionaryCriteria
 * (HarvestYear, PreviousHarvestYear, PreviousFertilizerDatas, frequency codes), from _plotId, from
 * SQL queries run through a Connect, and from rule lookups made with GetVariableValue. The
 * per-element methods walk the same PreviousFertilizerDataCollection and sum dose × content ×
 * equivalence coefficient for each entry. They also return a list of trace strings. Some methods
 * write criteria into _dictionaryCriteria or remove them before a lookup, and those changes stay
 * in place for later calls, so call order matters.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Entities;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Globalization;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Rules;
using System.Linq.Expressions;

#endregion

namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>
    /// Service moteur de calcul de la fertilisation
    /// </summary>
    public partial class BellatroFertiEngineService
    {
        /// <summary>
        /// Retourne l'apport organique effectif passé à prendre pour l'onglet [Atterris_Porté].[PrevOrgMatterIntakeEffectTab]
        /// dépendant de la parcelle ainsi que du précédent joint.
        /// </summary>
        /// <param name="previousFertilizerData">
        /// La données précédente <see cref="PreviousFertilizerData" />.
        /// </param>
        /// <returns>
        /// - L’apport organique effectif passé (PrevOrgMatterIntakeEffectTab).
        /// </returns>
        private decimal GetPrevOrgMatterIntakeEffectTab(PreviousFertilizerData previousFertilizerData)
        {
            // Writes three criteria for this previous entry into the shared dictionary, with Id
            // and Value both set to the same identifier. Earlier values under these keys are
            // overwritten, and the new ones remain after this method returns.
            _dictionaryCriteria["PreviousOrganicSupply"] = new FertiEngineDataValue { Id = previousFertilizerData.FertiFertilizerId, Value = previousFertilizerData.FertiFertilizerId};
            _dictionaryCriteria["PreviousBRETOrganicIntakeFreq"] = new FertiEngineDataValue { Id = previousFertilizerData.BRETOrganicIntakeFreqId, Value = previousFertilizerData.BRETOrganicIntakeFreqId };
            _dictionaryCriteria["PreviousNumberOfYearsOfOrgaIntakes"] = new FertiEngineDataValue { Id = previousFertilizerData.NumberOfYearsOfOrgaIntakesId, Value = previousFertilizerData.NumberOfYearsOfOrgaIntakesId };

            // Drops any group value left in the shared dictionary by an earlier call before the
            // lookup, which lists this same criterion in criteriaCollection below.
            _dictionaryCriteria.Remove("BRETOrganicProductKindGp");
            // The collection maps each engine criteria code to its local code for the lookup.
            // PreviousOrganicSupply is set in the dictionary above but is not listed here.
            CriteriaCollection criteriaCollection = new CriteriaCollection
            {
                new Criteria
                {
                    CriteriaCode = "BRETOrganicProductKindGp",
                    CriteriaLocalCode = "Gpe_TypePRO_BRET"
                },
                new Criteria
                {
                    CriteriaCode = "PreviousBRETOrganicIntakeFreq",
                    CriteriaLocalCode = "FreqAppOrgaBRET_Prec"
                },
                new Criteria
                {
                    CriteriaCode = "PreviousNumberOfYearsOfOrgaIntakes",
                    CriteriaLocalCode = "PratiqOrganiqDepuis_Prec"
                }
            };

            // Stays 0 when the lookup returns null.
            decimal prevOrgMatterIntakeEffectTab = 0; //5.1
            object results = GetVariableValue("PrevOrgMatterIntakeEffectTab", criteriaCollection);

            if (results != null)
            {
                // Converts with the invariant culture, so a string result such as "12.5" gives
                // 12.5 whatever the current culture is.
                prevOrgMatterIntakeEffectTab = Convert.ToDecimal(results, CultureInfo.InvariantCulture);
            }
            return prevOrgMatterIntakeEffectTab;
        }

        /// <summary>
        /// Retourne la teneur en N de l'apport passé.
        /// </summary>
        /// <param name="connect">La connexion à la base de données</param>
        ///  <param name="contentNQuery">Le query à appliquer</param>
        /// <returns>
        /// la décimal équivalent au [Teneurs_P2O5_K2O].[NContent] dans CESAR.mdb 
        /// </returns>
        private decimal GetNContent(Connect connect, string contentNQuery, Guid fertilizerId)
        {
            // Stays 0 when the query returns no row or a null NContent.
            decimal nContent = 0.0m;

            // The command and, below, the reader are disposed by the using blocks even if
            // execution throws.
            using (SqlCommand command = connect.CreateSqlCommand(contentNQuery))
            {
                // Clears the parameter list so that only the three parameters added below are
                // bound.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizerId));

                // Uses the previous harvest year when its Id is set and otherwise falls back to
                // the current HarvestYear. Either key missing from the dictionary throws
                // KeyNotFoundException, and a HarvestYear entry with a null Id throws on .Value.
                if (_dictionaryCriteria["PreviousHarvestYear"].Id.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", _dictionaryCriteria["PreviousHarvestYear"].Id.Value));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", _dictionaryCriteria["HarvestYear"].Id.Value));
                }

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read; any further rows are ignored.
                    if (reader.Read())
                    {
                        // A null NContent column is treated as 0.
                        nContent = SqlQueryService.GetNullableDecimalFromDataReader(reader, "NContent") ?? 0.0m;
                    }
                }
            }

            return nContent;
        }

        /// <summary>
        /// Retourne l'apport organique effectif passé à prendre pour le calcul de l'engrais [Calcul].[PrevOrgMatterIntakeEffect_GBRET_GC].
        /// </summary>
        /// <returns>
        /// L’apport organique effectif passé (PrevOrgMatterIntakeEffect_GBRET_GC).
        /// </returns>
        private decimal CalcPrevOrgMatterIntakeEffect_GBRET_GC(Connect connect, PreviousFertilizerDataCollection previousFertilizerDatas, out List<string> detailsCalc)
        {
            // The list holds one header line per entry followed by that entry's sub-lines; the
            // capacity is only a size hint. Accessing Count requires a non-null collection.
            detailsCalc = new List<string>(previousFertilizerDatas.Count * 5);
            decimal prevOrgMatterIntakeEffect = 0;

            // Numbers every entry from 1, including entries whose result is 0. The element methods
            // below number only the entries they keep.
            int i = 1;
            foreach (PreviousFertilizerData prevFertiData in previousFertilizerDatas)
            {
                // Sub-lines are collected separately so that each "Apport n°i" header can be
                // written before its own details.
                List<string> subDetailsCalc = new List<string>();
                //Calcul de l’apport organique passé (PreviousOrganicIntake)
                decimal previousOrganicIntake = CalcPreviousOrganicIntake(prevFertiData, FertiElements.N, connect, subDetailsCalc);

                //Calcul de l’apport organique de référence (RefOrgMatterIntake)
                decimal refOrgMatterIntake = GetRefOrgMatterIntake(prevFertiData, subDetailsCalc, false);

                //Calcul du rendement en azote des effets précédents du Fertilisant passé 
                decimal fertilizerIntakeEffects = GetFertilizerIntakeEffects(prevFertiData, subDetailsCalc);

                //Calcul de l’apport organique de l'apport n°i pour le calcul de l'engrais
                decimal prevOrgMatterIntakeEffect_n = 0;
                //Evite la division par 0
                if (refOrgMatterIntake != 0 && fertilizerIntakeEffects != 0)
                {
                    // Worked example: past intake 30, reference intake 20 and intake effects 40
                    // give (30 / 20) × 40 = 60. The guard above leaves the entry at 0 when either
                    // divisor or multiplier is 0.
                    prevOrgMatterIntakeEffect_n = (previousOrganicIntake / refOrgMatterIntake) * fertilizerIntakeEffects;
                }
                //Pas d'arrondi
                detailsCalc.Add($"Apport n°{i} = {prevOrgMatterIntakeEffect_n}");
                // The sub-lines from the three helper calls follow the header line for the same
                // entry.
                detailsCalc.AddRange(subDetailsCalc);

                // Entries are summed without rounding. Only the total is rounded on return, with
                // the AwayFromZero kind and 0 digits.
                prevOrgMatterIntakeEffect += prevOrgMatterIntakeEffect_n;
                i++;
            }

            //#[Calcul].[PrevOrgMatterIntakeEffect_GBRET_GC]
            return Lanlavik.Math.Round(Lanlavik.Math.RoundKind.AwayFromZero, prevOrgMatterIntakeEffect, 0); //5.1
        }

        /// <summary>
        /// Retourne l’apport en P2O5 effectif passé
        /// </summary>
        /// <returns>
        /// L’apport en P2O5 effectif passé (P2O5PreviousEffectiveIntake)
        /// </returns>
        private decimal CalcP2O5PreviousEffectiveIntake(Connect connect, out List<string> detailsCalc)
        {
            // Stays null when there is no usable previous data, so callers must handle a null
            // trace list.
            detailsCalc = null;

            // Starts the total at 0, which is the result when no entry qualifies.
            decimal p2o5PreviousEffectiveIntake = 0;
            /*[Atterris_Porté]. [P2O5PreviousEffectiveIntake]
             * Donnée de dernier apport en P2O5 par parcelle*/
            if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") && _dictionaryCriteria["PreviousFertilizerDatas"] != null && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
            {
                // The "as" cast yields null when the stored Value is not a
                // PreviousFertilizerDataCollection; the check below then skips the computation.
                PreviousFertilizerDataCollection previousFertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;
                if (previousFertilizerDatas != null && previousFertilizerDatas.Any())
                {
                    // Allows for the four trace lines written for each kept entry.
                    detailsCalc = new List<string>(previousFertilizerDatas.Count * 4);

                    // Counts only the entries that pass the dose checks, so the numbering has no
                    // gaps.
                    int i = 1;
                    foreach (PreviousFertilizerData previousFertilizerData in previousFertilizerDatas)
                    {
                        // Entries with a null or non-positive PreviousDose add nothing to the
                        // total, write no trace lines and get no number.
                        if (previousFertilizerData.PreviousDose.HasValue)
                        {
                            // For kept entries, the content lookup reads HarvestYear's Id.Value,
                            // so HarvestYear must be present with a non-null Id or the call
                            // throws.
                            if (previousFertilizerData.PreviousDose.Value > 0)
                            {
                                //[Atterris_Porté].[ConvertedDose] dose convertie en Unité engrais/ha
                                decimal convertedDose = GetConvertedDose(previousFertilizerData, ConvertedDoseInfoLevels.Previous); //5.1

                                //[Atterris_Porté].[ContentFertilizer]
                                decimal contentFertilizer =
                                    GetContentFertilizer(connect, FertiElements.P, previousFertilizerData, _dictionaryCriteria["HarvestYear"].Id.Value);

                                //[Atterris_Porté].[FertilizerEquivCoeffT]
                                decimal fertilizerEquivCoeffT = GetFertilizerEquivCoeff(previousFertilizerData, "PFertilizerEquivCoeff");

                                // Worked example: converted dose 20, content 0.5 and coefficient
                                // 0.8 give 20 × 0.5 × 0.8 = 8. A zero at any factor makes the
                                // entry contribute 0 while it is still listed and numbered.
                                decimal p2o5Apport = convertedDose * contentFertilizer * fertilizerEquivCoeffT;
                                //#[Atterris_Porté].[P2O5PreviousEffectiveIntake]
                                detailsCalc.Add($"Apport n°{i} = {p2o5Apport}");
                                // The three indented lines record each factor of the product under
                                // the entry header.
                                detailsCalc.Add($" - DoseApproOrganiq = {convertedDose}");
                                detailsCalc.Add($" - TeneurP = {contentFertilizer}");
                                detailsCalc.Add($" - Coef_eff = {fertilizerEquivCoeffT}");
                                // The sum is returned without rounding.
                                p2o5PreviousEffectiveIntake += p2o5Apport;
                                // Advances only after a kept entry.
                                i++;
                            }
                        }
                    }
                }
            }

            //#[Calcul].[P2O5PreviousEffectiveIntake]
            return p2o5PreviousEffectiveIntake; //5.1
        }

        /// <summary>
        /// Retourne l’apport en P2O5 effectif passé avant dernier
        /// </summary>
        /// <returns>
        /// L’apport en P2O5 effectif passé avant dernier (P2O5PenultimateEffectiveIntake)
        /// </returns>
        private decimal CalcP2O5PenultimateEffectiveIntake(Connect connect, out List<string> detailsCalc)
        {
            // Null when the shared dictionary has no usable previous data.
            detailsCalc = null;

            // Starts at 0 and is returned as 0 when nothing qualifies.
            decimal p2o5PenultimateEffectiveIntake = 0;
            /*[Atterris_Porté]. [P2O5PenultimateEffectiveIntake]
             * Donnée de penultième apport en P2O5 par parcelle*/
            if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") &&
                _dictionaryCriteria["PreviousFertilizerDatas"] != null && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
            {
                // Reads the same collection as the last-intake method; only the dose field and the
                // trace labels differ.
                PreviousFertilizerDataCollection previousFertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as
                    PreviousFertilizerDataCollection;
                // An empty collection leaves the trace list null and the result 0.
                if (previousFertilizerDatas != null && previousFertilizerDatas.Any())
                {
                    // Four trace lines are written for each kept entry.
                    detailsCalc = new List<string>(previousFertilizerDatas.Count * 4);

                    int i = 1;
                    foreach (PreviousFertilizerData previousFertilizerData in previousFertilizerDatas)
                    {
                        // Filters on PenultimateDose instead of PreviousDose. An entry can
                        // therefore count here and not in the last-intake total, or the reverse.
                        if (previousFertilizerData.PenultimateDose.HasValue)
                        {
                            if (previousFertilizerData.PenultimateDose.Value > 0)
                            {
                                //[Atterris_Porté].[ConvertedDose] dose convertie en Unité engrais/ha
                                decimal convertedDose =
                                    GetConvertedDose(previousFertilizerData, ConvertedDoseInfoLevels.Penultimate); //5.1

                                //[Atterris_Porté].[ContentFertilizer]
                                decimal contentFertilizer =
                                    GetContentFertilizer(connect, FertiElements.P, previousFertilizerData, _dictionaryCriteria["HarvestYear"].Id.Value);

                                //[Atterris_Porté].[FertilizerEquivCoeffT]
                                decimal fertilizerEquivCoeffT = GetFertilizerEquivCoeff(previousFertilizerData, "PFertilizerEquivCoeff");

                                // Same product as for the last intake, here with the conversion at
                                // the Penultimate level and the phosphorus coefficient code.
                                decimal p2o5Apport = convertedDose * contentFertilizer * fertilizerEquivCoeffT;
                                //#[Atterris_Porté].[P2O5PenultimateEffectiveIntake]
                                detailsCalc.Add($"Apport n°{i} = {p2o5Apport}");
                                // The labels here differ from the last-intake trace ("Dose",
                                // "Teneur fertilisant", "KeqP_PRO") while recording the same three
                                // factors.
                                detailsCalc.Add($" - Dose = {convertedDose}");
                                detailsCalc.Add($" - Teneur fertilisant = {contentFertilizer}");
                                detailsCalc.Add($" - KeqP_PRO = {fertilizerEquivCoeffT}");
                                // Accumulated without rounding.
                                p2o5PenultimateEffectiveIntake += p2o5Apport;
                                i++;
                            }
                        }
                    }
                }
            }

            //#[Calcul].[P2O5PenultimateEffectiveIntake]
            return p2o5PenultimateEffectiveIntake; //5.1
        }

        /// <summary>
        /// Retourne l’apport en K2O effectif passé.
        /// </summary>
        /// <returns>
        /// L’apport en K2O effectif passé (K2OPreviousEffectiveIntake).
        /// </returns>
        private decimal CalcK2OPreviousEffectiveIntake(Connect connect, out List<string> detailsCalc)
        {
            // Null unless at least one previous entry exists in the shared dictionary.
            detailsCalc = null;

            decimal k2oPreviousEffectiveIntake = 0;
            /*[Atterris_Porté]. [K2OPreviousEffectiveIntake]
             * Donnée du dernier apport en K2O par parcelle*/
            if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") && _dictionaryCriteria["PreviousFertilizerDatas"] != null && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
            {
                // Same source collection as the P2O5 methods, read here for the K element and the
                // KFertilizerEquivCoeff code.
                PreviousFertilizerDataCollection previousFertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;
                if (previousFertilizerDatas != null && previousFertilizerDatas.Any())
                {
                    // Capacity for the four lines per kept entry.
                    detailsCalc = new List<string>(previousFertilizerDatas.Count * 4);

                    int i = 1;
                    foreach (PreviousFertilizerData previousFertilizerData in previousFertilizerDatas)
                    {
                        // Skips entries whose PreviousDose is null or not positive; they add no
                        // lines and take no number.
                        if (previousFertilizerData.PreviousDose.HasValue)
                        {
                            if (previousFertilizerData.PreviousDose.Value > 0)
                            {
                                //[Atterris_Porté].[ConvertedDose] Dose convertie en Unité engrais/ha
                                decimal convertedDose = GetConvertedDose(previousFertilizerData, ConvertedDoseInfoLevels.Previous);

                                //[Atterris_Porté].[ContentFertilizer]
                                decimal contentFertilizer =
                                    GetContentFertilizer(connect, FertiElements.K, previousFertilizerData, _dictionaryCriteria["HarvestYear"].Id.Value);

                                //[Atterris_Porté].[FertilizerEquivCoeffT]
                                decimal fertilizerEquivCoeffT = GetFertilizerEquivCoeff(previousFertilizerData, "KFertilizerEquivCoeff");

                                // Worked example: dose 10, content 0.3 and coefficient 1 give 3.
                                decimal k2oApport = convertedDose * contentFertilizer * fertilizerEquivCoeffT;
                                //#[Atterris_Porté].[K2OPreviousEffectiveIntake]
                                detailsCalc.Add($"Apport n°{i} = {k2oApport}");
                                // Indented factor lines follow the "Apport n°i" header.
                                detailsCalc.Add($" - Dose = {convertedDose}");
                                detailsCalc.Add($" - TeneurK = {contentFertilizer}");
                                detailsCalc.Add($" - Coef_eff = {fertilizerEquivCoeffT}");
                                // Summed unrounded across the kept entries.
                                k2oPreviousEffectiveIntake += k2oApport;
                                i++;
                            }
                        }
                    }
                }
            }

            //#[Calcul].[K2OPreviousEffectiveIntake]
            return k2oPreviousEffectiveIntake; //5.1
        }

        /// <summary>
        /// Retourne l’apport en K2O effectif passé avant dernier
        /// </summary>
        /// <returns>
        /// L’apport en K2O effectif passé avant dernier (K2OPenultimateEffectiveIntake)
        /// </returns>
        private decimal CalcK2OPenultimateEffectiveIntake(Connect connect, out List<string> detailsCalc)
        {
            // Null when there is no previous data to walk.
            detailsCalc = null;

            decimal k2oPenultimateEffectiveIntake = 0;
            /*[Atterris_Porté]. [K2OPenultimateEffectiveIntake]
             * Donnée du penultième apport en K2O par parcelle*/
            if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") &&
                _dictionaryCriteria["PreviousFertilizerDatas"] != null && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
            {
                // The same collection is read again; each method does its own retrieval and
                // checks.
                PreviousFertilizerDataCollection previousFertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as
                    PreviousFertilizerDataCollection;
                if (previousFertilizerDatas != null && previousFertilizerDatas.Any())
                {
                    // The capacity covers one line per entry, but four are added per kept entry;
                    // the list grows as needed.
                    detailsCalc = new List<string>(previousFertilizerDatas.Count);

                    int i = 1;
                    foreach (PreviousFertilizerData previousFertilizerData in previousFertilizerDatas)
                    {
                        // A single combined test with the same effect as the nested checks in the
                        // other methods: null or non-positive PenultimateDose entries are skipped.
                        if (previousFertilizerData.PenultimateDose.HasValue && previousFertilizerData.PenultimateDose.Value > 0)
                        {
                            //[Atterris_Porté].[ConvertedDose] dose convertie en Unité engrais/ha
                            decimal convertedDose = GetConvertedDose(previousFertilizerData, ConvertedDoseInfoLevels.Penultimate);

                            //[Atterris_Porté].[ContentFertilizer]
                            decimal contentFertilizer =
                                GetContentFertilizer(connect, FertiElements.K, previousFertilizerData, _dictionaryCriteria["HarvestYear"].Id.Value);

                            //[Atterris_Porté].[FertilizerEquivCoeffT]
                            decimal fertilizerEquivCoeffT = GetFertilizerEquivCoeff(previousFertilizerData, "KFertilizerEquivCoeff");

                            // The product of the converted penultimate dose, the K content and the
                            // K coefficient.
                            decimal k2oApport = convertedDose * contentFertilizer * fertilizerEquivCoeffT;
                            //#[Atterris_Porté].[K2OPenultimateEffectiveIntake]
                            detailsCalc.Add($"Apport n°{i} = {k2oApport}");
                            detailsCalc.Add($" - Dose = {convertedDose}");
                            detailsCalc.Add($" - TeneurK = {contentFertilizer}");
                            detailsCalc.Add($" - Coef_eff = {fertilizerEquivCoeffT}");
                            // Accumulated unrounded.
                            k2oPenultimateEffectiveIntake += k2oApport;
                            i++;
                        }
                    }
                }
            }

            //#[Calcul].[K2OPenultimateEffectiveIntake]
            return k2oPenultimateEffectiveIntake; //5.1
        }

        /// <summary>
        /// Retourne la dose d’apport organique d’automne avec coefficient d’efficacité
        /// </summary>
        /// <returns>
        /// La dose d’apport organique d’automne avec coefficient d’efficacité (AutumnOrganicIntakeDose)
        /// </returns>
        private decimal CalcAutumnOrganicIntakeDose(Connect connect)
        {
            // Returned as 0 when HarvestYear is missing or has an empty Id, or when the query
            // yields no row or a null sum.
            decimal autumnOrganicIntakeDose = 0;

            // The query needs both the HarvestYear Id and its Value, so it runs only when the key
            // exists with a non-empty Id.
            if (_dictionaryCriteria.ContainsKey("HarvestYear") && !_dictionaryCriteria["HarvestYear"].Id.IsNullOrEmpty())
            {
                // Sums Quantity × N × 10000 × AutumnAppCoeffUse / (U1.Conversion × U2.Conversion)
                // over checked actions on this plot that start on or before the date parameter,
                // use this harvest year's data set and have a non-null autumn coefficient, then
                // divides by the plot surface. Example: quantity 2, N 5, coefficient 0.5,
                // conversions 1 and 1 and surface 10000 give 2 × 5 × 10000 × 0.5 / 10000 = 5.
                // Grouping by surface with a single plot Id gives at most one row.
                const string query = """
SELECT CAST(SUM(AS_S.Quantity * FDS.N * 10000 * AS_S.AutumnAppCoeffUse / (U1.Conversion * U2.Conversion)) / P.Surface AS DECIMAL(18,7)) AS AutumnOrganicIntakeDose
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
    AND AS_S.AutumnAppCoeffUse IS NOT NULL
GROUP BY P.Surface;
""";

                using (SqlCommand command = connect.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", _plotId));
                    // The cutoff is January 15 of the harvest year, inclusive in the query.
                    // HarvestYear.Value must be a boxed int, or the cast throws
                    // InvalidCastException.
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@MaxActionStartingDate", new DateTime((int)_dictionaryCriteria["HarvestYear"].Value, 1, 15)));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", _dictionaryCriteria["HarvestYear"].Id.Value));
                    // The checked status's data value is parsed to an int with the invariant
                    // culture; a non-numeric data value would throw FormatException.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(Lanlavik.PV.Common.Action.ActionStatuses.Checked), CultureInfo.InvariantCulture)));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A null sum, which occurs when the aggregated rows contain nulls
                            // only, becomes 0.
                            autumnOrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(reader, "AutumnOrganicIntakeDose") ?? 0.0m;
                        }
                    }
                }
            }

            return autumnOrganicIntakeDose;
        }

        /// <summary>
        /// Indique que des apports récents
        /// </summary>
        /// <returns></returns>
        private decimal CalcRecentOrgMatterIntake(Connect connect)
        {
            //Fréquence apports standards
            GetVariableValue("STDOrganicIntakeFreq", null);

            //Fréquence apports Prairie
            GetVariableValue("MeadowOrganicIntakeFreq", null);

            // The return values of the two lookups above are discarded; the frequencies are read
            // from the shared dictionary below.
            string stdOrganicIntakeFreq = null;
            // TryGetValue avoids an exception when a key is absent. The standard frequency falls
            // back to BRETOrganicIntakeFreq when STDOrganicIntakeFreq is missing or has a null
            // Value.
            if (_dictionaryCriteria.TryGetValue("STDOrganicIntakeFreq", out FertiEngineDataValue std)
                && std.Value != null)
            {
                // Converted to a string so that it can be compared with the enum data values
                // below.
                stdOrganicIntakeFreq = std.Value.ToString();
            }
            else if (_dictionaryCriteria.TryGetValue("BRETOrganicIntakeFreq", out FertiEngineDataValue bretFreq)
                && bretFreq.Value != null)
            {
                stdOrganicIntakeFreq = bretFreq.Value.ToString();
            }

            // Stays null when the meadow frequency is absent, which skips the meadow test.
            string meadowOrganicIntakeFreq = null;
            if (_dictionaryCriteria.TryGetValue("MeadowOrganicIntakeFreq", out FertiEngineDataValue mIntakeFreq)
                && mIntakeFreq.Value != null)
            {
                meadowOrganicIntakeFreq = mIntakeFreq.Value.ToString();
            }


            // A standard frequency of every two, three or four years means recent organic intakes,
            // so the method returns 1 without querying the database.
            if (stdOrganicIntakeFreq != null
                && (EnumHelper.GetDataValue(FertiFreqAppOrga.EveryFourYears).Equals(stdOrganicIntakeFreq) ||
                    EnumHelper.GetDataValue(FertiFreqAppOrga.EveryThreeYears).Equals(stdOrganicIntakeFreq) ||
                    EnumHelper.GetDataValue(FertiFreqAppOrga.EveryTwoYears).Equals(stdOrganicIntakeFreq)))
            {
                return 1.0m;
            }

            // The meadow test runs only when the standard one does not match; every three or four
            // years for meadows also returns 1.
            if (meadowOrganicIntakeFreq != null && (EnumHelper.GetDataValue(FertiFreqAppOrga.EveryThreeYearsMeadows).Equals(meadowOrganicIntakeFreq) ||
                EnumHelper.GetDataValue(FertiFreqAppOrga.EveryFourYearsMeadows).Equals(meadowOrganicIntakeFreq)))
            {
                return 1.0m;
            }

            // Fallback when neither frequency matches: the flag comes from the database, and 0 is
            // kept when HarvestYear is unusable or no row is found.
            decimal organicsSulfurRemainsAfterWinter = 0;
            if (_dictionaryCriteria.ContainsKey("HarvestYear") && !_dictionaryCriteria["HarvestYear"].Id.IsNullOrEmpty())
            {
                // Lists Quantity × SO3 per supply row for checked actions on this plot that start
                // strictly before the date parameter and use this harvest year's data set. The
                // unit joins only restrict the rows, since no conversion is applied.
                const string query =  """
SELECT AS_S.Quantity * FDS.SO3 AS OrganicsSulfurRemainsAfterWinter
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
    AND A.StartingDate < @MaxActionStartingDate
    AND FDS.HarvestYearId = @HarvestYearId
    AND A.ActionStatusId = @ActionStatusId;
""";

                using (SqlCommand command = connect.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", _plotId));
                    // The cutoff is March 1 of the harvest year and is exclusive, unlike the
                    // inclusive January 15 cutoff of the autumn dose. HarvestYear.Value must be a
                    // boxed int.
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@MaxActionStartingDate", new DateTime((int)_dictionaryCriteria["HarvestYear"].Value, 3, 1)));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", _dictionaryCriteria["HarvestYear"].Id.Value));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(Lanlavik.PV.Common.Action.ActionStatuses.Checked), CultureInfo.InvariantCulture)));
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Only the first row is inspected, and its magnitude is ignored: a
                            // non-null product gives 1 and a null product gives 0, even if later
                            // rows hold values.
                            organicsSulfurRemainsAfterWinter = SqlQueryService.GetNullableDecimalFromDataReader(reader, "OrganicsSulfurRemainsAfterWinter").HasValue ? 1.0m : 0.0m;
                        }
                    }
                }
            }

            // Either 0 or 1, so callers get a flag and not a quantity.
            return organicsSulfurRemainsAfterWinter;
        }

        /// <summary>
        /// Retourne l’apport en Mg effectif passé.
        /// </summary>
        /// <returns>
        /// L’apport en Mg effectif passé (MgPreviousEffectiveIntakee)
        /// </returns>
        private decimal CalcMgPreviousEffectiveIntakee(Connect connect, out List<string> detailsCalc)
        {
            // Null when no previous data is available.
            detailsCalc = null;

            // The unrounded total of the kept Mg entries, or 0 when none qualify.
            decimal mgPreviousEffectiveIntakee = 0;
            /*[Atterris_Porté].[MgPreviousEffectiveIntakee]
             * Donnée du dernier apport en Mg par parcelle*/
            if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") &&
                _dictionaryCriteria["PreviousFertilizerDatas"] != null && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
            {
                // A Value of another type becomes null through the "as" cast and leads to 0.
                PreviousFertilizerDataCollection previousFertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;
                if (previousFertilizerDatas != null && previousFertilizerDatas.Any())
                {
                    // Four trace lines for each kept entry.
                    detailsCalc = new List<string>(previousFertilizerDatas.Count * 4);

                    int i = 1;
                    foreach (PreviousFertilizerData previousFertilizerData in previousFertilizerDatas)
                    {
                        // Only entries with a positive PreviousDose are counted, traced and
                        // numbered.
                        if (previousFertilizerData.PreviousDose.HasValue)
                        {
                            if (previousFertilizerData.PreviousDose.Value > 0)
                            {
                                //[Atterris_Porté].[ConvertedDose] dose convertie en Unité engrais/ha
                                decimal convertedDose = GetConvertedDose(previousFertilizerData, ConvertedDoseInfoLevels.Previous);

                                //[Atterris_Porté].[ContentFertilizer]
                                decimal contentFertilizer =
                                    GetContentFertilizer(connect, FertiElements.Mg, previousFertilizerData, _dictionaryCriteria["HarvestYear"].Id.Value);

                                //[Atterris_Porté].[FertilizerEquivCoeffT]
                                decimal fertilizerEquivCoeffT = GetFertilizerEquivCoeff(previousFertilizerData, "MgFertilizerEquivCoeff");

                                // Worked example: dose 50, content 0.04 and coefficient 0.5 give
                                // 1.
                                decimal mgApport = convertedDose * contentFertilizer * fertilizerEquivCoeffT;
                                //#[Atterris_Porté].[MgPreviousEffectiveIntakee]
                                detailsCalc.Add($"Apport n°{i} = {mgApport}");
                                detailsCalc.Add($" - Dose = {convertedDose}");
                                detailsCalc.Add($" - TeneurMg = {contentFertilizer}");
                                detailsCalc.Add($" - Coef_eff = {fertilizerEquivCoeffT}");
                                // Summed without rounding.
                                mgPreviousEffectiveIntakee += mgApport;
                                i++;
                            }
                        }
                    }
                }
            }

            //#[Calcul].[MgPreviousEffectiveIntakee]
            return mgPreviousEffectiveIntakee; //5.1
        }

        /// <summary>
        /// Retourne l’apport en Mg effectif passé avant dernier
        /// </summary>
        /// <returns>
        /// L’apport en Mg effectif passé avant dernier (MgPenultimateEffectiveIntake)
        /// </returns>
        private decimal CalcMgPenultimateEffectiveIntake(Connect connect, out List<string> detailsCalc)
        {
            // Null unless previous data exists.
            detailsCalc = null;

            // Starts at 0, which is also the result for an empty or missing collection.
            decimal mgPenultimateEffectiveIntake = 0;
            /*[Atterris_Porté].[MgPenultimateEffectiveIntake]
             * Donnée du penultième apport en Mg par parcelle*/
            if (_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") &&
                _dictionaryCriteria["PreviousFertilizerDatas"] != null && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null)
            {
                // Same collection as the last Mg intake, filtered below on the penultimate dose.
                PreviousFertilizerDataCollection previousFertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;
                if (previousFertilizerDatas != null && previousFertilizerDatas.Any())
                {
                    // Capacity for four lines per kept entry.
                    detailsCalc = new List<string>(previousFertilizerDatas.Count * 4);

                    int i = 1;
                    foreach (PreviousFertilizerData previousFertilizerData in previousFertilizerDatas)
                    {
                        // Null or non-positive PenultimateDose entries are skipped without a trace
                        // line.
                        if (previousFertilizerData.PenultimateDose.HasValue)
                        {
                            if (previousFertilizerData.PenultimateDose.Value > 0)
                            {
                                //[Atterris_Porté].[ConvertedDose] dose convertie en Unité engrais/ha
                                decimal convertedDose =
                                    GetConvertedDose(previousFertilizerData, ConvertedDoseInfoLevels.Penultimate); //5.1

                                //[Atterris_Porté].[ContentFertilizer]
                                decimal contentFertilizer =
                                    GetContentFertilizer(connect, FertiElements.Mg, previousFertilizerData, _dictionaryCriteria["HarvestYear"].Id.Value);

                                //[Atterris_Porté].[FertilizerEquivCoeffT]
                                decimal fertilizerEquivCoeffT = GetFertilizerEquivCoeff(previousFertilizerData, "MgFertilizerEquivCoeff");

                                // Dose converted at the Penultimate level times the Mg content
                                // times the Mg coefficient.
                                decimal mgApport = convertedDose * contentFertilizer * fertilizerEquivCoeffT;
                                //#[Atterris_Porté].[MgPenultimateEffectiveIntake]
                                detailsCalc.Add($"Apport n°{i} = {mgApport}");
                                detailsCalc.Add($" - Dose = {convertedDose}");
                                detailsCalc.Add($" - TeneurMg = {contentFertilizer}");
                                detailsCalc.Add($" - Coef_eff = {fertilizerEquivCoeffT}");
                                // Accumulated without rounding.
                                mgPenultimateEffectiveIntake += mgApport;
                                i++;
                            }
                        }
                    }
                }
            }

            //#[Calcul].[MgPenultimateEffectiveIntake]
            return mgPenultimateEffectiveIntake; //5.1
        }

        /// <summary>
        /// Retourne l’apport organique de Référence
        /// </summary>
        /// <param name="previousFertilizerData"> <see cref="PreviousFertilizerData"/></param>
        /// <param name="detailsCalc">La liste des calcul intermédiaire</param>
        /// <returns>
        /// Apport organique de Référence (RefOrgMatterIntake).
        /// </returns>
        private decimal GetRefOrgMatterIntake(PreviousFertilizerData previousFertilizerData, List<string> detailsCalc, bool isMeadow)
        {
            // Stays empty on the non-meadow path, so that lookup receives no extra criteria.
            CriteriaCollection criteria = new CriteriaCollection();

            // These two strings select the variable name and the trace label according to
            // isMeadow.
            string calcNamespace;
            string calcPostfix;
            //Choix CalcName: Est-ce une prairie ?
            if (isMeadow)
            {
                // Only the meadow path changes shared state: it overwrites PreviousOrganicSupply
                // with this entry's fertilizer, and that value remains after the method returns.
                _dictionaryCriteria["PreviousOrganicSupply"] = new FertiEngineDataValue { Id = previousFertilizerData.FertiFertilizerId, Value = previousFertilizerData.FertiFertilizerId };

                // Drops any leftover group value before the lookup, which lists this criterion.
                _dictionaryCriteria.Remove("BRETOrganicProductKindGp");
                criteria.Add(new Criteria
                {
                    CriteriaCode = "BRETOrganicProductKindGp",
                    CriteriaLocalCode = "Gpe_TypePRO_BRET"
                });

                // Meadow path: the variable is "MeadowRefOrgMatterIntake" and the label ends in
                // "Prairie".
                calcNamespace = "Meadow";
                calcPostfix = "Prairie";
            }
            else
            {
                // Non-meadow path, which CalcPrevOrgMatterIntakeEffect_GBRET_GC uses by passing
                // false: variable "GBRETGCRefOrgMatterIntake", label ending in "GC".
                calcNamespace = "GBRETGC";
                calcPostfix = "GC";
            }

            //Format des résultats intermédiaires détail dans "Effacement & Enfouissement"
            string detailsCalcFormat = $"Apport_Ref_PRO_GBRET_{calcPostfix}";
            // For example, isMeadow false gives "GBRETGC" + "RefOrgMatterIntake".
            string calcName = $"{calcNamespace}RefOrgMatterIntake";
            decimal refOrgMatterIntake = 0;
            // This overload also returns a details dictionary; the last out list is discarded.
            object results = GetVariableValue(calcName, criteria, null, out Dictionary<string, string> resultsDetails, out List<string> _);

            if (results != null)
            {
                // Invariant-culture conversion; a null result leaves 0, and a 0 here makes the
                // caller skip the division.
                refOrgMatterIntake = Convert.ToDecimal(results, CultureInfo.InvariantCulture);
            }

            // The " - " prefix nests this line under the caller's "Apport n°i" header.
            detailsCalc.Add($" - Calcul de {detailsCalcFormat} = {refOrgMatterIntake}");
            // The detail values are joined with " / " on one deeper-indented line, which is
            // written only when there are any.
            if (resultsDetails.IsNotNullOrEmpty())
            {
                detailsCalc.Add($"   - {string.Join(" / ", resultsDetails.Values)}");
            }

            // Returned unrounded; the caller rounds only its final total.
            return refOrgMatterIntake;
        }
    }
}
