namespace Lanlavik.PV.Core.Supply.Phyto.PhytoBusinessFilter
{
    /// <summary>
    /// Entité : Paramètres du filtre trt phyto standard
    /// </summary>
    public class PhytoFilterSettingsView : Lanlavik.PV.Core.BusinessFilter.SettingsBaseView<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<int> PhytoKinds
        {
            get
            {
                return GetValue<System.Collections.Generic.IList<int>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Collections.Generic.IList<int>>)PhytoKindsProperty);
            }
            set
            {
                SetValue<System.Collections.Generic.IList<int>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Collections.Generic.IList<int>>)PhytoKindsProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId
        {
            get
            {
                return GetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)ThirdIdProperty);
            }
            set
            {
                SetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)ThirdIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NameFiltering
        {
            get
            {
                return GetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)NameFilteringProperty);
            }
            set
            {
                SetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)NameFilteringProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView> PhytoFilterSettingsViewInstance =
            new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView, int> PhytoKindsProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView, int>("PhytoKinds");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView, System.Guid> ThirdIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView, System.Guid>("ThirdId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView, string> NameFilteringProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.Phyto.PhytoFilterSettings, PhytoFilterSettingsView, string>("NameFiltering");
    }
}
