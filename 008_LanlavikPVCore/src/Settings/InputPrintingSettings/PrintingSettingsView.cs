using System;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputPrintingSettings
{
    /// <summary>Entity view object repesenting the entity <see cref="PrintingSettings"/>
    /// with its root entity <see cref="SettingsBase"/>.</summary>
    public class PrintingSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.PrintingSettings>
    {


        /// <summary>Get or set the "LastPdfPath" value of the <see cref="PrintingSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LastPdfPath
        {
            get
            {
                return this.GetValue<string>(PrintingSettingsView.LastPdfPathProperty);
            }
            set
            {
                this.SetValue<string>(PrintingSettingsView.LastPdfPathProperty, value);
            }
        }


        /// <summary>Get or set the "LastMailAddress" value of the <see cref="PrintingSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LastMailAddress
        {
            get
            {
                return this.GetValue<string>(PrintingSettingsView.LastMailAddressProperty);
            }
            set
            {
                this.SetValue<string>(PrintingSettingsView.LastMailAddressProperty, value);
            }
        }


        /// <summary>Get or set the "ThirdId" value of the <see cref="PrintingSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId
        {
            get
            {
                return this.GetValue<System.Guid>(PrintingSettingsView.ThirdIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(PrintingSettingsView.ThirdIdProperty, value);
            }
        }


        /// <summary>Get or set the "LastRptxPath" value of the <see cref="PrintingSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LastRptxPath
        {
            get
            {
                return this.GetValue<string>(PrintingSettingsView.LastRptxPathProperty);
            }
            set
            {
                this.SetValue<string>(PrintingSettingsView.LastRptxPathProperty, value);
            }
        }


        /// <summary>Get or set the "IsPrintingDateDisplayed" value of the <see cref="PrintingSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsPrintingDateDisplayed
        {
            get
            {
                return this.GetValue<Nullable<bool>>(PrintingSettingsView.IsPrintingDateDisplayedProperty);
            }
            set
            {
                this.SetValue<Nullable<bool>>(PrintingSettingsView.IsPrintingDateDisplayedProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintingSettingsView"/> class.
        /// </summary>
        public PrintingSettingsView()
        {
        }


        /// <summary>Represent the actual instance of the entity object wrapped
        /// by this entity view object.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PrintingSettings, PrintingSettingsView> PrintingSettingsViewInstance = new EntityInstanceProperty<PrintingSettings, PrintingSettingsView>();


        /// <summary>Identify the <see cref="PrintingSettingsView.LastPdfPath"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PrintingSettings, PrintingSettingsView, string> LastPdfPathProperty = new EntityValueProperty<PrintingSettings, PrintingSettingsView, string>("LastPdfPath");


        /// <summary>Identify the <see cref="PrintingSettingsView.LastMailAddress"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PrintingSettings, PrintingSettingsView, string> LastMailAddressProperty = new EntityValueProperty<PrintingSettings, PrintingSettingsView, string>("LastMailAddress");


        /// <summary>Identify the <see cref="PrintingSettingsView.ThirdId"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PrintingSettings, PrintingSettingsView, System.Guid> ThirdIdProperty = new EntityValueProperty<PrintingSettings, PrintingSettingsView, System.Guid>("ThirdId");


        /// <summary>Identify the <see cref="PrintingSettingsView.LastRptxPath"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PrintingSettings, PrintingSettingsView, string> LastRptxPathProperty = new EntityValueProperty<PrintingSettings, PrintingSettingsView, string>("LastRptxPath");


        /// <summary>Identify the <see cref="PrintingSettingsView.IsPrintingDateDisplayed"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PrintingSettings, PrintingSettingsView, Nullable<bool>> IsPrintingDateDisplayedProperty = new EntityValueProperty<PrintingSettings, PrintingSettingsView, Nullable<bool>>("IsPrintingDateDisplayed");
    }
}
