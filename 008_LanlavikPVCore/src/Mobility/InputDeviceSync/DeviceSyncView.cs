using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Mobility.InputDeviceSync
{
    /// <summary>
    /// Contains the view descriptors of the entity Lanlavik.PV.Common.Mobility.DeviceSync.
    /// </summary>
    public class DeviceSyncView : EntityViewBase<DeviceSync>
    {
        #region Input properties

        #region ServiceAddressForegroundColor
        /// <summary>
        /// Gets the color of the Foreground of the ServiceAddress property.
        /// </summary>
        [DependOn("ServiceAddress")]
        public string ServiceAddressForegroundColor
        {
            get
            {
                if (String.IsNullOrEmpty(ServiceAddress) || String.Equals(ServiceAddress, ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.Disconnected")))
                {
                    return Color.Red.Name;
                }
                return Color.Black.Name;
            }
        }
        #endregion

        #region DeviceSyncViewInstance - universal descriptor
        /// <summary>
        /// Represents the universal descriptor of the entire entity value
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<DeviceSync, DeviceSyncView> DeviceSyncViewInstance = new EntityInstanceProperty<DeviceSync, DeviceSyncView>();
        #endregion

        #region MobileSyncVersionProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the MobileSyncVersion input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DeviceSync, DeviceSyncView, string> MobileSyncVersionProperty = new EntityValueProperty<DeviceSync, DeviceSyncView, string>("MobileSyncVersion");

        /// <summary>
        /// Gets or sets the value for the MobileSyncVersionProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MobileSyncVersion
        {
            get
            {
return base.GetValue<string>(MobileSyncVersionProperty);
            }
            set
            {
                base.SetValue<string>(MobileSyncVersionProperty, value);
            }
        }
        #endregion

        #region QrCodeTextProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the QrCodeText input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DeviceSync, DeviceSyncView, string> QrCodeTextProperty = new EntityValueProperty<DeviceSync, DeviceSyncView, string>("QrCodeText");

        /// <summary>
        /// Gets or sets the value for the QrCodeTextProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string QrCodeText
        {
            get
            {
return base.GetValue<string>(QrCodeTextProperty);
            }
            set
            {
                base.SetValue<string>(QrCodeTextProperty, value);
            }
        }
        #endregion

        #region RadicalApplicationProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the RadicalApplication input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DeviceSync, DeviceSyncView, string> RadicalApplicationProperty = new EntityValueProperty<DeviceSync, DeviceSyncView, string>("RadicalApplication");

        /// <summary>
        /// Gets or sets the value for the RadicalApplicationProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RadicalApplication
        {
            get
            {
return base.GetValue<string>(RadicalApplicationProperty);
            }
            set
            {
                base.SetValue<string>(RadicalApplicationProperty, value);
            }
        }
        #endregion

        #region ServiceAddressProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the ServiceAddress input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DeviceSync, DeviceSyncView, string> ServiceAddressProperty = new EntityValueProperty<DeviceSync, DeviceSyncView, string>("ServiceAddress");

        /// <summary>
        /// Gets or sets the value for the ServiceAddressProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ServiceAddress
        {
            get
            {
return base.GetValue<string>(ServiceAddressProperty);
            }
            set
            {
                base.SetValue<string>(ServiceAddressProperty, value);
            }
        }
        #endregion

        #region ServiceComputerNameProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the ServiceComputerName input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DeviceSync, DeviceSyncView, string> ServiceComputerNameProperty = new EntityValueProperty<DeviceSync, DeviceSyncView, string>("ServiceComputerName");

        /// <summary>
        /// Gets or sets the value for the ServiceComputerNameProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ServiceComputerName
        {
            get
            {
return base.GetValue<string>(ServiceComputerNameProperty);
            }
            set
            {
                base.SetValue<string>(ServiceComputerNameProperty, value);
            }
        }
        #endregion

        #region ServicePortProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the ServicePort input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DeviceSync, DeviceSyncView, string> ServicePortProperty = new EntityValueProperty<DeviceSync, DeviceSyncView, string>("ServicePort");

        /// <summary>
        /// Gets or sets the value for the ServicePortProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ServicePort
        {
            get
            {
return base.GetValue<string>(ServicePortProperty);
            }
            set
            {
                base.SetValue<string>(ServicePortProperty, value);
            }
        }
        #endregion

        #region TechnicalVersionProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the TechnicalVersion input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DeviceSync, DeviceSyncView, string> TechnicalVersionProperty = new EntityValueProperty<DeviceSync, DeviceSyncView, string>("TechnicalVersion");

        /// <summary>
        /// Gets or sets the value for the TechnicalVersionProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string TechnicalVersion
        {
            get
            {
return base.GetValue<string>(TechnicalVersionProperty);
            }
            set
            {
                base.SetValue<string>(TechnicalVersionProperty, value);
            }
        }
        #endregion

        #region SyncSettingsProperty - De type Lanlavik.PV.Common.Settings.SyncSettings
        /// <summary>
        /// Represents the descriptor of view on the SyncSettings input property of the Lanlavik.PV.Common.Mobility.DeviceSync entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<DeviceSync, DeviceSyncView, SyncSettings, SyncSettingsView> SyncSettingsProperty = new EntityReferenceProperty<DeviceSync, DeviceSyncView, SyncSettings, SyncSettingsView>("SyncSettings");

        /// <summary>
        /// Gets the value for the SyncSettingsProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SyncSettingsView SyncSettings
        {
            get
            {
return base.GetValue<SyncSettingsView>(SyncSettingsProperty);
            }
        }
        #endregion

        #endregion

        #region Constructors
        #endregion
    }
}
