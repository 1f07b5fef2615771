namespace Lanlavik.PV.Core.Import.WizardImport
{
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class IEParameterConverterBaseView<T> : EntityViewBase<T> where T : IEParameterConverterBase
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, IEParameterConverterBaseView<T>> IEParameterConverterBaseViewInstance = new EntityInstanceProperty<T, IEParameterConverterBaseView<T>>();

        // <summary>The backed property for the DirectoryName property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, IEParameterConverterBaseView<T>, string> DirectoryNameProperty = new EntityValueProperty<T, IEParameterConverterBaseView<T>, string>("DirectoryName");

        // <summary>The backed property for the NeedCallWS property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, IEParameterConverterBaseView<T>, bool?> NeedCallWSProperty = new EntityValueProperty<T, IEParameterConverterBaseView<T>, bool?>("NeedCallWS");

        // <summary>The backed property for the Country property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, IEParameterConverterBaseView<T>, ManagedCountry> CountryProperty = new EntityValueProperty<T, IEParameterConverterBaseView<T>, ManagedCountry>("Country");

        // <summary>The backed property for the DomainClientName property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, IEParameterConverterBaseView<T>, string> DomainClientNameProperty = new EntityValueProperty<T, IEParameterConverterBaseView<T>, string>("DomainClientName");

        // <summary>The backed property for the IEName property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, IEParameterConverterBaseView<T>, string> IENameProperty = new EntityValueProperty<T, IEParameterConverterBaseView<T>, string>("IEName");

        // <summary>Gets or sets the DirectoryName property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DirectoryName
        {
            get
            {
                return this.GetValue<string>(IEParameterConverterBaseView<T>.DirectoryNameProperty);
            }
            set
            {
                this.SetValue<string>(IEParameterConverterBaseView<T>.DirectoryNameProperty, value);
            }
        }

        // <summary>Gets or sets the NeedCallWS property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? NeedCallWS
        {
            get
            {
                return this.GetValue<bool?>(IEParameterConverterBaseView<T>.NeedCallWSProperty);
            }
            set
            {
                this.SetValue<bool?>(IEParameterConverterBaseView<T>.NeedCallWSProperty, value);
            }
        }

        // <summary>Gets or sets the Country property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ManagedCountry Country
        {
            get
            {
                return this.GetValue<ManagedCountry>(IEParameterConverterBaseView<T>.CountryProperty);
            }
            set
            {
                this.SetValue<ManagedCountry>(IEParameterConverterBaseView<T>.CountryProperty, value);
            }
        }

        // <summary>Gets or sets the DomainClientName property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DomainClientName
        {
            get
            {
                return this.GetValue<string>(IEParameterConverterBaseView<T>.DomainClientNameProperty);
            }
            set
            {
                this.SetValue<string>(IEParameterConverterBaseView<T>.DomainClientNameProperty, value);
            }
        }

        // <summary>Gets or sets the IEName property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string IEName
        {
            get
            {
                return this.GetValue<string>(IEParameterConverterBaseView<T>.IENameProperty);
            }
            set
            {
                this.SetValue<string>(IEParameterConverterBaseView<T>.IENameProperty, value);
            }
        }
    }
}
