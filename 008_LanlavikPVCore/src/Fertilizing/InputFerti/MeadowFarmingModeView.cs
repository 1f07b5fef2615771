using System;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>
    /// View of one farming mode of a meadow plot (one of the up to three rows of the ferti plot description): its use
    /// coefficient and its share of the objective yield, as a rate and as a yield, its livestock units and days of
    /// presence. DoNotCheckValue is set while the ferti module spreads the yield over the modes, so that the rows'
    /// values are not checked against each other half-way.
    /// </summary>
    public class MeadowFarmingModeView : EntityViewBase<MeadowFarmingMode>
    {
        public static readonly EntityInstanceProperty<MeadowFarmingMode, MeadowFarmingModeView> MeadowFarmingModeViewInstance = new EntityInstanceProperty<MeadowFarmingMode, MeadowFarmingModeView>();

        public static readonly EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, Guid> MeadowFarmingModeIdProperty = new EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, Guid>(nameof(MeadowFarmingMode.MeadowFarmingModeId));

        public static readonly EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, Guid?> MeadowFarmingModeAppCoeffUseIdProperty = new EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, Guid?>(nameof(MeadowFarmingMode.MeadowFarmingModeAppCoeffUseId));

        public static readonly EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?> MeadowFarmingModeYieldRateProperty = new EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?>(nameof(MeadowFarmingMode.MeadowFarmingModeYieldRate));

        public static readonly EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?> MeadowFarmingModeYieldProperty = new EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?>(nameof(MeadowFarmingMode.MeadowFarmingModeYield));

        public static readonly EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?> LivestockUnitProperty = new EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?>(nameof(MeadowFarmingMode.LivestockUnit));

        public static readonly EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?> MeadowDaysFarmingModeProperty = new EntityValueProperty<MeadowFarmingMode, MeadowFarmingModeView, decimal?>(nameof(MeadowFarmingMode.MeadowDaysFarmingMode));

        public Guid MeadowFarmingModeId
        {
            get { return GetValue(MeadowFarmingModeIdProperty); }
            set { SetValue(MeadowFarmingModeIdProperty, value); }
        }

        /// <summary>The farming mode's use coefficient (a ferti list value).</summary>
        public Guid? MeadowFarmingModeAppCoeffUseId
        {
            get { return GetValue(MeadowFarmingModeAppCoeffUseIdProperty); }
            set { SetValue(MeadowFarmingModeAppCoeffUseIdProperty, value); }
        }

        /// <summary>Share of the plot's objective yield taken by this mode, in %.</summary>
        public decimal? MeadowFarmingModeYieldRate
        {
            get { return GetValue(MeadowFarmingModeYieldRateProperty); }
            set { SetValue(MeadowFarmingModeYieldRateProperty, value); }
        }

        /// <summary>Yield taken by this mode.</summary>
        public decimal? MeadowFarmingModeYield
        {
            get { return GetValue(MeadowFarmingModeYieldProperty); }
            set { SetValue(MeadowFarmingModeYieldProperty, value); }
        }

        public decimal? LivestockUnit
        {
            get { return GetValue(LivestockUnitProperty); }
            set { SetValue(LivestockUnitProperty, value); }
        }

        public decimal? MeadowDaysFarmingMode
        {
            get { return GetValue(MeadowDaysFarmingModeProperty); }
            set { SetValue(MeadowDaysFarmingModeProperty, value); }
        }

        /// <summary>Whether the mode's values are left unchecked (while the module spreads the yield over the modes).</summary>
        public bool DoNotCheckValue { get; set; }
    }
}
