/*
 * Validates a soil analysis and fills in a new one with default ids. CheckSoilAnalysis first
 * checks the description's required fields, then runs CheckValuesConsistency. For each section
 * present (granulometry, elements, micronutrients), that check looks up each field's AnalysisData
 * bounds by code. It converts the entered value to the reference unit using the LookupUnit factor
 * and records a violation on the field's properties when the value is out of range; granulometry
 * also gets a check on the sum of its fractions. Violations go into BusinessResult objects
 * addressed by entity, property and child entity, and each section's result is built on its own
 * and merged into the caller's. InitializeDefaultValues stands apart: it gives the analysis a
 * fresh Id and new sections whose unit, class and method ids are copied from a
 * SoilAnalysisInitialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    using SoilAnalysis = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

    /// <summary>
    /// Représente une règle métier sur l'objet analyse de sol
    /// </summary>
    public class SoilAnalysisRule
    {
        #region CheckSoilAnalysis

        /// <summary>
        /// Vérifie le contenu de l'analyse de sol
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol à vérifier</param>
        /// <param name="units">La liste des unités</param>
        /// <param name="analysisDatas">La liste des données analytiques</param>
        /// <param name="farmGroupResourceKind">L'exploitation ou l'ilot</param>
        /// <param name="businessResult">Le résultat métier</param>
        public void CheckSoilAnalysis(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units, AnalysisDataCollection analysisDatas,FarmGroupResourceKind farmGroupResourceKind, BusinessResult businessResult)
        {
            // The analysis goes through the parameter check before anything reads it, because
            // every later step dereferences it and its sections.
            ParameterHelper.CheckNullParameter(soilAnalysis, "soilAnalysis");            
            // A null result is replaced by a local instance so the checks below always have
            // somewhere to write violations.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Required-field violations are written straight into the given result, under the
            // Description property of the analysis.
            CheckRequiredFields(soilAnalysis, farmGroupResourceKind, businessResult);

            // Value checks collect into a separate result, which is merged afterwards, so the two
            // kinds of violation are gathered independently before being combined.
            BusinessResult checkValuesConsistencyBusinessResult = new BusinessResult();
            // Units and analysis data are passed through unchanged; the unit list supplies
            // conversion factors and the analysis data supplies the allowed min and max for each
            // field.
            CheckValuesConsistency(soilAnalysis, units, analysisDatas, checkValuesConsistencyBusinessResult);
            // After the merge, the caller's result holds both the required-field violations and
            // the range and total violations.
            businessResult.Merge(checkValuesConsistencyBusinessResult);
        }



        #endregion
        #region CheckValuesConsistency

        /// <summary>
        /// Vérifie la cohérence des valeurs d'analyse d'un sol
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="units">La liste des unités de mesure</param>
        /// <param name="analysisDatas">la liste des données d'analyse</param>
        /// <param name="businessResult">Le résultat métier</param>
        public void CheckValuesConsistency(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units, AnalysisDataCollection analysisDatas, BusinessResult businessResult)
        {
            #region Granulometrie

            // Both granulometry checks dereference soilAnalysis.Granulometry, so a missing section
            // skips them entirely and produces no violation for it.
            if (soilAnalysis.Granulometry != null)
            {
                //Valeurs des Granulométries
                businessResult.Merge(CheckGranulometryValuesConsistency(soilAnalysis, units, analysisDatas));

                //Analyse de la granulométrie
                businessResult.Merge(CheckGranulometricConsistency(soilAnalysis, units));
            }

            #endregion

            #region Elements

            // The element checks and the soil-characteristic checks both read
            // soilAnalysis.Elements, which is why they share this one null guard.
            if (soilAnalysis.Elements != null)
            {
                //Valeurs des Eléments
                businessResult.Merge(CheckElementsValuesConsistency(soilAnalysis, units, analysisDatas));

                //Valeurs des Caractéristiques du sol
                businessResult.Merge(CheckSoilCharacteristicsValuesConsistency(soilAnalysis, units, analysisDatas));
            }

            #endregion

            #region Oligo-Eléments

            // Heavy-metal values are stored on the Micronutrients section too, so both checks here
            // depend on the same section being present.
            if (soilAnalysis.Micronutrients != null)
            {
                //Valeurs des Micro-Eléments
                businessResult.Merge(CheckMicronutrientsValuesConsistency(soilAnalysis, units, analysisDatas));

                //Valeurs des métaux lourds
                businessResult.Merge(CheckHeavyMetalsValuesConsistency(soilAnalysis, units, analysisDatas));
            }

            #endregion
        }

        /// <summary>
        /// Vérifie la cohérence des valeurs liées aux Granulométries
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="units">La liste des unités de mesure</param>
        /// <param name="analysisDatas">la liste des données d'analyse</param>
        /// <returns>Le résultat métierl</returns>
        private BusinessResult CheckGranulometryValuesConsistency(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units, AnalysisDataCollection analysisDatas)
        {
            // Each section check builds and returns its own result, and the caller merges it; the
            // two locals are reused for every field in turn.
            AnalysisData analysisData;
            List<string> fields;
            BusinessResult businessResult = new BusinessResult();

            #region Granulometrie

            // The enum member is turned into a string code and looked up in the analysis data; a
            // null answer means no bounds apply to this field, so the field is skipped.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(GranulometricAnalysisDatas.Clay), analysisDatas);
            if (analysisData != null)
            {
                // Both the value property and its unit property are listed, so an out-of-range
                // clay value flags both input fields the user could correct.
                fields = new List<string> { "Clay", "ClayUnitId" };
                // The clay value is compared in reference units, using ClayUnitId for the
                // conversion, and violations land under the Granulometry property of the analysis.
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Granulometry.ClayUnitId, fields, soilAnalysis.Granulometry.Clay, soilAnalysis, SoilAnalysisInfoLevels.Granulometry, businessResult);
            }

            // The same lookup, list and check pattern repeats for every granulometric fraction;
            // only the enum member, the property names and the unit id change.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(GranulometricAnalysisDatas.FineSilt), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "FineSilt", "FineSiltUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Granulometry.FineSiltUnitId, fields, soilAnalysis.Granulometry.FineSilt, soilAnalysis, SoilAnalysisInfoLevels.Granulometry, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(GranulometricAnalysisDatas.CoarseSilt), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "CoarseSilt", "CoarseSiltUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Granulometry.CoarseSiltUnitId, fields, soilAnalysis.Granulometry.CoarseSilt, soilAnalysis, SoilAnalysisInfoLevels.Granulometry, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(GranulometricAnalysisDatas.FineSand), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "FineSand", "FineSandUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Granulometry.FineSandUnitId, fields, soilAnalysis.Granulometry.FineSand, soilAnalysis, SoilAnalysisInfoLevels.Granulometry, businessResult);
            }

            // Coarse sand is the last fraction checked here; the same five fractions are summed in
            // CheckGranulometricConsistency.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(GranulometricAnalysisDatas.CoarseSand), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "CoarseSand", "CoarseSandUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Granulometry.CoarseSandUnitId, fields, soilAnalysis.Granulometry.CoarseSand, soilAnalysis, SoilAnalysisInfoLevels.Granulometry, businessResult);
            }

            #endregion

            return businessResult;
        }

        /// <summary>
        /// Vérifie la cohérence des valeurs liées aux Eléments
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="units">La liste des unités de mesure</param>
        /// <param name="analysisDatas">la liste des données d'analyse</param>
        /// <returns>Le résultat métierl</returns>
        private BusinessResult CheckElementsValuesConsistency(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units, AnalysisDataCollection analysisDatas)
        {
            // Same structure as the granulometry check, but every violation is addressed under the
            // Elements property.
            AnalysisData analysisData;
            List<string> fields;
            BusinessResult businessResult = new BusinessResult();

            #region Bruts

            //Valeurs Brutes
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.Phosphorus), analysisDatas);
            // Phosphorus is checked only when analysis data with a positive code exists for it.
            if (analysisData != null)
            {
                fields = new List<string> { "Phosphorus", "PhosphorusUnitId" };
                // The phosphorus value is converted with PhosphorusUnitId before the range test,
                // so the bounds are always compared in the reference unit.
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.PhosphorusUnitId, fields, soilAnalysis.Elements.Phosphorus, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.Potassium), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Potassium", "PotassiumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.PotassiumUnitId, fields, soilAnalysis.Elements.Potassium, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.Calcium), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Calcium", "CalciumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.CalciumUnitId, fields, soilAnalysis.Elements.Calcium, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.Magnesium), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Magnesium", "MagnesiumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.MagnesiumUnitId, fields, soilAnalysis.Elements.Magnesium, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // Sodium follows the same value and unit pair pattern as the other raw elements.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.Sodium), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Sodium", "SodiumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.SodiumUnitId, fields, soilAnalysis.Elements.Sodium, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.Sulfur), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Sulfur", "SulfurUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.SulfurUnitId, fields, soilAnalysis.Elements.Sulfur, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // Soluble salts have no unit property on the section, so only the value field is
            // listed below.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.SolubleSalts), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "SolubleSalts" };
                // Passing Guid.Empty makes the conversion return the value unchanged with an empty
                // unit symbol, so the raw value is compared with the bounds directly.
                CheckValueUnitConsistency(analysisData, units, Guid.Empty, fields, soilAnalysis.Elements.SolubleSalts, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // The K/Mg ratio is likewise treated as unitless: there is no unit id, it is compared
            // as entered and only its own field is flagged.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.KMgRatio), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "KMgRatio" };
                CheckValueUnitConsistency(analysisData, units, Guid.Empty, fields, soilAnalysis.Elements.KMgRatio, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // The nitrogen forms (nitric, ammoniacal, mineral, organic) each carry their own unit
            // id and are checked and flagged as value and unit pairs.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.NitricN), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "NitricN", "NitricNUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.NitricNUnitId, fields, soilAnalysis.Elements.NitricN, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.AmmoniacalN), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "AmmoniacalN", "AmmoniacalNUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.AmmoniacalNUnitId, fields, soilAnalysis.Elements.AmmoniacalN, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // Mineral N is checked on its own entered value with its own unit; it is not compared
            // against the nitric and ammoniacal values.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.MineralN), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "MineralN", "MineralNUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.MineralNUnitId, fields, soilAnalysis.Elements.MineralN, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.OrganicN), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "OrganicN", "OrganicNUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.OrganicNUnitId, fields, soilAnalysis.Elements.OrganicN, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            #endregion

            // The result holds violations from this section only; the caller merges it into the
            // overall value-check result.
            return businessResult;
        }

        /// <summary>
        /// Vérifie la cohérence des valeurs liées aux Caractéristiques du Sol
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="units">La liste des unités de mesure</param>
        /// <param name="analysisDatas">la liste des données d'analyse</param>
        /// <returns>Le résultat métierl</returns>
        private BusinessResult CheckSoilCharacteristicsValuesConsistency(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units, AnalysisDataCollection analysisDatas)
        {
            // Reads the soil-characteristic fields stored on the Elements section, so violations
            // are addressed under "Elements" even though this is a separate method.
            AnalysisData analysisData;
            List<string> fields;
            BusinessResult businessResult = new BusinessResult();

            // Both pH measures are unitless: Guid.Empty skips conversion and only the value field
            // is flagged.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.H2OpH), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "H2OpH" };
                CheckValueUnitConsistency(analysisData, units, Guid.Empty, fields, soilAnalysis.Elements.H2OpH, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.KClpH), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "KClpH" };
                CheckValueUnitConsistency(analysisData, units, Guid.Empty, fields, soilAnalysis.Elements.KClpH, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // Total and free carbonate each have a unit id and are flagged as value and unit
            // pairs.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.TotalCaCO3), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "TotalCaCO3", "TotalCaCO3UnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.TotalCaCO3UnitId, fields, soilAnalysis.Elements.TotalCaCO3, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.FreeCaCO3), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "FreeCaCO3", "FreeCaCO3UnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.FreeCaCO3UnitId, fields, soilAnalysis.Elements.FreeCaCO3, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // IPC is checked without conversion, using Guid.Empty, and only the value field is
            // flagged.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.IPC), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "IPC" };
                CheckValueUnitConsistency(analysisData, units, Guid.Empty, fields, soilAnalysis.Elements.IPC, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // CEC is converted with CECUnitId before the range test, but only the CEC value field
            // is listed, so a violation does not flag its unit field.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.CEC), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "CEC" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.CECUnitId, fields, soilAnalysis.Elements.CEC, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // Total carbon follows the value and unit pair pattern.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.TotalCarbon), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "TotalCarbon", "TotalCarbonUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.TotalCarbonUnitId, fields, soilAnalysis.Elements.TotalCarbon, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // The C/N ratio is unitless: it is compared with the bounds as entered.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.CNRatio), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "CNRatio" };
                CheckValueUnitConsistency(analysisData, units, Guid.Empty, fields, soilAnalysis.Elements.CNRatio, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // Organic matter is the last characteristic checked; it is converted with
            // OrganicMatterUnitId.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(ElementsAnalysisDatas.OrganicMatter), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "OrganicMatter", "OrganicMatterUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Elements.OrganicMatterUnitId, fields, soilAnalysis.Elements.OrganicMatter, soilAnalysis, SoilAnalysisInfoLevels.Elements, businessResult);
            }

            // The result is returned for the caller to merge, in the same way as the raw element
            // values.
            return businessResult;
        }

        /// <summary>
        /// Vérifie la cohérence des valeurs liées aux Micro-Eléments
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="units">La liste des unités de mesure</param>
        /// <param name="analysisDatas">la liste des données d'analyse</param>
        /// <returns>Le résultat métierl</returns>
        private BusinessResult CheckMicronutrientsValuesConsistency(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units, AnalysisDataCollection analysisDatas)
        {
            // Addresses every violation under the Micronutrients property; each trace element has
            // its own unit id.
            AnalysisData analysisData;
            List<string> fields;
            BusinessResult businessResult = new BusinessResult();

            //Valeurs Brutes
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Zinc), analysisDatas);
            // Zinc is checked only when bounds exist for its code; otherwise the field is ignored.
            if (analysisData != null)
            {
                fields = new List<string> { "Zinc", "ZincUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.ZincUnitId, fields, soilAnalysis.Micronutrients.Zinc, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            // Manganese, copper, iron, boron, aluminium and molybdenum repeat the same pattern
            // with their own enum member and unit id.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Manganese), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Manganese", "ManganeseUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.ManganeseUnitId, fields, soilAnalysis.Micronutrients.Manganese, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Copper), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Copper", "CopperUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.CopperUnitId, fields, soilAnalysis.Micronutrients.Copper, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Iron), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Iron", "IronUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.IronUnitId, fields, soilAnalysis.Micronutrients.Iron, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Boron), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Boron", "BoronUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.BoronUnitId, fields, soilAnalysis.Micronutrients.Boron, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Aluminum), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Aluminum", "AluminumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.AluminumUnitId, fields, soilAnalysis.Micronutrients.Aluminum, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            // Molybdenum is the last micronutrient in this method; heavy metals are handled by the
            // next method on the same section.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Molybdenum), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Molybdenum", "MolybdenumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.MolybdenumUnitId, fields, soilAnalysis.Micronutrients.Molybdenum, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            // The micronutrient violations are returned separately so the caller can merge them in
            // a fixed order before the heavy-metal ones.
            return businessResult;
        }

        /// <summary>
        /// Vérifie la cohérence des valeurs liées aux Métaux lourds
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="units">La liste des unités de mesure</param>
        /// <param name="analysisDatas">la liste des données d'analyse</param>
        /// <returns>Le résultat métierl</returns>
        private BusinessResult CheckHeavyMetalsValuesConsistency(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units, AnalysisDataCollection analysisDatas)
        {
            // Heavy metals live on the Micronutrients section and use the
            // MicronutrientsAnalysisDatas codes, so their violations share the "Micronutrients"
            // property path.
            AnalysisData analysisData;
            List<string> fields;
            BusinessResult businessResult = new BusinessResult();

            // Arsenic is checked like the other metals: its code is looked up, its value is
            // converted with its unit id and, if out of range, both of its fields are flagged.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Arsenic), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Arsenic", "ArsenicUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.ArsenicUnitId, fields, soilAnalysis.Micronutrients.Arsenic, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Cadmium), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Cadmium", "CadmiumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.CadmiumUnitId, fields, soilAnalysis.Micronutrients.Cadmium, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Chromium), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Chromium", "ChromiumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.ChromiumUnitId, fields, soilAnalysis.Micronutrients.Chromium, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Mercury), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Mercury", "MercuryUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.MercuryUnitId, fields, soilAnalysis.Micronutrients.Mercury, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            // Nickel, lead and selenium follow the same pattern as the metals before them.
            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Nickel), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Nickel", "NickelUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.NickelUnitId, fields, soilAnalysis.Micronutrients.Nickel, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Lead), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Lead", "LeadUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.LeadUnitId, fields, soilAnalysis.Micronutrients.Lead, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            analysisData = GetAnalysisData(EnumHelperPV.StringValueOf(MicronutrientsAnalysisDatas.Selenium), analysisDatas);
            if (analysisData != null)
            {
                fields = new List<string> { "Selenium", "SeleniumUnitId" };
                CheckValueUnitConsistency(analysisData, units, soilAnalysis.Micronutrients.SeleniumUnitId, fields, soilAnalysis.Micronutrients.Selenium, soilAnalysis, SoilAnalysisInfoLevels.Micronutrients, businessResult);
            }

            // The heavy-metal result is independent of the micronutrient result returned earlier;
            // both are merged into the same caller result.
            return businessResult;
        }

        /// <summary>
        /// Vérifie la cohérence d'une valeur et d'une unité
        /// </summary>
        /// <param name="analysisData">La donnée analytique</param>
        /// <param name="units">La liste des unités</param>
        /// <param name="unitId">L'identifiant de l'unité</param>
        /// <param name="fieldNames">Le nom des champs pour pointer l'erreur</param>
        /// <param name="value">La valeur</param>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="infoLevels">L'analyse métier</param>
        /// <param name="businessResult">Le résultat métier</param>
        private void CheckValueUnitConsistency(AnalysisData analysisData, IEnumerable<LookupUnit> units, Guid unitId, List<string> fieldNames, decimal? value, SoilAnalysis soilAnalysis, SoilAnalysisInfoLevels infoLevels, BusinessResult businessResult)
        {
            // The parameter checks are run on the analysis data and the unit list because both are
            // read below whenever a value is present.
            ParameterHelper.CheckNullParameter(analysisData, "analysisData");
            ParameterHelper.CheckNullParameter(units, "units");

            // A null result gets a local instance, so the switch below never writes into a null
            // reference.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Filled by the conversion call and reused in the message, so the error text shows the
            // symbol of the unit the user chose.
            string unitSymbol;
            // The bounds are held in the reference unit; the entered value is converted to that
            // unit rather than converting the bounds to it.
            decimal analysisDataMinValue = analysisData.MinValue;
            decimal analysisDataMaxValue = analysisData.MaxValue;
            // An empty field is never a violation; only values that were actually entered are
            // range-checked.
            if (value.HasValue)
            {
                // Example: value 2.5 with a unit whose Conversion is 10 gives 25 in the reference
                // unit, and unitSymbol becomes that unit's symbol.
                decimal convertedValue = GetConvertedValueToReference(units, unitId, value.Value, out unitSymbol);
                // Both bounds are inclusive: a converted value equal to MinValue or MaxValue
                // passes. With bounds 0 and 20, the converted 25 from the previous example fails.
                if (convertedValue < analysisData.MinValue || convertedValue > analysisDataMaxValue)
                {
                    // The info level picks which section property the violation is attached to; a
                    // level not listed here records nothing.
                    switch (infoLevels)
                    {
                        case SoilAnalysisInfoLevels.Granulometry:
                            {
                                // Every listed field gets the same violation, so the user sees the
                                // error on both the value input and its unit selector.
                                foreach (string fieldName in fieldNames)
                                {
                                    // The message takes the field name, then min and max converted
                                    // back into the entered unit and formatted with
                                    // InvariantCulture and up to six decimals, then a space and
                                    // the symbol. With Conversion 10, bounds 0 and 20 show as "0"
                                    // and "2".
                                    businessResult
                                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef[fieldName]
                                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.ValueUnitConsistencyError", analysisData.Name, String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#0.######}", GetConvertedValueFromReference(units, unitId, analysisDataMinValue)), String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#0.######}", GetConvertedValueFromReference(units, unitId, analysisDataMaxValue)), " " + unitSymbol);
                                }
                                // Without the break the C# switch would not compile; each level is
                                // handled on its own.
                                break;
                            }

                        case SoilAnalysisInfoLevels.Elements:
                            {
                                // Same violation as for granulometry, addressed under the Elements
                                // section object.
                                foreach (string fieldName in fieldNames)
                                {
                                    // The bounds are converted back per field on each pass; with
                                    // two fields, the same min and max strings are produced twice.
                                    businessResult
                                     .EntitiesRef[soilAnalysis].PropertiesRef["Elements"].EntityChildRef[soilAnalysis.Elements].PropertiesRef[fieldName]
                                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.ValueUnitConsistencyError", analysisData.Name, String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#0.######}", GetConvertedValueFromReference(units, unitId, analysisDataMinValue)), String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#0.######}", GetConvertedValueFromReference(units, unitId, analysisDataMaxValue)), " " + unitSymbol);
                                }
                                break;
                            }

                        // Micronutrients and heavy metals both end up on this branch.
                        case SoilAnalysisInfoLevels.Micronutrients:
                            {
                                foreach (string fieldName in fieldNames)
                                {
                                    // Same message and arguments as the other branches; only the
                                    // property path differs.
                                    businessResult
                                     .EntitiesRef[soilAnalysis].PropertiesRef["Micronutrients"].EntityChildRef[soilAnalysis.Micronutrients].PropertiesRef[fieldName]
                                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.ValueUnitConsistencyError", analysisData.Name, String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#0.######}", GetConvertedValueFromReference(units, unitId, analysisDataMinValue)), String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#0.######}", GetConvertedValueFromReference(units, unitId, analysisDataMaxValue)), " " + unitSymbol);
                                }
                                break;
                            }
                    }

                }
            }
        }

        /// <summary>
        /// Retourne la valeur convertie dans l'unité de référence
        /// </summary>
        /// <param name="units">La liste des unités</param>
        /// <param name="unitId">L'identifiant de l'unité</param>
        /// <param name="value">La valeur à convertir</param>
        /// <param name="unitSymbol">Le symbole de l'unité de conversion</param>
        /// <returns>La valeur convertie</returns>
        private decimal GetConvertedValueToReference(IEnumerable<LookupUnit> units, Guid unitId, decimal value, out string unitSymbol)
        {
            // Stays empty when no unit applies, so the message then ends with a single trailing
            // space.
            unitSymbol = "";
            // Guid.Empty marks a unitless field, and the value is returned as entered.
            if (unitId != Guid.Empty)
            {
                // Only the first unit with a matching Id is used; an id not found in the list also
                // leaves the value unconverted and the symbol empty.
                LookupUnit unit = units.FirstOrDefault(item => item.Id == unitId);
                if (unit != null)
                {
                    unitSymbol = unit.Symbol;
                    // The factor multiplies to reach the reference unit; for example 3 with
                    // Conversion 0.001 gives 0.003.
                    return value * unit.Conversion;
                }
            }
            // Reached for unitless fields and for unknown unit ids; both are compared as entered.
            return value;
        }

        /// <summary>
        /// Retourne la valeur convertie à partir de l'unité de référence
        /// </summary>
        /// <param name="units">La liste des unités</param>
        /// <param name="unitId">L'identifiant de l'unité</param>
        /// <param name="value">La valeur à convertir</param>
        /// <returns>La valeur convertie</returns>
        private decimal GetConvertedValueFromReference(IEnumerable<LookupUnit> units, Guid unitId, decimal value)
        {
            // The inverse of GetConvertedValueToReference, used to show the bounds in the unit the
            // user entered.
            if (unitId != Guid.Empty)
            {
                LookupUnit unit = units.FirstOrDefault(item => item.Id == unitId);
                // A zero factor is excluded here because it would make the division throw
                // DivideByZeroException for decimal.
                if ((unit != null) && (unit.Conversion != 0))
                {
                    // Example: a reference bound of 20 with Conversion 10 is shown as 2.
                    return value / unit.Conversion;
                }
                // Unlike the forward conversion, an unknown unit id or a zero factor yields 0 here
                // rather than the unchanged value, so such bounds are displayed as 0.
                return 0;
            }
            // Unitless fields show their bounds exactly as stored.
            return value;
        }

        /// <summary>
        /// Retourne la donnée analytique d'après son code
        /// </summary>
        /// <param name="analysisDataCode">Le code de la donnée</param>
        /// <param name="analysisDatas">La liste des données</param>
        /// <returns>La donnée d'analyse recherchée</returns>
        public AnalysisData GetAnalysisData(string analysisDataCode, AnalysisDataCollection analysisDatas)
        {
            // Stays null unless the code parses to a positive id.
            AnalysisData analysisData = null;

            // The code must be an integer string; Convert.ToInt32 returns 0 for a null string and
            // throws FormatException for non-numeric text.
            int analysisDataId = Convert.ToInt32(analysisDataCode, System.Globalization.CultureInfo.InvariantCulture);
            // A zero or negative id returns null, and every caller then skips that field.
            if (analysisDataId > 0)
            {
                // First throws InvalidOperationException when no entry has the id, so each
                // positive code passed in must be present in the collection.
                analysisData = analysisDatas.Where(data => data.Id == analysisDataId).First();
            }
            return analysisData;
        }

        #endregion

        #region InitializeDefaultValues

        /// <summary>
        /// Initialise les valeurs par défaut d'une analyse de sol
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="soilAnalysisInitialization">Les valeurs par défaut de l'analyse de sol</param>
        public void InitializeDefaultValues(SoilAnalysis soilAnalysis, SoilAnalysisInitialization soilAnalysisInitialization)
        {
            // A new Guid is assigned on every call, replacing any Id the object already had.
            soilAnalysis.Id = Guid.NewGuid();

            #region Description

            // Each section is replaced with a new object, so any values already held are
            // discarded; only the ids copied below are set.
            soilAnalysis.Description = new SoilAnalysisDescription();

            // New analyses start visible.
            soilAnalysis.Description.IsVisible = true;
            // The farm or group id is copied here; if it is still Guid.Empty, CheckRequiredFields
            // reports it as missing.
            soilAnalysis.Description.FarmGroupId = soilAnalysisInitialization.FarmGroupId;
            // The analysis date comes from the initialization; a null date is reported by
            // CheckRequiredFields.
            soilAnalysis.Description.Date = soilAnalysisInitialization.AnalysisDate;
            soilAnalysis.Description.CollectDate = soilAnalysisInitialization.CollectDate;
            // The laboratory is taken from the initialization's ExternalThirdId.
            soilAnalysis.Description.LaboratoryId = soilAnalysisInitialization.ExternalThirdId;
            soilAnalysis.Description.ImageId = soilAnalysisInitialization.ImageId;

            #endregion

            #region Granulometry

            // Only unit ids are set; all measured values stay unset, so a freshly initialized
            // section passes the range checks until values are entered.
            soilAnalysis.Granulometry = new SoilAnalysisGranulometry();

            // These unit ids are what the value checks use to convert entries to the reference
            // unit.
            soilAnalysis.Granulometry.ClayUnitId = soilAnalysisInitialization.ClayUnitId;
            soilAnalysis.Granulometry.CoarseSandUnitId = soilAnalysisInitialization.CoarseSandUnitId;
            soilAnalysis.Granulometry.CoarseSiltUnitId = soilAnalysisInitialization.CoarseSiltUnitId;
            soilAnalysis.Granulometry.CobbleUnitId = soilAnalysisInitialization.CobbleUnitId;
            soilAnalysis.Granulometry.FineSandUnitId = soilAnalysisInitialization.FineSandUnitId;
            soilAnalysis.Granulometry.FineSiltUnitId = soilAnalysisInitialization.FineSiltUnitId;
            soilAnalysis.Granulometry.GravelUnitId = soilAnalysisInitialization.GravelUnitId;

            #endregion

            #region Elements

            // Besides unit ids, the element section also receives element class ids and the
            // phosphorus method id from the initialization.
            soilAnalysis.Elements = new SoilAnalysisElements();

            soilAnalysis.Elements.CalciumUnitId = soilAnalysisInitialization.CalciumUnitId;
            soilAnalysis.Elements.CECSaturationUnitId = soilAnalysisInitialization.CECSaturationUnitId;
            soilAnalysis.Elements.CECUnitId = soilAnalysisInitialization.CECUnitId;
            soilAnalysis.Elements.FreeCaCO3UnitId = soilAnalysisInitialization.FreeCaCO3UnitId;
            soilAnalysis.Elements.MagnesiumUnitId = soilAnalysisInitialization.MagnesiumUnitId;
            soilAnalysis.Elements.MagnesiumElementClassId = soilAnalysisInitialization.MagnesiumElementClassId;
            soilAnalysis.Elements.OrganicMatterUnitId = soilAnalysisInitialization.OrganicMatterUnitId;
            soilAnalysis.Elements.OrganicMatterElementClassId = soilAnalysisInitialization.OrganicMatterElementClassId;
            soilAnalysis.Elements.PhosphorusUnitId = soilAnalysisInitialization.PhosphorusUnitId;
            soilAnalysis.Elements.PhosphorusElementClassId = soilAnalysisInitialization.PhosphorusElementClassId;
            soilAnalysis.Elements.PotassiumUnitId = soilAnalysisInitialization.PotassiumUnitId;
            soilAnalysis.Elements.PotassiumElementClassId = soilAnalysisInitialization.PotassiumElementClassId;
            soilAnalysis.Elements.SodiumUnitId = soilAnalysisInitialization.SodiumUnitId;
            soilAnalysis.Elements.SulfurUnitId = soilAnalysisInitialization.SulfurUnitId;
            soilAnalysis.Elements.TotalCaCO3UnitId = soilAnalysisInitialization.TotalCaCO3UnitId;
            soilAnalysis.Elements.TotalCarbonUnitId = soilAnalysisInitialization.TotalCarbonUnitId;
            soilAnalysis.Elements.TotalNitrogenUnitId = soilAnalysisInitialization.TotalNitrogenUnitId;
            soilAnalysis.Elements.TotalNitrogenElementClassId = soilAnalysisInitialization.TotalNitrogenElementClassId;
            soilAnalysis.Elements.PhosphorusMethodId = soilAnalysisInitialization.PhosphorusMethodId;
            // The nitrogen-form unit ids set here are the ones CheckElementsValuesConsistency
            // converts with.
            soilAnalysis.Elements.NitricNUnitId = soilAnalysisInitialization.NitricNUnitId;
            soilAnalysis.Elements.AmmoniacalNUnitId = soilAnalysisInitialization.AmmoniacalNUnitId;
            soilAnalysis.Elements.MineralNUnitId = soilAnalysisInitialization.MineralNUnitId;
            soilAnalysis.Elements.OrganicNUnitId = soilAnalysisInitialization.OrganicNUnitId;

            #endregion

            #region Micronutrients

            // Micronutrients and heavy metals share this section; both unit ids and method ids are
            // copied from the initialization.
            soilAnalysis.Micronutrients = new SoilAnalysisMicronutrients();

            soilAnalysis.Micronutrients.AluminumUnitId = soilAnalysisInitialization.AluminumUnitId;
            soilAnalysis.Micronutrients.ArsenicUnitId = soilAnalysisInitialization.ArsenicUnitId;
            soilAnalysis.Micronutrients.BoronUnitId = soilAnalysisInitialization.BoronUnitId;
            soilAnalysis.Micronutrients.CadmiumUnitId = soilAnalysisInitialization.CadmiumUnitId;
            soilAnalysis.Micronutrients.ChromiumUnitId = soilAnalysisInitialization.ChromiumUnitId;
            soilAnalysis.Micronutrients.CopperUnitId = soilAnalysisInitialization.CopperUnitId;
            soilAnalysis.Micronutrients.IronUnitId = soilAnalysisInitialization.IronUnitId;
            soilAnalysis.Micronutrients.LeadUnitId = soilAnalysisInitialization.LeadUnitId;
            soilAnalysis.Micronutrients.ManganeseUnitId = soilAnalysisInitialization.ManganeseUnitId;
            soilAnalysis.Micronutrients.MercuryUnitId = soilAnalysisInitialization.MercuryUnitId;
            soilAnalysis.Micronutrients.MolybdenumUnitId = soilAnalysisInitialization.MolybdenumUnitId;
            soilAnalysis.Micronutrients.NickelUnitId = soilAnalysisInitialization.NickelUnitId;
            soilAnalysis.Micronutrients.SeleniumUnitId = soilAnalysisInitialization.SeleniumUnitId;
            soilAnalysis.Micronutrients.ZincUnitId = soilAnalysisInitialization.ZincUnitId;
            // Method ids are copied for boron, copper, iron, manganese, molybdenum and zinc only.
            soilAnalysis.Micronutrients.BoronMethodId = soilAnalysisInitialization.BoronMethodId;
            soilAnalysis.Micronutrients.CopperMethodId = soilAnalysisInitialization.CopperMethodId;
            soilAnalysis.Micronutrients.IronMethodId = soilAnalysisInitialization.IronMethodId;
            soilAnalysis.Micronutrients.ManganeseMethodId = soilAnalysisInitialization.ManganeseMethodId;
            soilAnalysis.Micronutrients.MolybdenumMethodId = soilAnalysisInitialization.MolybdenumMethodId;
            soilAnalysis.Micronutrients.ZincMethodId = soilAnalysisInitialization.ZincMethodId;

            #endregion
        }

        #endregion

        #region CheckRequiredFields

        /// <summary>
        /// Vérifie que les champs obligatoires sont bien remplis
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="farmGroupResourceKind">L'exploitation ou l'ilot</param>
        /// <param name="businessResult">Le résultat métierl</param>
        public void CheckRequiredFields(SoilAnalysis soilAnalysis, FarmGroupResourceKind farmGroupResourceKind, BusinessResult businessResult)
        {
            // The description is required below, since each required-field test reads one of its
            // properties.
            ParameterHelper.CheckNullParameter(soilAnalysis, soilAnalysis.ToString());
            ParameterHelper.CheckNullParameter(soilAnalysis.Description, "soilAnalysis.Description");

            // With a null result the violations are written to a local instance.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Guid.Empty means no farm or group was chosen; the kind only selects which message is
            // recorded.
            if (soilAnalysis.Description.FarmGroupId == Guid.Empty)
            {
                // A kind other than Farm or Group adds no violation even when the id is empty.
                switch (farmGroupResourceKind)
                {
                    case FarmGroupResourceKind.Farm:
                        {
                            // Violations are addressed as analysis, then its Description property,
                            // then the description object, then the FarmGroupId property.
                            businessResult.EntitiesRef[soilAnalysis].PropertiesRef["Description"].EntityChildRef[soilAnalysis.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.SoilAnalysisFarmRequired");
                            break;
                        }
                    case FarmGroupResourceKind.Group:
                        {
                            businessResult.EntitiesRef[soilAnalysis].PropertiesRef["Description"].EntityChildRef[soilAnalysis.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.SoilAnalysisFarmGroupRequired");
                            break;
                        }
                }
            }
            // The date is nullable, and only a missing value is reported; its range is not
            // checked.
            if (!soilAnalysis.Description.Date.HasValue)
            {
                businessResult.EntitiesRef[soilAnalysis].PropertiesRef["Description"].EntityChildRef[soilAnalysis.Description].PropertiesRef["Date"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.SoilAnalysisDateRequired");
            }
            // Whitespace counts as missing: "   " trims to an empty string. The first test stops
            // Trim from being called on null.
            if (String.IsNullOrEmpty(soilAnalysis.Description.Name) || String.IsNullOrEmpty(soilAnalysis.Description.Name.Trim()))
            {
                businessResult.EntitiesRef[soilAnalysis].PropertiesRef["Description"].EntityChildRef[soilAnalysis.Description].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.SoilAnalysisNameRequired");
            }
        }

        #endregion

        #region CheckGranulometricConsistency

        /// <summary>
        /// Vérifie la consistence des valeurs granulométriques
        /// </summary>
        /// <param name="soilAnalysis">L'analyse de sol</param>
        /// <param name="units">La liste des unités de mesure</param>
        /// <returns>Le résultat métier</returns>
        private BusinessResult CheckGranulometricConsistency(SoilAnalysis soilAnalysis, IEnumerable<LookupUnit> units)
        {
            // Reached only when the caller has already seen a non-null Granulometry section.
            ParameterHelper.CheckNullParameter(soilAnalysis, soilAnalysis.ToString());
            ParameterHelper.CheckNullParameter(soilAnalysis.Granulometry, "soilAnalysis.Granulometry");
            // A fresh result is returned so the caller can merge it after the per-field range
            // checks.
            BusinessResult businessResult = new BusinessResult();

            // The running sum is kept in reference units so fractions entered in different units
            // can be added.
            decimal total = 0;
            // The symbol is filled by each conversion but is not used, because no bounds are
            // displayed here.
            string unitSymbol;

            // A fraction left empty adds nothing to the total.
            if (soilAnalysis.Granulometry.Clay.HasValue)
            {
                total += GetConvertedValueToReference(units, soilAnalysis.Granulometry.ClayUnitId, soilAnalysis.Granulometry.Clay.Value, out unitSymbol);
            }
            if (soilAnalysis.Granulometry.CoarseSand.HasValue)
            {
                total += GetConvertedValueToReference(units, soilAnalysis.Granulometry.CoarseSandUnitId, soilAnalysis.Granulometry.CoarseSand.Value, out unitSymbol);
            }
            if (soilAnalysis.Granulometry.CoarseSilt.HasValue)
            {
                total += GetConvertedValueToReference(units, soilAnalysis.Granulometry.CoarseSiltUnitId, soilAnalysis.Granulometry.CoarseSilt.Value, out unitSymbol);
            }
            if (soilAnalysis.Granulometry.FineSand.HasValue)
            {
                total += GetConvertedValueToReference(units, soilAnalysis.Granulometry.FineSandUnitId, soilAnalysis.Granulometry.FineSand.Value, out unitSymbol);
            }
            if (soilAnalysis.Granulometry.FineSilt.HasValue)
            {
                total += GetConvertedValueToReference(units, soilAnalysis.Granulometry.FineSiltUnitId, soilAnalysis.Granulometry.FineSilt.Value, out unitSymbol);
            }

            // The test is strictly greater than 1000000 in reference units. For example, unitless
            // values 400000, 300000, 200000, 100000 and 50000 sum to 1050000 and are flagged,
            // while a sum of exactly 1000000 passes.
            if (total > 1000000)
            {
                // The excess cannot be blamed on one fraction, so the same violation is placed on
                // all five value fields and all five unit fields, whether or not they were filled.
                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["Clay"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["ClayUnitId"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["CoarseSand"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["CoarseSandUnitId"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["CoarseSilt"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["CoarseSiltUnitId"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["FineSand"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["FineSandUnitId"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["FineSilt"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");

                businessResult
                     .EntitiesRef[soilAnalysis].PropertiesRef["Granulometry"].EntityChildRef[soilAnalysis.Granulometry].PropertiesRef["FineSiltUnitId"]
                     .Violations.Add(BusinessErrorKinds.Rule.RuleBase, BusinessViolationLevel.Standard, "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError");
            }

            // The result is empty when the total is within the limit or when no fraction was
            // entered.
            return businessResult;
        }

        #endregion
    }
}
