using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third
{
    public class LookupThirdView : LookupEntityView<LookupThird>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupThird, LookupThirdView> LookupThirdViewInstance = new EntityInstanceProperty<LookupThird, LookupThirdView>();
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return GetValue<Guid>(IdProperty);
            }
            set
            {
                SetValue<Guid>(IdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, Guid> IdProperty = new EntityValueProperty<LookupThird, LookupThirdView, Guid>("Id");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue<string>(NameProperty);
            }
            set
            {
                SetValue<string>(NameProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, string> NameProperty = new EntityValueProperty<LookupThird, LookupThirdView, string>("Name");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FirstName
        {
            get
            {
                return GetValue<string>(FirstNameProperty);
            }
            set
            {
                SetValue<string>(FirstNameProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, string> FirstNameProperty = new EntityValueProperty<LookupThird, LookupThirdView, string>("FirstName");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MobilePhone
        {
            get
            {
                return GetValue<string>(MobilePhoneProperty);
            }
            set
            {
                SetValue<string>(MobilePhoneProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, string> MobilePhoneProperty = new EntityValueProperty<LookupThird, LookupThirdView, string>("MobilePhone");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> StartingDate
        {
            get
            {
                return GetValue<Nullable<DateTime>>(StartingDateProperty);
            }
            set
            {
                SetValue<Nullable<DateTime>>(StartingDateProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, Nullable<DateTime>> StartingDateProperty = new EntityValueProperty<LookupThird, LookupThirdView, Nullable<DateTime>>("StartingDate");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> EndingDate
        {
            get
            {
                return GetValue<Nullable<DateTime>>(EndingDateProperty);
            }
            set
            {
                SetValue<Nullable<DateTime>>(EndingDateProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, Nullable<DateTime>> EndingDateProperty = new EntityValueProperty<LookupThird, LookupThirdView, Nullable<DateTime>>("EndingDate");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsVisible
        {
            get
            {
                return GetValue<Nullable<short>>(IsVisibleProperty);
            }
            set
            {
                SetValue<Nullable<short>>(IsVisibleProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, Nullable<short>> IsVisibleProperty = new EntityValueProperty<LookupThird, LookupThirdView, Nullable<short>>("IsVisible");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Category
        {
            get
            {
                return GetValue<string>(CategoryProperty);
            }
            set
            {
                SetValue<string>(CategoryProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, string> CategoryProperty = new EntityValueProperty<LookupThird, LookupThirdView, string>("Category");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FarmLaborKinds FarmLaborKind
        {
            get
            {
                return GetValue<FarmLaborKinds>(FarmLaborKindProperty);
            }
            set
            {
                SetValue<FarmLaborKinds>(FarmLaborKindProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, FarmLaborKinds> FarmLaborKindProperty = new EntityValueProperty<LookupThird, LookupThirdView, FarmLaborKinds>("FarmLaborKind");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> FarmGroupId
        {
            get
            {
                return GetValue<Nullable<Guid>>(FarmGroupIdProperty);
            }
            set
            {
                SetValue<Nullable<Guid>>(FarmGroupIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, Nullable<Guid>> FarmGroupIdProperty = new EntityValueProperty<LookupThird, LookupThirdView, Nullable<Guid>>("FarmGroupId");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ThirdCategories ThirdCategory
        {
            get
            {
                return GetValue<ThirdCategories>(ThirdCategoryProperty);
            }
            set
            {
                SetValue<ThirdCategories>(ThirdCategoryProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, ThirdCategories> ThirdCategoryProperty = new EntityValueProperty<LookupThird, LookupThirdView, ThirdCategories>("ThirdCategory");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NationalIdentification
        {
            get
            {
                return GetValue<string>(NationalIdentificationProperty);
            }
            set
            {
                SetValue<string>(NationalIdentificationProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, string> NationalIdentificationProperty = new EntityValueProperty<LookupThird, LookupThirdView, string>("NationalIdentification");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CountryCodeISO
        {
            get
            {
                return GetValue<string>(CountryCodeISOProperty);
            }
            set
            {
                SetValue<string>(CountryCodeISOProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThird, LookupThirdView, string> CountryCodeISOProperty = new EntityValueProperty<LookupThird, LookupThirdView, string>("CountryCodeISO");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AspectView Aspect
        {
            get
            {
                return GetValue<AspectView>(AspectProperty);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LookupThird, LookupThirdView, Aspect, AspectView> AspectProperty = new EntityReferenceProperty<LookupThird, LookupThirdView, Aspect, AspectView>("Aspect");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ThirdKindView ThirdKind
        {
            get
            {
                return GetValue<ThirdKindView>(ThirdKindProperty);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LookupThird, LookupThirdView, ThirdKind, ThirdKindView> ThirdKindProperty = new EntityReferenceProperty<LookupThird, LookupThirdView, ThirdKind, ThirdKindView>("ThirdKind");
    }
}
