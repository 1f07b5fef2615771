/*
 * Mirrors a LookupFarmFilter as a bindable view. Every property getter and setter goes through
 * GetValue and SetValue on a static descriptor whose string argument matches the property name.
 * List criteria (company, labor company, city and specification ids) use list-primitive
 * descriptors. Single criteria such as the names, codes, the show flag and a right-type override
 * use value descriptors. The descriptors are static readonly fields, so every view instance shares
 * one set, and renaming a property means changing its descriptor string too.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Rights;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third.Farm;


namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
    public class LookupFarmFilterView : EntityViewBase<LookupFarmFilter>
    {
        /// <summary>
        /// Instance descriptor that pairs LookupFarmFilter with this view type; unlike the other
        /// fields, it is not bound to a named member.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupFarmFilter, LookupFarmFilterView> LookupFarmFilterViewInstance
            = new EntityInstanceProperty<LookupFarmFilter, LookupFarmFilterView>();

        
        /// <summary>
        /// Setting this replaces the whole list through the descriptor. Company ids and labor
        /// company ids are kept as separate Guid lists.
        /// </summary>
        public IList<Guid> CompanyIds
        {
            get { return GetValue(CompanyIdsProperty); }
            set { SetValue(CompanyIdsProperty, value); }
        }
        public static readonly EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, Guid> CompanyIdsProperty
            = new EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, Guid>("CompanyIds");


        public IList<Guid> CompanyLaborIds
        {
            get { return GetValue(CompanyLaborIdsProperty); }
            set { SetValue(CompanyLaborIdsProperty, value); }
        }
        public static readonly EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, Guid> CompanyLaborIdsProperty
            = new EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, Guid>("CompanyLaborIds");


        /// <summary>
        /// City ids are strings rather than Guids, so values from a city source must be passed in
        /// their string form.
        /// </summary>
        public IList<string> CityIds
        {
            get { return GetValue(CityIdsProperty); }
            set { SetValue(CityIdsProperty, value); }
        }
        public static readonly EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, string> CityIdsProperty
            = new EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, string>("CityIds");


        /// <summary>
        /// Nullable, so an unset value stays distinguishable from an explicit false.
        /// </summary>
        public bool? ShowFilter
        {
            get { return GetValue(ShowFilterProperty); }
            set { SetValue(ShowFilterProperty, value); }
        }
        public static readonly EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, bool?> ShowFilterProperty
            = new EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, bool?>("ShowFilter");


        /// <summary>
        /// Also nullable: null leaves no RightType chosen, which differs from setting any enum
        /// member.
        /// </summary>
        public RightType? CompanyOverrideRightType
        {
            get { return GetValue(CompanyOverrideRightTypeProperty); }
            set { SetValue(CompanyOverrideRightTypeProperty, value); }
        }
        public static readonly EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, RightType?> CompanyOverrideRightTypeProperty
            = new EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, RightType?>("CompanyOverrideRightType");


        /// <summary>
        /// The text criteria from here on are plain strings, and no length or character limits are
        /// set on their descriptors.
        /// </summary>
        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        public static readonly EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string> NameProperty
            = new EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string>("Name");


        public string FarmGroupName
        {
            get { return GetValue(FarmGroupNameProperty); }
            set { SetValue(FarmGroupNameProperty, value); }
        }
        public static readonly EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string> FarmGroupNameProperty
            = new EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string>("FarmGroupName");


        public string NationalIdentification
        {
            get { return GetValue(NationalIdentificationProperty); }
            set { SetValue(NationalIdentificationProperty, value); }
        }
        public static readonly EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string> NationalIdentificationProperty
            = new EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string>("NationalIdentification");


        public string PACIdentification
        {
            get { return GetValue(PACIdentificationProperty); }
            set { SetValue(PACIdentificationProperty, value); }
        }
        public static readonly EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string> PACIdentificationProperty
            = new EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string>("PACIdentification");


        /// <summary>
        /// Unlike the Code property in CuadernoInfoView, this descriptor sets no MaxLength, range
        /// or digit filter, so input is not restricted at this level.
        /// </summary>
        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }
        public static readonly EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string> CodeProperty
            = new EntityValueProperty<LookupFarmFilter, LookupFarmFilterView, string>("Code");


        /// <summary>
        /// The last list criterion; like the company lists, it holds Guids and is read and written
        /// as a whole IList.
        /// </summary>
        public IList<Guid> SpecificationIds
        {
            get { return GetValue(SpecificationIdsProperty); }
            set { SetValue(SpecificationIdsProperty, value); }
        }
        public static readonly EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, Guid> SpecificationIdsProperty
            = new EntityListPrimitiveProperty<LookupFarmFilter, LookupFarmFilterView, Guid>("SpecificationIds");
    }
}
