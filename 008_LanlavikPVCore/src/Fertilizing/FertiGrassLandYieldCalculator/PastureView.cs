/*
 * Wraps a Pasture entity as a bindable view and derives a pasture yield from its stored inputs.
 * Stored values are read and written through static descriptors keyed by property name, while the
 * derived values are get-only and recomputed on every read. Animal need is UGBAmount times 6.20,
 * and available feed is corn plus other feeds plus extra feed. Grass production is the positive
 * part of need minus feed times 1.00, and dividing it by grassland surface gives the average
 * yield. DependOn attributes list the inputs each derived value reads, so a changed input marks
 * the values built on it as changed.
 */
using System;
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Fertilizing;
using permissions = Lanlavik.PV.Core.Fertilizing;
using utils = Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator
{
    #region Pasture view
    public class PastureView : EntityViewBase<Pasture>
    {

        #region Fields

        #region View instance property
        public static readonly EntityInstanceProperty<Pasture, PastureView> PastureViewInstance = new EntityInstanceProperty<Pasture, PastureView>();
        #endregion

        #region Id value property

        public static readonly EntityValueProperty<Pasture, PastureView, Guid> IdProperty = new EntityValueProperty<Pasture, PastureView, Guid>("Id");
        /// <summary>
        /// Id is the only non-nullable stored value. Most decimal? inputs below count as zero when
        /// null in the calculations.
        /// </summary>
        public Guid Id { get { return GetValue<Guid>(IdProperty); } set { SetValue<Guid>(IdProperty, value); } }

        #endregion

        #region UGBAmount value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> UGBAmountProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("UGBAmount");
        public Decimal? UGBAmount { get { return GetValue<Decimal?>(UGBAmountProperty); } set { SetValue<Decimal?>(UGBAmountProperty, value); } }

        #endregion

        #region GrazingUGBAmount value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> GrazingUGBAmountProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("GrazingUGBAmount");
        public Decimal? GrazingUGBAmount { get { return GetValue<Decimal?>(GrazingUGBAmountProperty); } set { SetValue<Decimal?>(GrazingUGBAmountProperty, value); } }

        #endregion

        #region FeedCornSurface value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> FeedCornSurfaceProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("FeedCornSurface");
        public Decimal? FeedCornSurface { get { return GetValue<Decimal?>(FeedCornSurfaceProperty); } set { SetValue<Decimal?>(FeedCornSurfaceProperty, value); } }

        #endregion

        #region AverageYieldCorn value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> AverageYieldCornProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("AverageYieldCorn");
        public Decimal? AverageYieldCorn { get { return GetValue<Decimal?>(AverageYieldCornProperty); } set { SetValue<Decimal?>(AverageYieldCornProperty, value); } }

        #endregion

        #region OtherFeeds list property

        public static readonly EntityListProperty<Pasture, PastureView, OtherFeed, OtherFeedView> OtherFeedsProperty = new EntityListProperty<Pasture, PastureView, OtherFeed, OtherFeedView>("OtherFeeds");
        public ListView<OtherFeedView> OtherFeeds { get { return GetValue<ListView<OtherFeedView>>(OtherFeedsProperty); } }

        #endregion

        #region AverageYieldOtherFeeds value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> AverageYieldOtherFeedsProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("AverageYieldOtherFeeds");
        public Decimal? AverageYieldOtherFeeds { get { return GetValue<Decimal?>(AverageYieldOtherFeedsProperty); } set { SetValue<Decimal?>(AverageYieldOtherFeedsProperty, value); } }

        #endregion

        #region OtherFeedsSurface value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> OtherFeedsSurfaceProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("OtherFeedsSurface");
        public Decimal? OtherFeedsSurface { get { return GetValue<Decimal?>(OtherFeedsSurfaceProperty); } set { SetValue<Decimal?>(OtherFeedsSurfaceProperty, value); } }

        #endregion

        #region OtherFeed value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> OtherFeedProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("OtherFeed");
        public Decimal? OtherFeed { get { return GetValue<Decimal?>(OtherFeedProperty); } set { SetValue<Decimal?>(OtherFeedProperty, value); } }

        #endregion

        #region GrasslandSurface value property

        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> GrasslandSurfaceProperty = new EntityValueProperty<Pasture, PastureView, Decimal?>("GrasslandSurface");
        public Decimal? GrasslandSurface { get { return GetValue<Decimal?>(GrasslandSurfaceProperty); } set { SetValue<Decimal?>(GrasslandSurfaceProperty, value); } }

        #endregion

        #region InputPastureAverageYieldValue value property

        /// <summary>
        /// Stored apart from the computed PastureAverageYieldValue; no code here copies one into
        /// the other.
        /// </summary>
        public static readonly EntityValueProperty<Pasture, PastureView, Decimal?> InputPastureAverageYieldValueProperty = new EntityValueProperty<Pasture, PastureView, decimal?>("InputPastureAverageYieldValue");
        public Decimal? InputPastureAverageYieldValue { get { return GetValue<Decimal?>(InputPastureAverageYieldValueProperty); } set { SetValue<Decimal?>(InputPastureAverageYieldValueProperty, value); } }

        #endregion

        #endregion

        #region Properties

        #region Animals calcul
        /// <summary>
        /// Fixed need per animal unit; with UGBAmount 10, AnimalsNeededValue is 10 x 6.20 = 62.00.
        /// </summary>
        private const decimal _neededPerAnimalValue = 6.20M;
        public decimal NeededPerAnimalValue { get { return _neededPerAnimalValue; } }

        /// <summary>
        /// NeededPerAnimalValue is constant, so in practice only a UGBAmount change alters this
        /// value.
        /// </summary>
        [DependOn("UGBAmount")]
        [DependOn("NeededPerAnimalValue")]
        public decimal AnimalsNeededValue
        {
            get
            {
                // A null UGBAmount counts as zero.
                return (UGBAmount.GetValueOrDefault() * NeededPerAnimalValue);
            }
        }
        #endregion

        #region Feed calcul
        /// <summary>
        /// OtherFeedsTotalQuantity is not listed, so its two inputs are listed instead to mark this
        /// value as changed.
        /// </summary>
        [DependOn("FeedCornSurface")]
        [DependOn("AverageYieldCorn")]
        [DependOn("AverageYieldOtherFeeds")]
        [DependOn("OtherFeedsSurface")]
        [DependOn("OtherFeed")]
        public decimal AvailableFeedValue
        {
            get
            {
                // Corn yield plus other feeds plus extra feed; e.g. 2 x 10 + 3 + 1 = 24. Any null
                // input, including an incomplete other-feeds pair, counts as zero here.
                return FeedCornSurface.GetValueOrDefault() * AverageYieldCorn.GetValueOrDefault() + OtherFeedsTotalQuantity.GetValueOrDefault() + OtherFeed.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Not listed in AvailableFeedValue's DependOn set itself, so its two inputs stand in for
        /// it there.
        /// </summary>
        public Decimal? OtherFeedsTotalQuantity
        {
            get
            {
                var t1 = AverageYieldOtherFeeds;
                var t2 = OtherFeedsSurface;
                Decimal? ret = null;
                // Both factors must be present: 3 x 1 gives 3, but 3 with a null surface gives
                // null rather than 3, which AvailableFeedValue then counts as zero.
                if (t1.HasValue && t2.HasValue)
                {
                    ret = t1 * t2;
                }
                return ret;
            }

        }

        #endregion

        #region Grass production
        /// <summary>
        /// A coefficient of 1.00 leaves grass production equal to the raw feed shortfall.
        /// </summary>
        private const decimal _majoCoefficientLostGrassValue = 1.00M;
        public decimal MajoCoefficientLostGrassValue { get { return _majoCoefficientLostGrassValue; } }

        /// <summary>
        /// Each listed value is itself derived or constant, so changes reach this value through
        /// their own DependOn lists.
        /// </summary>
        [DependOn("AnimalsNeededValue")]
        [DependOn("AvailableFeedValue")]
        [DependOn("MajoCoefficientLostGrassValue")]
        public decimal GrassProductionValue
        {
            get
            {
                // Shortfall of animal need over available feed; e.g. (62 - 24) x 1.00 = 38.
                var result = ((AnimalsNeededValue - AvailableFeedValue) * MajoCoefficientLostGrassValue);
                // A feed surplus or an exact match returns 0, so grass production and the yield
                // computed from it never go negative.
                if(result <= 0)
                {
                    return 0;
                }
                return result;
            }
        }
        #endregion

        #region Pasture average yield calcul

        [DependOn("GrassProductionValue")]
        [DependOn("GrasslandSurface")]
        public decimal PastureAverageYieldValue
        {
            get
            {
                decimal value = 0M;
                // A null surface returns 0 instead of reading Value on an empty nullable.
                if (GrasslandSurface.HasValue)
                {
                    // A zero or negative surface also returns 0, which avoids a division by zero.
                    if (GrasslandSurface.Value > 0)
                    {
                        // E.g. 38 of grass production over a surface of 19 gives 2. Decimal
                        // division keeps the fraction, so 38 over 20 gives 1.9.
                        value = this.GrassProductionValue / this.GrasslandSurface.Value;
                    }
                }
                return value;
            }
        }
        #endregion

        #endregion
    }
    #endregion
}
