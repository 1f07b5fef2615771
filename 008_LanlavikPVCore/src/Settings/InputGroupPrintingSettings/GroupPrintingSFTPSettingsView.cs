using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputGroupPrintingSettings
{
    /// <summary>Entity view object repesenting the entity <see cref="GroupPrintingSFTPSettings"/>.</summary>
    public class GroupPrintingSFTPSettingsView : EntityViewBase<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings>
    {


        /// <summary>Get or set the "Id" value of the <see cref="GroupPrintingSFTPSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return this.GetValue<System.Guid>(GroupPrintingSFTPSettingsView.IdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(GroupPrintingSFTPSettingsView.IdProperty, value);
            }
        }


        /// <summary>Get or set the "Login" value of the <see cref="GroupPrintingSFTPSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Login
        {
            get
            {
                return this.GetValue<string>(GroupPrintingSFTPSettingsView.LoginProperty);
            }
            set
            {
                this.SetValue<string>(GroupPrintingSFTPSettingsView.LoginProperty, value);
            }
        }


        /// <summary>Get or set the "Password" value of the <see cref="GroupPrintingSFTPSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Password
        {
            get
            {
                return this.GetValue<string>(GroupPrintingSFTPSettingsView.PasswordProperty);
            }
            set
            {
                this.SetValue<string>(GroupPrintingSFTPSettingsView.PasswordProperty, value);
            }
        }


        /// <summary>Get or set the "Host" value of the <see cref="GroupPrintingSFTPSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Host
        {
            get
            {
                return this.GetValue<string>(GroupPrintingSFTPSettingsView.HostProperty);
            }
            set
            {
                this.SetValue<string>(GroupPrintingSFTPSettingsView.HostProperty, value);
            }
        }


        /// <summary>Get or set the "Port" value of the <see cref="GroupPrintingSFTPSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Port
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(GroupPrintingSFTPSettingsView.PortProperty);
            }
            set
            {
                this.SetValue<System.Nullable<int>>(GroupPrintingSFTPSettingsView.PortProperty, value);
            }
        }


        /// <summary>Get or set the "UploadDirectory" value of the <see cref="GroupPrintingSFTPSettings"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UploadDirectory
        {
            get
            {
                return this.GetValue<string>(GroupPrintingSFTPSettingsView.UploadDirectoryProperty);
            }
            set
            {
                this.SetValue<string>(GroupPrintingSFTPSettingsView.UploadDirectoryProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupPrintingSFTPSettingsView"/> class.
        /// </summary>
        public GroupPrintingSFTPSettingsView()
        {
        }


        /// <summary>Represent the actual instance of the entity object wrapped
        /// by this entity view object.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView> GroupPrintingSFTPSettingsViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView>();


        /// <summary>Identify the <see cref="GroupPrintingSFTPSettingsView.Id"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Guid>("Id");


        /// <summary>Identify the <see cref="GroupPrintingSFTPSettingsView.Login"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> LoginProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("Login");


        /// <summary>Identify the <see cref="GroupPrintingSFTPSettingsView.Password"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> PasswordProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("Password");


        /// <summary>Identify the <see cref="GroupPrintingSFTPSettingsView.Host"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> HostProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("Host");


        /// <summary>Identify the <see cref="GroupPrintingSFTPSettingsView.Port"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Nullable<int>> PortProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Nullable<int>>("Port");


        /// <summary>Identify the <see cref="GroupPrintingSFTPSettingsView.UploadDirectory"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> UploadDirectoryProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("UploadDirectory");


        /// <summary>
        /// Initializes static members of the <see cref="GroupPrintingSFTPSettingsView"/> class.
        /// </summary>
        static GroupPrintingSFTPSettingsView()
        {
            GroupPrintingSFTPSettingsView.PortProperty.MinValue = 1;
            GroupPrintingSFTPSettingsView.PortProperty.MaxValue = 65535;
        }
    }
}
