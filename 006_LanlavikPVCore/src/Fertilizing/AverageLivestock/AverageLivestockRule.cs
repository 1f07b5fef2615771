/*
 * Applies the business rules for an average livestock entry used in fertilizing. It fills defaults
 * for a new entry, validates required ids, quantity, manure distribution and daily presence hours,
 * and derives barn, meadow and course-time figures from per-fortnight presence records. Validation
 * methods write violations into a BusinessResult, either one passed in or one they create and
 * return. CheckAverageLivestock merges the required-field, quantity and consistency results in
 * that order. The fortnight helpers reshape FortnightMeadowPresences in place by completing it to
 * 24 orders, dropping entries without a duration, or setting every entry to one default, while the
 * month computations only read it.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using IW.Main.Tools;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    using AverageLivestock = Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock;

    /// <summary>
    /// Holds no state of its own. The instance methods and the static helpers all work only on the
    /// AverageLivestock passed in, so one instance can serve any number of entries.
    /// </summary>
    public class AverageLivestockRule
    {
        /// <summary>
        /// Hours in a day. It is the upper bound for a daily meadow duration, the divisor that
        /// turns hours into a fraction of a day, and the value written when meadow presence is
        /// total.
        /// </summary>
        public static readonly decimal FullDayDuration = 24m;
        /// <summary>
        /// Duration used when nothing is spent on the meadow, and the clamp result when a meadow
        /// duration exceeds a full day.
        /// </summary>
        public static readonly decimal ZeroDayDuration = 0m;

        /// <summary>
        /// Prepares a newly created entry. It gives the entry a fresh identity, links it to the
        /// farm and harvest year, and zeroes quantities and nutrient values.
        /// </summary>
        public void InitializeDefaultValues(
            AverageLivestock newAverageLivestock,
            Guid farmId,
            Guid harvestYearId,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(newAverageLivestock, nameof(newAverageLivestock));
            // A new Guid is generated on every call, so re-initializing an existing entry gives it
            // a different identity.
            newAverageLivestock.Id = Guid.NewGuid();
            newAverageLivestock.Quantity = 0.0m;
            // These presence defaults pass CheckPresenceTimeConsistency. Attendance 12 and
            // building 12 are both at the allowed maximum of 12, and meadow 0 does not exceed
            // attendance 12. Course 0 does not exceed meadow 0.
            newAverageLivestock.AttendanceTime = 12m;
            newAverageLivestock.BuildingPresence = 12m;
            newAverageLivestock.MeadowPresence = 0.0m;
            newAverageLivestock.CourseTime = 0.0m;
            newAverageLivestock.FarmId = farmId;
            newAverageLivestock.HarvestYearId = harvestYearId;
            newAverageLivestock.N = 0.0m;
            newAverageLivestock.P = 0.0m;
            newAverageLivestock.K = 0.0m;
            newAverageLivestock.IsLocked = 0;
            // NManageable starts unset, paired with IsNManageableUsed at 0.
            newAverageLivestock.NManageable = null;
            newAverageLivestock.IsNManageableUsed = 0;
            newAverageLivestock.MilkProduction = 7500;
            newAverageLivestock.AverageDailyGain = 1400;
            newAverageLivestock.LiveWeight = 530;
        }

        /// <summary>
        /// Full validation of one entry. Required fields are checked first, then the quantity
        /// range, then distribution and presence consistency. Violations from all three accumulate,
        /// so one call can report several problems at once.
        /// </summary>
        public void CheckAverageLivestock(
            AverageLivestock averageLivestock,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(averageLivestock, nameof(averageLivestock));
            // When no result is supplied, the checks still run, but against a locally created
            // result.
            if (businessResult == null)
                businessResult = new BusinessResult();
            BusinessResult requiredFieldsResult = new BusinessResult();
            // Each stage writes into its own fresh result before being merged. This way the
            // sub-check never receives the caller's object directly.
            this.CheckRequiredFields(averageLivestock, requiredFieldsResult);
            businessResult.Merge(requiredFieldsResult);
            businessResult.Merge(AverageLivestockRule.CheckAverageLivestockQuantity(averageLivestock));
            BusinessResult consistencyResult = new BusinessResult();
            this.CheckAverageLivestockConsistency(averageLivestock, consistencyResult);
            businessResult.Merge(consistencyResult);
        }

        /// <summary>
        /// Requires AnimalCategoryId and FarmId. Both are tested independently, so a missing
        /// category and a missing farm produce two violations.
        /// </summary>
        private void CheckRequiredFields(
            AverageLivestock averageLivestock,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(averageLivestock, nameof(averageLivestock));
            if (businessResult == null)
                businessResult = new BusinessResult();
            // GuidHelper.IsNullOrEmpty decides whether the id counts as missing. The violation is
            // attached to the AnimalCategoryId property of this entity.
            if (GuidHelper.IsNullOrEmpty(averageLivestock.AnimalCategoryId))
                businessResult.EntitiesRef[averageLivestock].PropertiesRef["AnimalCategoryId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.AnimalCategoryIdRequiredError");
            // An early return when FarmId is present. Reaching the next statement therefore means
            // the farm id is missing.
            if (!GuidHelper.IsNullOrEmpty(averageLivestock.FarmId))
                return;
            businessResult.EntitiesRef[averageLivestock].PropertiesRef["FarmId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.FarmIdRequiredError");
        }

        /// <summary>
        /// Accepts quantities from 0 up to but not including 10,000,000. The else-if yields at most
        /// one error. For example, -1 gives the range error, 10000000 gives the too-high error, and
        /// 9999999.99 passes.
        /// </summary>
        private static BusinessResult CheckAverageLivestockQuantity(
          AverageLivestock averageLivestock)
        {
            BusinessResult businessResult = new BusinessResult();
            if (averageLivestock.Quantity < 0.0m)
                businessResult.AddError<decimal>(() => averageLivestock.Quantity, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Fertilizing.AverageLivestock.Message.QuantityRangeError");
            else if (averageLivestock.Quantity >= 10000000M)
                businessResult.AddError<decimal>(() => averageLivestock.Quantity, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Fertilizing.AverageLivestock.Message.QuantityTooHighError");
            return businessResult;
        }

        /// <summary>
        /// Checks that fertilizer distributions add up to exactly 100, then adds the presence-time
        /// checks using the entity's own meadow, attendance and course values.
        /// </summary>
        private void CheckAverageLivestockConsistency(
            AverageLivestock averageLivestock,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(averageLivestock, nameof(averageLivestock));
            if (businessResult == null)
                businessResult = new BusinessResult();
            decimal distributionTotal = 0.0m;
            // Sums Distribution over every fertilizer. For example, 60 and 30 give 90, which
            // fails.
            foreach (AverageLivestockFertilizer livestockFertilizer in averageLivestock.AverageLivestockFertilizers)
                distributionTotal += livestockFertilizer.Distribution;
            // The comparison is exact on decimals. 33.33 three times gives 99.99 and is rejected.
            // With no fertilizers the total is 0, but the loop below has nothing to flag, so no
            // distribution violation appears.
            if (distributionTotal != 100m)
            {
                // The violation is placed on every fertilizer's Distribution property, not only on
                // one, because no single entry can be blamed for a wrong total.
                foreach (AverageLivestockFertilizer livestockFertilizer in averageLivestock.AverageLivestockFertilizers)
                    businessResult.EntitiesRef[averageLivestock].PropertiesRef["AverageLivestockFertilizers"].EntityChildRef[livestockFertilizer].PropertiesRef["Distribution"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.DistributionConsistencyError");
            }
            businessResult.Merge(AverageLivestockRule.CheckPresenceTimeConsistency(averageLivestock, averageLivestock.MeadowPresence, averageLivestock.AttendanceTime, averageLivestock.CourseTime));
        }

        /// <summary>
        /// Validates daily presence hours passed as arguments, while attaching errors to the
        /// matching entity properties through the lambdas. BuildingPresence is the only value read
        /// from the entity itself. Every hour value must lie in 0..12.
        /// </summary>
        public static BusinessResult CheckPresenceTimeConsistency(
            AverageLivestock averageLivestock,
            decimal meadowTime,
            decimal attendanceTime,
            decimal? courseTime)
        {
            // Upper bound for the course time, the same 12 used for the other presence ranges.
            int maxCourseTime = 12;
            BusinessResult businessResult = new BusinessResult();
            if (attendanceTime < 0.0m || attendanceTime > 12m)
                businessResult.AddError<decimal>(() => averageLivestock.AttendanceTime, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AttendanceTimeRangeError");
            // The ordering check runs only when meadow time is in range. Meadow 13 yields just the
            // range error. Attendance 6 with meadow 8 yields the presence consistency error on
            // MeadowPresence.
            if (meadowTime < 0.0m || meadowTime > 12m)
                businessResult.AddError<decimal>(() => averageLivestock.MeadowPresence, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.MeadowPresenceRangeError");
            else if (attendanceTime < meadowTime)
                businessResult.AddError<decimal>(() => averageLivestock.MeadowPresence, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockPresenceConsistencyError");
            if (averageLivestock.BuildingPresence < 0.0m || averageLivestock.BuildingPresence > 12m)
                businessResult.AddError<decimal>(() => averageLivestock.BuildingPresence, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.BuildingPresenceRangeError");
            // A null course time skips both course checks. Otherwise it must be in 0..12 and no
            // greater than meadow time. For example, course 9 with meadow 8 gives CourseTimeError.
            if (courseTime.HasValue)
            {
                if (courseTime.Value < 0.0m || courseTime.Value > maxCourseTime)
                    businessResult.AddError<decimal>(() => averageLivestock.CourseTime, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.CourseTimePresenceConsistencyError");
                else if (meadowTime < courseTime.Value)
                    businessResult.AddError<decimal>(() => averageLivestock.CourseTime, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.CourseTimeError");
            }
            return businessResult;
        }

        /// <summary>
        /// Barn hours are the rest of the day after meadow hours. For example, 10 gives 14, and 30
        /// exceeds a full day and gives 0. A null input makes the lifted comparison false and the
        /// subtraction null, so null is returned.
        /// </summary>
        public static decimal? ComputeBarnPresenceDuration(
            decimal? dailyDurationMeadowPresence)
        {
            return dailyDurationMeadowPresence > AverageLivestockRule.FullDayDuration ? AverageLivestockRule.ZeroDayDuration : AverageLivestockRule.FullDayDuration - dailyDurationMeadowPresence;
        }

        /// <summary>
        /// Converts fortnight records into months on the meadow. Each fortnight present on the farm
        /// adds half a month times the fraction of the day spent on the meadow. For example, two
        /// present fortnights at 12 hours add 0.5*12/24 = 0.25 each, giving 0.5. A null entity or
        /// an empty list gives 0.
        /// </summary>
        public static decimal ComputeMeadowPresenceMonth(AverageLivestock averageLivestock)
        {
            decimal meadowPresenceMonth = 0.0m;
            if (averageLivestock != null && averageLivestock.FortnightMeadowPresences.IsNotNullOrEmpty<FortnightMeadowPresence>())
            {
                foreach (FortnightMeadowPresence fortnightMeadowPresence in averageLivestock.FortnightMeadowPresences)
                {
                    // Fortnights not present on the farm add nothing. A present fortnight with no
                    // duration counts as 0 meadow hours.
                    if (fortnightMeadowPresence.IsPresentOnFarm)
                        meadowPresenceMonth += 0.5m * fortnightMeadowPresence.DailyDurationMeadowPresence.GetValueOrDefault() / AverageLivestockRule.FullDayDuration;
                }
            }
            return meadowPresenceMonth;
        }

        /// <summary>
        /// Complement of ComputeMeadowPresenceMonth. Each present fortnight adds 0.5*(24-d)/24, so
        /// its meadow and barn shares always sum to 0.5. For example, d = 6 adds 0.375. A missing
        /// duration counts as 0 and adds the full 0.5.
        /// </summary>
        public static decimal ComputeBarnPresenceMonth(AverageLivestock averageLivestock)
        {
            decimal barnPresenceMonth = 0.0m;
            if (averageLivestock != null && averageLivestock.FortnightMeadowPresences.IsNotNullOrEmpty<FortnightMeadowPresence>())
            {
                foreach (FortnightMeadowPresence fortnightMeadowPresence in averageLivestock.FortnightMeadowPresences)
                {
                    if (fortnightMeadowPresence.IsPresentOnFarm)
                        barnPresenceMonth += 0.5m * (AverageLivestockRule.FullDayDuration - fortnightMeadowPresence.DailyDurationMeadowPresence.GetValueOrDefault()) / AverageLivestockRule.FullDayDuration;
                }
            }
            return barnPresenceMonth;
        }

        /// <summary>
        /// Same half-month weighting as the meadow figure, applied to each present fortnight's
        /// CourseTime. A missing course time adds nothing.
        /// </summary>
        public static decimal ComputeCourseTimeMonth(AverageLivestock averageLivestock)
        {
            decimal courseTimeMonth = 0.0m;
            if (averageLivestock != null && averageLivestock.FortnightMeadowPresences.IsNotNullOrEmpty<FortnightMeadowPresence>())
            {
                foreach (FortnightMeadowPresence fortnightMeadowPresence in averageLivestock.FortnightMeadowPresences)
                {
                    if (fortnightMeadowPresence.IsPresentOnFarm)
                        courseTimeMonth += 0.5m * fortnightMeadowPresence.CourseTime.GetValueOrDefault() / AverageLivestockRule.FullDayDuration;
                }
            }
            return courseTimeMonth;
        }

        /// <summary>
        /// Rebuilds the list so it holds exactly one entry for each fortnight order 1 to 24, in
        /// order. For each order, Find reuses the first existing entry with that order. Duplicates
        /// and orders outside 1..24 are dropped, and gaps get new entries. The list must not be
        /// null, because Find is called on it.
        /// </summary>
        public static void CompleteFortnightMeadowPresence(AverageLivestock averageLivestock)
        {
            List<FortnightMeadowPresence> completedPresences = new List<FortnightMeadowPresence>(24);
            for (int i = 1; i <= 24; ++i)
            {
                FortnightMeadowPresence fortnightMeadowPresence = averageLivestock.FortnightMeadowPresences.Find(item => item.FortnightOrder == i);
                if (fortnightMeadowPresence == null)
                {
                    fortnightMeadowPresence = new FortnightMeadowPresence();
                    // i never exceeds 24, so the conversion to Int16 cannot overflow.
                    fortnightMeadowPresence.FortnightOrder = Convert.ToInt16(i);
                }
                completedPresences.Add(fortnightMeadowPresence);
            }
            // The entity receives a new list instance. References held to the previous list no
            // longer reflect the entity.
            averageLivestock.FortnightMeadowPresences = completedPresences;
        }

        /// <summary>
        /// Removes every entry whose DailyDurationMeadowPresence is null, whatever its
        /// IsPresentOnFarm flag. Entries with a duration of 0 are kept.
        /// </summary>
        public static void DeleteUnusedFortnightMeadowPresence(AverageLivestock averageLivestock)
        {
            averageLivestock.FortnightMeadowPresences.RemoveAll(item => (!item.DailyDurationMeadowPresence.HasValue));
        }

        /// <summary>
        /// True when at least one entry has a duration, including 0. An empty list gives false.
        /// </summary>
        public static bool HaveUsedFortnightMeadowPresence(AverageLivestock averageLivestock)
        {
            return averageLivestock.FortnightMeadowPresences.Exists(item => item.DailyDurationMeadowPresence.HasValue);
        }

        public static void InitializeAllFortnightMeadowPresenceDefaultValue(AverageLivestock averageLivestock, decimal meadowPresence)
        {
            // Only a meadow presence of exactly 12 maps to a full 24-hour day. Any other value,
            // such as 6 or 11.5, maps to 0 hours.
            decimal dailyPresenceDuration = meadowPresence == 12m ? AverageLivestockRule.FullDayDuration : AverageLivestockRule.ZeroDayDuration;
            // Only existing entries are changed. An empty list stays empty, and no entries are
            // added for missing fortnights.
            foreach (FortnightMeadowPresence fortnightMeadowPresence in averageLivestock.FortnightMeadowPresences)
            {
                fortnightMeadowPresence.IsPresentOnFarm = true;
                fortnightMeadowPresence.DailyDurationMeadowPresence = dailyPresenceDuration;
                fortnightMeadowPresence.CourseTime = 0.0m;
            }
        }

        /// <summary>
        /// Null means nothing entered and passes. A count equal to Quantity passes, and only a
        /// larger one is an error. For example, Quantity 10 with 11 absent fails.
        /// </summary>
        public static BusinessResult CheckAbsentNumberValue(AverageLivestock averageLivestock, decimal? absentNumber)
        {
            BusinessResult businessResult = new BusinessResult();
            if (absentNumber.HasValue && absentNumber.Value > averageLivestock.Quantity)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.AbsentUGB, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockAbsentUGBConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Accepts up to 365 days. 365 passes, 366 fails, and null passes.
        /// </summary>
        public static BusinessResult CheckAbsentDayValue(AverageLivestock averageLivestock, decimal? absentDay)
        {
            int inDay = 365;
            BusinessResult businessResult = new BusinessResult();
            if (absentDay.HasValue && absentDay.Value > inDay)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.AbsentDay, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockDayConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Same rule as CheckAbsentNumberValue, applied to the course-time head count and attached
        /// to CourseTimeNumber.
        /// </summary>
        public static BusinessResult CheckCourseTimeNumberValue(AverageLivestock averageLivestock, decimal? courseTimeNumber)
        {
            BusinessResult businessResult = new BusinessResult();
            if (courseTimeNumber.HasValue && courseTimeNumber.Value > averageLivestock.Quantity)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.CourseTimeNumber, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockAbsentUGBConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Day limit of 365 for course time, with null accepted.
        /// </summary>
        public static BusinessResult CheckCourseTimeDayValue(AverageLivestock averageLivestock, decimal? courseTimeDay)
        {
            int inDay = 365;
            BusinessResult businessResult = new BusinessResult();
            if (courseTimeDay.HasValue && courseTimeDay.Value > inDay)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.CourseTimeDay, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockDayConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Meadow head count may not exceed Quantity. Null passes.
        /// </summary>
        public static BusinessResult CheckMeadowNumberValue(AverageLivestock averageLivestock, decimal? meadowNumber)
        {
            BusinessResult businessResult = new BusinessResult();
            if (meadowNumber.HasValue && meadowNumber.Value > averageLivestock.Quantity)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.MeadowPresenceNumber, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockAbsentUGBConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Meadow days are limited to 365. Null passes.
        /// </summary>
        public static BusinessResult CheckMeadowDayValue(AverageLivestock averageLivestock, decimal? meadowDay)
        {
            int inDay = 365;
            BusinessResult businessResult = new BusinessResult();
            if (meadowDay.HasValue && meadowDay.Value > inDay)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.MeadowPresenceDay, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockDayConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Summering head count may not exceed Quantity. Null passes.
        /// </summary>
        public static BusinessResult CheckSummeringNumberValue(AverageLivestock averageLivestock, decimal? summeringNumber)
        {
            BusinessResult businessResult = new BusinessResult();
            if (summeringNumber.HasValue && summeringNumber.Value > averageLivestock.Quantity)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.SummeringNumber, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockSummeringNumberConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Summering days are limited to 365. The error is attached to SummeringDays.
        /// </summary>
        public static BusinessResult CheckSummeringDayValue(AverageLivestock averageLivestock, decimal? summeringDay)
        {
            int inDay = 365;
            BusinessResult businessResult = new BusinessResult();
            if (summeringDay.HasValue && summeringDay.Value > inDay)
            {
                businessResult.AddError<decimal?>(() => averageLivestock.SummeringDays, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockDayConsistencyError");
            }
            return businessResult;
        }

        /// <summary>
        /// Enforces that each count and its number of days come as a pair. Both must be positive,
        /// or neither may be. The absence pair is checked here, then the course-time, summering and
        /// meadow pairs are merged in.
        /// </summary>
        public static BusinessResult CheckRequiredPERFields(AverageLivestock averageLivestock)
        {
            BusinessResult businessResult = new BusinessResult();

            // Zero and null are treated alike as not given.
            bool isPresenceGiven = averageLivestock.AbsentUGB.HasValue && averageLivestock.AbsentUGB > 0;
            bool isPresenceGivenInDay = averageLivestock.AbsentDay.HasValue && averageLivestock.AbsentDay > 0;
            if (isPresenceGiven != isPresenceGivenInDay)
            {
                // The violation goes on the missing side of the pair. AbsentUGB 5 with AbsentDay
                // null flags AbsentDay, and AbsentUGB 0 with AbsentDay 10 flags AbsentUGB.
                string presenceKind = averageLivestock.AbsentUGB.HasValue && averageLivestock.AbsentUGB.Value > 0 ? "AbsentDay" : "AbsentUGB";
                businessResult.EntitiesRef[averageLivestock].PropertiesRef[presenceKind].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockAbsentsConsistencyError");
            }

            businessResult.Merge(CheckCourseTimeFields(averageLivestock));
            businessResult.Merge(CheckSummeringFields(averageLivestock));
            businessResult.Merge(CheckMeadowFields(averageLivestock));

            return businessResult;
        }

        /// <summary>
        /// Course-time pairing rule. CourseTimeNumber and CourseTimeDay must both be positive or
        /// both be zero or null.
        /// </summary>
        public static BusinessResult CheckCourseTimeFields(AverageLivestock averageLivestock)
        {
            BusinessResult businessResult = new BusinessResult();

            bool isPresenceGiven = averageLivestock.CourseTimeNumber.HasValue && averageLivestock.CourseTimeNumber > 0;
            bool isPresenceGivenInDay = averageLivestock.CourseTimeDay.HasValue && averageLivestock.CourseTimeDay > 0;
            if (isPresenceGiven != isPresenceGivenInDay)
            {
                // The missing partner is flagged. A positive count with no days flags
                // CourseTimeDay.
                string presenceKind = averageLivestock.CourseTimeNumber.HasValue && averageLivestock.CourseTimeNumber.Value > 0 ? "CourseTimeDay" : "CourseTimeNumber";
                businessResult.EntitiesRef[averageLivestock].PropertiesRef[presenceKind].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockCourseTimeConsistencyError");
            }

            return businessResult;
        }

        /// <summary>
        /// Summering pairing rule, with the violation placed on whichever of SummeringNumber and
        /// SummeringDays is not positive.
        /// </summary>
        public static BusinessResult CheckSummeringFields(AverageLivestock averageLivestock)
        {
            BusinessResult businessResult = new BusinessResult();

            bool isPresenceGiven = averageLivestock.SummeringNumber.HasValue && averageLivestock.SummeringNumber > 0;
            bool isPresenceGivenInDay = averageLivestock.SummeringDays.HasValue && averageLivestock.SummeringDays > 0;
            if (isPresenceGiven != isPresenceGivenInDay)
            {
                string presenceKind = averageLivestock.SummeringNumber.HasValue && averageLivestock.SummeringNumber.Value > 0 ? "SummeringDays" : "SummeringNumber";
                businessResult.EntitiesRef[averageLivestock].PropertiesRef[presenceKind].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockSummeringConsistencyError");
            }

            return businessResult;
        }

        /// <summary>
        /// Meadow presence has three linked values, and all of count, days and hours must be
        /// positive or none of them.
        /// </summary>
        public static BusinessResult CheckMeadowFields(AverageLivestock averageLivestock)
        {
            BusinessResult businessResult = new BusinessResult();

            bool isNumberGiven = averageLivestock.MeadowPresenceNumber.HasValue && averageLivestock.MeadowPresenceNumber > 0;
            bool isDayGiven = averageLivestock.MeadowPresenceDay.HasValue && averageLivestock.MeadowPresenceDay > 0;
            bool isHourGiven = averageLivestock.MeadowPresenceHour.HasValue && averageLivestock.MeadowPresenceHour > 0;
            // Either inequality is enough to show the three values disagree. All three given, or
            // none given, passes.
            if (isNumberGiven != isDayGiven || isNumberGiven != isHourGiven)
            {
                // Each missing value gets its own violation. Number 4, day 30 and hour null flags
                // only MeadowPresenceHour.
                if (!isNumberGiven)
                    businessResult.EntitiesRef[averageLivestock].PropertiesRef["MeadowPresenceNumber"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockMeadowPresenceConsistencyError");
                if (!isDayGiven)
                    businessResult.EntitiesRef[averageLivestock].PropertiesRef["MeadowPresenceDay"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockMeadowPresenceConsistencyError");
                if (!isHourGiven)
                    businessResult.EntitiesRef[averageLivestock].PropertiesRef["MeadowPresenceHour"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Fertilizing.AverageLivestock.Message.AverageLivestockMeadowPresenceConsistencyError");
            }

            return businessResult;
        }
    }
}
