namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
    /// <summary>
    /// Entité : Vue filtre sur substance active
    /// </summary>
    /// <remarks>Documentation complète via la classe / l'interface LookupActiveSubstance</remarks>
    public class LookupActiveSubstanceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance>
    {
        /// <summary>
        /// Retourne la couleur de foreground correspondant associations
        /// </summary>
        /// <value>la couleur de foreground</value>
        public string ReferentialForeground
        {
            get
            {
                return Lanlavik.PV.Common.Lookup.PVLookupHelper.GetForeground(Entity.DataKind == Lanlavik.PV.Common.DataKinds.Association ? (short)1 : (short)0, 1);
            }
        }
        /// <summary>
        /// Retourne le style de police correspondant associations
        /// </summary>
        /// <value>le style de police</value>
        public string ReferentialFontStyle
        {
            get
            {
                return Lanlavik.PV.Common.Lookup.PVLookupHelper.GetReferentialFontStyle(Entity.DataKind == Lanlavik.PV.Common.DataKinds.Association ? (short)1 : (short)0);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)IdProperty);
            }
            set
            {
                SetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)IdProperty, value);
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
        public string Code
        {
            get
            {
                return GetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)CodeProperty);
            }
            set
            {
                SetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)CodeProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.DataKinds DataKind
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.DataKinds>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Common.DataKinds>)DataKindProperty);
            }
            set
            {
                SetValue<Lanlavik.PV.Common.DataKinds>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Common.DataKinds>)DataKindProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MaxPlotQuantity
        {
            get
            {
                return GetValue<decimal?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<decimal?>)MaxPlotQuantityProperty);
            }
            set
            {
                SetValue<decimal?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<decimal?>)MaxPlotQuantityProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MaxPlotQuantityUnitId
        {
            get
            {
                return GetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)MaxPlotQuantityUnitIdProperty);
            }
            set
            {
                SetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)MaxPlotQuantityUnitIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView> LookupActiveSubstanceViewInstance =
            new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, System.Guid> IdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, System.Guid>("Id");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, string> NameProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, string>("Name");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, string> CodeProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, string>("Code");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, Lanlavik.PV.Common.DataKinds> DataKindProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, Lanlavik.PV.Common.DataKinds>("DataKind");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, decimal?> MaxPlotQuantityProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, decimal?>("MaxPlotQuantity");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, System.Guid> MaxPlotQuantityUnitIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstance, LookupActiveSubstanceView, System.Guid>("MaxPlotQuantityUnitId");
    }
}
