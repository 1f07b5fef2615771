using System;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    // Do not modify generated classes, use class extension instead.

    /// <summary>
    /// Class encapsulating access on <see cref="Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification"/> through Lanlavik.PV.Core.Parcels.Plot.LookupSpecificationView.
    /// </summary>
    public class LookupSpecificationView : EntityViewBase<LookupSpecification>
    {
        /// <summary>
        /// Value holder for <see cref="Id"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Guid> IdProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Guid>(
            "Id");

        /// <summary>
        /// Gets or sets value of Id.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue<System.Guid>(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="Name"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String> NameProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String>(
            "Name");

        /// <summary>
        /// Gets or sets value of Name.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Name
        {
            get
            {
                return GetValue<System.String>(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="IsVisible"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Boolean>> IsVisibleProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Boolean>>(
            "IsVisible");

        /// <summary>
        /// Gets or sets value of IsVisible.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsVisible
        {
            get
            {
                return GetValue<System.Nullable<System.Boolean>>(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="HasFertiCeiling"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Boolean>> HasFertiCeilingProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Boolean>>(
            "HasFertiCeiling");

        /// <summary>
        /// Gets or sets value of HasFertiCeiling.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> HasFertiCeiling
        {
            get
            {
                return GetValue<System.Nullable<System.Boolean>>(HasFertiCeilingProperty);
            }
            set
            {
                SetValue(HasFertiCeilingProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="CompanyId"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Guid>> CompanyIdProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Guid>>(
            "CompanyId");

        /// <summary>
        /// Gets or sets value of CompanyId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> CompanyId
        {
            get
            {
                return GetValue<System.Nullable<System.Guid>>(CompanyIdProperty);
            }
            set
            {
                SetValue(CompanyIdProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="HasCollabPlatformLink"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Boolean>> HasCollabPlatformLinkProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.Nullable<System.Boolean>>(
            "HasCollabPlatformLink");

        /// <summary>
        /// Gets or sets value of HasCollabPlatformLink.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> HasCollabPlatformLink
        {
            get
            {
                return GetValue<System.Nullable<System.Boolean>>(HasCollabPlatformLinkProperty);
            }
            set
            {
                SetValue(HasCollabPlatformLinkProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="SubscriptionCode"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String> SubscriptionCodeProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String>(
            "SubscriptionCode");

        /// <summary>
        /// Gets or sets value of SubscriptionCode.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String SubscriptionCode
        {
            get
            {
                return GetValue<System.String>(SubscriptionCodeProperty);
            }
            set
            {
                SetValue(SubscriptionCodeProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="Icon"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String> IconProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String>(
            "Icon");

        /// <summary>
        /// Gets or sets value of Icon.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Icon
        {
            get
            {
                return GetValue<System.String>(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="ToolTip"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String> ToolTipProperty = new EntityValueProperty<LookupSpecification, LookupSpecificationView, System.String>(
            "ToolTip");

        /// <summary>
        /// Gets or sets value of ToolTip.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String ToolTip
        {
            get
            {
                return GetValue<System.String>(ToolTipProperty);
            }
            set
            {
                SetValue(ToolTipProperty, value);
            }
        }

        /// <summary>
        /// Value holder for <see cref="LookupSpecificationViewInstance"/> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupSpecification, LookupSpecificationView> LookupSpecificationViewInstance = new EntityInstanceProperty<LookupSpecification, LookupSpecificationView>();
    }
}
