using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber.DeleteSupplyBatchNumber
{
    /// <summary>
    /// SupplyBatchNumberView is an UI representation for the entity Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber.
    /// </summary>
    public class SupplyBatchNumberView : EntityViewBase<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber>
    {
        #region instance property and value property

        /// <summary>
        /// Static read-only attribute SupplyBatchNumberViewInstance corresponding to the view instance. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView> SupplyBatchNumberViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView>();

        /// <summary>
        /// Property IdProperty corresponding to Id
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, Guid>("Id");

        /// <summary>
        /// Property CodeProperty corresponding to Code
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, string> CodeProperty = new EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, string>("Code");

        /// <summary>
        /// Property FarmGroupIdProperty corresponding to FarmGroupId
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, Guid> FarmGroupIdProperty = new EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, Guid>("FarmGroupId");

        /// <summary>
        /// Property SupplyIdProperty corresponding to SupplyId
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, Guid> SupplyIdProperty = new EntityValueProperty<Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber, SupplyBatchNumberView, Guid>("SupplyId");
        #endregion
        #region Value property and Value accessor
        /// <summary>
        /// Gets the value of the Id property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
        /// <summary>
        /// Gets the value of the Code property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }
        /// <summary>
        /// Gets the value of the FarmGroupId property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmGroupId
        {
            get { return GetValue(FarmGroupIdProperty); }
            set { SetValue(FarmGroupIdProperty, value); }
        }
        /// <summary>
        /// Gets the value of the SupplyId property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SupplyId
        {
            get { return GetValue(SupplyIdProperty); }
            set { SetValue(SupplyIdProperty, value); }
        }
        #endregion
    }
}
