using System;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Mobility.MobileDevice.WizardMobileDevice
{
    /// <summary>
    /// Contains the view descriptors of the entity Lanlavik.PV.Common.Mobility.LookupDriveInfo.
    /// </summary>
    public class LookupDriveInfoView : EntityViewBase<LookupDriveInfo>
    {
        #region Input properties
        #region LookupDriveInfoViewInstance - universal descriptor
        /// <summary>
        /// Represents the universal descriptor of the entire entity value
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupDriveInfo, LookupDriveInfoView> LookupDriveInfoViewInstance = new EntityInstanceProperty<LookupDriveInfo, LookupDriveInfoView>();
        #endregion

        #region IdProperty - De type Nullable<Int32>
        /// <summary>
        /// Represents the descriptor of view on the Id input property of the Lanlavik.PV.Common.Mobility.LookupDriveInfo entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, System.Nullable<int>> IdProperty = new EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, System.Nullable<int>>("Id");

        /// <summary>
        /// Gets or sets the value for the IdProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Id
        {
            get
            {
return base.GetValue<System.Nullable<int>>(IdProperty);
            }
            set
            {
                base.SetValue<System.Nullable<int>>(IdProperty, value);
            }
        }
        #endregion

        #region VolumeLabelProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the VolumeLabel input property of the Lanlavik.PV.Common.Mobility.LookupDriveInfo entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, string> VolumeLabelProperty = new EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, string>("VolumeLabel");

        /// <summary>
        /// Gets or sets the value for the VolumeLabelProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string VolumeLabel
        {
            get
            {
return base.GetValue<string>(VolumeLabelProperty);
            }
            set
            {
                base.SetValue<string>(VolumeLabelProperty, value);
            }
        }
        #endregion

        #region LetterProperty - De type String
        /// <summary>
        /// Represents the descriptor of view on the Letter input property of the Lanlavik.PV.Common.Mobility.LookupDriveInfo entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, string> LetterProperty = new EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, string>("Letter");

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

        #region TotalSizeProperty - De type Nullable<Int64>
        /// <summary>
        /// Represents the descriptor of view on the TotalSize input property of the Lanlavik.PV.Common.Mobility.LookupDriveInfo entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, System.Nullable<long>> TotalSizeProperty = new EntityValueProperty<LookupDriveInfo, LookupDriveInfoView, System.Nullable<long>>("TotalSize");

        /// <summary>
        /// Gets or sets the value for the TotalSizeProperty data source
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<long> TotalSize
        {
            get
            {
return base.GetValue<System.Nullable<long>>(TotalSizeProperty);
            }
            set
            {
                base.SetValue<System.Nullable<long>>(TotalSizeProperty, value);
            }
        }
        #endregion

        #endregion

        #region Constructors
        #endregion
    }
}
