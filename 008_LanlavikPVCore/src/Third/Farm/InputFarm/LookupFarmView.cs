/*
 * Wraps a lookup farm as a view with two stored values, Id and Name, each read and written through
 * its static descriptor with GetValue and SetValue; it has no computed members or lookups.
 */
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
    /// <summary>
    /// Lookup farm view.
    /// </summary>
    public class LookupFarmView : EntityViewBase<LookupFarm>
    {
        /// <summary>
        /// Instance descriptor for this view type, declared like the other views' instance
        /// descriptors, with no handlers attached in this class.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupFarm, LookupFarmView> LookupFarmViewInstance = new EntityInstanceProperty<LookupFarm, LookupFarmView>();

        /// <summary>
        /// The descriptor strings "Id" and "Name" name the LookupFarm members these values are
        /// bound to.
        /// </summary>
        public static readonly EntityValueProperty<LookupFarm, LookupFarmView, System.Guid> IdProperty = new EntityValueProperty<LookupFarm, LookupFarmView, System.Guid>("Id");

        public static readonly EntityValueProperty<LookupFarm, LookupFarmView, string> NameProperty = new EntityValueProperty<LookupFarm, LookupFarmView, string>("Name");

        /// <summary>
        /// Gets or sets the farm identifier.
        /// </summary>
        public System.Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }

            set
            {
                this.SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the farm name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }

            set
            {
                this.SetValue(NameProperty, value);
            }
        }
    }
}
