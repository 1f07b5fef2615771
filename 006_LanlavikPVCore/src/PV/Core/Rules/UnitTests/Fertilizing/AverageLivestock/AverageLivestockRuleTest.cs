/*
 * NUnit tests for the fortnight helpers of AverageLivestockRule: the shared default
 * initialization, completion of the list to 24 orders, and removal of entries without a duration.
 * Each test builds the same entity through the positional constructor with a fertilizer
 * collection, assigns its FortnightMeadowPresences list, and calls one static rule method before
 * asserting on that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock;
using IW.Main.Tools;
using NUnit.Framework;

namespace PV.Core.Rules.UnitTests.Fertilizing.AverageLivestock
{
    using AverageLivestock = Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock;

    [TestFixture]
    public class AverageLivestockRuleTest
    {
        /// <summary>
        /// Checks that the default initializer applies the 12-means-full-day mapping, then
        /// reapplies it with another value on the same entity.
        /// </summary>
        [Test]
        public void InitializeAllFortnightMeadowPresenceDefaultValue()
        {
            superTimeStamp superTimeStamp = new superTimeStamp();
            colAverageLivestockFertilizers asset = new colAverageLivestockFertilizers();

            // Adds one fertilizer for each OutputsKind value below LocalizedFertilizing, casting
            // the loop index to the enum.
            for (int i = 0; i < (int)OutputsKind.LocalizedFertilizing; i++)
                asset.Add(new AverageLivestockFertilizer(Guid.NewGuid(), Guid.NewGuid(), (OutputsKind)i, 12, (short)0, superTimeStamp, AverageLivestockRule.FullDayDuration, AverageLivestockRule.FullDayDuration, AverageLivestockRule.ZeroDayDuration));

            AverageLivestock averageLivestock = new AverageLivestock(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 10m, 6m, 6m, 0m, null, true, 0.6m, 5.4m, 16, 300, 0.7m, null, 946m, 314, 3760, 626.7m, superTimeStamp, asset, null, null, null, null, null, null, null);
            averageLivestock.FortnightMeadowPresences = new List<FortnightMeadowPresence>();

            // A meadow presence of exactly 12 should set each entry to a full 24-hour day, mark it
            // present, and reset its course time to 0.
            AverageLivestockRule.InitializeAllFortnightMeadowPresenceDefaultValue(averageLivestock, 12);

            averageLivestock.FortnightMeadowPresences.ForEach(item =>
            {
                Assert.IsTrue((item.IsPresentOnFarm));
                Assert.That(item.DailyDurationMeadowPresence.Value, Is.EqualTo(AverageLivestockRule.FullDayDuration));
                Assert.That(item.CourseTime.Value, Is.EqualTo(0));
            });

            // Any value other than 12, here 6, should switch every entry to 0 hours while still
            // marking it present.
            AverageLivestockRule.InitializeAllFortnightMeadowPresenceDefaultValue(averageLivestock, 6);

            averageLivestock.FortnightMeadowPresences.ForEach(item =>
            {
                Assert.IsTrue(item.IsPresentOnFarm);
                Assert.That(item.DailyDurationMeadowPresence.Value, Is.EqualTo(AverageLivestockRule.ZeroDayDuration));
                Assert.That(item.CourseTime.Value, Is.EqualTo(0));
            });
        }

        /// <summary>
        /// Starts with entries for orders 1, 3 and 20. Completion must yield all 24 orders.
        /// </summary>
        [Test]
        public void CompleteFortnightMeadowPresence()
        {
            superTimeStamp superTimeStamp = new superTimeStamp();
            colAverageLivestockFertilizers asset = new colAverageLivestockFertilizers();
            for (int i = 0; i < (int)OutputsKind.LocalizedFertilizing; i++)
                asset.Add(new AverageLivestockFertilizer(Guid.NewGuid(), Guid.NewGuid(), (OutputsKind)i, 12, (short)0, superTimeStamp, AverageLivestockRule.FullDayDuration, AverageLivestockRule.FullDayDuration, AverageLivestockRule.ZeroDayDuration));

            List<FortnightMeadowPresence> fortnightMeadowPresence = new List<FortnightMeadowPresence>();
            fortnightMeadowPresence.Add(new FortnightMeadowPresence(Guid.NewGuid(), 1, true, 24, 0, superTimeStamp));
            fortnightMeadowPresence.Add(new FortnightMeadowPresence(Guid.NewGuid(), 3, true, 24, 0, superTimeStamp));
            fortnightMeadowPresence.Add(new FortnightMeadowPresence(Guid.NewGuid(), 20, true, 0, 0, superTimeStamp));

            AverageLivestock averageLivestock = new AverageLivestock(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 10m, 6m, 6m, 0m, null, true, 0.6m, 5.4m, 16, 300, 0.7m, null, 946m, 314, 3760, 626.7m, superTimeStamp, asset, null, null, null, null, null, null, null);
            averageLivestock.FortnightMeadowPresences = fortnightMeadowPresence;

            AverageLivestockRule.CompleteFortnightMeadowPresence(averageLivestock);

            // After completion, list index equals order minus 1, so entries with orders 1, 3 and
            // 20 sit at indexes 0, 2 and 19.
            Assert.AreEqual(averageLivestock.FortnightMeadowPresences.Count(), 24);
            // Entries that were supplied keep their durations: 24 for orders 1 and 3, and 0 for
            // order 20.
            Assert.AreEqual(averageLivestock.FortnightMeadowPresences[0].DailyDurationMeadowPresence.Value, 24);
            Assert.AreEqual(averageLivestock.FortnightMeadowPresences[2].DailyDurationMeadowPresence.Value, 24);
            Assert.AreEqual(averageLivestock.FortnightMeadowPresences[19].DailyDurationMeadowPresence.Value, 0);
            // Orders 2, 4 and 23 were missing from the input. They are new entries whose duration
            // is expected to be null.
            Assert.IsNull(averageLivestock.FortnightMeadowPresences[1].DailyDurationMeadowPresence);
            Assert.IsNull(averageLivestock.FortnightMeadowPresences[3].DailyDurationMeadowPresence);
            Assert.IsNull(averageLivestock.FortnightMeadowPresences[22].DailyDurationMeadowPresence);
        }

        /// <summary>
        /// Builds three fortnight entries and counts how many remain after entries without a
        /// duration are removed.
        /// </summary>
        [Test]
        public void DeleteUnusedFortnightMeadowPresence()
        {
            superTimeStamp superTimeStamp = new superTimeStamp();
            colAverageLivestockFertilizers asset = new colAverageLivestockFertilizers();
            for (int i = 0; i < (int)OutputsKind.LocalizedFertilizing; i++)
                asset.Add(new AverageLivestockFertilizer(Guid.NewGuid(), Guid.NewGuid(), (OutputsKind)i, 12, (short)0, superTimeStamp, AverageLivestockRule.FullDayDuration, AverageLivestockRule.FullDayDuration, AverageLivestockRule.ZeroDayDuration));

            List<FortnightMeadowPresence> fortnightMeadowPresence = new List<FortnightMeadowPresence>();
            fortnightMeadowPresence.Add(new FortnightMeadowPresence(Guid.NewGuid(), 1, true, 24, 0, superTimeStamp));
            fortnightMeadowPresence.Add(new FortnightMeadowPresence(Guid.NewGuid(), 3, true, 24, 0, superTimeStamp));
            // Order 20 is not present on the farm, so its durations are cleared and the cleanup
            // removes it.
            fortnightMeadowPresence.Add(new FortnightMeadowPresence(Guid.NewGuid(), 20, false, 0, 0, superTimeStamp));

            AverageLivestock averageLivestock = new AverageLivestock(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 10m, 6m, 6m, 0m, null, true, 0.6m, 5.4m, 16, 300, 0.7m, null, 946m, 314, 3760, 626.7m, superTimeStamp, asset, null, null, null, null, null, null, null);

            averageLivestock.FortnightMeadowPresences = fortnightMeadowPresence;
            AverageLivestockRule.DeleteUnusedFortnightMeadowPresence(averageLivestock);

            // Order 20 is removed: deletion depends on a missing duration, which an entry off the
            // farm has.
            Assert.AreEqual(2, averageLivestock.FortnightMeadowPresences.Count());
        }
    }
}
