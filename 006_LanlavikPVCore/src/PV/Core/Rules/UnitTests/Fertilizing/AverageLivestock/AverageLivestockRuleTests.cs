/*
 * NUnit tests for AverageLivestockRule.CheckAverageLivestock. They cover a null entity, a null
 * result, and the overall violation level reported for two sample entities built through the
 * positional constructor.
 */
using System;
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
    public class AverageLivestockRuleTests
    {
        /// <summary>
        /// The null check at the start of CheckAverageLivestock is expected to raise
        /// ArgumentNullException. The caught exception is not inspected further.
        /// </summary>
        [Test]
        public void CheckAverageLivestock_WithNullAverageLivestock_ShouldThrowException()
        {
            var rule = new AverageLivestockRule();
            BusinessResult result = new BusinessResult();
            AverageLivestock nullAverageLivestock = null;

            var exception = Assert.Throws<ArgumentNullException>(
                () => rule.CheckAverageLivestock(nullAverageLivestock, result));
        }

        /// <summary>
        /// Passes a null result. With no assertion, the test succeeds whenever the full validation
        /// runs without throwing.
        /// </summary>
        [Test]
        public void CheckAverageLivestock_WithNullBusinessResult_ShouldReturnSuccess()
        {
            var rule = new AverageLivestockRule();
            superTimeStamp sts = new superTimeStamp();
            colAverageLivestockFertilizers colAverage = new colAverageLivestockFertilizers();
            // Adds eight fertilizers, one for each OutputsKind value from 0 to 7.
            for (int i = 0; i < 8; i++)
                colAverage.Add(new AverageLivestockFertilizer(Guid.NewGuid(), Guid.NewGuid(), (OutputsKind)i, 12, 0, sts, 24m, 24m, 0m));
            AverageLivestock averageLivestock = new AverageLivestock(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 0m, 12m, 12m, 0m, null, true, 270m, 94m, 302, 2116, 4.76m, 2.18m, 0m, 0, 0, 0m, sts, colAverage, null, null, null, null, null, null, null);

            rule.CheckAverageLivestock(averageLivestock, null);
        }

        /// <summary>
        /// Expects no violation at all. If the fertilizer collection is empty, the distribution
        /// loop has no entries to flag even though the total is 0.
        /// </summary>
        [Test]
        public void CheckAverageLivestock_WithEmptyPurchasedManuresAndSaleManures_ShouldReturnSuccess()
        {
            var rule = new AverageLivestockRule();
            BusinessResult result = new BusinessResult();
            // Ensure all mandatory fields are set
            AverageLivestock averageLivestock = new AverageLivestock(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 10m, 5m, 7m, 0m, null, true, 90m, 270m, 900, 5000, 0m, 80m, 7000m, 0, 0, 0m, new superTimeStamp(), new colAverageLivestockFertilizers(), null, null, null, null, null, null, null);

            // Act
            rule.CheckAverageLivestock(averageLivestock, result);

            // Assert
            Assert.That((int)result.GlobalLevel, Is.EqualTo((int)BusinessViolationLevel.None));
        }

        /// <summary>
        /// Expects the overall level to reach Error for this entity and its empty fertilizer
        /// collection.
        /// </summary>
        [Test]
        public void CheckAverageLivestock_WithDistributionNotValid_ShouldReturnError()
        {
            var rule = new AverageLivestockRule();
            BusinessResult businessResult = new BusinessResult();
            AverageLivestock averageLivestock = new AverageLivestock(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 10m, 0m, 0m, 7m, null, false, 70m, 230m, 900, 5000, 0m, 80m, 7000m, 0, 0, 0m, new superTimeStamp(), new colAverageLivestockFertilizers(), null, null, null, null, null, null, null);

            rule.CheckAverageLivestock(averageLivestock, businessResult);

            Assert.That((int)businessResult.GlobalLevel, Is.EqualTo((int)BusinessViolationLevel.Error));
        }
    }
}
