/*
 * Wraps an other-supply description entity so it can be bound, and exposes its nullable
 * FarmGroupId. Reads and writes go through the static descriptor and the base class's
 * GetValue/SetValue, not a backing field.
 */
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply.OtherSupply.InputOtherSupply
{
    public class OtherSupplyDescriptionView :
        EntityViewBase<Lanlavik.PV.Common.Supply.OtherSupply.OtherSupplyDescription>
    {
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Supply.OtherSupply.OtherSupplyDescription, OtherSupplyDescriptionView> OtherSupplyDescriptionViewInstance =
            new EntityInstanceProperty<Lanlavik.PV.Common.Supply.OtherSupply.OtherSupplyDescription, OtherSupplyDescriptionView>();

        /// <summary>
        /// The "FarmGroupId" string is the name this descriptor is registered under. Guid? allows a
        /// description with no farm group.
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Supply.OtherSupply.OtherSupplyDescription, OtherSupplyDescriptionView, Guid?> FarmGroupIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Supply.OtherSupply.OtherSupplyDescription, OtherSupplyDescriptionView, Guid?>("FarmGroupId");

        public Guid? FarmGroupId
        {
            get { return GetValue<Guid?>(FarmGroupIdProperty); }
            set { SetValue<Guid?>(FarmGroupIdProperty, value); }
        }
    }
}
