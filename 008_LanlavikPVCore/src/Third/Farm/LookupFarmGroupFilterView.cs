using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The filter of the farm group lookup: the companies, the workforce companies and the cities the farm groups are
    /// looked up in, each chosen in a lookup of its own; the names and identifications typed; whether the filter is
    /// shown and the right on the companies that overrides the user's.
    /// </summary>
    public class LookupFarmGroupFilterView : EntityViewBase<LookupFarmGroupFilter>
    {
        /// <summary>
        /// Registers this view as the instance wrapper for a LookupFarmGroupFilter entity.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView> LookupFarmGroupFilterViewInstance = new EntityInstanceProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView>();

        public static readonly EntityListPrimitiveProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, Guid> CompanyIdsProperty = new EntityListPrimitiveProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, Guid>("CompanyIds");

        public static readonly EntityListPrimitiveProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, Guid> CompanyLaborIdsProperty = new EntityListPrimitiveProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, Guid>("CompanyLaborIds");

        public static readonly EntityListPrimitiveProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string> CityIdsProperty = new EntityListPrimitiveProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string>("CityIds");

        public static readonly EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string> NameProperty = new EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string>("Name");

        public static readonly EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string> FarmNameProperty = new EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string>("FarmName");

        public static readonly EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string> FarmCodeProperty = new EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string>("FarmCode");

        public static readonly EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string> FarmNationalIdentificationProperty = new EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string>("FarmNationalIdentification");

        public static readonly EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string> FarmPACIdentificationProperty = new EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, string>("FarmPACIdentification");

        public static readonly EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, bool?> ShowFilterProperty = new EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, bool?>("ShowFilter");

        public static readonly EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, RightType?> CompanyOverrideRightTypeProperty = new EntityValueProperty<LookupFarmGroupFilter, LookupFarmGroupFilterView, RightType?>("CompanyOverrideRightType");

        /// <summary>
        /// Gets or sets the companies the farm groups are looked up in.
        /// </summary>
        public IList<Guid> CompanyIds
        {
            get { return GetValue(CompanyIdsProperty); }
            set { SetValue(CompanyIdsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the workforce companies the farm groups are looked up in.
        /// </summary>
        public IList<Guid> CompanyLaborIds
        {
            get { return GetValue(CompanyLaborIdsProperty); }
            set { SetValue(CompanyLaborIdsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the cities the farm groups are looked up in.
        /// </summary>
        public IList<string> CityIds
        {
            get { return GetValue(CityIdsProperty); }
            set { SetValue(CityIdsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the farm group name typed.
        /// </summary>
        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the farm name typed.
        /// </summary>
        public string FarmName
        {
            get { return GetValue(FarmNameProperty); }
            set { SetValue(FarmNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the farm code typed.
        /// </summary>
        public string FarmCode
        {
            get { return GetValue(FarmCodeProperty); }
            set { SetValue(FarmCodeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the farm's national identification typed.
        /// </summary>
        public string FarmNationalIdentification
        {
            get { return GetValue(FarmNationalIdentificationProperty); }
            set { SetValue(FarmNationalIdentificationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the farm's PAC identification typed.
        /// </summary>
        public string FarmPACIdentification
        {
            get { return GetValue(FarmPACIdentificationProperty); }
            set { SetValue(FarmPACIdentificationProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the filter is shown (not told: as the module decides).
        /// </summary>
        public bool? ShowFilter
        {
            get { return GetValue(ShowFilterProperty); }
            set { SetValue(ShowFilterProperty, value); }
        }

        /// <summary>
        /// Gets or sets the right on the companies that overrides the user's (none: the user's own).
        /// </summary>
        public RightType? CompanyOverrideRightType
        {
            get { return GetValue(CompanyOverrideRightTypeProperty); }
            set { SetValue(CompanyOverrideRightTypeProperty, value); }
        }
    }
}
