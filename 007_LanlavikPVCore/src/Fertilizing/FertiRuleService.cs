/*
 * Validates and prepares fertilizing plot data before it is saved or recomputed.
 * CheckFertiPlotConsistency gathers the soil-content unit ids of all plots, loads their symbols,
 * the surface-kind unit conversions and the soil analysis data once, then calls CheckAnalysisData
 * to test each plot's P2O5, K2O and MgO contents against the analysis bounds.
 * CheckCropAssociations gives each plot its own transaction and connection and passes that
 * connection to IsCropAssociateToFertiCrop for five crop ids. InitializeMeadowFarmingModes
 * converts the objective yield once and passes it, with a shared pasture flag, through modes 3, 2
 * and 1. The other methods check OAD code uniqueness in the database, list the properties that
 * trigger a recompute, and read intake doses from a collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Engine.Fertilizing;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Class : FertiRuleService
    /// Provides services to rule fertilizings.
    /// </summary>
    public static class FertiRuleService
    {
        #region Plot

        /// <summary>
        /// Checks the consistency between data and reference.
        /// </summary>
        /// <param name="fertiPlots">The fertiPlots.</param>
        public static BusinessResult CheckFertiPlotConsistency(FertiPlotCollection fertiPlots)
        {
            // Every later step merges its messages into this single result, so the caller gets the
            // violations of all plots and all three elements together.
            BusinessResult result = new BusinessResult();
            ParameterHelper.CheckNullParameter(fertiPlots, "fertiPlots");

            // An empty collection returns an empty result without touching the database.
            if (!fertiPlots.Any())
                return result;

            //recup des unites
            HashSet<Guid> unitId = new HashSet<Guid>();
            // The unit ids of all plots are collected first so their symbols come from one lookup.
            // The HashSet drops duplicates, so ten plots in the same unit cost one id.
            foreach (FertiPlot fertiplot in fertiPlots)
            {
                // A plot with no unit for an element adds nothing here and is skipped again later
                // by CheckAnalysisData.
                if (!fertiplot.FertiPlotDescription.P2O5SoilContentUnitId.IsNullOrEmpty())
                    unitId.Add(fertiplot.FertiPlotDescription.P2O5SoilContentUnitId.Value);

                if (!fertiplot.FertiPlotDescription.K2OSoilContentUnitId.IsNullOrEmpty())
                    unitId.Add(fertiplot.FertiPlotDescription.K2OSoilContentUnitId.Value);

                if (!fertiplot.FertiPlotDescription.MgOSoilContentUnitId.IsNullOrEmpty())
                    unitId.Add(fertiplot.FertiPlotDescription.MgOSoilContentUnitId.Value);
            }

            // units stays null when no plot has any unit id. The check below then treats null like
            // an empty dictionary and returns.
            Dictionary<Guid, string> units = null;
            if (unitId.Any())
                units = UnitHelperService.GetUnitSymbols(unitId.ToList(), null, result);

            // Stops when the symbol lookup failed or returned nothing, because the violation
            // messages need a unit symbol.
            if (!result.IsSuccess || units.IsNullOrEmpty())
                return result;

            //nom dtermination des units
            BusinessResult unitResult = new BusinessResult();
            // The conversions are loaded into a separate result and merged, so a failure here also
            // ends the check before any plot is tested.
            Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Surface, null, unitResult);
            result.Merge(unitResult);
            // Without surface conversions no value can be compared with the analysis bounds, so
            // the result is returned with only the load messages.
            if (!result.IsSuccess || unitConversions.IsNullOrEmpty())
                return result;

            //recuperation des AnalysisData
            BusinessResult loadingAnalysisDataResult;
            // The analysis reference data is loaded once and shared by every plot and element
            // below.
            AnalysisDataCollection analysisDatas = new InputSoilAnalysisService().LoadAnalysisDatas(out loadingAnalysisDataResult);
            result.Merge(loadingAnalysisDataResult);
            if (!result.IsSuccess || analysisDatas.IsNullOrEmpty())
                return result;

            // Each plot is checked for the three elements in turn, and every violation is kept
            // because the results are merged rather than returned early.
            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                result.Merge(CheckAnalysisData(fertiPlot, ElementsAnalysisDatas.P2O5Assimilable, analysisDatas, unitConversions, units));
                result.Merge(CheckAnalysisData(fertiPlot, ElementsAnalysisDatas.K2OAssimilable, analysisDatas, unitConversions, units));
                result.Merge(CheckAnalysisData(fertiPlot, ElementsAnalysisDatas.MgOAssimilable, analysisDatas, unitConversions, units));
            }
            return result;
        }

        /// <summary>
        /// Compares one element's soil content on a plot with the minimum and maximum of the
        /// matching analysis data, and returns a result that holds at most one violation.
        /// </summary>
        private static BusinessResult CheckAnalysisData(FertiPlot fertiPlot, ElementsAnalysisDatas elementsAnalysisData, AnalysisDataCollection analysisDatas, Dictionary<Guid, decimal> unitConversions, 
            Dictionary<Guid, string> unitSymbols)
        {
            BusinessResult result = new BusinessResult();

            decimal? value;
            Guid? unitId;
            String propertyName;

            // Each case picks the value, its unit and the property name for the element, so the
            // violation is attached to that exact property.
            switch (elementsAnalysisData)
            {
                case ElementsAnalysisDatas.P2O5Assimilable:
                    value = fertiPlot.FertiPlotDescription.P2O5SoilContent;
                    unitId = fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId;
                    propertyName = ReflectionTools.MemberName((FertiPlotDescription o) => o.P2O5SoilContent);
                    break;
                case ElementsAnalysisDatas.K2OAssimilable:
                    value = fertiPlot.FertiPlotDescription.K2OSoilContent;
                    unitId = fertiPlot.FertiPlotDescription.K2OSoilContentUnitId;
                    propertyName = ReflectionTools.MemberName((FertiPlotDescription o) => o.K2OSoilContent);
                    break;
                case ElementsAnalysisDatas.MgOAssimilable:
                    value = fertiPlot.FertiPlotDescription.MgOSoilContent;
                    unitId = fertiPlot.FertiPlotDescription.MgOSoilContentUnitId;
                    propertyName = ReflectionTools.MemberName((FertiPlotDescription o) => o.MgOSoilContent);
                    break;
                // Any other element is not checked and gives an empty result.
                default:
                    return result;
            }

            // A content without a value or without a unit is not checked, so a partly filled plot
            // produces no error.
            if (!value.HasValue || unitId.IsNullOrEmpty())
                return result;

            AnalysisData analysisData = new SoilAnalysisRule().GetAnalysisData(elementsAnalysisData.StringValueOf(), analysisDatas);
            // The plot value is passed through ConvertToReferenceUnit before the comparison, while
            // the bounds are passed through ConvertFromReferenceUnit with the same unit so the
            // message can show them in the unit the user typed.
            decimal? valueInAnalysisUnit = CommonUnitRuleDalService.ConvertToReferenceUnit(unitId.Value, value.Value, unitConversions);
            decimal? analysisDataMinValueInBaseUnit = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitId.Value, analysisData.MinValue, unitConversions);
            decimal? analysisDataMaxValueInBaseUnit = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitId.Value, analysisData.MaxValue, unitConversions);

            // The comparison uses a nullable decimal, so when the conversion gives null both tests
            // are false and no violation is added.
            if ((valueInAnalysisUnit < analysisData.MinValue) || (valueInAnalysisUnit > analysisData.MaxValue))
            {
                // The violation is placed on the plot's description child under the element's
                // property name. Its message arguments are the analysis name, the converted bounds
                // with up to six decimals in invariant culture, and the unit symbol with a leading
                // space. The symbol key is one of the ids collected in CheckFertiPlotConsistency.
                result.EntitiesRef[fertiPlot].PropertiesRef[ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription)].EntityChildRef[fertiPlot.FertiPlotDescription].PropertiesRef[propertyName].Violations.Add(
                    BusinessErrorKinds.Rule.InvalidNumber, BusinessViolationLevel.Error, "Core.Analysis.SoilAnalysis.Message.ValueUnitConsistencyError",
                    analysisData.Name, string.Format(CultureInfo.InvariantCulture, "{0:#0.######}", analysisDataMinValueInBaseUnit), 
                    string.Format(CultureInfo.InvariantCulture, "{0:#0.######}", analysisDataMaxValueInBaseUnit), @" " + unitSymbols[unitId.Value]);
            }
            // An empty result means the value lies within the bounds or was not checked.
            return result;
        }

        /// <summary>
        /// Checks the crop associations.
        /// </summary>
        /// <param name="fertiPlots">The fertiPlots.</param>
        public static BusinessResult CheckCropAssociations(FertiPlotCollection fertiPlots)
        {
            // Warnings for crops without a ferti crop are collected here, and lookup violations
            // are merged into it as well.
            BusinessResult result = new BusinessResult();
            ParameterHelper.CheckNullParameter(fertiPlots, "fertiPlots");

            // An empty collection returns at once, so no transaction or connection is opened.
            if (!fertiPlots.Any())
                return result;

            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                // Each plot gets its own new transaction scope (RequiresNew) and connection, so
                // the five lookups of one plot share a connection. A scope left without Complete
                // is rolled back when it is disposed.
                using (TransactionScope localTransaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    // Verification
                    using (Connect localConnect = new Connect())
                    {
                        localConnect.Open();

                        // Test CropAssociateToFertiCrop pour la culture sous-semée
                        BusinessResult localResult = new BusinessResult();
                        // The crop name is read by the lookup so the warning can name the crop.
                        String cropName;
                        // A missing undersown crop id counts as valid, so only a set crop that has
                        // no ferti crop raises the warning.
                        if (!IsCropAssociateToFertiCrop(fertiPlot.FertiPlotDescription.UndersownCropId, localConnect, localResult, out cropName))
                            result.AddWarning(() => fertiPlot.FertiPlotDescription.UndersownCropId, BusinessErrorKinds.ApplicationBase, "Core.Fertilizing.%Activity%.Message.FertiCropEmptyWarning", cropName);
                        // The same localResult is used for all five lookups, so a violation found
                        // in an earlier lookup is still seen by the later checks.
                        result.Merge(localResult);
                        // A violation stops the whole method, not just this plot. Later plots are
                        // left unchecked, and this scope is disposed without Complete.
                        if (localResult.HasViolations())
                            return result;

                        // Test CropAssociateToFertiCrop pour la culture precedent
                        if (!IsCropAssociateToFertiCrop(fertiPlot.FertiPlotDescription.PreviousCropId, localConnect, localResult, out cropName))
                            result.AddWarning(() => fertiPlot.FertiPlotDescription.PreviousCropId, BusinessErrorKinds.ApplicationBase, "Core.Fertilizing.%Activity%.Message.FertiCropEmptyWarning", cropName);
                        // The same merge-then-stop step follows each lookup, so the order
                        // previous, penultimate, next, post-next decides which crop is checked
                        // last before a failure.
                        result.Merge(localResult);
                        if (localResult.HasViolations())
                            return result;

                        // Test CropAssociateToFertiCrop pour la culture avant-precedent
                        if (!IsCropAssociateToFertiCrop(fertiPlot.FertiPlotDescription.PenultimateCropId, localConnect, localResult, out cropName))
                            result.AddWarning(() => fertiPlot.FertiPlotDescription.PenultimateCropId, BusinessErrorKinds.ApplicationBase, "Core.Fertilizing.%Activity%.Message.FertiCropEmptyWarning", cropName);
                        // After the penultimate crop lookup the method stops in the same way when
                        // localResult holds a violation.
                        result.Merge(localResult);
                        if (localResult.HasViolations())
                            return result;

                        // Test CropAssociateToFertiCrop pour la culture Suiv
                        if (!IsCropAssociateToFertiCrop(fertiPlot.FertiPlotDescription.NextCropId, localConnect, localResult, out cropName))
                            result.AddWarning(() => fertiPlot.FertiPlotDescription.NextCropId, BusinessErrorKinds.ApplicationBase, "Core.Fertilizing.%Activity%.Message.FertiCropEmptyWarning", cropName);
                        // After the next crop lookup the method stops in the same way when
                        // localResult holds a violation.
                        result.Merge(localResult);
                        if (localResult.HasViolations())
                            return result;

                        // Test CropAssociateToFertiCrop pour la culture post Suiv
                        if (!IsCropAssociateToFertiCrop(fertiPlot.FertiPlotDescription.PostNextCropId, localConnect, localResult, out cropName))
                            result.AddWarning(() => fertiPlot.FertiPlotDescription.PostNextCropId, BusinessErrorKinds.ApplicationBase, "Core.Fertilizing.%Activity%.Message.FertiCropEmptyWarning", cropName);
                        // Only the last check completes the transaction, and only when none of the
                        // five lookups recorded a violation. Warnings alone do not block Complete.
                        result.Merge(localResult);
                        if (!localResult.HasViolations())
                            localTransaction.Complete();
                    }
                }
            }
            // Reached only when no lookup recorded a violation. The result then holds at most one
            // warning per crop id and plot.
            return result;
        }

        /// <summary>
        /// Initializes the meadow farming modes.
        /// </summary>
        /// <param name="fertiPlot">The fertiPlot.</param>
        /// <returns>The business result.</returns>
        public static BusinessResult InitializeMeadowFarmingModes(FertiPlot fertiPlot)
        {
            // This result is replaced through the out parameter when the yield unit is loaded, so
            // the unit-load messages become the base for the mode merges below.
            BusinessResult result = new BusinessResult();

            // Gestion du rendement
            decimal objectiveYieldInReferenceUnit = 0;
            if (fertiPlot.FertiPlotDescription.ObjectiveYield.HasValue)
            {
                if (fertiPlot.FertiPlotDescription.YieldUnitId.HasValue)
                {
                    // Conversion du rendement objectif en unit de reference
                    LookupUnitFilter lookupYieldUnitFilter = new LookupUnitFilter
                                                           {
                                                               LoadingLevel = LoadingLevel.Basic,
                                                               IdsToLoad = new HashSet<Guid> { fertiPlot.FertiPlotDescription.YieldUnitId.Value },
                                                           };
                    // Only the first unit returned for the single requested id is used.
                    LookupUnit yieldUnit = new LoadListService().LoadUnits(lookupYieldUnitFilter, out result).FirstOrDefault();
                    if (yieldUnit != null)
                    {
                        // For example, an objective yield of 8 in a unit with conversion 1000
                        // gives 8000 in the reference unit.
                        objectiveYieldInReferenceUnit = fertiPlot.FertiPlotDescription.ObjectiveYield.Value * yieldUnit.Conversion;
                    }
                }
            }

            // Mode de gestion 3
            bool isPastured = false;
            result.Merge(InitializeMeadowFarmingMode(fertiPlot, 3, objectiveYieldInReferenceUnit, ref isPastured));

            // Mode de gestion 2
            result.Merge(InitializeMeadowFarmingMode(fertiPlot, 2, objectiveYieldInReferenceUnit, ref isPastured));

            // Mode de gestion 1
            result.Merge(InitializeMeadowFarmingMode(fertiPlot, 1, objectiveYieldInReferenceUnit, ref isPastured));
            return result;
        }

        /// <summary>
        /// Prepares one meadow farming mode: it gives it an id, computes its yield and copies the
        /// pasture data when it is the first pasture mode. A mode without a use-coefficient id is
        /// removed from the plot instead.
        /// </summary>
        private static BusinessResult InitializeMeadowFarmingMode(FertiPlot fertiPlot, int order, decimal objectiveYieldInReferenceUnit, ref bool isPastured)
        {
            const int PERCENTAGE_CONVERSION = 100;

            BusinessResult result = new BusinessResult();

            // Recuperation du mode de gestion
            MeadowFarmingMode farmingMode = FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, order);
            // A plot without a mode of this order is left unchanged.
            if (farmingMode == null)
                return result;

            // A use-coefficient id is what keeps a mode. Without it the mode is removed from the
            // plot's collection in the else branch.
            if (farmingMode.MeadowFarmingModeAppCoeffUseId.HasValue)
            {
                // Initialisation du l'ID
                if (farmingMode.MeadowFarmingModeId.IsNullOrEmpty())
                    farmingMode.MeadowFarmingModeId = Guid.NewGuid();

                // Calcul de la quantite (kg matire sche/ha)
                if (farmingMode.MeadowFarmingModeYieldRate.HasValue)
                    farmingMode.MeadowFarmingModeYield = (objectiveYieldInReferenceUnit / 1000) * (farmingMode.MeadowFarmingModeYieldRate / PERCENTAGE_CONVERSION);
                else
                    farmingMode.MeadowFarmingModeYield = 0;

                // Si le mode de gestion est paturant on recupere les information sur les animaux et les jours de paturages
                BusinessResult<bool> isMeadowPasturedResult = IsMeadowPastured(farmingMode.MeadowFarmingModeAppCoeffUseId);
                result.Merge(isMeadowPasturedResult);
                // Once a higher-order mode has taken the pasture data, lower ones keep their own
                // livestock and meadow-day values.
                if (!isPastured && isMeadowPasturedResult.Value)
                {
                    farmingMode.LivestockUnit = fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode;
                    farmingMode.MeadowDaysFarmingMode = fertiPlot.FertiPlotDescription.MeadowDaysFarmingMode;
                    isPastured = true;
                }
            }
            else
            {
                // Sans coefficient d'utilisation, le mode de gestion est supprime
                fertiPlot.FertiPlotDescription.MeadowFarmingModes.Remove(farmingMode);
            }
            return result;
        }

        /// <summary>
        /// Returns true when the given id loads a meadow farming mode item whose code is one of the
        /// three pasture codes listed below.
        /// </summary>
        private static BusinessResult<bool> IsMeadowPastured(Guid? meadowFarmingModeId)
        {
            // On ne prend plus en compte le libell pour dterminer le soin, on utilise le code
            BusinessResult<bool> result = new BusinessResult<bool>();
            // A missing id, or a load that returns no meadow farming mode entry, leaves this
            // false.
            bool isMeadow = false;

            // The pasture codes are fast rotation, free intensive and slow rotation. Any other
            // code is treated as not pastured.
            List<string> listMeadowFarmingModeCodeValid = new List<string>();
            listMeadowFarmingModeCodeValid.Add(MeadowFarmingModeCode.FASTROTATIONPASTURE);
            listMeadowFarmingModeCodeValid.Add(MeadowFarmingModeCode.FREEINTENSIVEPASTURE);
            listMeadowFarmingModeCodeValid.Add(MeadowFarmingModeCode.SLOWROTATIONPASTURE);

            if (meadowFarmingModeId.HasValue)
            {
                // Les modes de gestions sont des fertilisation des listes diverses ayant pour reference metier les SOIN, on verifie le code pour savoir si le mode de gestion est paturant
                LookupFertiListDataFilter fertiListDataFilter = new LookupFertiListDataFilter
                                {
                                    FertiListDataKinds = new List<FertiListDataKind> { FertiListDataKind.MeadowFarmingMode },
                                    FertiListInfoLevel = FertiListInfoLevels.MainInfo,
                                    LoadingLevel = LoadingLevel.Basic,
                                    IdsToLoad = new HashSet<Guid> { meadowFarmingModeId.Value }
                                };
                // The loader returns a dictionary by list kind. TryGetValue leaves
                // meadowFarmingModes null when the kind is absent, and the load messages are
                // merged either way.
                new LoadFertilizingService().LoadFertiListDatas(fertiListDataFilter, out BusinessResult localResult).TryGetValue(FertiListDataKind.MeadowFarmingMode, out LookupFertiListDataCollection meadowFarmingModes);
                result.Merge(localResult);
                if (meadowFarmingModes != null)
                {
                    // Only one id was requested, so the first item is the one tested.
                    var meadowFarmingMode = meadowFarmingModes.First();
                    isMeadow = listMeadowFarmingModeCodeValid.Contains(meadowFarmingMode.Code);
                }
            }

            result.Value = isMeadow;
            return result;
        }

        /// <summary>
        /// Returns true for a null crop id, otherwise whether the crop row has a ferti crop id. It
        /// also reads the crop's harvest name for the warning text.
        /// </summary>
        private static Boolean IsCropAssociateToFertiCrop(Guid? cropId, Connect connect, BusinessResult businessResult, out String cropName)
        {
            // The name stays empty when the id is null or no row matches, so the warning then
            // names no crop.
            cropName = string.Empty;
            if (!cropId.HasValue)
                return true;

            Boolean isValid = false;
            // The scope option and the connection are taken from the caller's connect through
            // DalHelper, so the query runs on the caller's connection and transaction when one is
            // given.
            using (TransactionScope localTransaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    #region Query
                    // Joining on both crop id and domain id returns the harvest name of the same
                    // crop within the current domain.
                    String sql = "  SELECT PV.Harvest.Name, PV.Crop.FertiCropId " +
                                    @"FROM PV.Crop
                                        INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id AND PV.Crop.DomainId = PV.Harvest.DomainId)
                                        WHERE PV.Crop.DomainId = @DomainId
                                        AND PV.Crop.CropId = @CropId;";
                    #endregion

                    using (SqlCommand command = localConnect.CreateSqlCommand(sql))
                    {
                        // Ajout des parametres
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Identifiant de la culture
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));

                        // Execution de la commande
                        using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                        {
                            // Only the first row is read, and an absent row leaves isValid false,
                            // which the caller reports as a crop without a ferti crop.
                            if (reader.Read())
                            {
                                cropName = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                // The column name comes from the FertiCropId member of
                                // CropDescription. A null or empty guid makes the crop invalid.
                                isValid = !SqlQueryService.GetGuidFromDataReader(reader, TypeHelper.GetMemberName<CropDescription, Guid?>(p => p.FertiCropId)).IsNullOrEmpty();
                            }
                        }
                    }

                    // The scope is completed only when the shared business result has no
                    // violations, including ones recorded by earlier lookups.
                    if (!businessResult.HasViolations())
                        localTransaction.Complete();
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is turned into messages on the caller's result, and the crop
                    // is reported as not associated.
                    new SqlDataExceptionHandlerFertiPlot().Analyze(sqlException, businessResult);
                    return false; //ne devrait pas arriver
                }
                finally
                {
                    // Fermeture de la connexion
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
            // The value set by the reader is returned after the scope and the connection have been
            // released.
            return isValid;
        }

        #endregion

        #region OADDescription

        /// <summary>
        /// Methode de controle de l'unicite du code Farmstar lors de la sauvegarde en BD.
        /// </summary>
        /// <param name="oadDescription">Intervention</param>
        /// <returns>Vrai ou faux + Messages si violation de la rgle</returns>
        public static BusinessResult<Boolean> CheckFarmstarCodeUnicity(OADDescription oadDescription)
        {
            // Checked before any database access.
            ParameterHelper.CheckNullParameter(oadDescription, nameof(oadDescription));

            // Defaults to true, so an absent code or a code with no other match counts as unique.
            BusinessResult<Boolean> result = new BusinessResult<Boolean>()
            {
                Value = true
            };

            // An empty OAD code is not checked against the database.
            if (oadDescription.OADCode.IsNullOrEmpty())
                return result;

            using (DataAccessSession<SqlDataExceptionHandlerFertiPlot> session = new DataAccessSession<SqlDataExceptionHandlerFertiPlot>(result))
            {
                // Returns 1 when another OAD row in the current domain has the same code.
                // Excluding the row's own Id lets a saved record be saved again without a
                // conflict.
                string query = @"IF EXISTS (SELECT  PV.FertiPlotOAD.Code                                                            
                                                            FROM   PV.FertiPlotOAD                                      
                                                            WHERE (PV.FertiPlotOAD.Code = @Code
                                                            AND PV.FertiPlotOAD.DomainId = @DomainId
                                                            AND PV.FertiPlotOAD.Id <> @Id ))
                                                        SELECT 1
                                                        ELSE
                                                        SELECT 0";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Code", oadDescription.OADCode);
                    command.SetParam("@Id", oadDescription.Id);

                    // The scalar is cast to int, and any positive value marks the code as already
                    // used.
                    int count = (int)command.ExecuteScalar().CommandResult;

                    if (count > 0)
                        result.Value = false;
                }
            }
            return result;
        }

        #endregion

        #region IntakeDose

        /// <summary>
        /// Liste des proprits qui dclenche une action de recalcul
        /// Table Fertiplot recalcul si Fertiplot ajout ou modifi 
        /// Table Fertilizing     recalcul si des proprits sont modifies
        /// </summary>
        /// <returns>Liste des noms de proprit dclanchant un recalcul</returns>
        public static List<string> GetFertiVariableCodeActionComputeNeeded()
        {
            // A new list is built on each call, so a caller can change it without affecting other
            // callers. The names come from the member expressions, which keeps them in step with
            // renamed properties.
            List<string> fertiPlotPropertiesComputeNeeded = new List<string>
                                                          {
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.HarvestingDate),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.CropId),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.SoilKindId),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.TotalCaCO3Content),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.NBalanceStartingDate),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.ObjectiveYield),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.YieldUnitId),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.CEC),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.H2OpH),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.RemainsDataSourceKind),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.ResiduAnalysisDate),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.GroupedFertiPlot),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.FineSilt),
                                                            ReflectionTools.MemberName((FertiPlot o) => o.FertiPlotDescription.CoarseSilt)
                                                          };
            return fertiPlotPropertiesComputeNeeded;
        }

        /// <summary>
        /// Finds the dose that matches all three keys. First throws when none matches and takes the
        /// first entry when several do, so the collection must hold the requested element, kind and
        /// fertilizer kind.
        /// </summary>
        private static decimal GetIntakeDoseValue(IntakeDoseCollection intakeDoses, FertiElements fertiElement, FertilizerKinds fertilizerKind, IntakeDoseKinds intakeDoseKind)
        {
            var fertiElementValue = intakeDoses.First((item) => ((item.FertiElements == fertiElement) && (item.IntakeDoseKind == intakeDoseKind) && item.FertilizerKind == fertilizerKind));
            return fertiElementValue.IntakeDoseValue;
        }

        /// <summary>
        /// Recupere la valeur d'une dose d'un element mineral
        /// </summary>
        /// <param name="intakeDoses">La collection des doses</param>
        /// <param name="fertiElement">L'element</param>
        /// <param name="intakeDoseKind">La dose</param>
        /// <returns>La dose</returns>
        public static decimal GetMineralIntakeDoseValue(IntakeDoseCollection intakeDoses, FertiElements fertiElement, IntakeDoseKinds intakeDoseKind)
        {
            // Fixes the fertilizer kind to Mineral, so the collection must contain a mineral entry
            // for the element and dose kind.
            return GetIntakeDoseValue(intakeDoses, fertiElement, FertilizerKinds.Mineral, intakeDoseKind);
        }

        /// <summary>
        /// Recupere la valeur d'une dose d'un element organique
        /// </summary>
        /// <param name="intakeDoses">La collection des doses</param>
        /// <param name="fertiElement">L'element</param>
        /// <param name="intakeDoseKind">La dose</param>
        /// <returns>La dose</returns>
        public static decimal GetOrganicIntakeDoseValue(IntakeDoseCollection intakeDoses, FertiElements fertiElement, IntakeDoseKinds intakeDoseKind)
        {
            // Same lookup with the fertilizer kind fixed to Organic.
            return GetIntakeDoseValue(intakeDoses, fertiElement, FertilizerKinds.Organic, intakeDoseKind);
        }
        #endregion
    }
}
