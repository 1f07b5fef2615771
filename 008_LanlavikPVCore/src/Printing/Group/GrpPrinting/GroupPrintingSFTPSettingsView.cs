using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;

namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting
{
    public class GroupPrintingSFTPSettingsView : EntityViewBase<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings> 
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView> GroupPrintingSFTPSettingsViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView>();
        
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Guid>("Id");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> LoginProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("Login");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> PasswordProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("Password");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> HostProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("Host");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Nullable<int>> PortProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Nullable<int>>("Port");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string> UploadDirectoryProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, string>("UploadDirectory");

        #endregion
        
        static GroupPrintingSFTPSettingsView()
        {
            ((ValuePropertyDescriptor<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Nullable<int>>)(PortProperty)).MinValue = 1;
            ((ValuePropertyDescriptor<Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView, System.Nullable<int>>)(PortProperty)).MaxValue = 65535;

        }

        #region Properties accessors

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return base.GetValue<System.Guid>(IdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(IdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Login
        {
            get
            {
                return base.GetValue<string>(LoginProperty);
            }
            set
            {
                base.SetValue<string>(LoginProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Password
        {
            get
            {
                return base.GetValue<string>(PasswordProperty);
            }
            set
            {
                base.SetValue<string>(PasswordProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Host
        {
            get
            {
                return base.GetValue<string>(HostProperty);
            }
            set
            {
                base.SetValue<string>(HostProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Port
        {
            get
            {
                return base.GetValue<System.Nullable<int>>(PortProperty);
            }
            set
            {
                base.SetValue<System.Nullable<int>>(PortProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UploadDirectory
        {
            get
            {
                return base.GetValue<string>(UploadDirectoryProperty);
            }
            set
            {
                base.SetValue<string>(UploadDirectoryProperty, value);
            }
        }

        #endregion
    }
}
