using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Map.Spreading.InputGroupedSpreadingUnit
{

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public class GroupedSpreadingUnitView : EntityViewBase<GroupedSpreadingUnit>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView> GroupedSpreadingUnitViewInstance = new EntityInstanceProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String> NameProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String>("Name");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<Guid>> LandLenderIdProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<Guid>>("LandLenderId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String> CityIdProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String>("CityId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<Int32>> CulturalPracticeIdProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<Int32>>("CulturalPracticeId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String> CadastralReferencesProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String>("CadastralReferences");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String> IsletReferenceProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String>("IsletReference");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String> CommentProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, String>("Comment");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<Boolean>> GrassingGapProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<Boolean>>("GrassingGap");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<SpreadingAbilities>> AbilityProperty = new EntityValueProperty<GroupedSpreadingUnit, GroupedSpreadingUnitView, Nullable<SpreadingAbilities>>("Ability");
        
        static GroupedSpreadingUnitView()
        {
            NameProperty.MaxLength = 35;
            CadastralReferencesProperty.MaxLength = 100;
            CommentProperty.MaxLength = 500;
            IsletReferenceProperty.MaxLength = IsletView.CodeMaxLength;
            if (IsletView.IsCodeNumericOnly)
            {
                IsletReferenceProperty.FilterChar = "0123456789";
                IsletReferenceProperty.FilterCharMode = FilterCharMode.ValidateAllowed;
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String Name
        {
            get
            {
                return GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> LandLenderId
        {
            get
            {
                return GetValue(LandLenderIdProperty);
            }
            set
            {
                SetValue(LandLenderIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String CityId
        {
            get
            {
                return GetValue(CityIdProperty);
            }
            set
            {
                SetValue(CityIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int32> CulturalPracticeId
        {
            get
            {
                return GetValue(CulturalPracticeIdProperty);
            }
            set
            {
                SetValue(CulturalPracticeIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String CadastralReferences
        {
            get
            {
                return GetValue(CadastralReferencesProperty);
            }
            set
            {
                SetValue(CadastralReferencesProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String IsletReference
        {
            get
            {
                return GetValue(IsletReferenceProperty);
            }
            set
            {
                SetValue(IsletReferenceProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String Comment
        {
            get
            {
                return GetValue(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Boolean> GrassingGap
        {
            get
            {
                return GetValue(GrassingGapProperty);
            }
            set
            {
                SetValue(GrassingGapProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<SpreadingAbilities> Ability
        {
            get
            {
                return GetValue(AbilityProperty);
            }
            set
            {
                SetValue(AbilityProperty, value);
            }
        }
    }
}
