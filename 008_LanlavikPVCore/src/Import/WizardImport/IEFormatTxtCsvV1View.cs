namespace Lanlavik.PV.Core.Import.WizardImport
{
    using Lanlavik.PV.Common.Import;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class IEFormatTxtCsvV1View : IEParameterConverterBaseView<IEFormatTxtCsvV1>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View> IEFormatTxtCsvV1ViewInstance = new EntityInstanceProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View>();

        // <summary>The backed property for the CharSys property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, CharSystem> CharSysProperty = new EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, CharSystem>("CharSys");

        // <summary>The backed property for the ColumnSep property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, ColumnSeparator> ColumnSepProperty = new EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, ColumnSeparator>("ColumnSep");

        // <summary>The backed property for the DecimalSep property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, DecimalSeparator> DecimalSepProperty = new EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, DecimalSeparator>("DecimalSep");

        // <summary>The backed property for the FileFormatDate property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, FormatDate> FileFormatDateProperty = new EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, FormatDate>("FileFormatDate");

        // <summary>The backed property for the StringSep property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, StringSeparator> StringSepProperty = new EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, StringSeparator>("StringSep");

        // <summary>The backed property for the IsFirstRowHeader property. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, bool?> IsFirstRowHeaderProperty = new EntityValueProperty<IEFormatTxtCsvV1, IEFormatTxtCsvV1View, bool?>("IsFirstRowHeader");

        // <summary>Gets or sets the CharSys property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CharSystem CharSys
        {
            get
            {
                return this.GetValue<CharSystem>(IEFormatTxtCsvV1View.CharSysProperty);
            }
            set
            {
                this.SetValue<CharSystem>(IEFormatTxtCsvV1View.CharSysProperty, value);
            }
        }

        // <summary>Gets or sets the ColumnSep property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ColumnSeparator ColumnSep
        {
            get
            {
                return this.GetValue<ColumnSeparator>(IEFormatTxtCsvV1View.ColumnSepProperty);
            }
            set
            {
                this.SetValue<ColumnSeparator>(IEFormatTxtCsvV1View.ColumnSepProperty, value);
            }
        }

        // <summary>Gets or sets the DecimalSep property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DecimalSeparator DecimalSep
        {
            get
            {
                return this.GetValue<DecimalSeparator>(IEFormatTxtCsvV1View.DecimalSepProperty);
            }
            set
            {
                this.SetValue<DecimalSeparator>(IEFormatTxtCsvV1View.DecimalSepProperty, value);
            }
        }

        // <summary>Gets or sets the FileFormatDate property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FormatDate FileFormatDate
        {
            get
            {
                return this.GetValue<FormatDate>(IEFormatTxtCsvV1View.FileFormatDateProperty);
            }
            set
            {
                this.SetValue<FormatDate>(IEFormatTxtCsvV1View.FileFormatDateProperty, value);
            }
        }

        // <summary>Gets or sets the StringSep property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public StringSeparator StringSep
        {
            get
            {
                return this.GetValue<StringSeparator>(IEFormatTxtCsvV1View.StringSepProperty);
            }
            set
            {
                this.SetValue<StringSeparator>(IEFormatTxtCsvV1View.StringSepProperty, value);
            }
        }

        // <summary>Gets or sets the IsFirstRowHeader property value. </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsFirstRowHeader
        {
            get
            {
                return this.GetValue<bool?>(IEFormatTxtCsvV1View.IsFirstRowHeaderProperty);
            }
            set
            {
                this.SetValue<bool?>(IEFormatTxtCsvV1View.IsFirstRowHeaderProperty, value);
            }
        }
    }
}
