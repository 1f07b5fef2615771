using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading.Filter.SpreadingUnitBusinessFilter
{
    /// <summary>
    /// Modèle de vue pour <see cref="SpreadingUnitFilter"/>.
    /// </summary>
    public class SpreadingUnitFilterView : FilterBaseView<SpreadingUnitFilter>
    {
        #region Properties
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SpreadingUnitFilter, SpreadingUnitFilterView> SpreadingUnitFilterViewInstance = new EntityInstanceProperty<SpreadingUnitFilter, SpreadingUnitFilterView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<SpreadingUnitFilter, SpreadingUnitFilterView, AreaFilter, AreaFilterView> AreaProperty = new EntityReferenceProperty<SpreadingUnitFilter, SpreadingUnitFilterView, AreaFilter, AreaFilterView>("Area");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AreaFilterView Area { get { return GetValue(AreaProperty); } }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, string> CityIdsProperty = new EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, string>("CityIds");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<string> CityIds
        {
            get { return GetValue(CityIdsProperty); }
            set { SetValue(CityIdsProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, int> CulturalPracticeIdsProperty = new EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, int>("CulturalPracticeIds");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<int> CulturalPracticeIds
        {
            get { return GetValue(CulturalPracticeIdsProperty); }
            set { SetValue(CulturalPracticeIdsProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, System.Guid> LandLenderIdsProperty = new EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, System.Guid>("LandLenderIds");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> LandLenderIds
        {
            get { return GetValue(LandLenderIdsProperty); }
            set { SetValue(LandLenderIdsProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpreadingUnitFilter, SpreadingUnitFilterView, System.Nullable<HavingGrassingGaps>> HavingGrassingGapProperty = new EntityValueProperty<SpreadingUnitFilter, SpreadingUnitFilterView, System.Nullable<HavingGrassingGaps>>("HavingGrassingGap");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<HavingGrassingGaps> HavingGrassingGap
        {
            get { return GetValue(HavingGrassingGapProperty); }
            set { SetValue(HavingGrassingGapProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, SpreadingAbilities> AbilitiesProperty = new EntityListPrimitiveProperty<SpreadingUnitFilter, SpreadingUnitFilterView, SpreadingAbilities>("Abilities");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<SpreadingAbilities> Abilities
        {
            get { return GetValue(AbilitiesProperty); }
            set { SetValue(AbilitiesProperty, value); }
        }
        #endregion Properties
    }
}
