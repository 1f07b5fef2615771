/*
 * Presents a farmer that stores only its Id and resolves the phone and display name from
 * LookupThirdDataProvider through the module on each read. Without a module or a matching lookup
 * entry, both return an empty string.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
    /// <summary>
    /// Farmer view.
    /// </summary>
    public class FarmerView : EntityViewBase<Farmer>
    {
        public static readonly EntityInstanceProperty<Farmer, FarmerView> FarmerViewInstance = new EntityInstanceProperty<Farmer, FarmerView>();

        /// <summary>
        /// The Id value that both computed getters use as the key for their lookup.
        /// </summary>
        public static readonly EntityValueProperty<Farmer, FarmerView, System.Guid> IdProperty = new EntityValueProperty<Farmer, FarmerView, System.Guid>("Id");

        private string _phone;

        /// <summary>
        /// Each read first resets _phone to empty, then fills it with the looked-up MobilePhone
        /// when a module and an entry exist.
        /// </summary>
        [DependOn("Id")]
        public string Phone
        {
            get
            {
                this._phone = string.Empty;
                if (this.Module != null)
                {
                    var lookupThirds = this.Module.InstanceFor<LookupThirdDataProvider>().GetEntity(this.Id);

                    if (lookupThirds != null)
                    {
                        this._phone = lookupThirds.MobilePhone;
                    }
                }

                return this._phone;
            }

            set
            {
                this._phone = value;
            }
        }

        /// <summary>
        /// Joins the name and first name with a space when the first name is non-empty, so Name "N"
        /// and FirstName "F" give "N F"; otherwise it returns the name alone.
        /// </summary>
        [DependOn("Id")]
        public string Name
        {
            get
            {
                if (this.Module != null)
                {
                    var lookupThirds = this.Module.InstanceFor<LookupThirdDataProvider>().GetEntity(this.Id);

                    if (lookupThirds != null)
                    {
                        if (!string.IsNullOrEmpty(lookupThirds.FirstName))
                        {
                            return lookupThirds.Name + " " + lookupThirds.FirstName;
                        }
                        else
                        {
                            return lookupThirds.Name;
                        }
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get or set the farmer identifer.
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
    }
}
