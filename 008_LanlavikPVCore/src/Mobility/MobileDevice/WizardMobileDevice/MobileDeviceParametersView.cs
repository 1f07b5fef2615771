using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.MobileDevice;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Mobility.MobileDevice.WizardMobileDevice
{
    /// <summary>
    /// Contains the view descriptors of the entity Lanlavik.PV.Common.Mobility.MobileDevice.MobileDeviceParameters.
    /// </summary>
    public class MobileDeviceParametersView : EntityViewBase<MobileDeviceParameters>
    {
        #region Input properties
        #region MobileDeviceParametersViewInstance - universal descriptor
        /// <summary>
        /// Represents the universal descriptor of the entire entity value
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<MobileDeviceParameters, MobileDeviceParametersView> MobileDeviceParametersViewInstance = new EntityInstanceProperty<MobileDeviceParameters, MobileDeviceParametersView>();
        #endregion

        #region DriveProperty - De type Lanlavik.PV.Common.Mobility.LookupDriveInfo
        /// <summary>
        /// Represents the descriptor of view on the Drive input property of the Lanlavik.PV.Common.Mobility.MobileDevice.MobileDeviceParameters entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<MobileDeviceParameters, MobileDeviceParametersView, LookupDriveInfo, LookupDriveInfoView> DriveProperty = new EntityReferenceProperty<MobileDeviceParameters, MobileDeviceParametersView, LookupDriveInfo, LookupDriveInfoView>("Drive");

        /// <summary>
        /// Gets the value for the DriveProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public LookupDriveInfoView Drive
        {
            get
            {
return base.GetValue<LookupDriveInfoView>(DriveProperty);
            }
        }
        #endregion

        #region DriveIdProperty - De type Nullable<Int32>
        /// <summary>
        /// Represents the descriptor of view on the DriveId input property of the Lanlavik.PV.Common.Mobility.MobileDevice.MobileDeviceParameters entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Nullable<int>> DriveIdProperty = new EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Nullable<int>>("DriveId");

        /// <summary>
        /// Gets or sets the value for the DriveIdProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> DriveId
        {
            get
            {
return base.GetValue<System.Nullable<int>>(DriveIdProperty);
            }
            set
            {
                base.SetValue<System.Nullable<int>>(DriveIdProperty, value);
            }
        }
        #endregion

        #region LetterProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the Letter input property of the Lanlavik.PV.Common.Mobility.MobileDevice.MobileDeviceParameters entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, string> LetterProperty = new EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, string>("Letter");

        /// <summary>
        /// Gets or sets the value for the LetterProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Letter
        {
            get
            {
return base.GetValue<string>(LetterProperty);
            }
            set
            {
                base.SetValue<string>(LetterProperty, value);
            }
        }
        #endregion

        #region TaskPVLogIdsProperty - De type Liste de System.Guid
        /// <summary>
        /// Represents the descriptor of view on the TaskPVLogIds input property of the Lanlavik.PV.Common.Mobility.MobileDevice.MobileDeviceParameters entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Guid> TaskPVLogIdsProperty = new EntityListPrimitiveProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Guid>("TaskPVLogIds");

        /// <summary>
        /// Gets or sets the value for the TaskPVLogIdsProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> TaskPVLogIds
        {
            get
            {
return base.GetValue<System.Collections.Generic.IList<System.Guid>>(TaskPVLogIdsProperty);
            }
            set
            {
                base.SetValue<System.Collections.Generic.IList<System.Guid>>(TaskPVLogIdsProperty, value);
            }
        }
        #endregion

        #region InitNewDeviceProperty - De type Nullable<Int16>
        /// <summary>
        /// Represents the descriptor of view on the InitNewDevice input property of the Lanlavik.PV.Common.Mobility.MobileDevice.MobileDeviceParameters entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Nullable<short>> InitNewDeviceProperty = new EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Nullable<short>>("InitNewDevice");

        /// <summary>
        /// Gets or sets the value for the InitNewDeviceProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> InitNewDevice
        {
            get
            {
return base.GetValue<System.Nullable<short>>(InitNewDeviceProperty);
            }
            set
            {
                base.SetValue<System.Nullable<short>>(InitNewDeviceProperty, value);
            }
        }
        #endregion

        #region MandatoryInitDeviceProperty - De type Nullable<Int16>
        /// <summary>
        /// Represents the descriptor of view on the MandatoryInitDevice input property of the Lanlavik.PV.Common.Mobility.MobileDevice.MobileDeviceParameters entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Nullable<short>> MandatoryInitDeviceProperty = new EntityValueProperty<MobileDeviceParameters, MobileDeviceParametersView, System.Nullable<short>>("MandatoryInitDevice");

        /// <summary>
        /// Gets or sets the value for the MandatoryInitDeviceProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> MandatoryInitDevice
        {
            get
            {
return base.GetValue<System.Nullable<short>>(MandatoryInitDeviceProperty);
            }
            set
            {
                base.SetValue<System.Nullable<short>>(MandatoryInitDeviceProperty, value);
            }
        }
        #endregion
        #endregion

        #region Constructors
        #endregion
    }
}
