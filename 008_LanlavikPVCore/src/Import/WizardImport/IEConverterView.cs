namespace Lanlavik.PV.Core.Import.WizardImport
{
    using Lanlavik.IC.Core.Geometries;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;

    public class IEConverterView : EntityViewBase<IEConverter>
    {
        public static readonly ViewValueProperty<IEConverter, IEConverterView, TraceSaveMode> IsSaveOnlyTraceProperty = new ViewValueProperty<IEConverter, IEConverterView, TraceSaveMode>("IsSaveOnlyTrace");
        public static readonly ViewValueProperty<IEConverter, IEConverterView, int> VisualSrsIdProperty = new ViewValueProperty<IEConverter, IEConverterView, int>("VisualSrsId");
        public static readonly ViewValueProperty<IEConverter, IEConverterView, int> VisualSRSCountryIdProperty = new ViewValueProperty<IEConverter, IEConverterView, int>("VisualSRSCountryId");
        public static readonly ViewValueProperty<IEConverter, IEConverterView, Guid> VisualObjectKindIdProperty = new ViewValueProperty<IEConverter, IEConverterView, Guid>("VisualObjectKindId");
        public static readonly ViewValueProperty<IEConverter, IEConverterView, string> VisualColumnNameProperty = new ViewValueProperty<IEConverter, IEConverterView, string>("VisualColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<IEConverter, IEConverterView> IEConverterViewInstance = new EntityInstanceProperty<IEConverter, IEConverterView>();
        // <summary>The backed property for the Id property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEConverter, IEConverterView, Guid> IdProperty = new EntityValueProperty<IEConverter, IEConverterView, Guid>("Id");

        // <summary>The backed property for the AssemblyName property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEConverter, IEConverterView, string> AssemblyNameProperty = new EntityValueProperty<IEConverter, IEConverterView, string>("AssemblyName");

        // <summary>The backed property for the TypeName property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEConverter, IEConverterView, string> TypeNameProperty = new EntityValueProperty<IEConverter, IEConverterView, string>("TypeName");

        // <summary>The backed property for the Version property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEConverter, IEConverterView, string> VersionProperty = new EntityValueProperty<IEConverter, IEConverterView, string>("Version");

        // <summary>The backed property for the SrsId property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEConverter, IEConverterView, string> SrsIdProperty = new EntityValueProperty<IEConverter, IEConverterView, string>("SrsId");

        // <summary>The backed property for the Layer property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEConverter, IEConverterView, string> LayerProperty = new EntityValueProperty<IEConverter, IEConverterView, string>("Layer");

        // <summary>The backed property for the ObjetKind property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEConverter, IEConverterView, GeometryType> ObjetKindProperty = new EntityValueProperty<IEConverter, IEConverterView, GeometryType>("ObjetKind");

        // <summary>The backed property for the IntraPlotParameter property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<IEConverter, IEConverterView, IntraPlotParameters, IntraPlotParametersView> IntraPlotParameterProperty = new EntityReferenceProperty<IEConverter, IEConverterView, IntraPlotParameters, IntraPlotParametersView>("IntraPlotParameter");

        // <summary>The backed property for the BellatroComptaParameters property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<IEConverter, IEConverterView, BellatroComptaParameters, BellatroComptaParametersView> BellatroComptaParametersProperty = new EntityReferenceProperty<IEConverter, IEConverterView, BellatroComptaParameters, BellatroComptaParametersView>("BellatroComptaParameters");

        static IEConverterView()
        {
            ((ValuePropertyDescriptor<IEConverter, IEConverterView, string>)IEConverterView.VisualColumnNameProperty).IsNullable = false;
            ((ValuePropertyDescriptor<IEConverter, IEConverterView, string>)IEConverterView.LayerProperty).IsNullable = false;
        }

        public TraceSaveMode IsSaveOnlyTrace
        {
            get
            {
                return this.GetValue<TraceSaveMode>(IEConverterView.IsSaveOnlyTraceProperty);
            }
            set
            {
                this.SetValue<TraceSaveMode>(IEConverterView.IsSaveOnlyTraceProperty, value);
            }
        }

        public int VisualSrsId
        {
            get
            {
                return this.GetValue<int>(IEConverterView.VisualSrsIdProperty);
            }
            set
            {
                this.SetValue<int>(IEConverterView.VisualSrsIdProperty, value);
            }
        }

        public int VisualSRSCountryId
        {
            get
            {
                return this.GetValue<int>(IEConverterView.VisualSRSCountryIdProperty);
            }
            set
            {
                this.SetValue<int>(IEConverterView.VisualSRSCountryIdProperty, value);
            }
        }

        public Guid VisualObjectKindId
        {
            get
            {
                return this.GetValue<Guid>(IEConverterView.VisualObjectKindIdProperty);
            }
            set
            {
                this.SetValue<Guid>(IEConverterView.VisualObjectKindIdProperty, value);
            }
        }

        public string VisualColumnName
        {
            get
            {
                return this.GetValue<string>(IEConverterView.VisualColumnNameProperty);
            }
            set
            {
                this.SetValue<string>(IEConverterView.VisualColumnNameProperty, value);
            }
        }

        // <summary>Gets or sets the Id property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return this.GetValue<Guid>(IEConverterView.IdProperty);
            }
            set
            {
                this.SetValue<Guid>(IEConverterView.IdProperty, value);
            }
        }

        // <summary>Gets or sets the AssemblyName property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string AssemblyName
        {
            get
            {
                return this.GetValue<string>(IEConverterView.AssemblyNameProperty);
            }
            set
            {
                this.SetValue<string>(IEConverterView.AssemblyNameProperty, value);
            }
        }

        // <summary>Gets or sets the TypeName property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string TypeName
        {
            get
            {
                return this.GetValue<string>(IEConverterView.TypeNameProperty);
            }
            set
            {
                this.SetValue<string>(IEConverterView.TypeNameProperty, value);
            }
        }

        // <summary>Gets or sets the Version property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Version
        {
            get
            {
                return this.GetValue<string>(IEConverterView.VersionProperty);
            }
            set
            {
                this.SetValue<string>(IEConverterView.VersionProperty, value);
            }
        }

        // <summary>Gets or sets the SrsId property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SrsId
        {
            get
            {
                return this.GetValue<string>(IEConverterView.SrsIdProperty);
            }
            set
            {
                this.SetValue<string>(IEConverterView.SrsIdProperty, value);
            }
        }

        // <summary>Gets or sets the Layer property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Layer
        {
            get
            {
                return this.GetValue<string>(IEConverterView.LayerProperty);
            }
            set
            {
                this.SetValue<string>(IEConverterView.LayerProperty, value);
            }
        }

        // <summary>Gets or sets the ObjetKind property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public GeometryType ObjetKind
        {
            get
            {
                return this.GetValue<GeometryType>(IEConverterView.ObjetKindProperty);
            }
            set
            {
                this.SetValue<GeometryType>(IEConverterView.ObjetKindProperty, value);
            }
        }

        // <summary>Gets the IntraPlotParameter property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IntraPlotParametersView IntraPlotParameter
        {
            get
            {
                return this.GetValue<IntraPlotParametersView>(IEConverterView.IntraPlotParameterProperty);
            }
        }

        // <summary>Gets the BellatroComptaParameters property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public BellatroComptaParametersView BellatroComptaParameters
        {
            get
            {
                return this.GetValue<BellatroComptaParametersView>(IEConverterView.BellatroComptaParametersProperty);
            }
        }
    }
}
