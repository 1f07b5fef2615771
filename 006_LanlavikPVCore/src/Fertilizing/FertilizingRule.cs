using ApplicationResources = Lanlavik.PV.Common.Resources.PVCommonResources;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Rights;
using System.Globalization;
using Lanlavik.PV.Common.Resources;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Mixes instance state, which only the date checks use, with static rules that need no
    /// instance. Two concurrent CheckFertiPlots calls on one instance would overwrite each other's
    /// bounds, because every check reads and writes the same private fields.
    /// </summary>
    public class FertilizingRule
    {
        #region Private fields

        /// <summary>
        /// True only while CheckFertiPlots is looping over its plots; it makes the collection
        /// overload of InitializeChecks return at once, so the group bounds computed before the
        /// loop survive every per-plot check.
        /// </summary>
        private bool _areAllFertiPlotsToCheck;

        /// <summary>
        /// Earliest raising date among the descriptions last passed to InitializeChecks;
        /// CheckSowingDate reports a sowing date later than it.
        /// </summary>
        private DateTime? _minRaisingDate;

        /// <summary>
        /// Latest raising date; CheckHarvestingDate turns it into the lower bound when the
        /// harvesting date falls before it.
        /// </summary>
        private DateTime? _maxRaisingDate;

        /// <summary>
        /// Earliest harvesting date; used as the upper bound for raising and haulm stripping dates,
        /// and for the N balance starting date under the F_X_Autre_F formula.
        /// </summary>
        private DateTime? _minHarvestingDate;

        /// <summary>
        /// Earliest ending absorb date currently in force; the single-plot InitializeChecks may
        /// replace it with a passed date, and CheckHarvestingDate and CheckDfaDri read it.
        /// </summary>
        private DateTime? _minEndingAbsorbDate;

        /// <summary>
        /// Copy of _minEndingAbsorbDate as computed from the whole set of descriptions, kept so the
        /// single-plot overload can put it back during a group check after a previous plot's own
        /// ending absorb date replaced it.
        /// </summary>
        private DateTime? _groupMinEndingAbsorbDate;

        /// <summary>
        /// Latest sowing date; a lower bound for harvesting and raising dates.
        /// </summary>
        private DateTime? _maxSowingDate;

        /// <summary>
        /// Latest N balance starting date; CheckHarvestingDate shifts it by the harvest offset to
        /// build a lower bound.
        /// </summary>
        private DateTime? _maxNBalanceStartingDate;

        #endregion

        #region WheatOnWheat

        /// <summary>
        /// Returns 1 when the current crop code is one of the three in FertiCropCodes and the
        /// previous code is in that list or in the two-code list, otherwise 0. For example ("BTH",
        /// "OH") gives 1, while ("BTH", null) and ("OH", "BTH") give 0, since the two extra codes
        /// count only in the previous position.
        /// </summary>
        public static Int16 IsWheatOnWheat(string fertiCropCode, string previousFertiCropCode)
        {
            Int16 returnValue = 0;
            // Codes accepted only as the previous crop; as the current code they never produce 1.
            List<string> PreviousCropsWithSpecificTreatment = new List<string>() { "OH", "OHBR" };
            List<string> FertiCropCodes = new List<string>() { "BDH", "BTAH", "BTH" };

            // A null previous code short-circuits to 0 before either list lookup, and a null or
            // unknown current code fails the first Contains.
            if (FertiCropCodes.Contains(fertiCropCode) && previousFertiCropCode != null)
                if (FertiCropCodes.Contains(previousFertiCropCode) || PreviousCropsWithSpecificTreatment.Contains(previousFertiCropCode))
                    returnValue = 1;

            return returnValue;
        }

        /// <summary>
        /// Sets the date bounds for checking one description. Outside a group check the collection
        /// overload recomputes every bound from this description alone; inside one it returns at
        /// once, the group's earliest ending absorb date is put back, and then a non-null
        /// endingAbsorbDate replaces that bound, which is how CheckHarvestingDate applies a plot's
        /// own ending absorb date.
        /// </summary>
        private void InitializeChecks(FertiPlotDescription fertiPlotDescription, DateTime? endingAbsorbDate = null)
        {
            InitializeChecks(new List<FertiPlotDescription> { fertiPlotDescription });

            // Only during CheckFertiPlots: restores the group value that the override below may
            // have replaced while the previous plot was being checked.
            if (_areAllFertiPlotsToCheck)
                _minEndingAbsorbDate = _groupMinEndingAbsorbDate;

            // Applied last so an explicit date wins over both the recomputed and the restored
            // value.
            if (endingAbsorbDate != null)
                _minEndingAbsorbDate = endingAbsorbDate;
        }

        /// <summary>
        /// Resets the six bounds and folds each description in: minimum and maximum for raising
        /// dates, minimum for harvesting and ending absorb dates, maximum for sowing and N balance
        /// starting dates. Null dates are skipped, so a bound stays null when no description has
        /// that date, and an empty sequence leaves every bound null.
        /// </summary>
        private void InitializeChecks(IEnumerable<FertiPlotDescription> fertiPlotDecriptions)
        {
            // During CheckFertiPlots the bounds already cover the whole collection; recomputing
            // here would narrow them to one plot.
            if (_areAllFertiPlotsToCheck)
                return;

            // Cleared first so bounds from an earlier call never leak into this one.
            _minRaisingDate = null;
            _maxRaisingDate = null;
            _minHarvestingDate = null;
            _minEndingAbsorbDate = null;
            _maxSowingDate = null;
            _maxNBalanceStartingDate = null;

            foreach (var fpd in fertiPlotDecriptions)
            {
                InitializeMinMaxRaisingDate(fpd.RaisingDate);

                // Keeps the earliest harvesting date: it is replaced when none is stored yet or
                // the stored one is later. Example: 2024-07-20 followed by 2024-07-05 leaves
                // 2024-07-05.
                if (fpd.HarvestingDate.HasValue)
                    if (_minHarvestingDate == null || DateHelper.IsGreaterThan(_minHarvestingDate, fpd.HarvestingDate))
                        _minHarvestingDate = fpd.HarvestingDate;

                if (fpd.EndingAbsorbDate.HasValue)
                    if (_minEndingAbsorbDate == null || DateHelper.IsGreaterThan(_minEndingAbsorbDate, fpd.EndingAbsorbDate))
                        _minEndingAbsorbDate = fpd.EndingAbsorbDate;

                // Keeps the latest sowing date, the mirror image of the minimum logic above; the N
                // balance starting date below works the same way.
                if (fpd.SowingDate.HasValue)
                    if (_maxSowingDate == null || DateHelper.IsLessThan(_maxSowingDate, fpd.SowingDate))
                        _maxSowingDate = fpd.SowingDate;

                if (fpd.NBalanceStartingDate.HasValue)
                    if (_maxNBalanceStartingDate == null || DateHelper.IsLessThan(_maxNBalanceStartingDate, fpd.NBalanceStartingDate))
                        _maxNBalanceStartingDate = fpd.NBalanceStartingDate;
            }

            // Saved so the single-plot overload can restore the group minimum after an override;
            // it is read only while _areAllFertiPlotsToCheck is true.
            _groupMinEndingAbsorbDate = _minEndingAbsorbDate;
        }

        /// <summary>
        /// Widens the range [_minRaisingDate, _maxRaisingDate] to include the given date; a first
        /// date sets both ends and a null date changes nothing.
        /// </summary>
        private void InitializeMinMaxRaisingDate(DateTime? raisingDate)
        {
            if (raisingDate.HasValue)
            {
                if (_minRaisingDate == null || DateHelper.IsGreaterThan(_minRaisingDate, raisingDate))
                    _minRaisingDate = raisingDate;
                if (_maxRaisingDate == null || DateHelper.IsLessThan(_maxRaisingDate, raisingDate))
                    _maxRaisingDate = raisingDate;
            }
        }

        /// <summary>
        /// Runs CheckFertiPlot on every plot and merges all violations into one BusinessResult. The
        /// bounds are computed from all descriptions before the flag is raised, so each plot is
        /// compared against the group's earliest and latest dates rather than only its own. The
        /// finally block lowers the flag even when a check throws, so later single-plot calls
        /// recompute their bounds. With shouldCheckDates false only the crop system and objective
        /// yield rules run.
        /// </summary>
        public BusinessResult CheckFertiPlots(FertiPlotCollection fertiPlotCollection, bool shouldCheckDates = true)
        {
            BusinessResult globalBusinessResult = new BusinessResult();
            try
            {
                // Must run before the flag is set: with the flag up this call would return without
                // computing anything.
                InitializeChecks(fertiPlotCollection.Select(fp => fp.FertiPlotDescription));
                _areAllFertiPlotsToCheck = true;
                foreach (FertiPlot fertiPlot in fertiPlotCollection)
                {
                    // A fresh result per plot holds that plot's violations before they are merged
                    // into the global result.
                    BusinessResult localBusinessResult = new BusinessResult();
                    CheckFertiPlot(fertiPlot, localBusinessResult, shouldCheckDates);
                    globalBusinessResult.Merge(localBusinessResult);
                }
            }
            finally
            {
                _areAllFertiPlotsToCheck = false;
            }

            return globalBusinessResult;
        }

        #region Private methods

        /// <summary>
        /// Applies the per-plot rules, adding violations to businessResult. Order matters for the
        /// shared fields: CheckSowingDate reads the bounds the caller set,
        /// CheckNBalanceStartingDate reinitializes them, CheckHarvestingDate may then replace the
        /// earliest ending absorb date with the plot's own, and CheckDfaDri, which does no
        /// initialization, compares against whatever value is left.
        /// </summary>
        private void CheckFertiPlot(FertiPlot fertiPlot, BusinessResult businessResult, bool shouldCheckDates)
        {
            ParameterHelper.CheckNullParameter(fertiPlot, nameof(fertiPlot));

            // Without a result object from the caller, the violations go into a local one and are
            // not returned.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // When false, every date rule below is skipped and only the two rules after this block
            // run.
            if (shouldCheckDates)
            {
                CheckSowingDate(fertiPlot, businessResult);

                // Erreurs pour la période Dx
                businessResult.Merge(CheckNBalanceStartingDate(fertiPlot.FertiPlotDescription, fertiPlot.FertiPlotDescription.NBalanceStartingDate));
                // Static rule; unlike its neighbours it does not read the shared bounds.
                businessResult.Merge(CheckResiduAnalysisDate(fertiPlot.FertiPlotDescription, fertiPlot.FertiPlotDescription.ResiduAnalysisDate));
                // This overload passes the plot's own ending absorb date; when the harvesting
                // check gets past its early returns, that date replaces the shared earliest value
                // for the rest of this plot's checks.
                businessResult.Merge(CheckHarvestingDate(fertiPlot.FertiPlotDescription, fertiPlot.FertiPlotDescription.HarvestingDate));
                CheckRaisingDate(fertiPlot, businessResult);
                // Reads _minEndingAbsorbDate as left by the harvesting check above, so reordering
                // these calls changes the bound this rule uses.
                businessResult.Merge(CheckDfaDri(fertiPlot.FertiPlotDescription, fertiPlot.FertiPlotDescription.NBalanceStartingDate));
                CheckHaulmStrippingDate(fertiPlot, businessResult);
            }

            // These two rules do not depend on dates and run even when date checks are switched
            // off.
            CheckCropSystem(fertiPlot, businessResult);
            CheckObjectiveYield(fertiPlot, businessResult);
        }
        #endregion

        /// <summary>
        /// Uses the description's own EndingAbsorbDate as the override passed to InitializeChecks.
        /// </summary>
        private BusinessResult CheckHarvestingDate(FertiPlotDescription fertiPlotDescription, System.DateTime? harvestingDate)
        {
            return CheckHarvestingDate(fertiPlotDescription, harvestingDate, fertiPlotDescription.EndingAbsorbDate);
        }

        /// <summary>
        /// Checks that the harvesting date lies between a lower bound and an upper bound of 31
        /// August of the year after the harvest year. The lower bound starts at 1 September of the
        /// year before, is replaced by the later of the latest sowing date and the latest N balance
        /// starting date shifted by the days between the earliest ending absorb date and the
        /// harvest, and finally by the latest raising date when the harvest falls before it. The
        /// text naming the chosen bound goes into the error message.
        /// </summary>
        public BusinessResult CheckHarvestingDate(FertiPlotDescription fertiPlotDescription, System.DateTime? harvestingDate, DateTime? endingAbsorbDate)
        {
            var businessResult = new BusinessResult();

            // A missing harvesting date gives an empty result; whether the date is required is not
            // decided here.
            if (harvestingDate == null)
                return businessResult;

            // The two prairie formulas are exempt from this check, and return before the shared
            // bounds are touched.
            if (fertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie || fertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                return businessResult;

            // Must precede the bound computation; a non-null endingAbsorbDate becomes
            // _minEndingAbsorbDate here.
            InitializeChecks(fertiPlotDescription, endingAbsorbDate);
            // Erreurs pour les dates finales de période des cultures
            var minDate = new DateTime(fertiPlotDescription.HarvestYearCode - 1, 9, 1);
            // Example: harvest year 2024 gives a default range from 2023-09-01 to 2025-08-31.
            var maxDate = new DateTime(fertiPlotDescription.HarvestYearCode + 1, 8, 31);
            var yieldDateType = string.Empty;
            // Stays at DateTime's minimum value when there is no N balance starting date, so any
            // sowing date then wins the comparison below.
            var diCalculDateDelay = default(DateTime);
            int nbDaysShift = 0;

            // Days from the earliest ending absorb date to the harvesting date, zero without an
            // ending absorb date. Example: ending absorb 2024-06-30 and harvest 2024-07-10 give
            // 10; a harvest before the ending absorb date gives a negative shift that moves the N
            // balance bound earlier.
            if (_minEndingAbsorbDate.HasValue)
                nbDaysShift = (harvestingDate.Value.Date - _minEndingAbsorbDate.Value.Date).Days;

            // Example: sowing 2023-10-15, N balance start 2024-02-01 and a shift of 10 give a
            // delayed date of 2024-02-11; the sowing date is not later, so 2024-02-11 becomes the
            // lower bound with the Dri+Dfa message text.
            if (_maxSowingDate != null)
            {
                if (_maxNBalanceStartingDate != null)
                    diCalculDateDelay = _maxNBalanceStartingDate.Value.AddDays(nbDaysShift);
                if (DateHelper.IsGreaterThan(_maxSowingDate.Value, diCalculDateDelay))
                {
                    minDate = _maxSowingDate.Value;
                    yieldDateType = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.HarvestingDateLowerDiErrorMessage");
                }
                else
                {
                    minDate = diCalculDateDelay;
                    yieldDateType = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.HarvestingDateLowerDri+DfaErrorMessage");
                }
            }
            else if (_maxSowingDate == null && _maxNBalanceStartingDate != null)
            {
                // Without a sowing date the shifted N balance starting date alone sets the lower
                // bound.
                minDate = _maxNBalanceStartingDate.Value.AddDays(nbDaysShift);
                yieldDateType = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.HarvestingDateLowerDri+DfaErrorMessage");
            }
            else if (_maxNBalanceStartingDate == null && _maxSowingDate != null)
            {
                minDate = _maxSowingDate.Value.AddDays(nbDaysShift);
                yieldDateType = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.HarvestingDateLowerDi+DfaErrorMessage");
            }

            // Overrides the previous choice only when the harvest is earlier than the latest
            // raising date, which then becomes the lower bound, so the test below reports the
            // harvest.
            if (_maxRaisingDate != null && DateHelper.IsLessThan(harvestingDate.Value, _maxRaisingDate.Value))
            {
                minDate = _maxRaisingDate.Value;
                yieldDateType = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.HarvestingDateLowerRaisingDateErrorMessage");
            }

            // The message receives the lower bound, the text naming its source and the upper
            // bound, with both dates in the current culture's short date pattern.
            if (DateHelper.IsLessThan(harvestingDate.Value, minDate) || DateHelper.IsGreaterThan(harvestingDate.Value, maxDate))
                businessResult.AddError(() => fertiPlotDescription.HarvestingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.%Activity%.Message.HarvestingDateErrorMessage", minDate.ToString("d", CultureInfo.CurrentCulture), yieldDateType, maxDate.ToString("d", CultureInfo.CurrentCulture));

            return businessResult;
        }

        /// <summary>
        /// Adds a required error when the date is missing for a formula that needs it, and, for the
        /// F_X_Autre_F formula only, a consistency error when the date falls before 1 January of
        /// the harvest year or after the earliest harvesting date. In a group check the earliest
        /// harvesting date is the group's, because InitializeChecks keeps the group bounds.
        /// </summary>
        public BusinessResult CheckNBalanceStartingDate(FertiPlotDescription fertiPlotDescription, System.DateTime? nBalanceStartingDate)
        {
            var businessResult = new BusinessResult();
            // Erreurs pour la période Dx
            InitializeChecks(fertiPlotDescription);

            // Required only when a main formula is set, it is none of the six formulas listed, and
            // no unknown method cause is recorded; an empty formula code never triggers the error.
            if ((nBalanceStartingDate == null) && !string.IsNullOrEmpty(fertiPlotDescription.FertiPlotNResult.MainFormulaCode) && !string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_CAUPrairie) && !string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_GBRET_PRAIRIE) && !string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_Autre_F) && !string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_Autre_F_Inter_N) && !string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE) && !string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_GBRET_DEROBEE) && fertiPlotDescription.UnknownMethodCause == UnknownMethodCause.NoUnknownMethodCause)
            {
                businessResult.AddError(() => fertiPlotDescription.NBalanceStartingDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.NBalanceStartingDateRequiredMessage");
            }

            // Example: harvest year 2024 gives 2024-01-01; a date of 2023-12-15 is reported, and
            // so is 2024-08-01 when the earliest harvesting date is 2024-07-15.
            var minDate = new DateTime(fertiPlotDescription.HarvestYearCode, 1, 1);
            if (string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_Autre_F) && nBalanceStartingDate != null)
            {
                if (DateHelper.IsLessThan(nBalanceStartingDate.Value, minDate) || (_minHarvestingDate != null && DateHelper.IsGreaterThan(nBalanceStartingDate.Value, _minHarvestingDate.Value)))
                {
                    // Without a harvesting bound the second message argument is an empty string.
                    businessResult.AddError(() => fertiPlotDescription.NBalanceStartingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.%Activity%.Message.NBalanceStartingDateOtherCropErrorConsistencyMessage", minDate.ToString("d", CultureInfo.CurrentCulture), _minHarvestingDate != null ? _minHarvestingDate.Value.ToString("d", CultureInfo.CurrentCulture) : string.Empty);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// The yield unit is required when no unknown method cause is recorded and either an
        /// objective yield is given or the plot is a mixed prairie, meaning the F_X_CAUPrairie
        /// formula with at least one meadow farming mode. For such a prairie the objective yield
        /// itself is also required, so it can receive two errors.
        /// </summary>
        private static void CheckObjectiveYield(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            // A null MeadowFarmingModes list counts as having no modes.
            bool mixtPrairieAssociated = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && fertiPlot.FertiPlotDescription.MeadowFarmingModes != null && fertiPlot.FertiPlotDescription.MeadowFarmingModes.Any();

            if (fertiPlot.FertiPlotDescription.YieldUnitId == null && fertiPlot.FertiPlotDescription.UnknownMethodCause == UnknownMethodCause.NoUnknownMethodCause)
            {
                if (fertiPlot.FertiPlotDescription.ObjectiveYield != null
                    || mixtPrairieAssociated)
                {
                    businessResult.AddError(() => fertiPlot.FertiPlotDescription.YieldUnitId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.YieldUnitIdRequiredMessage");
                }
            }

            if (mixtPrairieAssociated)
            {
                if (fertiPlot.FertiPlotDescription.ObjectiveYield == null)
                {
                    businessResult.AddError(() => fertiPlot.FertiPlotDescription.ObjectiveYield, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.ObjectiveYieldRequiredMessage");
                }
            }
        }

        /// <summary>
        /// Standalone rule not called from CheckFertiPlot: a missing residue yield unit is an error
        /// whatever the formula.
        /// </summary>
        public static BusinessResult CheckResidueYieldUnitId(FertiPlot fertiPlot)
        {
            var businessResult = new BusinessResult();
            if (fertiPlot.FertiPlotDescription.ResidueYieldUnitId == null)
            {
                businessResult.AddError(() => fertiPlot.FertiPlotDescription.ResidueYieldUnitId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.ResidueYieldUnitIdRequiredMessage");
            }

            return businessResult;
        }

        /// <summary>
        /// Only the F_X_LOR formula requires a crop system; every other formula, including an empty
        /// one, passes.
        /// </summary>
        private static void CheckCropSystem(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            if (fertiPlot.FertiPlotDescription.CropSystemId == null && !string.IsNullOrEmpty(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode) && fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_LOR)
            {
                businessResult.AddError(() => fertiPlot.FertiPlotDescription.CropSystemId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.CropSystemIdRequiredMessage");
            }
        }

        /// <summary>
        /// Applies only to the F_X_PCN formula when a raising date is set. With both bounds known,
        /// the date must lie between the latest sowing date and the earliest harvesting date; with
        /// only one bound, only that side is checked, each case with its own message key. The
        /// harvesting comparisons and the sowing-only comparison pass
        /// DateComparisonType.LessThanOrEqual to DateHelper.
        /// </summary>
        private void CheckRaisingDate(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            if (!string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_PCN))
            {
                return;
            }

            if (!fertiPlot.FertiPlotDescription.RaisingDate.HasValue)
            {
                return;
            }

            if (_maxSowingDate != null)
            {
                if (_minHarvestingDate != null)
                {
                    if (DateHelper.IsLessThan(fertiPlot.FertiPlotDescription.RaisingDate.Value, _maxSowingDate.Value) || DateHelper.IsGreaterThan(fertiPlot.FertiPlotDescription.RaisingDate.Value, _minHarvestingDate.Value, DateComparisonType.LessThanOrEqual))
                    {
                        businessResult.AddError(() => fertiPlot.FertiPlotDescription.RaisingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.%Activity%.Message.RaisingDateErrorMessage", _maxSowingDate.Value.ToString("d", CultureInfo.CurrentCulture), _minHarvestingDate.Value.ToString("d", CultureInfo.CurrentCulture));
                    }
                }
                else
                {
                    if (DateHelper.IsLessThan(fertiPlot.FertiPlotDescription.RaisingDate.Value, _maxSowingDate.Value, DateComparisonType.LessThanOrEqual))
                    {
                        businessResult.AddError(() => fertiPlot.FertiPlotDescription.RaisingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.Message.RaisingDateLowerSowingDateErrorMessage", _maxSowingDate.Value.ToString("d", CultureInfo.CurrentCulture));
                    }
                }
            }
            else if (_minHarvestingDate != null)
            {
                if (DateHelper.IsGreaterThan(fertiPlot.FertiPlotDescription.RaisingDate.Value, _minHarvestingDate.Value, DateComparisonType.LessThanOrEqual))
                {
                    businessResult.AddError(() => fertiPlot.FertiPlotDescription.RaisingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.%Activity%.Message.RaisingDateUpperHarvestingDateErrorMessage", _minHarvestingDate.Value.ToString("d", CultureInfo.CurrentCulture));
                }
            }
        }

        /// <summary>
        /// Reports a haulm stripping date later than the earliest harvesting date; nothing is
        /// checked while either date is missing.
        /// </summary>
        private void CheckHaulmStrippingDate(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            if (fertiPlot.FertiPlotDescription.HaulmStrippingDate != null && _minHarvestingDate != null)
            {
                if (DateHelper.IsGreaterThan(fertiPlot.FertiPlotDescription.HaulmStrippingDate.Value, _minHarvestingDate.Value))
                {
                    businessResult.AddError(() => fertiPlot.FertiPlotDescription.HaulmStrippingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.%Activity%.Message.HaulmStrippingDateErrorMessage", _minHarvestingDate.Value.ToString("d", CultureInfo.CurrentCulture));
                }
            }
        }

        /// <summary>
        /// For every formula except F_X_Autre_F, checks that the N balance starting date is neither
        /// before 1 September two years before the harvest year nor after the earliest ending
        /// absorb date. It does not call InitializeChecks, so _minEndingAbsorbDate is whatever the
        /// previous check left; within CheckFertiPlot that is the value set during the harvesting
        /// check. Example: harvest year 2024 gives a lower bound of 2022-09-01.
        /// </summary>
        public BusinessResult CheckDfaDri(FertiPlotDescription fertiPlotDescription, DateTime? nBalanceStartingDate)
        {
            var businessResult = new BusinessResult();

            // Erreurs de cohérence pour la suites des dates Dx Dfa Dri
            var minDate = new DateTime(fertiPlotDescription.HarvestYearCode - 2, 9, 1);
            // F_X_Autre_F has its own range in CheckNBalanceStartingDate, and a missing date is
            // handled there as a required error, not here.
            if (!string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_Autre_F) && nBalanceStartingDate != null)
            {
                if (DateHelper.IsLessThan(nBalanceStartingDate.Value, minDate) || (_minEndingAbsorbDate != null && DateHelper.IsGreaterThan(nBalanceStartingDate.Value, _minEndingAbsorbDate.Value)))
                {
                    businessResult.AddError(() => fertiPlotDescription.NBalanceStartingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.Message.NBalanceStartingDateErrorConsistencyMessage", minDate.ToString("d", CultureInfo.CurrentCulture), _minEndingAbsorbDate != null ? _minEndingAbsorbDate.Value.ToString("d", CultureInfo.CurrentCulture) : string.Empty);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Reports a sowing date later than the earliest raising date of the checked set, and is
        /// skipped when either date is missing. It reads the bounds without initializing them, so
        /// it relies on the caller having set them, as CheckFertiPlots does before its loop.
        /// </summary>
        private void CheckSowingDate(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            if (!fertiPlot.FertiPlotDescription.SowingDate.HasValue || !_minRaisingDate.HasValue)
            {
                return;
            }

            if (!DateHelper.IsGreaterThan(fertiPlot.FertiPlotDescription.SowingDate.Value, _minRaisingDate.Value))
            {
                return;
            }

            businessResult.AddError(() => fertiPlot.FertiPlotDescription.SowingDate, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.Message.SowingDateUpperRaisingDateErrorMessage", _minRaisingDate.Value.ToString("d", CultureInfo.CurrentCulture));
            return;
        }

        /// <summary>
        /// True only when the remains source is Estimation and no estimated value was entered; any
        /// other source gives false.
        /// </summary>
        public static bool HasNotResidueEstimatedValue(FertiPlotDescription fertiPlotDescription)
        {
            if (fertiPlotDescription.RemainsDataSourceKind == FertiDataSourceKind.Estimation)
            {
                return fertiPlotDescription.EstimatedRemains == null;
            }

            return false;
        }

        /// <summary>
        /// True only when the remains source is Analysis and all six horizon inputs, four NO3 and
        /// two NH4, are empty; one filled horizon is enough for false.
        /// </summary>
        public static bool HasNotResidueAnalysedValue(FertiPlotDescription fertiPlotDescription)
        {
            if (fertiPlotDescription.RemainsDataSourceKind == FertiDataSourceKind.Analysis)
            {
                return fertiPlotDescription.InputRemainsNH4Horizon1 == null
                    && fertiPlotDescription.InputRemainsNH4Horizon2 == null
                    && fertiPlotDescription.InputRemainsNO3Horizon1 == null
                    && fertiPlotDescription.InputRemainsNO3Horizon2 == null
                    && fertiPlotDescription.InputRemainsNO3Horizon3 == null
                    && fertiPlotDescription.InputRemainsNO3Horizon4 == null;
            }

            return false;
        }

        /// <summary>
        /// Requires the residue analysis date for the NF, CAUCAPSW and CAUMSW formulas unless the
        /// remains data source is Unknown or Calculation; a date that is present is not checked
        /// further.
        /// </summary>
        public static BusinessResult CheckResiduAnalysisDate(FertiPlotDescription fertiPlotDescription, DateTime? residuAnalysisDate)
        {
            var businessResult = new BusinessResult();
            if (residuAnalysisDate == null)
            {
                if (string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_NF) || string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_CAUCAPSW) || string.Equals(fertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_CAUMSW))
                {
                    if (fertiPlotDescription.RemainsDataSourceKind != FertiDataSourceKind.Unknown && fertiPlotDescription.RemainsDataSourceKind != FertiDataSourceKind.Calculation)
                    {
                        businessResult.AddError(() => fertiPlotDescription.ResiduAnalysisDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.ResiduAnalysisDateRequiredMessage");
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Adds a non-blocking warning when a remains source is chosen but its values are missing,
        /// for the six listed formulas only. The estimated case is tested first, and since each
        /// helper is true only for its own source kind, at most one warning is added.
        /// </summary>
        public static BusinessResult CheckResidueValue(FertiPlot fertiPlot)
        {
            var businessResult = new BusinessResult();

            // The null-conditional access makes a missing N result fail every comparison, so the
            // method then returns an empty result.
            if (!(fertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode == FertiMainFormulaCode.F_X_NF
                || fertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW
                || fertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW
                || fertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode == FertiMainFormulaCode.F_X_PCN
                || fertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC
                || fertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST))
                return businessResult;

            if (HasNotResidueEstimatedValue(fertiPlot.FertiPlotDescription))
            {
                businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.EstimatedRemains, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.ResidueValueWarning");
            }
            else if (HasNotResidueAnalysedValue(fertiPlot.FertiPlotDescription))
            {
                businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.ResiduAnalysisDatas[0].NO3, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.ResidueValueWarning");
            }

            return businessResult;
        }

        /// <summary>
        /// Maps one fertilizing element to its result object on the description; None, a
        /// combination of flags or any other value gives null, as does a null description.
        /// </summary>
        public static FertiPlotResult GetFertiPlotResult(FertiElements fertiElement, FertiPlotDescription fertiPlotDescription)
        {
            if (fertiPlotDescription == null)
                return null;

            switch (fertiElement)
            {
                case FertiElements.N:
                    return fertiPlotDescription.FertiPlotNResult;
                case FertiElements.P:
                    return fertiPlotDescription.FertiPlotPResult;
                case FertiElements.K:
                    return fertiPlotDescription.FertiPlotKResult;
                case FertiElements.MG:
                    return fertiPlotDescription.FertiPlotMGResult;
                case FertiElements.S:
                    return fertiPlotDescription.FertiPlotSResult;
                case FertiElements.CaO:
                    return fertiPlotDescription.FertiPlotCaOResult;
                default:
                    return null;
            }
        }

        /// <summary>
        /// True when the lookup plot has ferti data and its crop matches the ferti plot crop as
        /// decided by IsEqual; a null plot or a missing ferti description gives false.
        /// </summary>
        public static bool HasIdenticFertiPlotCrop(LookupPlot lookupPlot)
        {
            if (lookupPlot != null && lookupPlot.FertiDescription != null
                && lookupPlot.CropId.IsEqual(lookupPlot.FertiDescription.FertiPlotCropId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tells whether at least one requested element has a non-empty main formula code.
        /// FertiElements.None stands for every element from FertilizingHelper.GetAllFertiElements;
        /// otherwise each flag set in fertiElements is tested. A null plot, a missing description
        /// or an empty crop gives false.
        /// </summary>
        public static bool HasFertiMainFormulaCode(FertiPlot fertiPlot, FertiElements fertiElements)
        {
            bool hasValue = false;

            if (fertiPlot != null && fertiPlot.FertiPlotDescription != null && !fertiPlot.FertiPlotDescription.CropId.IsNullOrEmpty())
            {
                IEnumerable<FertiElements> ie;

                if (fertiElements == FertiElements.None)
                {
                    ie = FertilizingHelper.GetAllFertiElements();
                }
                else
                {
                    ie = fertiElements.GetAllSelectedItems<FertiElements>();
                }

                foreach (FertiElements item in ie)
                {
                    // Once a formula is found the remaining elements are skipped, so the first
                    // match decides the result.
                    if (!hasValue)
                    {
                        FertiPlotResult fertiPlotResult = GetFertiPlotResult(item, fertiPlot.FertiPlotDescription);
                        hasValue = (fertiPlotResult != null && !string.IsNullOrEmpty(fertiPlotResult.MainFormulaCode));
                    }
                }
            }

            return hasValue;
        }

        /// <summary>
        /// True when all plots share one CropId; a null or empty collection also gives true, and a
        /// null crop id counts as one more distinct value.
        /// </summary>
        public static bool CheckIfSameCrop(FertiPlotCollection fertiPlots)
        {
            if (fertiPlots == null)
                return true;

            if (fertiPlots.Select(item => item.FertiPlotDescription.CropId).Distinct().Count() > 1)
                return false;

            return true;
        }

        /// <summary>
        /// Same test as CheckIfSameCrop applied to SoilKindId; a null collection gives true.
        /// </summary>
        public static bool CheckIfSameSoilKind(FertiPlotCollection fertiPlots)
        {
            if (fertiPlots == null)
                return true;

            if (fertiPlots.Select(item => item.FertiPlotDescription.SoilKindId).Distinct().Count() > 1)
                return false;

            return true;
        }

        /// <summary>
        /// Builds the template for a group edit: an empty plot whose Id, plot, crop, location,
        /// harvest year and per-element formula and method codes come from the first plot, while
        /// other values are reset to neutral defaults. The collection needs at least one plot
        /// because First is used. If the template serves as source for UpdateGroupedFertiPlots,
        /// fields left null, false or zero here leave the targets' values untouched, because the
        /// helpers copy only filled-in values.
        /// </summary>
        public static FertiPlot InitializeGroupedFertiPlot(FertiPlotCollection fertiPlots)
        {
            var groupedFertiPlot = GetEmptyFertiPlot();
            // PreviousInputDescription is set here because GetEmptyFertiPlot does not create it,
            // and UpdatePreviousInputDatasGroupedFertiPlot dereferences it.
            groupedFertiPlot.PreviousInputDescription = new PreviousInputDescription
            {
                PreviousInputFertilizers = new PreviousInputFertilizerCollection(1)
            };
            // An empty mode list rather than null, so code reading MeadowFarmingModes on the
            // template finds a collection.
            groupedFertiPlot.FertiPlotDescription.MeadowFarmingModes = new MeadowFarmingModeCollection();

            // Récupération d'un premier Fertiplot pour initialiser les données identiques de tous les Fertiplots
            FertiPlot firstFertiPlot = fertiPlots.First();
            // The template reuses the first plot's Id.
            groupedFertiPlot.Id = firstFertiPlot.Id;

            // MethodCode
            foreach (var item in FertilizingHelper.GetAllFertiElements())
            {
                // Relies on GetEmptyFertiPlot having created a result object for each element,
                // since the template's result is dereferenced without a null test.
                GetFertiPlotResult(item, groupedFertiPlot.FertiPlotDescription).MainFormulaCode = GetFertiPlotResult(item, firstFertiPlot.FertiPlotDescription).MainFormulaCode;
                GetFertiPlotResult(item, groupedFertiPlot.FertiPlotDescription).MethodCode = GetFertiPlotResult(item, firstFertiPlot.FertiPlotDescription).MethodCode;
            }

            // Valeurs par défaut
            groupedFertiPlot.FertiPlotDescription.UseMinValueDose = (Int16)0;
            // Flags start at zero or false; the Update helpers only propagate them when they are 1
            // or true, so an untouched template flag leaves every target's value alone.
            groupedFertiPlot.FertiPlotDescription.HasPreviousSulfurIntakes = (Int16)0;
            groupedFertiPlot.FertiPlotDescription.IsChecked = false;
            groupedFertiPlot.FertiPlotDescription.IsIrrigated = false;
            groupedFertiPlot.FertiPlotDescription.IsDrained = false;
            groupedFertiPlot.FertiPlotDescription.MeadowDestrSince10Years = (Int16)0;
            groupedFertiPlot.FertiPlotDescription.HasVegetableRotation = false;

            // Informations des parcelles
            groupedFertiPlot.FertiPlotDescription.PlotId = firstFertiPlot.FertiPlotDescription.PlotId;
            groupedFertiPlot.FertiPlotDescription.PlotSupportId = firstFertiPlot.FertiPlotDescription.PlotSupportId;

            // Cultures
            groupedFertiPlot.FertiPlotDescription.CropId = firstFertiPlot.FertiPlotDescription.CropId;
            groupedFertiPlot.FertiPlotDescription.CityId = firstFertiPlot.FertiPlotDescription.CityId;
            groupedFertiPlot.FertiPlotDescription.FarmId = firstFertiPlot.FertiPlotDescription.FarmId;
            groupedFertiPlot.FertiPlotDescription.SoilKindId = firstFertiPlot.FertiPlotDescription.SoilKindId;
            groupedFertiPlot.FertiPlotDescription.HarvestYearId = firstFertiPlot.FertiPlotDescription.HarvestYearId;
            groupedFertiPlot.FertiPlotDescription.HarvestYearCode = firstFertiPlot.FertiPlotDescription.HarvestYearCode;

            // Résidus de culture
            groupedFertiPlot.FertiPlotDescription.ResiduAnalysisDatas = new ResiduAnalysisDataCollection();
            // Four analysis slots indexed 1 to 4, all with empty NO3 and NH4 values.
            groupedFertiPlot.FertiPlotDescription.ResiduAnalysisDatas.Add(new ResiduAnalysisData() { Index = 1, NO3 = null, NH4 = null });
            groupedFertiPlot.FertiPlotDescription.ResiduAnalysisDatas.Add(new ResiduAnalysisData() { Index = 2, NO3 = null, NH4 = null });
            groupedFertiPlot.FertiPlotDescription.ResiduAnalysisDatas.Add(new ResiduAnalysisData() { Index = 3, NO3 = null, NH4 = null });
            groupedFertiPlot.FertiPlotDescription.ResiduAnalysisDatas.Add(new ResiduAnalysisData() { Index = 4, NO3 = null, NH4 = null });
            groupedFertiPlot.FertiPlotDescription.UnknownMethodCause = firstFertiPlot.FertiPlotDescription.UnknownMethodCause;

            // OAD
            groupedFertiPlot.OADDescription = new OADDescription();
            groupedFertiPlot.FertiPlotDescription.IsFrostRivenPulseCropAssociated = 0;

            // misesàjour ImportationDossiertypeFarmstar
            groupedFertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop = null;
            groupedFertiPlot.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop = null;
            groupedFertiPlot.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop = null;
            groupedFertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop = null;
            groupedFertiPlot.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop = null;
            groupedFertiPlot.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop = null;

            // Analyse de sol
            if (FertiMethodRule.IsInternationalFertiPlot(firstFertiPlot.FertiPlotDescription))
                groupedFertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind = FertiDataSourceKind.Analysis;

            // Remarques - Apports aux cultures précédentes
            groupedFertiPlot.FertiPlotDescription.IsExportedGrapeStalks = false;

            // Utilisation de l'outil le preconisation
            groupedFertiPlot.FertiPlotDescription.ComputeToolUse = false;

            // Lot apprécier
            groupedFertiPlot.FertiPlotDescription.FertiPlotsGroup = null;

            return groupedFertiPlot;
        }

        /// <summary>
        /// Recomputes the absolute yield of each meadow farming mode for every plot that has a mode
        /// list, from the plot's objective yield times unit.Conversion divided by 1000. A mode with
        /// a rate gets that percentage of the total; a mode without a rate but with a use id found
        /// in pasturedModeIds gets the whole total at rate 100; other modes with a use id get zero;
        /// modes with neither stay as they are. The plots change in place and the same collection
        /// is returned.
        /// </summary>
        public static FertiPlotCollection UpdateGroupedMeadowFarmingYield(FertiPlotCollection groupedFertiPlots, LookupUnit unit, IEnumerable<Guid> pasturedModeIds)
        {
            int maxRate = 100;

            foreach (var item in groupedFertiPlots.Where(fp => fp.FertiPlotDescription.MeadowFarmingModes != null))
            {
                // Example: objective yield 8 with a conversion of 1000 gives 8, so a mode with a
                // 25 percent rate gets 2.
                decimal absoluteValue = item.FertiPlotDescription.ObjectiveYield.Value * unit.Conversion / 1000;
                foreach (var mfm in item.FertiPlotDescription.MeadowFarmingModes)
                {
                    if (mfm.MeadowFarmingModeYieldRate.HasValue)
                        mfm.MeadowFarmingModeYield = absoluteValue * mfm.MeadowFarmingModeYieldRate.Value / 100;
                    else if (mfm.MeadowFarmingModeAppCoeffUseId.HasValue)
                        if (pasturedModeIds.Contains(mfm.MeadowFarmingModeAppCoeffUseId.Value))
                        {
                            mfm.MeadowFarmingModeYield = absoluteValue;
                            mfm.MeadowFarmingModeYieldRate = maxRate;
                        }
                        else
                        {
                            mfm.MeadowFarmingModeYield = 0;
                            mfm.MeadowFarmingModeYieldRate = 0;
                        }
                }
            }

            return groupedFertiPlots;
        }

        /// <summary>
        /// Propagates the values entered on fertiPlot to every plot of the group, each helper
        /// copying only what the source has filled in, and returns the same collection changed in
        /// place. fertiPlotIdsWithCropChanged receives the id of each target whose CropId is
        /// written, which only happens with the crop right. OAD data are merged only when the OAD
        /// right allows configuration and the source has an OAD description; the crop-based purge
        /// runs before the general OAD copy.
        /// </summary>
        public static FertiPlotCollection UpdateGroupedFertiPlots(FertiPlotCollection groupedFertiPlots, FertiPlot fertiPlot, RightType cropRightType, RightType oadRightType, List<LookupCrop> lookupCrops, List<LookupFertiCrop> lookupFertiCrops, out List<Guid> fertiPlotIdsWithCropChanged)
        {
            fertiPlotIdsWithCropChanged = new List<Guid>();
            // Computed once before the loop, because the helpers may write soil kinds and would
            // change the answer for the plots still to come.
            bool sameSoilKind = CheckIfSameSoilKind(groupedFertiPlots);

            foreach (FertiPlot item in groupedFertiPlots)
            {
                // Farm and harvest year are copied directly here when the source has them, not
                // inside a helper.
                if (!fertiPlot.FertiPlotDescription.FarmId.IsNullOrEmpty())
                    item.FertiPlotDescription.FarmId = fertiPlot.FertiPlotDescription.FarmId;

                if (!fertiPlot.FertiPlotDescription.HarvestYearId.IsNullOrEmpty())
                    item.FertiPlotDescription.HarvestYearId = fertiPlot.FertiPlotDescription.HarvestYearId;

                UpdateDescriptionDatasGroupedFertiPlot(fertiPlot, item, sameSoilKind ? null : groupedFertiPlots);
                UpdateCropDatasGroupedFertiPlot(fertiPlot, item, cropRightType, fertiPlotIdsWithCropChanged);
                UpdateResidueDatasGroupedFertiPlot(fertiPlot, item);
                UpdatePreviousInputDatasGroupedFertiPlot(fertiPlot, item);
                UpdateHistoryDatasGroupedFertiPlot(fertiPlot, item);
                UpdateAnalysisDatasGroupedFertiPlot(fertiPlot, item);
                UpdatePluvioDatasGroupedFertiPlot(fertiPlot, item);
                UpdateInclusiveDosesGroupedFertiPlot(fertiPlot, item);
                if (oadRightType == RightType.ActivationAndConfiguration && fertiPlot.OADDescription != null)
                {
                    if (cropRightType == RightType.ActivationAndConfiguration)
                        UpdateOADDatasGroupedFertiPlotByCrop(fertiPlot, item, lookupCrops, lookupFertiCrops);
                    UpdateOADDatasGroupedFertiPlot(fertiPlot, item);
                }
            }

            return groupedFertiPlots;
        }

        /// <summary>
        /// Clears OAD values on the target that no longer suit the source's crop. With no crop, all
        /// listed OAD fields are reset; with a crop, a Farmstar choice keeps its data only when the
        /// crop maps to one of the seven listed ferti crop codes, and an Abelio choice keeps its
        /// option only for the four listed botanical species ids. OAD kind ids are built by parsing
        /// each enum member's string value as a GUID, and the lookup lists must contain the crop
        /// and ferti crop referenced.
        /// </summary>
        internal static void UpdateOADDatasGroupedFertiPlotByCrop(FertiPlot fertiPlot, FertiPlot fertiplotToChanged, List<LookupCrop> lookupCrops, List<LookupFertiCrop> lookupFertiCrops)
        {
            // Purge des données OAD en cas de deselection de la culture
            if (fertiPlot.FertiPlotDescription.CropId == null)
            {
                fertiplotToChanged.OADDescription.OADFertilizingId = null;
                fertiplotToChanged.OADDescription.OADFarmstarVariety = null;
                fertiplotToChanged.OADDescription.OADVarietyOutletId = null;
                fertiplotToChanged.OADDescription.OADSpaceBetweenRanks = null;
                // Integer ids go back to 0 rather than null.
                fertiplotToChanged.OADDescription.OADFarmstarCropAssociatedId = 0;
                fertiplotToChanged.OADDescription.OADFarmstarRecoveryEstimateId = 0;
                fertiplotToChanged.OADDescription.OADFertilizingWidth = null;
                fertiplotToChanged.OADDescription.OADPlowing = null;
                fertiplotToChanged.OADDescription.OADSowingDensity = null;
                fertiplotToChanged.OADDescription.OADModulationFile = null;
                fertiplotToChanged.OADDescription.OADAbelioOption = null;
                fertiplotToChanged.OADDescription.OADCommandKindId = null;
                fertiplotToChanged.OADDescription.OADCode = null;
                fertiplotToChanged.OADDescription.IsFarmstarEco = null;
                fertiplotToChanged.OADDescription.OADOrganicInputFrequencyNResult = null;
            }
            else
            {
                if (fertiplotToChanged.OADDescription.OADFertilizingId != null && fertiplotToChanged.OADDescription.OADFertilizingId == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Farmstar)))
                {
                    bool isRefreshNeeded = false;
                    var lookupCrop = lookupCrops.First(item => item.Id == fertiPlot.FertiPlotDescription.CropId.Value);
                    if (lookupCrop == null || lookupCrop.FertiCropId.IsNullOrEmpty())
                        isRefreshNeeded = true;
                    else
                    {
                        var lookupFertiCrop = lookupFertiCrops.First(item => item.Id == lookupCrop.FertiCropId);
                        // A ferti crop outside the listed codes, or a crop without a ferti crop
                        // id, clears all Farmstar data in the block below.
                        if ((lookupFertiCrop == null) || !((new List<string>() { "BTAH", "BDH", "BTH", "OHBR", "OH", "TRITIH", "COLZH" }).Contains(lookupFertiCrop.Code)))
                            isRefreshNeeded = true;
                        else
                        {
                            // Within the accepted crops, COLZH keeps the organic input frequency
                            // and loses plowing; every other code keeps plowing and loses the
                            // organic input frequency.
                            if (lookupFertiCrop.Code != "COLZH")
                                fertiplotToChanged.OADDescription.OADOrganicInputFrequencyNResult = null;
                            else
                                fertiplotToChanged.OADDescription.OADPlowing = null;
                        }
                    }

                    if (isRefreshNeeded)
                    {
                        fertiplotToChanged.OADDescription.OADFarmstarVariety = null;
                        fertiplotToChanged.OADDescription.OADVarietyOutletId = null;
                        fertiplotToChanged.OADDescription.OADSpaceBetweenRanks = null;
                        fertiplotToChanged.OADDescription.OADFarmstarCropAssociatedId = 0;
                        fertiplotToChanged.OADDescription.OADFarmstarRecoveryEstimateId = 0;
                        fertiplotToChanged.OADDescription.OADFertilizingWidth = null;
                        fertiplotToChanged.OADDescription.OADPlowing = null;
                        fertiplotToChanged.OADDescription.OADSowingDensity = null;
                        fertiplotToChanged.OADDescription.OADCode = null;
                        fertiplotToChanged.OADDescription.OADOrganicInputFrequencyNResult = null;
                        fertiplotToChanged.OADDescription.IsFarmstarEco = null;
                    }
                }

                // Purge des données propre à Farmstar si l’avis OAD est un avis Abelio
                if (fertiplotToChanged.OADDescription.OADFertilizingId != null && fertiplotToChanged.OADDescription.OADFertilizingId == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Abelio)))
                {
                    var lookupCrop = lookupCrops.First(item => item.Id == fertiPlot.FertiPlotDescription.CropId.Value);
                    // A species id outside the four listed drops the Abelio option but keeps the
                    // other OAD data.
                    if ((lookupCrop == null) || !((new List<int>() { 52, 53, 287, 405 }).Contains(lookupCrop.BotanicalSpeciesId)))
                        fertiplotToChanged.OADDescription.OADAbelioOption = null;
                }
            }
        }

        /// <summary>
        /// Copies the source's OAD kind onto the target and keeps only the data of that kind. For
        /// Farmstar, fields set on the source are copied and Abelio and machine-setting data are
        /// cleared; for any other kind the Farmstar fields are cleared, Abelio copies its
        /// modulation file and option, and machine setting copies its modulation file and command
        /// kind. Without an OAD kind on the source the target is left untouched.
        /// </summary>
        internal static void UpdateOADDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            if (!fertiPlot.OADDescription.OADFertilizingId.HasValue)
            {
                return;
            }

            fertiplotToChanged.OADDescription.OADFertilizingId = fertiPlot.OADDescription.OADFertilizingId;

            // Met à jour les informations FARMSTAR du FertiPLot actuel
            if (fertiPlot.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Farmstar)))
            {
                // A different variety invalidates the target's outlet, which is cleared unless the
                // source brings its own outlet in the next statement.
                if (fertiPlot.OADDescription.OADFarmstarVariety != null && fertiplotToChanged.OADDescription.OADFarmstarVariety != fertiPlot.OADDescription.OADFarmstarVariety)
                {
                    fertiplotToChanged.OADDescription.OADFarmstarVariety = fertiPlot.OADDescription.OADFarmstarVariety;
                    fertiplotToChanged.OADDescription.OADVarietyOutletId = null;
                }
                if (fertiPlot.OADDescription.OADVarietyOutletId != null)
                    fertiplotToChanged.OADDescription.OADVarietyOutletId = fertiPlot.OADDescription.OADVarietyOutletId;
                if (fertiPlot.OADDescription.OADSpaceBetweenRanks != null)
                    fertiplotToChanged.OADDescription.OADSpaceBetweenRanks = fertiPlot.OADDescription.OADSpaceBetweenRanks;
                if (fertiPlot.OADDescription.OADFertilizingWidth != null)
                    fertiplotToChanged.OADDescription.OADFertilizingWidth = fertiPlot.OADDescription.OADFertilizingWidth;
                // True wins over false: a true on the source is always copied, a false only onto a
                // target with no value yet. Example: target true and source false leaves true.
                // Plowing below follows the same rule.
                if (fertiPlot.OADDescription.IsFarmstarEco != null && (fertiPlot.OADDescription.IsFarmstarEco.Value || fertiplotToChanged.OADDescription.IsFarmstarEco == null))
                    fertiplotToChanged.OADDescription.IsFarmstarEco = fertiPlot.OADDescription.IsFarmstarEco;
                if (fertiPlot.OADDescription.OADPlowing != null && (fertiPlot.OADDescription.OADPlowing.Value || fertiplotToChanged.OADDescription.OADPlowing == null))
                    fertiplotToChanged.OADDescription.OADPlowing = fertiPlot.OADDescription.OADPlowing;
                if (fertiPlot.OADDescription.OADSowingDensity != null)
                    fertiplotToChanged.OADDescription.OADSowingDensity = fertiPlot.OADDescription.OADSowingDensity;

                // Copied without a null test, so the source's values, including 0, always replace
                // the target's.
                fertiplotToChanged.OADDescription.OADFarmstarCropAssociatedId = fertiPlot.OADDescription.OADFarmstarCropAssociatedId;
                fertiplotToChanged.OADDescription.OADFarmstarRecoveryEstimateId = fertiPlot.OADDescription.OADFarmstarRecoveryEstimateId;
                // Purge des données propre à Abelio et Reglage machine
                fertiplotToChanged.OADDescription.OADModulationFile = null;
                fertiplotToChanged.OADDescription.OADAbelioOption = null;

                if (fertiPlot.OADDescription.OADOrganicInputFrequencyNResult != null)
                    fertiplotToChanged.OADDescription.OADOrganicInputFrequencyNResult = fertiPlot.OADDescription.OADOrganicInputFrequencyNResult;
            }
            else
            {
                // Purge des données propre à Farmstar
                fertiplotToChanged.OADDescription.OADOrganicInputFrequencyNResult = null;
                fertiplotToChanged.OADDescription.OADCode = null;
                fertiplotToChanged.OADDescription.IsFarmstarEco = null;
                fertiplotToChanged.OADDescription.OADFarmstarCropAssociatedId = 0;
                fertiplotToChanged.OADDescription.OADFarmstarRecoveryEstimateId = 0;
                fertiplotToChanged.OADDescription.OADFertilizingWidth = null;
                fertiplotToChanged.OADDescription.OADPlowing = null;
                fertiplotToChanged.OADDescription.OADSowingDensity = null;
                fertiplotToChanged.OADDescription.OADSpaceBetweenRanks = null;
                fertiplotToChanged.OADDescription.OADFarmstarVariety = null;
                fertiplotToChanged.OADDescription.OADVarietyOutletId = null;

                // Met à jour les informations ABELIO du FertiPLot actuel
                if (fertiPlot.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Abelio)))
                {
                    if (fertiPlot.OADDescription.OADModulationFile != null)
                        fertiplotToChanged.OADDescription.OADModulationFile = fertiPlot.OADDescription.OADModulationFile;
                    if (fertiPlot.OADDescription.OADAbelioOption != null)
                        fertiplotToChanged.OADDescription.OADAbelioOption = fertiPlot.OADDescription.OADAbelioOption;
                }
                else
                {
                    // Purge des données propre à Farmstar et Abelio
                    fertiplotToChanged.OADDescription.OADAbelioOption = null;
                    // Met à jour les informations REGLAGE MACHINE du FertiPLot actuel
                    if (fertiPlot.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.SettingMachine)))
                    {
                        if (fertiPlot.OADDescription.OADModulationFile != null)
                            fertiplotToChanged.OADDescription.OADModulationFile = fertiPlot.OADDescription.OADModulationFile;
                        if (fertiPlot.OADDescription.OADCommandKindId != null)
                            fertiplotToChanged.OADDescription.OADCommandKindId = fertiPlot.OADDescription.OADCommandKindId;
                    }
                    else
                    {
                        // Purge des données propre à Farmstar,Abelio et Reglage machine
                        fertiplotToChanged.OADDescription.OADModulationFile = null;
                        fertiplotToChanged.OADDescription.OADCommandKindId = null;
                    }
                }
            }
        }

        /// <summary>
        /// Copies description and soil fields set on the source. Irrigated, drained, checked and
        /// the compute-tool flag are only ever turned on; identifiers are copied when non-empty and
        /// numbers when non-null. CheckIfSameSoilKind returns true for a null group, so the soil
        /// kind is copied then, while a group holding several soil kinds blocks the copy for every
        /// target.
        /// </summary>
        internal static void UpdateDescriptionDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged, FertiPlotCollection groupedFertiPlots)
        {
            ///////////// DESCRIPTION ////////////////
            if (fertiPlot.FertiPlotDescription.IsIrrigated != null)
                if (fertiPlot.FertiPlotDescription.IsIrrigated.Value == true)
                    fertiplotToChanged.FertiPlotDescription.IsIrrigated = true;

            // IsChecked is assigned only when true on the source, so a group edit never unchecks a
            // plot.
            if (fertiPlot.FertiPlotDescription.IsChecked == true)
                fertiplotToChanged.FertiPlotDescription.IsChecked = fertiPlot.FertiPlotDescription.IsChecked;

            if (fertiPlot.FertiPlotDescription.IsDrained == true)
                fertiplotToChanged.FertiPlotDescription.IsDrained = true;

            // A non-empty comment replaces the target's; an empty one keeps it.
            if (!string.IsNullOrEmpty(fertiPlot.FertiPlotDescription.Comment))
                fertiplotToChanged.FertiPlotDescription.Comment = fertiPlot.FertiPlotDescription.Comment;

            // The caller evaluates the group once before any plot changes and passes a null group
            // when it is uniform, so the result is the same for all of them.
            if (!fertiPlot.FertiPlotDescription.SoilKindId.IsNullOrEmpty() && CheckIfSameSoilKind(groupedFertiPlots))
                fertiplotToChanged.FertiPlotDescription.SoilKindId = fertiPlot.FertiPlotDescription.SoilKindId;

            if (!fertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId = fertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId;

            if (!fertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.LorraineSoilCharacteristicsId = fertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId;

            if (!fertiPlot.FertiPlotDescription.EastSoilCharacteristicsId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.EastSoilCharacteristicsId = fertiPlot.FertiPlotDescription.EastSoilCharacteristicsId;

            if (!fertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.MassifCentralSoilCharacteristicsId = fertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId;

            if (fertiPlot.FertiPlotDescription.SoilDepth != null)
                fertiplotToChanged.FertiPlotDescription.SoilDepth = fertiPlot.FertiPlotDescription.SoilDepth;

            if (fertiPlot.FertiPlotDescription.SamplingDepth != null)
                fertiplotToChanged.FertiPlotDescription.SamplingDepth = fertiPlot.FertiPlotDescription.SamplingDepth;

            if (!fertiPlot.FertiPlotDescription.LimingDepthId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.LimingDepthId = fertiPlot.FertiPlotDescription.LimingDepthId;

            if (fertiPlot.FertiPlotDescription.LittleStoneContent != null)
                fertiplotToChanged.FertiPlotDescription.LittleStoneContent = fertiPlot.FertiPlotDescription.LittleStoneContent;

            if (fertiPlot.FertiPlotDescription.IrrigationQuantity != null)
                fertiplotToChanged.FertiPlotDescription.IrrigationQuantity = fertiPlot.FertiPlotDescription.IrrigationQuantity;

            if (fertiPlot.FertiPlotDescription.IrrigationConcentrationNO3 != null)
                fertiplotToChanged.FertiPlotDescription.IrrigationConcentrationNO3 = fertiPlot.FertiPlotDescription.IrrigationConcentrationNO3;

            if (fertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5 != null)
                fertiplotToChanged.FertiPlotDescription.IrrigationConcentrationP2O5 = fertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5;

            if (!fertiPlot.FertiPlotDescription.SoilStructureId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.SoilStructureId = fertiPlot.FertiPlotDescription.SoilStructureId;

            if (!fertiPlot.FertiPlotDescription.WaterloggingId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.WaterloggingId = fertiPlot.FertiPlotDescription.WaterloggingId;

            if (fertiPlot.FertiPlotDescription.UsefulTank != null)
                fertiplotToChanged.FertiPlotDescription.UsefulTank = fertiPlot.FertiPlotDescription.UsefulTank;

            if (fertiPlot.FertiPlotDescription.ComputeToolUse)
                fertiplotToChanged.FertiPlotDescription.ComputeToolUse = true;

            if (fertiPlot.FertiPlotDescription.FertiPlotsGroup.IsNotNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.FertiPlotsGroup = fertiPlot.FertiPlotDescription.FertiPlotsGroup;
        }

        /// <summary>
        /// Copies each non-null monthly and yearly rainfall value and marks the target's data
        /// source as RMT as soon as the source has any monthly figure or a yearly one; months left
        /// null keep the target's own values.
        /// </summary>
        internal static void UpdatePluvioDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            ///////////// DONNEES PLUVIO ////////////////
            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioAugust != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioAugust = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioAugust;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioSeptember != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioSeptember = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioSeptember;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioOctober != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioOctober = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioOctober;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioNovember != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioNovember = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioNovember;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioDecember != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioDecember = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioDecember;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJanuary != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioJanuary = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJanuary;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioFebruary != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioFebruary = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioFebruary;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMarch != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioMarch = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMarch;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioApril != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioApril = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioApril;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMay != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioMay = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMay;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJune != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioJune = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJune;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJuly != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioJuly = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJuly;

            if (fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioYear != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.PluvioYear = fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioYear;

            // GetYearPluviometry returns null only when all twelve months are null, so this tests
            // whether at least one month was entered.
            if (GetYearPluviometry(fertiPlot.FertiPlotDescription.FertiPlotPluvio) != null || fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioYear != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPluvio.DataSourceKind = PluvioDataSourceKind.RMT;
        }

        /// <summary>
        /// Copies previous-crop input data from the source: ids when non-empty, amounts and dates
        /// when non-null, and the sulfur flag only when it is 1.
        /// </summary>
        internal static void UpdatePreviousInputDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            ///////////// APPORTS Cultures Précédentes ////////////////
            if (!fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.MeadowOrganicIntakeFreqId = fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId;

            if (!fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.NFOrganicIntakeFreqId = fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId;

            if (fertiPlot.FertiPlotDescription.PreviousResiduesId != null)
                fertiplotToChanged.FertiPlotDescription.PreviousResiduesId = fertiPlot.FertiPlotDescription.PreviousResiduesId;

            if (fertiPlot.FertiPlotDescription.CropSystemId != null)
                fertiplotToChanged.FertiPlotDescription.CropSystemId = fertiPlot.FertiPlotDescription.CropSystemId;

            if (!fertiPlot.FertiPlotDescription.GBRETCropSystemId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETCropSystemId = fertiPlot.FertiPlotDescription.GBRETCropSystemId;

            if (fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate != null)
                fertiplotToChanged.FertiPlotDescription.PrevNBalanceStartingDate = fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate;

            if (!fertiPlot.FertiPlotDescription.PreviousUndersownCropId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousUndersownCropId = fertiPlot.FertiPlotDescription.PreviousUndersownCropId;

            if (!fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousUndersownCropGrowthLevelId = fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId;

            if (fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseN != null)
                fertiplotToChanged.PreviousInputDescription.PreviousMineralIntakeDoseN = fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseN;

            // The fertilizer list is copied only if at least one entry names a fertilizer, and
            // each target gets its own DeepCopy so later edits on one plot do not reach the
            // others.
            if (!fertiPlot.PreviousInputDescription.PreviousInputFertilizers.IsNullOrEmpty() && fertiPlot.PreviousInputDescription.PreviousInputFertilizers.Any(item => !item.FertilizerId.IsNullOrEmpty()))
                fertiplotToChanged.PreviousInputDescription.PreviousInputFertilizers = fertiPlot.PreviousInputDescription.PreviousInputFertilizers.DeepCopy();

            if (fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseP != null)
                fertiplotToChanged.PreviousInputDescription.PreviousMineralIntakeDoseP = fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseP;

            if (fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseK != null)
                fertiplotToChanged.PreviousInputDescription.PreviousMineralIntakeDoseK = fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseK;

            if (fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseMG != null)
                fertiplotToChanged.PreviousInputDescription.PreviousMineralIntakeDoseMG = fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseMG;

            if (fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseCa != null)
                fertiplotToChanged.PreviousInputDescription.PreviousMineralIntakeDoseCa = fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseCa;

            if (fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseP != null)
                fertiplotToChanged.PreviousInputDescription.PenultimateMineralIntakeDoseP = fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseP;

            if (fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseK != null)
                fertiplotToChanged.PreviousInputDescription.PenultimateMineralIntakeDoseK = fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseK;

            if (fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseMG != null)
                fertiplotToChanged.PreviousInputDescription.PenultimateMineralIntakeDoseMG = fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseMG;

            if (fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseCa != null)
                fertiplotToChanged.PreviousInputDescription.PenultimateMineralIntakeDoseCa = fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseCa;

            if (fertiPlot.PreviousInputDescription.Minus3MineralIntakeDoseCa != null)
                fertiplotToChanged.PreviousInputDescription.Minus3MineralIntakeDoseCa = fertiPlot.PreviousInputDescription.Minus3MineralIntakeDoseCa;

            if (fertiPlot.PreviousInputDescription.Minus4MineralIntakeDoseCa != null)
                fertiplotToChanged.PreviousInputDescription.Minus4MineralIntakeDoseCa = fertiPlot.PreviousInputDescription.Minus4MineralIntakeDoseCa;

            if (fertiPlot.PreviousInputDescription.Minus5MineralIntakeDoseCa != null)
                fertiplotToChanged.PreviousInputDescription.Minus5MineralIntakeDoseCa = fertiPlot.PreviousInputDescription.Minus5MineralIntakeDoseCa;

            if (!fertiPlot.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId = fertiPlot.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId;

            // Like the boolean flags, only 1 is propagated; 0 on the source leaves the target as
            // it is.
            if (fertiPlot.FertiPlotDescription.HasPreviousSulfurIntakes == 1)
                fertiplotToChanged.FertiPlotDescription.HasPreviousSulfurIntakes = 1;

            if (!fertiPlot.FertiPlotDescription.PreviousYearsMeadowFarmingModeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousYearsMeadowFarmingModeId = fertiPlot.FertiPlotDescription.PreviousYearsMeadowFarmingModeId;
        }

        /// <summary>
        /// Copies history fields when the source has them: previous and penultimate crops, yields,
        /// residues, meadow kinds and farming modes, pasture ages, destruction dates and
        /// neighbouring crops.
        /// </summary>
        internal static void UpdateHistoryDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            ///////////// HISTORIQUE ////////////////
            if (fertiPlot.FertiPlotDescription.PreviousYieldResidues != null)
                fertiplotToChanged.FertiPlotDescription.PreviousYieldResidues = fertiPlot.FertiPlotDescription.PreviousYieldResidues;

            if (fertiPlot.FertiPlotDescription.PenultimateYieldResidues != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateYieldResidues = fertiPlot.FertiPlotDescription.PenultimateYieldResidues;

            // Only a value of 1 is propagated; 0 or null on the source leaves the target
            // unchanged.
            if ((Int32?)fertiPlot.FertiPlotDescription.MeadowDestrSince10Years == 1)
                fertiplotToChanged.FertiPlotDescription.MeadowDestrSince10Years = 1;

            if (!fertiPlot.FertiPlotDescription.PenultimateMeadowKindId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PenultimateMeadowKindId = fertiPlot.FertiPlotDescription.PenultimateMeadowKindId;

            if (!fertiPlot.FertiPlotDescription.PreviousMeadowKindId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousMeadowKindId = fertiPlot.FertiPlotDescription.PreviousMeadowKindId;

            if (!fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PenultMeadowFarmingModeId = fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId;

            if (!fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETPenultMeadowFarmingModeId = fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId;

            if (!fertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PrevMeadowFarmingModeId = fertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId;

            if (!fertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETPrevMeadowFarmingModeId = fertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId;

            if (!fertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.ResiduesBurrying10YearsFreqId = fertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId;

            if (!fertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.UndersownCrop10YearsFreqId = fertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId;

            if (!fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousPastureAgeGpId = fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId;

            if (!fertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETPreviousPastureAgeId = fertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId;

            if (!fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PenultimatePastureAgeGpId = fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId;

            if (!fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETPenultimatePastureAgeId = fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId;

            if (!fertiPlot.FertiPlotDescription.PreviousYieldUnitId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousYieldUnitId = fertiPlot.FertiPlotDescription.PreviousYieldUnitId;

            if (!fertiPlot.FertiPlotDescription.PenultimateYieldUnitId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PenultimateYieldUnitId = fertiPlot.FertiPlotDescription.PenultimateYieldUnitId;

            if (fertiPlot.FertiPlotDescription.PenultimateResiduesId != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateResiduesId = fertiPlot.FertiPlotDescription.PenultimateResiduesId;

            if (!fertiPlot.FertiPlotDescription.PreviousCropId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousCropId = fertiPlot.FertiPlotDescription.PreviousCropId;

            if (!fertiPlot.FertiPlotDescription.PenultimateCropId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PenultimateCropId = fertiPlot.FertiPlotDescription.PenultimateCropId;

            if (!fertiPlot.FertiPlotDescription.NextCropId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.NextCropId = fertiPlot.FertiPlotDescription.NextCropId;

            if (!fertiPlot.FertiPlotDescription.PostNextCropId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PostNextCropId = fertiPlot.FertiPlotDescription.PostNextCropId;

            if (fertiPlot.FertiPlotDescription.PreviousYield != null)
                fertiplotToChanged.FertiPlotDescription.PreviousYield = fertiPlot.FertiPlotDescription.PreviousYield;

            if (fertiPlot.FertiPlotDescription.PenultimateYield != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateYield = fertiPlot.FertiPlotDescription.PenultimateYield;

            if (fertiPlot.FertiPlotDescription.PreviousDestructionDate != null)
                fertiplotToChanged.FertiPlotDescription.PreviousDestructionDate = fertiPlot.FertiPlotDescription.PreviousDestructionDate;

            if (fertiPlot.FertiPlotDescription.PenultimateDestructionDate != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateDestructionDate = fertiPlot.FertiPlotDescription.PenultimateDestructionDate;

            if (fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate != null)
                fertiplotToChanged.FertiPlotDescription.PrevUndersownCropDestructDate = fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate;

            if (!fertiPlot.FertiPlotDescription.PreviousClimaticConditionsId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PreviousClimaticConditionsId = fertiPlot.FertiPlotDescription.PreviousClimaticConditionsId;

            if (fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen != null)
                fertiplotToChanged.FertiPlotDescription.PreviousMineralizedNitrogen = fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen;

            if (fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter != null)
                fertiplotToChanged.FertiPlotDescription.PreviousRemainsAfterWinter = fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter;

            if (fertiPlot.FertiPlotDescription.PreviousHarvestingDate != null)
                fertiplotToChanged.FertiPlotDescription.PreviousHarvestingDate = fertiPlot.FertiPlotDescription.PreviousHarvestingDate;
        }

        /// <summary>
        /// Copies each non-null soil analysis value and, when the source's analysis data source is
        /// known, its source kind, analysis id and date together, including nulls among them.
        /// </summary>
        internal static void UpdateAnalysisDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            ///////////// ANALYSES ////////////////
            if (fertiPlot.FertiPlotDescription.P2O5SoilContent != null)
                fertiplotToChanged.FertiPlotDescription.P2O5SoilContent = fertiPlot.FertiPlotDescription.P2O5SoilContent;

            if (fertiPlot.FertiPlotDescription.K2OSoilContent != null)
                fertiplotToChanged.FertiPlotDescription.K2OSoilContent = fertiPlot.FertiPlotDescription.K2OSoilContent;

            if (fertiPlot.FertiPlotDescription.MgOSoilContent != null)
                fertiplotToChanged.FertiPlotDescription.MgOSoilContent = fertiPlot.FertiPlotDescription.MgOSoilContent;

            if (fertiPlot.FertiPlotDescription.ClayContent != null)
                fertiplotToChanged.FertiPlotDescription.ClayContent = fertiPlot.FertiPlotDescription.ClayContent;

            if (fertiPlot.FertiPlotDescription.TotalCaCO3Content != null)
                fertiplotToChanged.FertiPlotDescription.TotalCaCO3Content = fertiPlot.FertiPlotDescription.TotalCaCO3Content;

            if (fertiPlot.FertiPlotDescription.OrganicMatter != null)
                fertiplotToChanged.FertiPlotDescription.OrganicMatter = fertiPlot.FertiPlotDescription.OrganicMatter;

            if (fertiPlot.FertiPlotDescription.TotalCarbon != null)
                fertiplotToChanged.FertiPlotDescription.TotalCarbon = fertiPlot.FertiPlotDescription.TotalCarbon;

            if (fertiPlot.FertiPlotDescription.CNRatio != null)
                fertiplotToChanged.FertiPlotDescription.CNRatio = fertiPlot.FertiPlotDescription.CNRatio;

            if (fertiPlot.FertiPlotDescription.H2OpH != null)
                fertiplotToChanged.FertiPlotDescription.H2OpH = fertiPlot.FertiPlotDescription.H2OpH;

            if (fertiPlot.FertiPlotDescription.CEC != null)
                fertiplotToChanged.FertiPlotDescription.CEC = fertiPlot.FertiPlotDescription.CEC;

            if (fertiPlot.FertiPlotDescription.FineSilt != null)
                fertiplotToChanged.FertiPlotDescription.FineSilt = fertiPlot.FertiPlotDescription.FineSilt;

            if (fertiPlot.FertiPlotDescription.CoarseSilt != null)
                fertiplotToChanged.FertiPlotDescription.CoarseSilt = fertiPlot.FertiPlotDescription.CoarseSilt;

            if (fertiPlot.FertiPlotDescription.FineSand != null)
                fertiplotToChanged.FertiPlotDescription.FineSand = fertiPlot.FertiPlotDescription.FineSand;

            if (fertiPlot.FertiPlotDescription.CoarseSand != null)
                fertiplotToChanged.FertiPlotDescription.CoarseSand = fertiPlot.FertiPlotDescription.CoarseSand;

            // The three fields move as one block, so a target never combines one analysis id with
            // another source's date.
            if (fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind != FertiDataSourceKind.Unknown)
            {
                fertiplotToChanged.FertiPlotDescription.SoilAnalysisDataSourceKind = fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind;
                fertiplotToChanged.FertiPlotDescription.SoilAnalysisId = fertiPlot.FertiPlotDescription.SoilAnalysisId;
                fertiplotToChanged.FertiPlotDescription.SoilAnalysisDate = fertiPlot.FertiPlotDescription.SoilAnalysisDate;
            }

            if (!fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.P2O5SoilContentUnitId = fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId;

            if (!fertiPlot.FertiPlotDescription.K2OSoilContentUnitId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.K2OSoilContentUnitId = fertiPlot.FertiPlotDescription.K2OSoilContentUnitId;

            if (!fertiPlot.FertiPlotDescription.MgOSoilContentUnitId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.MgOSoilContentUnitId = fertiPlot.FertiPlotDescription.MgOSoilContentUnitId;

            if (fertiPlot.FertiPlotDescription.P2O5AnalysisKindId.HasValue)
                fertiplotToChanged.FertiPlotDescription.P2O5AnalysisKindId = fertiPlot.FertiPlotDescription.P2O5AnalysisKindId;
        }

        /// <summary>
        /// Copies residue data. The four NO3 and two NH4 horizon inputs are one block: if any is
        /// set, all six are copied including empty ones, and the target's ResiduAnalysisDatas is
        /// assigned the source's collection instance, which the targets then share. Every other
        /// value is copied on its own when filled in.
        /// </summary>
        internal static void UpdateResidueDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            ///////////// RESIDUS ////////////////
            if (fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon1 != null || fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon2 != null || fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon3 != null || fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon4 != null || fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon1 != null || fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon2 != null)
            {
                fertiplotToChanged.FertiPlotDescription.InputRemainsNO3Horizon1 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon1;
                fertiplotToChanged.FertiPlotDescription.InputRemainsNO3Horizon2 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon2;
                fertiplotToChanged.FertiPlotDescription.InputRemainsNO3Horizon3 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon3;
                fertiplotToChanged.FertiPlotDescription.InputRemainsNO3Horizon4 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon4;
                fertiplotToChanged.FertiPlotDescription.InputRemainsNH4Horizon1 = fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon1;
                fertiplotToChanged.FertiPlotDescription.InputRemainsNH4Horizon2 = fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon2;

                fertiplotToChanged.FertiPlotDescription.ResiduAnalysisDatas = fertiPlot.FertiPlotDescription.ResiduAnalysisDatas;
            }

            if (!fertiPlot.FertiPlotDescription.WinterPluviometryId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.WinterPluviometryId = fertiPlot.FertiPlotDescription.WinterPluviometryId;

            if (fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseN != null)
                fertiplotToChanged.FertiPlotDescription.PreviousMineralIntakeDoseN = fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseN;

            if (fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseP != null)
                fertiplotToChanged.FertiPlotDescription.PreviousMineralIntakeDoseP = fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseP;

            if (fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseK != null)
                fertiplotToChanged.FertiPlotDescription.PreviousMineralIntakeDoseK = fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseK;

            if (fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseMG != null)
                fertiplotToChanged.FertiPlotDescription.PreviousMineralIntakeDoseMG = fertiPlot.FertiPlotDescription.PreviousMineralIntakeDoseMG;

            if (fertiPlot.FertiPlotDescription.PenultimateMineralIntakeDoseP != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateMineralIntakeDoseP = fertiPlot.FertiPlotDescription.PenultimateMineralIntakeDoseP;

            if (fertiPlot.FertiPlotDescription.PenultimateMineralIntakeDoseK != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateMineralIntakeDoseK = fertiPlot.FertiPlotDescription.PenultimateMineralIntakeDoseK;

            if (fertiPlot.FertiPlotDescription.PenultimateMineralIntakeDoseMG != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateMineralIntakeDoseMG = fertiPlot.FertiPlotDescription.PenultimateMineralIntakeDoseMG;

            if (fertiPlot.FertiPlotDescription.PenultimateIrrigationIntakes != null)
                fertiplotToChanged.FertiPlotDescription.PenultimateIrrigationIntakes = fertiPlot.FertiPlotDescription.PenultimateIrrigationIntakes;

            if (fertiPlot.FertiPlotDescription.PreviousIrrigationIntakes != null)
                fertiplotToChanged.FertiPlotDescription.PreviousIrrigationIntakes = fertiPlot.FertiPlotDescription.PreviousIrrigationIntakes;

            if (fertiPlot.FertiPlotDescription.FieldOctoberFebruaryPluvio != null)
                fertiplotToChanged.FertiPlotDescription.FieldOctoberFebruaryPluvio = fertiPlot.FertiPlotDescription.FieldOctoberFebruaryPluvio;

            if (fertiPlot.FertiPlotDescription.FieldOctoberAprilPluvio != null)
                fertiplotToChanged.FertiPlotDescription.FieldOctoberAprilPluvio = fertiPlot.FertiPlotDescription.FieldOctoberAprilPluvio;

            // Unknown means no source was chosen, so it never overwrites a target's source kind.
            if (fertiPlot.FertiPlotDescription.RemainsDataSourceKind != FertiDataSourceKind.Unknown)
                fertiplotToChanged.FertiPlotDescription.RemainsDataSourceKind = fertiPlot.FertiPlotDescription.RemainsDataSourceKind;

            if (fertiPlot.FertiPlotDescription.ResiduAnalysisDate != null)
                fertiplotToChanged.FertiPlotDescription.ResiduAnalysisDate = fertiPlot.FertiPlotDescription.ResiduAnalysisDate;

            if (fertiPlot.FertiPlotDescription.EstimatedRemains != null)
                fertiplotToChanged.FertiPlotDescription.EstimatedRemains = fertiPlot.FertiPlotDescription.EstimatedRemains;

            if (fertiPlot.FertiPlotDescription.RemainsBegWinter != null)
                fertiplotToChanged.FertiPlotDescription.RemainsBegWinter = fertiPlot.FertiPlotDescription.RemainsBegWinter;

            // Only turned on; a false source value leaves the target's flag.
            if (fertiPlot.FertiPlotDescription.IsIrrigatedPrevious)
                fertiplotToChanged.FertiPlotDescription.IsIrrigatedPrevious = true;
        }

        /// <summary>
        /// Copies crop-related values from the source, and the crop itself when the crop right
        /// allows configuration, recording the target's id in fertiPlotIdsWithCropChanged. Flags
        /// stored as 0/1 or booleans are only turned on; other values are copied when filled in.
        /// </summary>
        internal static void UpdateCropDatasGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged, RightType cropRightType, List<Guid> fertiPlotIdsWithCropChanged)
        {
            if (fertiPlot.FertiPlotDescription.IsFrostRivenPulseCropAssociated == 1)
                fertiplotToChanged.FertiPlotDescription.IsFrostRivenPulseCropAssociated = 1;

            // Runs before the livestock fields are copied further down: UpdateMeadowFarmingModes
            // clears them, and those later copies then restore any values the source has.
            if (!fertiPlot.FertiPlotDescription.MeadowFarmingModes.IsNullOrEmpty())
                UpdateMeadowFarmingModes(fertiPlot, fertiplotToChanged);

            if (!fertiPlot.FertiPlotDescription.NumberOfTillersId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.NumberOfTillersId = fertiPlot.FertiPlotDescription.NumberOfTillersId;

            if ((Int32?)fertiPlot.FertiPlotDescription.UseMinValueDose == 1)
                fertiplotToChanged.FertiPlotDescription.UseMinValueDose = 1;

            if (fertiPlot.FertiPlotDescription.HasVegetableRotation == true)
                fertiplotToChanged.FertiPlotDescription.HasVegetableRotation = true;

            if (!fertiPlot.FertiPlotDescription.PulseCropRateId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PulseCropRateId = fertiPlot.FertiPlotDescription.PulseCropRateId;

            if (!fertiPlot.FertiPlotDescription.GBRETPulseCropRateId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETPulseCropRateId = fertiPlot.FertiPlotDescription.GBRETPulseCropRateId;

            if (!fertiPlot.FertiPlotDescription.MeslinPulseId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.MeslinPulseId = fertiPlot.FertiPlotDescription.MeslinPulseId;

            if (!fertiPlot.FertiPlotDescription.LammasShootStopGpId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.LammasShootStopGpId = fertiPlot.FertiPlotDescription.LammasShootStopGpId;

            if (!fertiPlot.FertiPlotDescription.UndersownCropGrowthLevelId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.UndersownCropGrowthLevelId = fertiPlot.FertiPlotDescription.UndersownCropGrowthLevelId;

            // Objective yield and its unit move together only when both are set; the yield alone
            // is copied again below even without a unit.
            if (fertiPlot.FertiPlotDescription.ObjectiveYield != null)
                if (fertiPlot.FertiPlotDescription.YieldUnitId != null)
                {
                    fertiplotToChanged.FertiPlotDescription.ObjectiveYield = fertiPlot.FertiPlotDescription.ObjectiveYield;
                    fertiplotToChanged.FertiPlotDescription.YieldUnitId = fertiPlot.FertiPlotDescription.YieldUnitId;
                }

            if (!fertiPlot.FertiPlotDescription.MainMeadowFarmingModeId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.MainMeadowFarmingModeId = fertiPlot.FertiPlotDescription.MainMeadowFarmingModeId;

            if (!fertiPlot.FertiPlotDescription.MeadowNBalanceStartDevelopmentId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.MeadowNBalanceStartDevelopmentId = fertiPlot.FertiPlotDescription.MeadowNBalanceStartDevelopmentId;

            if (!fertiPlot.FertiPlotDescription.PastureAgeGpId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.PastureAgeGpId = fertiPlot.FertiPlotDescription.PastureAgeGpId;

            if (fertiPlot.FertiPlotDescription.ResiduesId != null)
                fertiplotToChanged.FertiPlotDescription.ResiduesId = fertiPlot.FertiPlotDescription.ResiduesId;

            if (fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind != FertiDataSourceKind.Unknown)
                fertiplotToChanged.FertiPlotDescription.CerealsNBalanceStartNAbsKind = fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind;

            if (fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind != FertiDataSourceKind.Unknown)
                fertiplotToChanged.FertiPlotDescription.CanolaNBalanceStartNAbsKind = fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind;

            if (!fertiPlot.FertiPlotDescription.UndersownCropId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.UndersownCropId = fertiPlot.FertiPlotDescription.UndersownCropId;

            if (fertiPlot.FertiPlotDescription.UndersownCropSowingDate != null)
                fertiplotToChanged.FertiPlotDescription.UndersownCropSowingDate = fertiPlot.FertiPlotDescription.UndersownCropSowingDate;

            if (fertiPlot.FertiPlotDescription.UndersownCropDestructionDate != null)
                fertiplotToChanged.FertiPlotDescription.UndersownCropDestructionDate = fertiPlot.FertiPlotDescription.UndersownCropDestructionDate;

            if (fertiPlot.FertiPlotDescription.ObjectiveYield != null)
                fertiplotToChanged.FertiPlotDescription.ObjectiveYield = fertiPlot.FertiPlotDescription.ObjectiveYield;

            if (fertiPlot.FertiPlotDescription.TheoricYield != null)
                fertiplotToChanged.FertiPlotDescription.TheoricYield = fertiPlot.FertiPlotDescription.TheoricYield;

            if (!fertiPlot.FertiPlotDescription.VarietyId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.VarietyId = fertiPlot.FertiPlotDescription.VarietyId;

            if (fertiPlot.FertiPlotDescription.HarvestingDate != null)
                fertiplotToChanged.FertiPlotDescription.HarvestingDate = fertiPlot.FertiPlotDescription.HarvestingDate;

            if (fertiPlot.FertiPlotDescription.NBalanceStartingDate != null)
                fertiplotToChanged.FertiPlotDescription.NBalanceStartingDate = fertiPlot.FertiPlotDescription.NBalanceStartingDate;

            if (fertiPlot.FertiPlotDescription.HaulmStrippingDate != null)
                fertiplotToChanged.FertiPlotDescription.HaulmStrippingDate = fertiPlot.FertiPlotDescription.HaulmStrippingDate;

            if (fertiPlot.FertiPlotDescription.NBalanceStartDensity != null)
                fertiplotToChanged.FertiPlotDescription.NBalanceStartDensity = fertiPlot.FertiPlotDescription.NBalanceStartDensity;

            if (fertiPlot.FertiPlotDescription.NAbsorbedCereals != null)
                fertiplotToChanged.FertiPlotDescription.NAbsorbedCereals = fertiPlot.FertiPlotDescription.NAbsorbedCereals;

            if (fertiPlot.FertiPlotDescription.NAbsorbedCanola != null)
                fertiplotToChanged.FertiPlotDescription.NAbsorbedCanola = fertiPlot.FertiPlotDescription.NAbsorbedCanola;

            if (fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter != null)
                fertiplotToChanged.FertiPlotDescription.CanolaFreshWeightBegWinter = fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter;

            if (fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter != null)
                fertiplotToChanged.FertiPlotDescription.CanolaFreshWeightEndWinter = fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter;

            if (fertiPlot.FertiPlotDescription.SowingDate != null)
                fertiplotToChanged.FertiPlotDescription.SowingDate = fertiPlot.FertiPlotDescription.SowingDate;

            if (fertiPlot.FertiPlotDescription.DestructionDate != null)
                fertiplotToChanged.FertiPlotDescription.DestructionDate = fertiPlot.FertiPlotDescription.DestructionDate;

            if (fertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode != null)
                fertiplotToChanged.FertiPlotDescription.LivestockUnitDaysFarmingMode = fertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode;

            if (fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode != null)
                fertiplotToChanged.FertiPlotDescription.LivestockUnitFarmingMode = fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode;

            if (fertiPlot.FertiPlotDescription.MeadowDaysFarmingMode != null)
                fertiplotToChanged.FertiPlotDescription.MeadowDaysFarmingMode = fertiPlot.FertiPlotDescription.MeadowDaysFarmingMode;

            if (!fertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETUndersownCropPulseCropRateId = fertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId;

            if (!fertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId = fertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId;

            if (!fertiPlot.FertiPlotDescription.GBRETUndersownCropKindId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.GBRETUndersownCropKindId = fertiPlot.FertiPlotDescription.GBRETUndersownCropKindId;

            if (!fertiPlot.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId = fertiPlot.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId;

            if (!fertiPlot.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId = fertiPlot.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId;

            if (!fertiPlot.FertiPlotDescription.HealthStatusId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.HealthStatusId = fertiPlot.FertiPlotDescription.HealthStatusId;

            if (!fertiPlot.FertiPlotDescription.LammasShootId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.LammasShootId = fertiPlot.FertiPlotDescription.LammasShootId;

            if (!fertiPlot.FertiPlotDescription.VarietyOutletId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.VarietyOutletId = fertiPlot.FertiPlotDescription.VarietyOutletId;

            if (fertiPlot.FertiPlotDescription.RaisingDate != null)
                fertiplotToChanged.FertiPlotDescription.RaisingDate = fertiPlot.FertiPlotDescription.RaisingDate;

            if (fertiPlot.FertiPlotDescription.ResidueYield != null)
                fertiplotToChanged.FertiPlotDescription.ResidueYield = fertiPlot.FertiPlotDescription.ResidueYield;

            if (fertiPlot.FertiPlotDescription.ResidueYieldUnitId != null)
                fertiplotToChanged.FertiPlotDescription.ResidueYieldUnitId = fertiPlot.FertiPlotDescription.ResidueYieldUnitId;

            if (fertiPlot.FertiPlotDescription.IsExportedGrapeStalks)
                fertiplotToChanged.FertiPlotDescription.IsExportedGrapeStalks = true;

            if (fertiPlot.FertiPlotDescription.EndingAbsorbDate != null)
                fertiplotToChanged.FertiPlotDescription.EndingAbsorbDate = fertiPlot.FertiPlotDescription.EndingAbsorbDate;

            if (fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId != null)
                fertiplotToChanged.FertiPlotDescription.NBalanceStartDevelopmentId = fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId;

            // Test si blé sur blé
            if (fertiPlot.FertiPlotDescription.IsWheatOnWheat != null)
                fertiplotToChanged.FertiPlotDescription.IsWheatOnWheat = fertiPlot.FertiPlotDescription.IsWheatOnWheat;

            if (fertiPlot.FertiPlotDescription.NextUndersownCropSowingDate != null)
                fertiplotToChanged.FertiPlotDescription.NextUndersownCropSowingDate = fertiPlot.FertiPlotDescription.NextUndersownCropSowingDate;
            if (!fertiPlot.FertiPlotDescription.NextUndersownCropId.IsNullOrEmpty())
                fertiplotToChanged.FertiPlotDescription.NextUndersownCropId = fertiPlot.FertiPlotDescription.NextUndersownCropId;
            if (fertiPlot.FertiPlotDescription.DestructionModeId != null)
                fertiplotToChanged.FertiPlotDescription.DestructionModeId = fertiPlot.FertiPlotDescription.DestructionModeId;


            // The id is recorded whenever the source has a crop and the right allows it, even when
            // the target already had the same crop.
            if (cropRightType == RightType.ActivationAndConfiguration && !fertiPlot.FertiPlotDescription.CropId.IsNullOrEmpty())
            {
                fertiplotToChanged.FertiPlotDescription.CropId = fertiPlot.FertiPlotDescription.CropId;
                fertiPlotIdsWithCropChanged.Add(fertiplotToChanged.Id);
            }
        }

        /// <summary>
        /// Copies each element's inclusive dose before intake crop when the source has one, and
        /// only turns on the N result's modified flag; all six result objects must exist on both
        /// plots.
        /// </summary>
        public static void UpdateInclusiveDosesGroupedFertiPlot(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop = fertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop;

            if (fertiPlot.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop = fertiPlot.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop;

            if (fertiPlot.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop = fertiPlot.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop;

            if (fertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop = fertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop;

            if (fertiPlot.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop = fertiPlot.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop;

            if (fertiPlot.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop != null)
                fertiplotToChanged.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop = fertiPlot.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop;

            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified)
                fertiplotToChanged.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified = fertiPlot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified;
        }

        /// <summary>
        /// Replaces the target's meadow farming modes with a DeepCopy of the source's and clears
        /// the three livestock grazing fields. Modes without an application coefficient use id are
        /// then removed from the copy only, leaving the source's list intact.
        /// </summary>
        public static void UpdateMeadowFarmingModes(FertiPlot fertiPlot, FertiPlot fertiplotToChanged)
        {
            // Purge des données de chargements de points pâturages
            fertiplotToChanged.FertiPlotDescription.LivestockUnitDaysFarmingMode = null;
            fertiplotToChanged.FertiPlotDescription.LivestockUnitFarmingMode = null;
            fertiplotToChanged.FertiPlotDescription.MeadowDaysFarmingMode = null;

            // Import des nouvelles données de destruction mécanique
            fertiplotToChanged.FertiPlotDescription.MeadowFarmingModes = fertiPlot.FertiPlotDescription.MeadowFarmingModes.DeepCopy();
            // les pâturages ne sont pas concernés par les destructuions mécaniques
            fertiplotToChanged.FertiPlotDescription.MeadowFarmingModes.RemoveAll(mfm => !(mfm.MeadowFarmingModeAppCoeffUseId.HasValue));
        }

        /// <summary>
        /// Builds the parameter object for a ferti data update. With a sync filter, harvest years
        /// and farm groups are taken from it by reference, so both objects share those lists;
        /// without one only an empty farm group list is set and HarvestYearIds keeps the value
        /// UpdateFertiDataParams starts with. Every other id list starts empty, ready for
        /// UpdateUpdateFertiDataParams to fill.
        /// </summary>
        public static BusinessResult<UpdateFertiDataParams> InitializeUpdateFertiDataParams(SyncFilter syncFilter)
        {
            var bResult = new BusinessResult<UpdateFertiDataParams>();
            bResult.Value = new UpdateFertiDataParams();
            if (syncFilter != null)
            {
                bResult.Value.HarvestYearIds = syncFilter.HarvestYearIds;
                bResult.Value.FarmGroupIds = syncFilter.FarmGroupIds; 
            }
            else 
                bResult.Value.FarmGroupIds = new List<Guid>();
            bResult.Value.CropIds = new List<Guid>();
            bResult.Value.VarietyIds = new List<Guid>();
            bResult.Value.GrowthStageIds = new List<Guid>();
            bResult.Value.FertilizerIds = new List<Guid>();
            bResult.Value.PlotIds = new List<Guid>();
            bResult.Value.FertiPlotIds = new List<Guid>();
            bResult.Value.ActionIds = new List<Guid>();
            bResult.Value.BuryingDelayIds = new List<Guid>();
            bResult.Value.BuryingModeIds = new List<Guid>();

            return bResult;
        }

        /// <summary>
        /// Moves the entity ids reported as violations of each ferti recalculation kind into the
        /// matching list of updateFertiDataParams, removing those violations from businessResult,
        /// which is changed in place and returned.
        /// </summary>
        public static BusinessResult UpdateUpdateFertiDataParams(UpdateFertiDataParams updateFertiDataParams, BusinessResult businessResult)
        {
            AddIdsFromViolations(updateFertiDataParams.CropIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForCrop, businessResult);
            AddIdsFromViolations(updateFertiDataParams.VarietyIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForVariety, businessResult);
            AddIdsFromViolations(updateFertiDataParams.GrowthStageIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForGrowthStage, businessResult);
            AddIdsFromViolations(updateFertiDataParams.FertilizerIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForFertilizer, businessResult);
            AddIdsFromViolations(updateFertiDataParams.PlotIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForPlot, businessResult);
            AddIdsFromViolations(updateFertiDataParams.FertiPlotIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForFertiPlot, businessResult);
            AddIdsFromViolations(updateFertiDataParams.ActionIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForAction, businessResult);
            AddIdsFromViolations(updateFertiDataParams.BuryingModeIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForBurryingMode, businessResult);
            AddIdsFromViolations(updateFertiDataParams.BuryingDelayIds, BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForBurryingDelay, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Each violation's Message is parsed with new Guid, so every message of that kind must
        /// hold a GUID string or a FormatException is thrown. The kind is cleared from the result
        /// afterwards even when no violation was found.
        /// </summary>
        private static void AddIdsFromViolations(List<Guid> entityIds, int businessErrorKindsPV, BusinessResult businessResult)
        {
            var violations = businessResult.AllViolations(businessErrorKindsPV);
            if (violations != null)
                entityIds.AddRange(violations.Select(item => new Guid(item.Message)).ToList());
            businessResult.Clear(businessErrorKindsPV);
        }

        #region FarmstarFields Control
        /// <summary>
        /// Verifie la conformité du code FARMSTAR passé en paramètre
        /// </summary>
        /// <param name="code"></param>
        /// <returns>False si le code n est pas valide, true sinon</returns>
        public static bool CheckFarmstarCode(string code)
        {
            // A null or empty code is accepted; any other code must be exactly ten characters
            // shaped as a letter, a dash, six digits, a dash and a check character.
            if (code.IsNullOrEmpty()) return true;

            if (code.Length != 10) return false;

            string[] parts = code.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length != 3) return false;
            parts[1] = parts[1].Trim();
            if (parts[0].Length != 1 || parts[1].Length != 6 || parts[2].Length != 1) return false;
            int val;
            if (!(Char.IsLetter(parts[0][0]) && Int32.TryParse(parts[1], out val))) return false;

            // K + 1 equals the letter's character code modulo 32, its position in the alphabet for
            // either case: 'A' and 'a' give K = 0, 'C' gives K = 2.
            int K = parts[0][0] % 32 - 1;
            int S = 0;
            // Weighted digit sum with weights 7 down to 2. Example "A-123457-?": 1*7 + 2*6 + 3*5 +
            // 4*4 + 5*3 + 7*2 = 79, and multiplying by K + 1 = 1 keeps 79.
            for (int i = 0; i < parts[1].Length; i++)
            {
                S = S + (Convert.ToInt32(parts[1][i].ToString(), CultureInfo.InvariantCulture) * (7 - i));
            }
            S = S * (K + 1);

            // Check value 11 - S mod 11, between 1 and 11, where 11 is written "0" and 10 "X". For
            // 79, 79 mod 11 = 2 gives 9, so "A-123457-9" is accepted and any other last character
            // is rejected.
            int Rk = 11 - (S % 11);
            string RkVal = Rk.ToString(CultureInfo.InvariantCulture);
            if (Rk == 11) RkVal = "0";
            else if (Rk == 10) RkVal = "X";

            return RkVal == parts[2];
        }

        #endregion

        /// <summary>
        /// Creates a plot with a description, all six element result objects, a rainfall record and
        /// plot surfaces, so callers can dereference those parts without null tests; other nested
        /// parts are not created here.
        /// </summary>
        public static FertiPlot GetEmptyFertiPlot()
        {
            var fertiPlot = new FertiPlot
            {
                FertiPlotDescription = new FertiPlotDescription
                {
                    FertiPlotNResult = new FertiPlotNResult(),
                    FertiPlotKResult = new FertiPlotKResult(),
                    FertiPlotPResult = new FertiPlotPResult(),
                    FertiPlotMGResult = new FertiPlotMGResult(),
                    FertiPlotSResult = new FertiPlotSResult(),
                    FertiPlotCaOResult = new FertiPlotCaOResult(),
                    FertiPlotPluvio = new FertiPlotPluvio()
                },

                PlotSurfaces = new PlotSurfaces()
            };
            return fertiPlot;
        }

        /// <summary>
        /// False for a null supply; otherwise true unless the supply is an organic fertilizer
        /// without a ferti fertilizer id.
        /// </summary>
        public static bool HasRequiredFertiFertilizer(LookupSupply lookupSupply)
        {
            if (lookupSupply == null)
                return false;

            return !IsOrganicFertilizer(lookupSupply) || !lookupSupply.FertiFertilizerId.IsNullOrEmpty();
        }

        /// <summary>
        /// Engrais organique
        /// </summary>
        /// <param name="lookupSupply"></param>
        /// <returns></returns>
        public static bool IsOrganicFertilizer(LookupSupply lookupSupply)
        {
            // True for the Fertilizer category with supply kind id 4, 5 or 13; other categories or
            // kinds give false.
            return lookupSupply.SupplyCategory == SupplyCategories.Fertilizer 
                && (lookupSupply.SupplyKindId == 4 
                || lookupSupply.SupplyKindId == 5
                || lookupSupply.SupplyKindId == 13);
        }

        /// <summary>
        /// False only for a Fertilizer of supply kind 7 with a positive N content and no nitrogen
        /// fertilizer kind; every other supply passes. The component data set and its description
        /// must be present once the first two tests pass.
        /// </summary>
        public static bool HasNitrogenFertilizerKind(LookupSupply lookupSupply)
        {
            bool successFlag = true;

            if (lookupSupply.SupplyCategory == SupplyCategories.Fertilizer
                && lookupSupply.SupplyKindId == 7
                && lookupSupply.FertilizerComponentDataSet.Description.N > 0)
            {
                if (!lookupSupply.NitrogenFertilizerKindId.HasValue)
                {
                    successFlag = false;
                }
            }

            return successFlag;
        }

        #region CheckGetAlert
        /// <summary>
        /// Adds October through February, counting each missing month as 0; for example 80, null,
        /// 60, 70 and 50 give 260, and all missing gives 0, never null.
        /// </summary>
        public static decimal SumPluvioOctoberToFebruary(FertiPlotPluvio pluvio)
        {
            return 0 + pluvio.PluvioOctober.GetValueOrDefault() + pluvio.PluvioNovember.GetValueOrDefault() +
                    pluvio.PluvioDecember.GetValueOrDefault() + pluvio.PluvioJanuary.GetValueOrDefault() +
                    pluvio.PluvioFebruary.GetValueOrDefault();
        }

        /// <summary>
        /// Extends the October–February sum with March and April, missing months again counting as
        /// 0.
        /// </summary>
        public static decimal SumPluvioOctoberToApril(FertiPlotPluvio pluvio)
        {
            return SumPluvioOctoberToFebruary(pluvio) + pluvio.PluvioMarch.GetValueOrDefault() + pluvio.PluvioApril.GetValueOrDefault();
        }

        /// <summary>
        /// Adds a consistency warning when the sowing date is later than 31 December of the harvest
        /// year; without a sowing date nothing is reported. Example: harvest year 2024 and sowing
        /// on 2025-01-10 give the warning, with the limit date as message argument.
        /// </summary>
        public static BusinessResult CheckPPF22(FertiPlot fertiPlot)
        {
            var businessResult = new BusinessResult();
            if (!fertiPlot.FertiPlotDescription.SowingDate.HasValue)
                return businessResult;

            var limiteDate = new DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode, 12, 31);

            if (DateHelper.IsGreaterThan(fertiPlot.FertiPlotDescription.SowingDate.Value, limiteDate))
                businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.SowingDate
                                          , BusinessErrorKindsPV.FieldRef.Consistency
                                          , "Engine.Diagnosis.Fertilizing.Message.TooEarlySowingDateWarning"
                                          , limiteDate);

            return businessResult;
        }

        /// <summary>
        /// verification extistance du coef 16
        /// </summary>
        /// <param name="fertiplot"></param>
        /// <returns></returns>
        public static BusinessResult CheckCoeff16(FertiPlot fertiplot, string fertiCropCode)
        {
            // Warns when the N method is one of the five listed, the ferti crop code is neither
            // JACH1 nor JACH2, a crop is chosen and the harvesting date is still empty; the
            // warning uses the base field kind rather than a consistency kind.
            var businessResult = new BusinessResult();

            if ((string.Equals(fertiplot.FertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.NF))
                || (string.Equals(fertiplot.FertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.HNORMANDIE))
                || (string.Equals(fertiplot.FertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.BRET))
                || (string.Equals(fertiplot.FertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.Forfaitaire))
                || (string.Equals(fertiplot.FertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.ForfaitaireBRET)))
            {
                if (!string.Equals(fertiCropCode, "JACH1") && !string.Equals(fertiCropCode, "JACH2"))
                {
                    if (!fertiplot.FertiPlotDescription.HarvestingDate.HasValue)
                    {
                        if (fertiplot.FertiPlotDescription.CropId.HasValue)
                            businessResult.AddWarning(() => fertiplot.FertiPlotDescription.HarvestingDate
                                                      , BusinessErrorKindsPV.FieldRef.FieldRefBase
                                                      , "Core.Fertilizing.%Activity%.Message.MessageAlerteCOEFF16");
                    }
                }
            }
            return businessResult;
        }
        #endregion

        /// <summary>
        /// Sums the non-null monthly rainfall values, returning null rather than 0 when all twelve
        /// are missing; UpdatePluvioDatasGroupedFertiPlot relies on that null to tell whether any
        /// month was entered. Example: January 40 and March 25 alone give 65.
        /// </summary>
        public static decimal? GetYearPluviometry(FertiPlotPluvio fertiPlotPluvio)
        {
            var monthFigures = new List<decimal?>(12) { fertiPlotPluvio.PluvioJanuary
                , fertiPlotPluvio.PluvioFebruary
                , fertiPlotPluvio.PluvioMarch
                , fertiPlotPluvio.PluvioApril
                , fertiPlotPluvio.PluvioMay
                , fertiPlotPluvio.PluvioJune
                , fertiPlotPluvio.PluvioJuly
                , fertiPlotPluvio.PluvioAugust
                , fertiPlotPluvio.PluvioSeptember
                , fertiPlotPluvio.PluvioOctober
                , fertiPlotPluvio.PluvioNovember
                , fertiPlotPluvio.PluvioDecember
            }.Where(item => item != null);

            if (monthFigures.Any())
                return monthFigures.Sum(item => item);
            else
                return null;
        }

        /// <summary>
        /// With onlyResetId false, replaces all six element results with new objects, dropping
        /// computed values; with true the plot is left as it is.
        /// </summary>
        public static void ResetFertiPlotResult(ref FertiPlot fertiPlot, bool onlyResetId)
        {
            if (!onlyResetId)
            {
                fertiPlot.FertiPlotDescription.FertiPlotNResult = new FertiPlotNResult();
                fertiPlot.FertiPlotDescription.FertiPlotPResult = new FertiPlotPResult();
                fertiPlot.FertiPlotDescription.FertiPlotKResult = new FertiPlotKResult();
                fertiPlot.FertiPlotDescription.FertiPlotSResult = new FertiPlotSResult();
                fertiPlot.FertiPlotDescription.FertiPlotMGResult = new FertiPlotMGResult();
                fertiPlot.FertiPlotDescription.FertiPlotCaOResult = new FertiPlotCaOResult();
            }
        }

        /// <summary>
        /// Copie un fertiplot en lui affectant une parcelle passée en paramètre
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="newPlot"></param>
        /// <returns></returns>
        public static FertiPlot GenerateFertiPlotFromCuttedPlot(FertiPlot fertiPlot, Plot newPlot)
        {
            // Works on a DeepCopy, so the source plot keeps its own ids and references.
            var fertiPlotCopy = fertiPlot.DeepCopy();
            // New ids for the copy and, below, its OAD description, so the two plots can be stored
            // side by side.
            fertiPlotCopy.Id = Guid.NewGuid();
            fertiPlotCopy.FertiPlotDescription.PlotId = newPlot.Id;
            fertiPlotCopy.FertiPlotDescription.PlotSupportId = newPlot.PlotDescription.SupportId;

            // Passing true keeps the copied element results as they are.
            ResetFertiPlotResult(ref fertiPlotCopy, true);

            if (fertiPlotCopy.OADDescription != null)
            {
                fertiPlotCopy.OADDescription.Id = Guid.NewGuid();
            }

            return fertiPlotCopy;
        }

        /// <summary>
        /// True when at least one element's main formula is an inclusive-dose formula according to
        /// FertiMethodRule.
        /// </summary>
        public static bool HasRightOnInclusiveDoseBeforeIntakeCropTab(FertiPlot fertiPlot)
        {
            return FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode)
                   || FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode)
                   || FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotKResult.MainFormulaCode)
                   || FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode)
                   || FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode)
                   || FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode);
        }

        /// <summary>
        /// True when at least one of the six elements qualifies for every plot of the collection.
        /// </summary>
        public static bool HasRightOnInclusiveDoseBeforeIntakeCropTab(FertiPlotCollection fertiPlots)
        {
            return HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements.N
                                                  | FertiElements.P
                                                  | FertiElements.K
                                                  | FertiElements.CaO
                                                  | FertiElements.MG
                                                  | FertiElements.S, fertiPlots) != FertiElements.None;
        }

        /// <summary>
        /// Returns the subset of the requested elements whose main formula is an inclusive-dose
        /// formula on all plots. Example: requesting N | P when every plot qualifies for N but one
        /// fails for P gives N. For an empty collection All is true, so every requested element is
        /// returned.
        /// </summary>
        public static FertiElements HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements fertiElements, FertiPlotCollection fertiPlots)
        {
            var elementTreated = FertiElements.None;
            if ((fertiElements & FertiElements.N) == FertiElements.N)
            {
                if (fertiPlots.All(fPlot => FertiMethodRule.IsInclusiveDoseMainFormula(fPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode)))
                    elementTreated |= FertiElements.N;
            }
            if ((fertiElements & FertiElements.P) == FertiElements.P)
            {
                if (fertiPlots.All(fPlot => FertiMethodRule.IsInclusiveDoseMainFormula(fPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode)))
                    elementTreated |= FertiElements.P;
            }
            if ((fertiElements & FertiElements.K) == FertiElements.K)
            {
                if (fertiPlots.All(fPlot => FertiMethodRule.IsInclusiveDoseMainFormula(fPlot.FertiPlotDescription.FertiPlotKResult.MainFormulaCode)))
                    elementTreated |= FertiElements.K;
            }
            if ((fertiElements & FertiElements.MG) == FertiElements.MG)
            {
                if (fertiPlots.All(fPlot => FertiMethodRule.IsInclusiveDoseMainFormula(fPlot.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode)))
                    elementTreated |= FertiElements.MG;
            }
            if ((fertiElements & FertiElements.S) == FertiElements.S)
            {
                if (fertiPlots.All(fPlot => FertiMethodRule.IsInclusiveDoseMainFormula(fPlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode)))
                    elementTreated |= FertiElements.S;
            }
            if ((fertiElements & FertiElements.CaO) == FertiElements.CaO)
            {
                if (fertiPlots.All(fPlot => FertiMethodRule.IsInclusiveDoseMainFormula(fPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode)))
                    elementTreated |= FertiElements.CaO;
            }
            return elementTreated;
        }

        /// <summary>
        /// Verifie si l'avis est clos et si des actions ont bien été genérées.
        /// </summary>
        /// <param name="advice"></param>
        /// <param name="actions"></param>
        public static BusinessResult CheckGenerateFertilizingActions(Common.Advice.Advice advice, ActionCollection actions)
        {
            // A missing or closed advice gives one saving error; otherwise a null or empty action
            // list gives another, so at most one error is reported.
            var businessResult = new BusinessResult();

            if (advice == null || advice.IsClosed == 1)
                businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.SavingError, BusinessViolationLevel.Error, "Core.Fertilizing.InputFertiForm.AdviceClosedMessage");
            else if (actions == null || actions.Count == 0)
                businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.SavingError, BusinessViolationLevel.Error, "Core.Fertilizing.InputFertiForm.NoActionGenerated");

            return businessResult;
        }

        /// <summary>
        /// Compares each plot's CropId with the first plot's and stops at the first difference; the
        /// collection must not be empty and the first plot must have a crop, since Value is read.
        /// </summary>
        public static bool HasSameCrop(FertiPlotCollection fertiPlots)
        {
            var firstCrop = fertiPlots.First().FertiPlotDescription.CropId.Value;
            foreach (var fertiplot in fertiPlots)
            {
                if (!fertiplot.FertiPlotDescription.CropId.IsEqual(firstCrop))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True as soon as any of the six dates is set or a remains data source other than Unknown
        /// is chosen.
        /// </summary>
        public static bool ShouldCheckDates(FertiPlotDescription fertiPlotDescription)
        {
            // Les dates doivent être toutes nulles pour que le message d'erreur ne s'affiche pas sur les dates
            return (fertiPlotDescription.SowingDate.HasValue || fertiPlotDescription.ResiduAnalysisDate.HasValue || fertiPlotDescription.RemainsDataSourceKind != FertiDataSourceKind.Unknown || fertiPlotDescription.HarvestingDate.HasValue || fertiPlotDescription.NBalanceStartingDate.HasValue || fertiPlotDescription.HaulmStrippingDate.HasValue || fertiPlotDescription.RaisingDate.HasValue);
        }

        /// <summary>
        /// With a description, returns false when the OAD id is not Farmstar or the N method is
        /// none of NF, GBRET_GC and HNORMANDIE; a null description skips both tests and gives true.
        /// </summary>
        public static bool HasFarmStarAndNForGRENGCOrHNormandie(FertiPlotDescription fertiPlotDescription, Guid oadFertilizingId)
        {
            Guid farmStarId = new Guid(EnumHelper.GetDataValue(OADValidateFertilizingKind.Farmstar));

            if (fertiPlotDescription != null)
            {
                //Si OAD sélectionné est FARMSTAR
                if (!oadFertilizingId.Equals(farmStarId))
                    return false;

                //Si la méthode de calcul N est NF OU GREN GC OU HNORMANDIE
                if (!FertiMethodRule.IsMethodCode(fertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.NF) 
                    && !FertiMethodRule.IsMethodCode(fertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.GBRET_GC)
                    && !FertiMethodRule.IsMethodCode(fertiPlotDescription.FertiPlotNResult.MethodCode, FertiMethodCode.HNORMANDIE))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True when the id set is non-empty, the crop's ferti botanical species is in it and, if a
        /// season kind code is given, the crop has the same code; a null or empty season code
        /// matches any season.
        /// </summary>
        public static bool BotanicalSpeciesContainsCrop(LookupCrop crop, string fertiCropSeasonKindCode, HashSet<Guid> fertiBotanicalSpeciesId)
        {
            if (fertiBotanicalSpeciesId != null && fertiBotanicalSpeciesId.Count > 0 && crop != null)
            {
                if (crop.FertiBotanicalSpeciesId.HasValue)
                {
                    if (fertiBotanicalSpeciesId.Contains(crop.FertiBotanicalSpeciesId.Value))
                    {
                        return string.IsNullOrEmpty(fertiCropSeasonKindCode) || crop.FertiCropSeasonKindCode == fertiCropSeasonKindCode;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// False only when both yields are given and the current one exceeds the total; equal
        /// values pass. Example: 6 against 8 passes, 9 against 8 fails.
        /// </summary>
        public static bool CheckMeadowFarmingModeYield(decimal? currentYield, decimal? totalYield)
        {
            if (currentYield != null && totalYield != null && currentYield > totalYield)
                return false;

            return true;
        }

        /// <summary>
        /// Each missing field adds its own required error, so a mode missing both gets two.
        /// </summary>
        public static BusinessResult CheckMeadowFarmingMode(MeadowFarmingMode meadowFarmingMode)
        {
            BusinessResult res = new BusinessResult();

            if (meadowFarmingMode.MeadowFarmingModeAppCoeffUseId.IsNullOrEmpty())
                res.AddError(() => meadowFarmingMode.MeadowFarmingModeAppCoeffUseId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.MeadowFarmingModeAppCoeffUseRequiredMessage");
            if (meadowFarmingMode.MeadowFarmingModeYield == null)
                res.AddError(() => meadowFarmingMode.MeadowFarmingModeYield, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.MeadowFarmingModeYieldInputErrorMessage");

            return res;
        }

        /// <summary>
        /// True for the three listed pasture codes; a null code gives false through the
        /// null-conditional comparison.
        /// </summary>
        public static bool MeadowFarmingModeIsPasture(string meadowFarmingModeCode)
        {
            if (meadowFarmingModeCode?.Equals(MeadowFarmingModeCode.FASTROTATIONPASTURE) == true 
                || meadowFarmingModeCode?.Equals(MeadowFarmingModeCode.FREEINTENSIVEPASTURE) == true
                || meadowFarmingModeCode?.Equals(MeadowFarmingModeCode.SLOWROTATIONPASTURE) == true)
                return true;

            return false;
        }

        /// <summary>
        /// 50 for a GBRET prairie method, otherwise 0.
        /// </summary>
        public static decimal GetPermittedDose(string methodCode)
        {
            if (FertiMethodRule.IsGBRETPrairieMethod(methodCode))
                return 50;
            else
                return 0;
        }

        /// <summary>
        /// Without configuration rights any value is accepted; with them a value is required and
        /// must lie between 0 and maxValue inclusive. Example: with maxValue 100, 0 and 100 pass
        /// while 120 and null fail.
        /// </summary>
        public static bool CheckIrrigationValue(RightType rightType, decimal? proposedValue, decimal maxValue)
        {
            if (rightType != RightType.ActivationAndConfiguration)
                return true;

            if (!proposedValue.HasValue)
                return false;

            if (proposedValue.Value < 0 || proposedValue.Value > maxValue)
                return false;

            return true;
        }

        /// <summary>
        /// True only for a non-empty department code, the FarmlandOrFarm attachment, a formula that
        /// is neither GREN, inclusive dose nor F_X_Forfaitaire, and a department outside
        /// GetDepartmentsNotComiferLabeled; the tests run in that order and the first failure
        /// returns false.
        /// </summary>
        public static bool IsComiferLabeled(string mainFormulaCode, string dprtCode, AttachmentKind attachmentKind)
        {
            if (string.IsNullOrEmpty(dprtCode))
                return false;

            if (attachmentKind != AttachmentKind.FarmlandOrFarm)
                return false;

            if (FertiMethodRule.IsGRENMainFormula(mainFormulaCode)
                || FertiMethodRule.IsInclusiveDoseMainFormula(mainFormulaCode)
                || mainFormulaCode == FertiMainFormulaCode.F_X_Forfaitaire)
                return false;

            if (GetDepartmentsNotComiferLabeled().Contains(dprtCode))
                return false;

            return true;
        }

        /// <summary>
        /// A new list on every call; codes are compared as text, so "05" and "2A" must match
        /// exactly, leading zero included.
        /// </summary>
        private static List<string> GetDepartmentsNotComiferLabeled()
        {
            return new List<string>(15) { "29", "22", "56", "35", "23", "87", "19", "05", "04", "84", "13", "83", "06", "2A", "2B" };
        }

        /// <summary>
        /// Deferred query for the plots attached to mainPlotId as secondary plots, excluding the
        /// main plot itself, that use the F_X_GBRET_DEROBEE formula; the filter runs again each
        /// time the result is enumerated.
        /// </summary>
        public static IEnumerable<FertiPlot> GetAllFertiPlotsLinkedInGBretDerobee(Guid mainPlotId, IEnumerable<FertiPlot> fertiPlots)
        {
            return fertiPlots.Where(fp => fp.FertiPlotDescription.MainPlotId == mainPlotId
                                          && fp.FertiPlotDescription.PlotId != mainPlotId
                                          && fp.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE);
        }

        /// <summary>
        /// Only for PPF plot kinds: the first plot on mainPlotId with the F_X_GBRET_GC N formula,
        /// or null.
        /// </summary>
        public static FertiPlot GetMainFertiPlotInGBretGC(PVPlotKinds currentPVPlotKinds, Guid mainPlotId, IEnumerable<FertiPlot> fertiPlots)
        {
            if (currentPVPlotKinds != PVPlotKinds.PPF)
                return null;

            return fertiPlots.FirstOrDefault(fp => fp.FertiPlotDescription.PlotId == mainPlotId && fp.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC);
        }

        /// <summary>
        /// Prefers the GBRET GC plot and falls back to a P or K plot; outside PPF both lookups
        /// return null.
        /// </summary>
        public static FertiPlot GetMainFertiPlotInGBretGCOrPOrK(PVPlotKinds currentPVPlotKinds, Guid mainPlotId, IEnumerable<FertiPlot> fertiPlots)
        {
            return GetMainFertiPlotInGBretGC(currentPVPlotKinds, mainPlotId, fertiPlots) ?? GetMainFertiPlotInPOrK(currentPVPlotKinds, mainPlotId, fertiPlots);
        }

        /// <summary>
        /// First plot on mainPlotId whose P formula is F_X_P or whose K formula is F_X_K, PPF only.
        /// </summary>
        public static FertiPlot GetMainFertiPlotInPOrK(PVPlotKinds currentPVPlotKinds, Guid mainPlotId, IEnumerable<FertiPlot> fertiPlots)
        {
            if (currentPVPlotKinds != PVPlotKinds.PPF)
                return null;

            return fertiPlots.FirstOrDefault(fp => fp.FertiPlotDescription.PlotId == mainPlotId
                                              && (fp.FertiPlotDescription.FertiPlotPResult.MainFormulaCode == FertiMainFormulaCode.F_X_P
                                                  || fp.FertiPlotDescription.FertiPlotKResult.MainFormulaCode == FertiMainFormulaCode.F_X_K));
        }

        /// <summary>
        /// Deferred selection of the plots whose crop, soil kind or city differ from their version
        /// in plotRef; plots missing from plotRef are left out, and Distinct drops repeats by the
        /// Plot type's equality.
        /// </summary>
        public static IEnumerable<Plot> GetPlotsForFertiComputation(Dictionary<Guid, Plot> plotRef, List<Plot> plots)
        {
            var fPlots = plots.Where(item =>
            {
                Plot ref_plot;
                if (plotRef.TryGetValue(item.Id, out ref_plot))
                {
                    return ref_plot.PlotCrop.CropId != item.PlotCrop.CropId
                    || ref_plot.PlotDescription.SoilKindId != item.PlotDescription.SoilKindId
                    || ref_plot.PlotDescription.CityId != item.PlotDescription.CityId;
                }
                else
                    return false;
            }).Distinct();

            return fPlots;
        }

        /// <summary>
        /// Same selection as GetPlotsForFertiComputation with more fields: objective yield and
        /// unit, soil analysis, remains analysis date and harvesting date, plus the sowing date
        /// only when the reference plot has no remains analysis date. Each selected plot then gets
        /// HasMethodChanged from comparing its N method code with the reference.
        /// </summary>
        public static IEnumerable<Plot> GetPlotsForFertiActionComputation(Dictionary<Guid, Plot> plotRef, List<Plot> plots)
        {
            var fPlots = plots.Where(item =>
            {
                Plot ref_plot;
                if (plotRef.TryGetValue(item.Id, out ref_plot))
                {
                    return ref_plot.PlotCrop.CropId != item.PlotCrop.CropId
                    || ref_plot.PlotDescription.SoilKindId != item.PlotDescription.SoilKindId
                    || ref_plot.PlotDescription.CityId != item.PlotDescription.CityId
                    || ref_plot.PlotCrop.ObjectiveYield != item.PlotCrop.ObjectiveYield
                    || ref_plot.PlotCrop.YieldUnitId != item.PlotCrop.YieldUnitId
                    || ref_plot.PlotDescription.SoilAnalysisId != item.PlotDescription.SoilAnalysisId
                    || ref_plot.PlotDescription.RemainsAnalysisDate != item.PlotDescription.RemainsAnalysisDate
                    || ref_plot.PlotCrop.HarvestingDate != item.PlotCrop.HarvestingDate
                    || (ref_plot.PlotDescription.RemainsAnalysisDate == null && ref_plot.PlotCrop.SowingDate != item.PlotCrop.SowingDate);
                }
                else
                    return false;
            }).Distinct();

            // Enumerating the deferred query here runs the filter once, and the returned sequence
            // runs it again for the caller; the flags set here stay on the plot objects.
            // TryGetValue always succeeds because the filter kept only plots found in plotRef.
            foreach (Plot fPlot in fPlots)
            {
                Plot plot;
                plotRef.TryGetValue(fPlot.Id, out plot);
                fPlot.PlotDescription.PlotNResult.HasMethodChanged = fPlot.PlotDescription.PlotNResult.MethodCode != plot.PlotDescription.PlotNResult.MethodCode;
            }

            return fPlots;
        }

        /// <summary>
        /// Plot counterpart of GetFertiPlotResult; None or a combination of flags gives null.
        /// </summary>
        public static PlotResult GetPlotResult(FertiElements fertiElement, Plot plot)
        {
            PlotResult plotResult = null;
            switch (fertiElement)
            {
                case FertiElements.N:
                    plotResult = plot.PlotDescription.PlotNResult;
                    break;
                case FertiElements.P:
                    plotResult = plot.PlotDescription.PlotPResult;
                    break;
                case FertiElements.K:
                    plotResult = plot.PlotDescription.PlotKResult;
                    break;
                case FertiElements.MG:
                    plotResult = plot.PlotDescription.PlotMGResult;
                    break;
                case FertiElements.S:
                    plotResult = plot.PlotDescription.PlotSResult;
                    break;
                case FertiElements.CaO:
                    plotResult = plot.PlotDescription.PlotCaOResult;
                    break;
            }
            return plotResult;
        }

        /// <summary>
        /// Assigns the result for one element; any other value, None included, changes nothing.
        /// </summary>
        public static void SetPlotResult(FertiElements fertiElement, Plot plot, PlotResult value)
        {
            switch (fertiElement)
            {
                case FertiElements.N:
                    plot.PlotDescription.PlotNResult = value;
                    break;
                case FertiElements.P:
                    plot.PlotDescription.PlotPResult = value;
                    break;
                case FertiElements.K:
                    plot.PlotDescription.PlotKResult = value;
                    break;
                case FertiElements.MG:
                    plot.PlotDescription.PlotMGResult = value;
                    break;
                case FertiElements.S:
                    plot.PlotDescription.PlotSResult = value;
                    break;
                case FertiElements.CaO:
                    plot.PlotDescription.PlotCaOResult = value;
                    break;
            }
        }

        /// <summary>
        /// A new result tagged with the plot id and element; it is not attached to the plot, which
        /// SetPlotResult does.
        /// </summary>
        public static PlotResult InitPlotResult(FertiElements fertiElement, Plot plot)
        {
            return new PlotResult()
            {
                PlotId = plot.Id,
                FertiElement = fertiElement
            };
        }

        /// <summary>
        /// False as soon as one element from GetAllFertiElements has no result or a result tagged
        /// None.
        /// </summary>
        public static bool HasPlotResult(Plot plot)
        {
            foreach (var item in FertilizingHelper.GetAllFertiElements())
            {
                PlotResult plotResult = GetPlotResult(item, plot);
                if (plotResult == null ||
                    plotResult.FertiElement == FertiElements.None)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sets HasMethodChanged on each of the six results by comparing FertiMethodId with the
        /// reference plot; all six results must exist on both plots.
        /// </summary>
        public static void VerifyPlotMethodChanges(Plot plot, Plot plotRef)
        {
            plot.PlotDescription.PlotNResult.HasMethodChanged = !plotRef.PlotDescription.PlotNResult.FertiMethodId.Equals(plot.PlotDescription.PlotNResult.FertiMethodId);
            plot.PlotDescription.PlotPResult.HasMethodChanged = !plotRef.PlotDescription.PlotPResult.FertiMethodId.Equals(plot.PlotDescription.PlotPResult.FertiMethodId);
            plot.PlotDescription.PlotKResult.HasMethodChanged = !plotRef.PlotDescription.PlotKResult.FertiMethodId.Equals(plot.PlotDescription.PlotKResult.FertiMethodId);
            plot.PlotDescription.PlotMGResult.HasMethodChanged = !plotRef.PlotDescription.PlotMGResult.FertiMethodId.Equals(plot.PlotDescription.PlotMGResult.FertiMethodId);
            plot.PlotDescription.PlotSResult.HasMethodChanged = !plotRef.PlotDescription.PlotSResult.FertiMethodId.Equals(plot.PlotDescription.PlotSResult.FertiMethodId);
            plot.PlotDescription.PlotCaOResult.HasMethodChanged = !plotRef.PlotDescription.PlotCaOResult.FertiMethodId.Equals(plot.PlotDescription.PlotCaOResult.FertiMethodId);
        }

        /// <summary>
        /// Applies the single-plot overload to each plot in turn.
        /// </summary>
        public static void UpdatePlotChangeMethods(PlotChanges changes, IEnumerable<Plot> plots)
        {
            foreach (var plot in plots)
                UpdatePlotChangeMethods(changes, plot);
        }

        /// <summary>
        /// Copies the method id of every result flagged as changed into the plot's entry in
        /// changes. Null arguments, a plot without an entry or missing results leave everything as
        /// it is, and unflagged elements keep the entry's previous value.
        /// </summary>
        public static void UpdatePlotChangeMethods(PlotChanges changes, Plot plot)
        {
            if (changes == null || plot == null)
                return;

            PlotChange pChange = changes.Get(plot.Id);
            if (pChange == null)
                return;

            if (plot.PlotDescription?.PlotNResult?.HasMethodChanged == true)
                pChange.NMethodId = plot.PlotDescription.PlotNResult.FertiMethodId;
            if (plot.PlotDescription?.PlotPResult?.HasMethodChanged == true)
                pChange.PMethodId = plot.PlotDescription.PlotPResult.FertiMethodId;
            if (plot.PlotDescription?.PlotKResult?.HasMethodChanged == true)
                pChange.KMethodId = plot.PlotDescription.PlotKResult.FertiMethodId;
            if (plot.PlotDescription?.PlotMGResult?.HasMethodChanged == true)
                pChange.MGMethodId = plot.PlotDescription.PlotMGResult.FertiMethodId;
            if (plot.PlotDescription?.PlotSResult?.HasMethodChanged == true)
                pChange.SMethodId = plot.PlotDescription.PlotSResult.FertiMethodId;
            if (plot.PlotDescription?.PlotCaOResult?.HasMethodChanged == true)
                pChange.CaOMethodId = plot.PlotDescription.PlotCaOResult.FertiMethodId;
        }

        /// <summary>
        /// Picks the variety after a crop change. No botanical species on the plot crop gives null;
        /// otherwise a plot variety wins; if the ferti plot crop's species is unknown or differs,
        /// the result is the plot variety, which is null at that point; only the same species keeps
        /// the current variety. Example: species 10 on both with no plot variety keeps the current
        /// id, while 10 against 11 gives null.
        /// </summary>
        public static Guid? GetRefreshedVarietyId(Guid? currentVarietyId, int? fertiPlotCropBotanicalSpeciesId, Guid? plotVarietyId, int? plotCropBotanicalSpeciesId)
        {
            if (plotCropBotanicalSpeciesId == null)
                return null;
            else if (plotVarietyId != null)
                return plotVarietyId;
            else if (fertiPlotCropBotanicalSpeciesId == null || !(plotCropBotanicalSpeciesId.Value.Equals(fertiPlotCropBotanicalSpeciesId.Value)))
                return plotVarietyId;
            else
                return currentVarietyId;
        }

        /// <summary>
        /// Builds the tooltip from yes or no for wheat on wheat, where only 1 counts as yes, and
        /// the three list names, empty when missing. A POOR march crop state appends a second text
        /// after a blank line, which needs a non-null Code.
        /// </summary>
        public static string GetMarchCropStateInfoMessage(int? isWheatOnWheat, LookupFertiListData healthStatus, LookupFertiListData soilStructure, LookupFertiListData waterlogging, LookupFertiListData marchCropState)
        {
            string wonW = (isWheatOnWheat.HasValue && isWheatOnWheat.GetValueOrDefault() == 1)
                          ? ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.Yes")
                          : ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.No");

            string health = healthStatus != null ? healthStatus.Name : string.Empty;
            string soil = soilStructure != null ? soilStructure.Name : string.Empty;
            string water = waterlogging != null ? waterlogging.Name : string.Empty;

            string message = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.MarchCropStateTooltip", new string[] { wonW, health, soil, water });

            if (marchCropState != null && marchCropState.Code.Equals("POOR"))
                message = message + "\n\n" + ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PoorMarchCropStateTooltip");

            return message;
        }

        /// <summary>
        /// True when the main formula is one of the six listed and the crop needs kind is one of
        /// the three variety-based kinds; both codes must be non-null because Equals is called on
        /// them.
        /// </summary>
        public static bool IsVarietyEnabled(string mainFormulaCode, string fertiCropNeedsKindCode)
        {
            return (mainFormulaCode.Equals(FertiMainFormulaCode.F_X_NF)
                || mainFormulaCode.Equals(FertiMainFormulaCode.F_X_CAUCAPSW)
                || mainFormulaCode.Equals(FertiMainFormulaCode.F_X_LOR)
                || mainFormulaCode.Equals(FertiMainFormulaCode.F_X_PCN)
                || mainFormulaCode.Equals(FertiMainFormulaCode.F_X_GBRET_GC)
                || mainFormulaCode.Equals(FertiMainFormulaCode.F_X_Autre_F_Ca))
                && (
                fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPVARIETY)
                || fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPVARDEPT)
                || fertiCropNeedsKindCode.Equals(FertiCropNeedsKind.PROPVARYIELDDEPT)
                );
        }

        /// <summary>
        /// Check the yield total values do not exceed yield attached to FertiPlot
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="yieldUnitConversion"></param>
        /// <returns></returns>
        public static BusinessResult CheckMeadowFarmingModeYields(FertiPlot fertiPlot, decimal? yieldUnitConversion)
        {
            // Applies only to the F_X_CAUPrairie formula, and only when an objective yield and a
            // mode list are present.
            BusinessResult bResult = new BusinessResult();

            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_CAUPrairie)
                return bResult;

            if (fertiPlot.FertiPlotDescription.ObjectiveYield != null && fertiPlot.FertiPlotDescription.MeadowFarmingModes != null)
            {
                // Sum of the mode yields, null yields skipped.
                decimal total = 0;
                foreach (var item in fertiPlot.FertiPlotDescription.MeadowFarmingModes)
                    if (item.MeadowFarmingModeYield != null)
                        total += item.MeadowFarmingModeYield.Value;

                // Compares the sum with objective yield times conversion divided by 1000, both
                // rounded to two decimals, and marks every mode when they differ. Example:
                // objective 8 with conversion 1000 expects 8.00; modes of 3 and 4.5 sum to 7.50,
                // so each mode gets an error. Without a conversion nothing is reported.
                if (yieldUnitConversion != null && Math.Round(total, 2) != Math.Round(fertiPlot.FertiPlotDescription.ObjectiveYield.Value * yieldUnitConversion.Value / 1000, 2))
                    for (int i = 0; i < fertiPlot.FertiPlotDescription.MeadowFarmingModes.Count; i++)
                        bResult.AddError(() => fertiPlot.FertiPlotDescription.MeadowFarmingModes[i].MeadowFarmingModeYield, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.Message.MeadowFarmingModeYieldTotalErrorMessage");
            }

            return bResult;
        }

        /// <summary>
        /// Check if all FertiPlots are in the same Region Level 2
        /// </summary>
        /// <param name="fertiPlots"></param>
        /// <param name="cities"></param>
        /// <returns>True if the current selected Fertiplots are all in the same region level 2</returns>
        public static bool CheckHaveSameRegionLevel2(FertiPlotCollection fertiPlots, Dictionary<string, City> cities)
        {
            // A null or empty collection counts as a single region.
            if (fertiPlots.IsNullOrEmpty())
                return true;

            bool checkRegionLevel = true;
            City preCity;
            // Every plot, the first included, is compared with the first plot's city, stopping at
            // the first different region level 2 code; each city id must be present in cities.
            cities.TryGetValue(fertiPlots.First().FertiPlotDescription.CityId, out preCity);

            foreach (var item in fertiPlots)
            {
                City city;
                cities.TryGetValue(item.FertiPlotDescription.CityId, out city);

                if (preCity.RegionLevel2Code != city.RegionLevel2Code)
                {
                    checkRegionLevel = false;
                    break;
                }
            }

            return checkRegionLevel;
        }

        /// <summary>
        /// Objective yield times conversion divided by 100 times the coefficient. Example: 60 with
        /// conversion 1 and coefficient 0.5 gives 60 / 50 = 1.2. A missing unit or coefficient, or
        /// a zero coefficient, gives null instead of a division by zero.
        /// </summary>
        public static decimal? CalculateTheoricYield(decimal objectiveYield, LookupUnit lookupUnit, LookupFertiListData femaleOccupancyCoeff)
        {
            int percentValue = 100;
            if (lookupUnit != null && femaleOccupancyCoeff != null && femaleOccupancyCoeff.Value != 0)
                return (objectiveYield * lookupUnit.Conversion) / (percentValue * femaleOccupancyCoeff.Value);
            return null;
        }

        /// <summary>
        /// True when any of the six element results is missing or still flagged IsToBeInitialized.
        /// </summary>
        public static bool IsNewFertiPlot(FertiPlot fertiPlot)
        {
            return fertiPlot.FertiPlotDescription.FertiPlotNResult == null || fertiPlot.FertiPlotDescription.FertiPlotNResult.IsToBeInitialized
                || fertiPlot.FertiPlotDescription.FertiPlotPResult == null || fertiPlot.FertiPlotDescription.FertiPlotPResult.IsToBeInitialized
                || fertiPlot.FertiPlotDescription.FertiPlotKResult == null || fertiPlot.FertiPlotDescription.FertiPlotKResult.IsToBeInitialized
                || fertiPlot.FertiPlotDescription.FertiPlotSResult == null || fertiPlot.FertiPlotDescription.FertiPlotSResult.IsToBeInitialized
                || fertiPlot.FertiPlotDescription.FertiPlotMGResult == null || fertiPlot.FertiPlotDescription.FertiPlotMGResult.IsToBeInitialized
                || fertiPlot.FertiPlotDescription.FertiPlotCaOResult == null || fertiPlot.FertiPlotDescription.FertiPlotCaOResult.IsToBeInitialized;
        }

        /// <summary>
        /// Chooses the reset confirmation by count: empty for none, a generic text for one, the
        /// plot names one per line after " - " for two to five, and the count alone for six or
        /// more.
        /// </summary>
        public static string GetReinitializeCurrentAdviceMessage(FertiPlotCollection fertiPlots)
        {
            int cnt = fertiPlots.Count;
            if (cnt == 0)
                return string.Empty;

            string message;
            if (cnt == 1)
            {
                message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ResetOneFertiPlotMessage");
            }
            else if (cnt <= 5)
            {
                string items = "\n - " + string.Join("\n - ", fertiPlots.Select(fp => fp.FertiPlotDescription.Name)) + "\n";
                message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ResetEnumeratedFertiPlotMessage", items);
            }
            else
            {
                message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ResetCountedFertiPlotMessage", new string[] { cnt.ToString(CultureInfo.InvariantCulture) });
            }

            return message;
        }

        /// <summary>
        /// True for the three variety-based needs kinds; null or empty gives false.
        /// </summary>
        public static bool IsFertiBotanicalSpeciesVarietyCropNeedsKind(string fertiCropNeedsKindCode)
        {
            if (string.IsNullOrEmpty(fertiCropNeedsKindCode))
                return false;

            return fertiCropNeedsKindCode == FertiCropNeedsKind.PROPVARIETY || fertiCropNeedsKindCode == FertiCropNeedsKind.PROPVARDEPT || fertiCropNeedsKindCode == FertiCropNeedsKind.PROPVARYIELDDEPT;
        }

        /// <summary>
        /// order is one-based: 1 returns the first mode, and an empty list or an order above the
        /// count gives null.
        /// </summary>
        public static MeadowFarmingMode GetMeadowFarmingMode(MeadowFarmingModeCollection meadowFarmingModes, int order)
        {
            if (meadowFarmingModes.IsNullOrEmpty() || meadowFarmingModes.Count < order)
                return null;

            return meadowFarmingModes[order - 1];
        }

        /// <summary>
        /// Membership test against FertiDataCode.PasturedFertiCropCodes.
        /// </summary>
        public static bool IsPPFPastureFertilizationSpecies(string fertiCropCode)
        {
            return FertiDataCode.PasturedFertiCropCodes.Contains(fertiCropCode);
        }

        /// <summary>
        /// Compute the element quantity of an organic fertilizer, in organic unit
        /// </summary>
        /// <param name="organicfertilizerQuantity"></param>
        /// <param name="content"></param>
        /// <param name="unitConversion"></param>
        /// <param name="livestockOrigin"></param>
        /// <returns></returns>
        public static decimal ComputeElementQuantityFromOrganicfertilizer(decimal organicfertilizerQuantity, decimal content, decimal unitConversion, decimal livestockOrigin)
        {
            // Quantity times content divided by conversion, times livestockOrigin over 100; a zero
            // conversion returns 0 instead of dividing. Example: 20 × 5 / 1 × 50 / 100 = 50.
            if (unitConversion == 0)
                return 0;
            return organicfertilizerQuantity * content / unitConversion * (livestockOrigin / 100);
        }
        #endregion
    }
}
