/*
 * Computes inputs for a fertilization engine around the current main plot (_plotId):
 * organic-intake reference values looked up through GetVariableValue, and two 0/1 flags about the
 * secondary plots attached to that main plot. The lookups share the instance dictionary
 * _dictionaryCriteria, so values written here stay visible to later lookups. One flag needs a corn
 * crop on the main plot, and corn on the previous crop too when working on the previous season,
 * plus a stolen-list crop on some secondary plot. The other flag sums effective mineral and
 * organic intakes on the secondary plots through CalcIntakeDose and compares the total to 20. Each
 * calculation fills a detailsCalc list of trace lines, and each database read runs in a
 * DataAccessSession that is completed only while its BusinessResult reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Lanlavik.PV.Engine.Fertilizing
{
    public partial class BellatroFertiEngineService
    {
        #region apport
        /// <summary>
        /// Looks up FertilizerIntakeEffects from the previous fertilizer's data. It returns 0 when
        /// GetVariableValue yields null, and adds the result and any criteria trace to detailsCalc.
        /// </summary>
        private decimal GetFertilizerIntakeEffects(PreviousFertilizerData previousFertilizerData, List<string> detailsCalc)
        {
            // Overwrites any earlier entry for this key in the shared dictionary, so lookups made
            // later on this instance also see this fertilizer; Id and Value both hold the
            // fertilizer id.
            _dictionaryCriteria["PreviousOrganicSupply"] = new FertiEngineDataValue { Id = previousFertilizerData.FertiFertilizerId, Value = previousFertilizerData.FertiFertilizerId };
            // Only Value is set here, so Id keeps its default.
            _dictionaryCriteria["PreviousGBRETGCOrganicIntakeFreq"] = new FertiEngineDataValue { Value = previousFertilizerData.GBRETGCOrganicIntakeFreq };

            // Utilisé pour avoir la bonne déclaration du tableau des valeurs de facteur 100 (Fertilisation FO17:FonctionFac100)
            // Donc supprimer ce critère avant l'appel de la fonction Fertilisation (Lanlavik.Reporting), car pas utilisé mais ajouté à l'appel dans la méthode GetVariableValue(...)
            _dictionaryCriteria.Remove("BRETOrganicProductKindGp");
            // Pairs each criteria code with its local code for this lookup; the product-kind group
            // is listed here even though its dictionary entry was just removed.
            var criteriasIds = new CriteriaCollection
            {
                new Criteria
                {
                    CriteriaCode = "BRETOrganicProductKindGp",
                    CriteriaLocalCode = "Gpe_TypePRO_BRET"
                },
                new Criteria
                {
                    CriteriaCode = "LargeCropGp",
                    CriteriaLocalCode = "Gpe_Culture_GBRET"
                },
                new Criteria
                {
                    CriteriaCode = "PreviousGBRETGCOrganicIntakeFreq",
                    CriteriaLocalCode = "Freq_Apport_PRO_GBRET_GC_Prec"
                }
            };

            var toReturn = 0m;
            // A null connection is passed, so the lookup is left to obtain its own connection.
            var values = GetVariableValue("FertilizerIntakeEffects", criteriasIds, (Connect)null, out var traceCriterias, out var logTrace);
            if (values != null)
                toReturn = Convert.ToDecimal(values, CultureInfo.InvariantCulture);

            detailsCalc.Add(" - Calcul de Mha_Ref_GBRET = " + toReturn.ToString());
            // The criteria trace line is added only when the lookup returned trace values.
            if (traceCriterias.IsNotNullOrEmpty())
                detailsCalc.Add("   - " + string.Join(" / ", traceCriterias.Values));

            return toReturn;
        }

        /// <summary>
        /// Same pattern as GetFertilizerIntakeEffects, for RefNoteOrgMatterIntake. It uses the
        /// previous intake-frequency id and has no crop-group criterion. It returns 0 when no value
        /// is found.
        /// </summary>
        private decimal GetRefNoteOrgMatterIntake(PreviousFertilizerData previousFertilizerData, List<string> detailsCalc)
        {
            _dictionaryCriteria["PreviousOrganicSupply"] = new FertiEngineDataValue { Id = previousFertilizerData.FertiFertilizerId, Value = previousFertilizerData.FertiFertilizerId };
            // Both Id and Value carry the frequency id, unlike the frequency entry set in
            // GetFertilizerIntakeEffects, which sets only Value.
            _dictionaryCriteria["PreviousGBRETOrganicIntakeFreq"] = new FertiEngineDataValue { Id = previousFertilizerData.GBRETOrganicIntakeFreqId, Value = previousFertilizerData.GBRETOrganicIntakeFreqId };

            // Utilisé pour avoir la bonne déclaration du tableau des valeurs de facteur 100 (Fertilisation FO17:FonctionFac100)
            // Donc supprimer ce critère avant l'appel de la fonction Fertilisation (Lanlavik.Reporting), car pas utilisé mais ajouté à l'appel dans la méthode GetVariableValue(...)
            _dictionaryCriteria.Remove("BRETOrganicProductKindGp");
            var criteriasIds = new CriteriaCollection
            {
                new Criteria
                {
                    CriteriaCode = "BRETOrganicProductKindGp",
                    CriteriaLocalCode = "Gpe_TypePRO_BRET"
                },
                new Criteria
                {
                    CriteriaCode = "PreviousGBRETOrganicIntakeFreq",
                    CriteriaLocalCode = "Freq_Apport_PRO_GBRET_Prec"
                }
            };

            var toReturn = 0m;
            var values = GetVariableValue("RefNoteOrgMatterIntake", criteriasIds, (Connect)null, out var traceCriterias, out var logTrace);
            if (values != null)
                toReturn = Convert.ToDecimal(values, CultureInfo.InvariantCulture);

            detailsCalc.Add(" - Calcul de Note_Ref_PRO_Pr_GBRET = " + toReturn.ToString());
            if (traceCriterias.IsNotNullOrEmpty())
                detailsCalc.Add("   - " + string.Join(" / ", traceCriterias.Values));

            return toReturn;
        }
        #endregion

        #region BRET - émanation qualité (03/09/21)
        /// <summary>
        /// Returns 1 when the main plot carries corn and at least one matching secondary plot
        /// carries a stolen-list crop, and 0 otherwise. For the current year both the main and
        /// secondary plots come from _plotId. For the previous year the main plot must also have
        /// had corn as its previous crop, and the secondary plots are the ones attached to the
        /// previous plot.
        /// </summary>
        private short CalcHasSecondaryInStolenFromCorn(bool isCurrentHarvestYear, Connect connectLocal, out List<string> detailsCalc)
        {
            detailsCalc = new List<string>();
            var hasSecondaryInStolenFromCorn = (short)0;
            var allResultBridgeAccess = new BusinessResult();
            // "N" or "N-1" is used only inside trace messages.
            var plotKind = "N";
            Guid? previousPlotId = null;

            if (!isCurrentHarvestYear)
            { 
                plotKind += "-1";
                // Returns 0 with an empty trace when the previous-plot lookup fails, returns
                // nothing, or gives no id at entry 1.
                var previousPlotsResult = GetPreviousPlotIds(1, _plotId, connectLocal);
                if (!previousPlotsResult.IsSuccess || previousPlotsResult.Value.IsNullOrEmpty()) // attention, reccupère n-1
                    return hasSecondaryInStolenFromCorn;

                previousPlotId = previousPlotsResult.Value[1];
                if (!previousPlotId.HasValue)
                    return hasSecondaryInStolenFromCorn;
            }
            // Recherche des parcelles secondaires (avec culture) de la parcelle principale
            var sqlRequestSelect = @"
SELECT P.Id AS PlotId, P.PVPlotKindId, FC.Code";
            // Left joins keep plots with no crop, whose Code then reads as null or empty;
            // IsCornCrop and IsStolenCrop both return false for such a code.
            var sqlRequestFrom = @"
FROM PV.Plot P 
    INNER JOIN PV.FertiPlot FP ON FP.PlotId = P.Id AND FP.DomainId = P.DomainId
    LEFT OUTER JOIN PV.Crop C ON C.CropId = FP.CropId AND C.DomainId = FP.DomainId
    LEFT OUTER JOIN PV.FertiCrop FC ON FC.Id = C.FertiCropId AND FC.DomainId = @LanlavikDomainId";
            var sqlRequestWhere = @"
WHERE P.DomainId = @DomainId";

            if (isCurrentHarvestYear)
            {
                // Current year: the main plot and its secondary plots, all attached to _plotId.
                sqlRequestWhere += @"
    AND P.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) 
    AND P.MainPlotId = @PlotId ";
            }
            else
            {
                // Previous year: the main plot of _plotId together with the secondary plots of the
                // previous plot, joined through FP.PreviousCropId.
                sqlRequestSelect += ", FC_Prev.Code As PrevCode ";
                sqlRequestFrom += @"
    LEFT OUTER JOIN PV.Crop C_Prev ON C_Prev.CropId = FP.PreviousCropId AND C_Prev.DomainId = FP.DomainId
    LEFT OUTER JOIN PV.FertiCrop FC_Prev ON FC_Prev.Id = C_Prev.FertiCropId AND FC_Prev.DomainId = @LanlavikDomainId";
                sqlRequestWhere += @" 
    AND ((P.MainPlotId = @PlotId AND P.PVPlotKindId = @MainKindId) 
    OR (P.MainPlotId = @PreviousPlotId AND P.PVPlotKindId = @SecondaryKindId)) ";
            }

            // Sorting by kind keeps main and secondary rows grouped for the trace. The result does
            // not depend on this order, because a main row that fails the checks resets the flag
            // to 0 and stops the read.
            var sqlRequest = sqlRequestSelect + sqlRequestFrom + sqlRequestWhere + " ORDER BY P.PVPlotKindId";
            using (var transactionContext = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, allResultBridgeAccess))
            {
                using (var command = transactionContext.CreateSqlCommand(sqlRequest))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", _plotId));

                    // Parameters must match the branch that built the query. @PreviousPlotId is
                    // added only in the previous-year branch, where previousPlotId has already
                    // been checked for a value.
                    if (isCurrentHarvestYear)
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int> { (int)PVPlotKinds.Main, (int)PVPlotKinds.Secondary }));
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@MainKindId", (int)PVPlotKinds.Main));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SecondaryKindId", (int)PVPlotKinds.Secondary));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PreviousPlotId", previousPlotId.Value));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        // Counts secondary rows only, starting at 1. It stays at 1 when no
                        // secondary row is read, including when a failing main row stops the read
                        // first.
                        var rowCount = 1;
                        while (reader.Read())
                        {
                            var plotId = reader.GetGuidValue("PlotId");
                            // The integer kind is turned into text and parsed back into
                            // PVPlotKinds.
                            var plotKindId = EnumHelperPV.EnumValueOf<PVPlotKinds>(SqlQueryService.GetIntFromDataReader(reader, "PVPlotKindId").ToString(CultureInfo.InvariantCulture));
                            var code = reader.GetStringValue("Code");
                            if (plotKindId == PVPlotKinds.Main)
                            {
                                detailsCalc.Add($"Parcelle principale N - culture : {code}");
                                // A non-corn main crop forces 0 and stops reading, which discards
                                // a 1 set by any secondary row read earlier.
                                if (!IsCornCrop(code))
                                {
                                    hasSecondaryInStolenFromCorn = 0;
                                    break;
                                }
                                // For the current year a corn main crop is enough, and the read
                                // goes on to the secondary rows.
                                if (isCurrentHarvestYear)
                                    continue;

                                var prevCrop = "";
                                // The previous crop comes from the shared criteria dictionary, not
                                // from PrevCode, so it must have been stored under "PreviousCrop"
                                // before this call.
                                if (_dictionaryCriteria.TryGetValue("PreviousCrop", out var value))
                                    prevCrop = value.Value?.ToString();
                                if (string.IsNullOrEmpty(prevCrop))
                                    detailsCalc.Add($"Pas de culture N-1");
                                else
                                    detailsCalc.Add($"Culture N-1 : {prevCrop}");
                                // Corn in both seasons lets the secondary rows decide; otherwise
                                // the result is 0.
                                if (IsCornCrop(prevCrop))
                                    continue;

                                hasSecondaryInStolenFromCorn = 0;
                                break;
                            }
                            else
                            {
                                detailsCalc.Add($"Parcelle secondaire {plotKind} n°{rowCount} - Id : {plotId} - Culture fumure : {code}");
                                // One stolen-list secondary is enough, and a later non-matching
                                // row does not clear the flag. For example, secondary codes of a
                                // non-listed crop and then a listed crop give 1.
                                if (IsStolenCrop(code))
                                    hasSecondaryInStolenFromCorn = 1;
                                rowCount++;
                            }
                        }

                        if (rowCount == 1)
                            detailsCalc.Add($"Pas de parcelle secondaire {plotKind}");
                    }
                }

                // si pas d'erreur (calcul de la requête sur la recherche des parcelles réussi), dans ce cas la lecture du résultat de la requête
                // permet de conserver les opérations de bridge du site principal
                if (allResultBridgeAccess.IsSuccess)
                    transactionContext.Complete();
            }
            return hasSecondaryInStolenFromCorn;
        }

        private static bool IsCornCrop(string fertiCropCode)
        {
            // A null or empty code counts as not corn, which covers plots without a crop.
            if (string.IsNullOrEmpty(fertiCropCode))
                return false;
            return _cornCodes.Contains(fertiCropCode);
        }

        private static bool IsStolenCrop(string fertiCropCode)
        {
            // Null or empty codes are never in the stolen list.
            if (string.IsNullOrEmpty(fertiCropCode))
                return false;
            return _stolenCodes.Contains(fertiCropCode);
        }
        #endregion

        #region reference datas
        /// <summary>
        /// Valeurs en base utilisables dans le contexte Fert, avec la liste des critères utilisés dans le calcul
        /// </summary>
        /// <param name="criteriaValues">Valeurs à lire dans le contexte</param>
        /// <param name="connect">Handler de connexion</param>
        /// <returns>Liste des valeurs lues avec les informations sur leur provenance</returns>
        public static Dictionary<string, string> GetCriteriasForTrace(Dictionary<string, string> criteriaValues, Connect connect = null)
        {
            // Maps each criteria local label to a readable value, for trace output.
            var toReturn = new Dictionary<string, string>();
            // Null or empty input returns an empty dictionary without opening a connection.
            if (criteriaValues == null || criteriaValues.Count == 0)
                return toReturn;

            Connect connectLocal = null;
            try
            {
                // Paired with DisposeConnectLocal in the finally block, which runs even when the
                // query throws.
                connectLocal = DalHelper.GetConnectLocal(connect);
                // Each input key is matched to a criteria code, and its label comes from the
                // resource string. The value is the list item's name when the input value matches
                // a list code of the criteria's list kind, or of that kind's parent when it has
                // one. Otherwise the raw input value is kept.
                var sqlText = @"SELECT RS.Text AS CriteriaLocalCode, ISNULL(FLD.Name, T.Value) AS CriteriaValue
FROM PV_System.FertiDataCriteria FDC
    INNER JOIN @Temp T ON T.[Key] = FDC.Code
    INNER JOIN IW.ResourceString RS ON RS.ResourceId = FDC.LocalCodeResourceId
    LEFT JOIN PV_System.FertiListDataKind FLDK ON FLDK.Code = FDC.Code
    LEFT JOIN PV.FertiListData FLD ON FLD.Code = T.Value 
        AND FLD.DomainId = FDC.DomainId 
        AND FLD.FertiListDataKindId = (CASE WHEN FLDK.ParentId IS NULL THEN FLDK.Id ELSE FLDK.ParentId END);";

                using (var loadCommand = connectLocal.CreateSqlCommand(sqlText))
                {
                    loadCommand.Parameters.Clear();
                    // The input dictionary is sent as the table parameter @Temp, which the query
                    // reads through its Key and Value columns.
                    loadCommand.Parameters.Add(SqlQueryService.CreateStringDictionnaryTableParameter("@Temp", criteriaValues));
                    loadCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    using (var reader = loadCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var criteriaCode = SqlQueryService.GetStringFromDataReader(reader, "CriteriaLocalCode");
                            // When several rows share a label, only the first one read is kept.
                            if (!toReturn.ContainsKey(criteriaCode))
                                toReturn.Add(criteriaCode, SqlQueryService.GetStringFromDataReader(reader, "CriteriaValue"));
                        }

                        return toReturn;
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// Associates a reference-data code with its engine value.
        /// </summary>
        private sealed class ReferenceDataByCode
        {
            public string Code { get; set; }
            public FertiEngineDataValue Value { get; set; }
        }

        /// <summary>
        /// Reference values grouped by crop; Datas starts as an empty list, never null.
        /// </summary>
        private sealed class DefaultDatasByCrop
        {
            public Guid CropId { get; set; }
            public List<ReferenceDataByCode> Datas { get; set; } = new List<ReferenceDataByCode>();
        }

        /// <summary>
        /// Reference values grouped by undersown crop.
        /// </summary>
        private sealed class DefaultDatasByUndersownCrop
        {
            public Guid UndersownCropId { get; set; }
            public List<ReferenceDataByCode> Datas { get; set; } = new List<ReferenceDataByCode>();
        }

        /// <summary>
        /// Reference values keyed by the pair of department and soil kind.
        /// </summary>
        private sealed class DefaultDatasByDprtAndSoilKind
        {
            public Guid DepartmentId { get; set; }
            public Guid SoilKindId { get; set; }
            public List<ReferenceDataByCode> Datas { get; set; } = new List<ReferenceDataByCode>();
        }
        #endregion

        #region BRET Apports
        /// <summary>
        /// Returns 1 when the summed effective mineral and organic intakes of element over the
        /// current secondary plots of _plotId reach 20, and 0 otherwise. The plot search runs
        /// first, then CalcIntakeDose, then the sum.
        /// </summary>
        private short CalcHasSecondaryInStolenWithElementFerti(FertiElements element, Connect connectLocal, out List<string> detailsCalc)
        {
            detailsCalc = new List<string>();
            var toReturn = (short)0;
            var allResultBridgeAccess = new BusinessResult();
            // Recherche des parcelles secondaires (avec culture) de la parcelle principale
            var sqlRequest = @"
SELECT P.Id AS PlotId, FC.Code
FROM PV.Plot P 
    INNER JOIN PV.FertiPlot FP ON FP.PlotId = P.Id AND FP.DomainId = P.DomainId
    INNER JOIN PV.Crop C ON C.CropId = FP.CropId AND C.DomainId = FP.DomainId
    INNER JOIN PV.FertiCrop FC ON FC.Id = C.FertiCropId AND FC.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
    AND P.PVPlotKindId = @PVPlotKindId
    AND P.MainPlotId = @PlotId";
            // A set, so a plot id returned twice is counted only once in the sum.
            var secondaryPlotIds = new HashSet<Guid>();
            using (var transactionContext = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, allResultBridgeAccess))
            {
                using (var command = transactionContext.CreateSqlCommand(sqlRequest))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", _plotId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKinds.Secondary));
                    using (var reader = command.ExecuteReader())
                    {
                        detailsCalc.Add("a - Recherche des parcelle secondaires (avec culture) sur la campagne courante");
                        var rowCount = 1;
                        while (reader.Read())
                        {
                            var plotId = reader.GetGuidValue("PlotId");
                            var code = reader.GetStringValue("Code");
                            detailsCalc.Add($"Parcelle secondaire n°{rowCount} - Id : {plotId} - Culture fumure : {code}");
                            secondaryPlotIds.Add(plotId);
                            rowCount++;
                        }
                    }
                }

                // si pas d'erreur (calcul de la requête sur la recherche des parcelles réussi), dans ce cas la lecture du résultat de la requête
                // permet de conserver les opérations de bridge du site principal
                if (allResultBridgeAccess.IsSuccess)
                    transactionContext.Complete();
            }
            
            // No secondary plot with a crop gives 0 without calling CalcIntakeDose.
            if (secondaryPlotIds.IsNullOrEmpty())
            {
                detailsCalc.Add("Pas de parcelle secondaire (avec culture) sur la campagne courante");
                return toReturn;
            }

            // Calcul des apports min et org pour les parcelles secondaires trouvées
            detailsCalc.Add($"\nb - Calcul des apports sur les parcelles secondaires obtenues");
            // Only effective doses of available actions are counted, covering both organic and
            // mineral fertilizers for the given element.
            var apportSecondaryPlotIdsResult = CalcIntakeDose(new IntakeDoseParameters
            {
                PlotIds = secondaryPlotIds,
                IntakeDoseKinds = IntakeDoseKinds.Effective,
                ActionStatus = ActionStatuses.Available,
                FertiElements = element,
                FertilizerKinds = FertilizerKinds.OrgMineral
            }, connectLocal, out var traceCalcIntakeDose);
            detailsCalc.AddRange(traceCalcIntakeDose);

            // When the intake calculation fails, the result stays 0, and detailsCalc still holds
            // its trace.
            if (apportSecondaryPlotIdsResult.IsSuccess) // lecture des apports min et org, pour chaque parcelle secondaire, somme pour avoir les apports secondaires
            {
                detailsCalc.Add($"\nc - Lecture des apports pour chaque parcelle secondaire");
                var sumApports = 0m;
                foreach (var secondaryPlotId in secondaryPlotIds)
                {
                    // Entry 0 is read as the mineral dose and entry 1 as the organic dose. Each
                    // secondary plot id must be present in the result with at least two entries.
                    var apportMin = apportSecondaryPlotIdsResult.Value[secondaryPlotId][0].IntakeDoseValue;
                    var apportOrg = apportSecondaryPlotIdsResult.Value[secondaryPlotId][1].IntakeDoseValue; 
                    var apport = apportMin + apportOrg;
                    detailsCalc.Add($"Id : {secondaryPlotId} -> Apports min+org efficaces {element} = {apportMin} + {apportOrg} = {apport}");
                    sumApports += apport;
                }
                detailsCalc.Add($"=> Somme des apports : {sumApports}");
                // Inclusive threshold: doses of 12 + 5 on one plot and 3 + 0 on another sum to 20
                // and give 1, while a total of 19.9 gives 0.
                if (sumApports >= 20m)
                    toReturn = 1;
            }
            return toReturn;
        }
        #endregion
    }
}
