/*
 * Wraps a fortnight meadow presence entity in a bindable view, with typed properties that read and
 * write through static property descriptors. The static constructor caps two durations at the
 * full-day value and attaches handlers to the shared descriptors. Any change to IsPresentOnFarm
 * resets both durations, to 0 or to null. When either duration is about to change, a handler
 * checks that CourseTime stays within DailyDurationMeadowPresence and passes a consistency error
 * to CheckBusinessResult. Two computed properties are marked with DependOn for the fields they
 * derive from.
 */
using Lanlavik.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock.InputAverageLivestock
{
    public class FortnightMeadowPresenceView : Windows.Data.EntityViewBase<Common.Fertilizing.AverageLivestock.FortnightMeadowPresence>
    {
        #region Property descriptors

        public static readonly Windows.Data.PropertyDescription.EntityInstanceProperty<
            Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
            FortnightMeadowPresenceView> FortnightMeadowPresenceViewInstance =
                new Windows.Data.PropertyDescription.EntityInstanceProperty<
                    Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                    FortnightMeadowPresenceView>();

        /// <summary>
        /// The string names the entity field this descriptor binds to. Limits and handlers are
        /// attached to these shared static instances, not to each view.
        /// </summary>
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<
            Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
            FortnightMeadowPresenceView,
            short?> FortnightOrderProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<
                    Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                    FortnightMeadowPresenceView,
                    short?>("FortnightOrder");

        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<
            Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
            FortnightMeadowPresenceView,
            bool?> IsPresentOnFarmProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<
                    Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                    FortnightMeadowPresenceView,
                    bool?>("IsPresentOnFarm");

        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<
            Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
            FortnightMeadowPresenceView,
            decimal?> DailyDurationMeadowPresenceProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<
                    Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                    FortnightMeadowPresenceView,
                    decimal?>("DailyDurationMeadowPresence");

        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<
            Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
            FortnightMeadowPresenceView,
            decimal?> CourseTimeProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<
                    Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                    FortnightMeadowPresenceView,
                    decimal?>("CourseTime");
        #endregion

        #region Entity properties

        public short? FortnightOrder
        {
            // Reads and writes go through the descriptor, the same object the static constructor
            // configures.
            get => this.GetValue<short?>(FortnightOrderProperty);
            set => this.SetValue<short?>(FortnightOrderProperty, value);
        }

        public bool? IsPresentOnFarm
        {
            get => this.GetValue<bool?>(IsPresentOnFarmProperty);
            set => this.SetValue<bool?>(IsPresentOnFarmProperty, value);
        }

        public decimal? DailyDurationMeadowPresence
        {
            get => this.GetValue<decimal?>(DailyDurationMeadowPresenceProperty);
            set => this.SetValue<decimal?>(DailyDurationMeadowPresenceProperty, value);
        }

        public decimal? CourseTime
        {
            get => this.GetValue<decimal?>(CourseTimeProperty);
            set => this.SetValue<decimal?>(CourseTimeProperty, value);
        }
        #endregion

        #region Dependent properties

        /// <summary>
        /// Computed from the meadow duration by AverageLivestockRule. DependOn ties it to that
        /// field, and null handling is left to the rule.
        /// </summary>
        [DependOn("DailyDurationMeadowPresence")]
        public decimal? DailyDurationBarnPresence
        {
            get => AverageLivestockRule.ComputeBarnPresenceDuration(this.DailyDurationMeadowPresence);
        }

        [DependOn("IsPresentOnFarm")]
        public RightType IsLockedRightType
        {
            // Only an explicit true unlocks editing. For example, false or null both give
            // RightType.Read.
            get => this.IsPresentOnFarm == true ? RightType.None : RightType.Read;
        }
        #endregion

        #region Static constructor

        /// <summary>
        /// Runs once for the type, so the limits and handlers set here apply to every view
        /// instance.
        /// </summary>
        static FortnightMeadowPresenceView()
        {
            // Neither duration may exceed a full day, and CourseTime gets the same cap below.
            FortnightMeadowPresenceView.DailyDurationMeadowPresenceProperty.MaxValue = AverageLivestockRule.FullDayDuration;
            DailyDurationMeadowPresenceProperty.Changing += DailyDurationMeadowPresenceProperty_Changing;

            // This handler hooks Changed rather than Changing, so it reacts to the value already
            // set instead of vetting a proposal.
            FortnightMeadowPresenceView.IsPresentOnFarmProperty.Changed += IsPresentOnFarmProperty_Changed;

            FortnightMeadowPresenceView.CourseTimeProperty.MaxValue = AverageLivestockRule.FullDayDuration;
            FortnightMeadowPresenceView.CourseTimeProperty.Changing += CourseTimeProperty_Changing;
        }

        private static void CourseTimeProperty_Changing(
            object sender,
            Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<
                Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                FortnightMeadowPresenceView,
                decimal?> e)
        {
            // A fresh, empty result is built on each call and is passed on even when nothing is
            // added.
            var result = new Data.BusinessResult();

            // Clearing CourseTime is refused only when IsPresentOnFarm is true. When it is false
            // or null, null is accepted.
            if (e.ProposedValue == null && e.EntityView.IsPresentOnFarm.HasValue && e.EntityView.IsPresentOnFarm.Value == true)
            {
                e.CancelValue = true;
            }
            else if (e.ProposedValue > e.EntityView.DailyDurationMeadowPresence)
            {
                // The lifted > is false when either side is null, so the check only runs with both
                // values set. For example, a proposed value of 6 against a meadow duration of 4
                // adds this error, but the value is not cancelled here.
                result.EntitiesRef[e.EntityView.Entity].PropertiesRef["CourseTime"]
                    .Violations.Add(
                        Data.BusinessErrorKindsPV.FieldRef.Consistency,
                        Data.BusinessViolationLevel.Error,
                        "Core.Fertilizing.AverageLivestock.Message.CourseTimeFortnightMeadowError");
            }

            e.EntityView.CheckBusinessResult(result);
        }

        private static void DailyDurationMeadowPresenceProperty_Changing(
            object sender,
            Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<
                Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                FortnightMeadowPresenceView,
                decimal?> e)
        {
            var result = new Data.BusinessResult();

            // The same null guard as for CourseTime: the meadow duration can't be cleared while
            // the animal is present.
            if (e.ProposedValue == null && e.EntityView.IsPresentOnFarm.HasValue && e.EntityView.IsPresentOnFarm.Value == true)
            {
                e.CancelValue = true;
            }
            else if (e.ProposedValue < e.EntityView.CourseTime)
            {
                // The error is recorded on CourseTime even though the meadow duration is changing.
                // Both directions of the same rule (CourseTime ≤ meadow duration) therefore report
                // one field and message, for example when the meadow duration drops to 2 while
                // CourseTime is 3.
                result.EntitiesRef[e.EntityView.Entity].PropertiesRef["CourseTime"]
                    .Violations.Add(
                        Data.BusinessErrorKindsPV.FieldRef.Consistency,
                        Data.BusinessViolationLevel.Error,
                        "Core.Fertilizing.AverageLivestock.Message.CourseTimeFortnightMeadowError");
            }

            e.EntityView.CheckBusinessResult(result);
        }

        private static void IsPresentOnFarmProperty_Changed(
            object sender,
            Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<
                Common.Fertilizing.AverageLivestock.FortnightMeadowPresence,
                FortnightMeadowPresenceView,
                bool?> e)
        {
            // True sets both durations to 0. False or null clears both to null. The meadow
            // duration is assigned before CourseTime in both branches.
            if (e.CurrentValue != null && e.CurrentValue.Value == true)
            {
                e.EntityView.DailyDurationMeadowPresence = 0;
                e.EntityView.CourseTime = 0;
            }
            else
            {
                e.EntityView.DailyDurationMeadowPresence = null;
                e.EntityView.CourseTime = null;
            }
        }
        #endregion
    }
}
