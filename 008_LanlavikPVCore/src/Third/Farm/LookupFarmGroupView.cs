using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// A farm group as the farm group lookup lists it.
    /// </summary>
    public class LookupFarmGroupView : EntityViewBase<LookupFarmGroup>
    {
        /// <summary>
        /// Registers this view as the instance wrapper for a LookupFarmGroup entity.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupFarmGroup, LookupFarmGroupView> LookupFarmGroupViewInstance = new EntityInstanceProperty<LookupFarmGroup, LookupFarmGroupView>();

        public static readonly EntityValueProperty<LookupFarmGroup, LookupFarmGroupView, System.Guid> IdProperty = new EntityValueProperty<LookupFarmGroup, LookupFarmGroupView, System.Guid>("Id");

        public static readonly EntityValueProperty<LookupFarmGroup, LookupFarmGroupView, string> NameProperty = new EntityValueProperty<LookupFarmGroup, LookupFarmGroupView, string>("Name");

        /// <summary>
        /// Gets or sets the farm group identifier.
        /// </summary>
        public System.Guid Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the farm group name.
        /// </summary>
        public string Name
        {
            get { return this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }
    }
}
