namespace Lanlavik.PV.Core.Supply.Phyto.PhytoBusinessFilter
{
    /// <summary>
    /// Entité : Filtre Produits Phytosanitaires Standards
    /// </summary>
    public class PhytoFilterView : Lanlavik.PV.Core.BusinessFilter.FilterBaseView<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PhytoFilterSettingsView PhytoFilterSettings
        {
            get
            {
                return GetValue<PhytoFilterSettingsView>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<PhytoFilterSettingsView>)PhytoFilterSettingsProperty);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels PhytoInfoLevels
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels>)PhytoInfoLevelsProperty);
            }
            set
            {
                SetValue<Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels>)PhytoInfoLevelsProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)NameProperty);
            }
            set
            {
                SetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)NameProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? NationalSupplyId
        {
            get
            {
                return GetValue<System.Guid?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid?>)NationalSupplyIdProperty);
            }
            set
            {
                SetValue<System.Guid?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid?>)NationalSupplyIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsLocked
        {
            get
            {
                return GetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsLockedProperty);
            }
            set
            {
                SetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsLockedProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> NationalSupplyIds
        {
            get
            {
                return GetValue<System.Collections.Generic.IList<System.Guid>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Collections.Generic.IList<System.Guid>>)NationalSupplyIdsProperty);
            }
            set
            {
                SetValue<System.Collections.Generic.IList<System.Guid>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Collections.Generic.IList<System.Guid>>)NationalSupplyIdsProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView> PhytoFilterViewInstance =
            new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView> PhytoFilterSettingsProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView>("PhytoFilterSettings");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels> PhytoInfoLevelsProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels>("PhytoInfoLevels");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, string> NameProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, string>("Name");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, System.Guid?> NationalSupplyIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, System.Guid?>("NationalSupplyId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, short?> IsLockedProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, short?>("IsLocked");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, System.Guid> NationalSupplyIdsProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilter, PhytoFilterView, System.Guid>("NationalSupplyIds");
    }
}
