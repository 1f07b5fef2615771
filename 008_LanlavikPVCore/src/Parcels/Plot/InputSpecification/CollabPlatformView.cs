using System;
using System.Collections.Generic;
using System.Text;
using Lanlavik.PV.Common;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using IC = Lanlavik.IC.Core;
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Task;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    public partial class CollabPlatformView : EntityViewBase<CollabPlatform>
    {
        public static readonly ViewValueProperty<CollabPlatform, CollabPlatformView, string> SubscriptionCodeInputProperty =
            new ViewValueProperty<CollabPlatform, CollabPlatformView, string>("SubscriptionCodeInput");

        public static readonly ViewValueProperty<CollabPlatform, CollabPlatformView, bool> IsCheckedLinkCPProperty =
            new ViewValueProperty<CollabPlatform, CollabPlatformView, bool>("IsCheckedLinkCP");


        /// <summary>
        /// Gets the right for the element LinkCollabPlatform
        /// </summary>
        /// <value>The RightType for LinkCollabPlatform.</value>
        public Lanlavik.Rights.RightType LinkCollabPlatformRightType
        {
            get
            {
                return string.IsNullOrEmpty(this.SubscriptionCode) ? RightType.ReadOnly : RightType.FullAccess;
            }
        }

        /// <summary>
        /// Gets the right for the element NoLinkCollabPlatform
        /// </summary>
        /// <value>The RightType for NoLinkCollabPlatform.</value>
        public Lanlavik.Rights.RightType NoLinkCollabPlatformRightType
        {
            get
            {
                return (LinkCollabPlatformRightType == RightType.FullAccess) ? RightType.ReadOnly : RightType.FullAccess;
            }
        }

        /// <summary>
        /// Gets the right for the element AMAUserLinkCP
        /// </summary>
        /// <value>The RightType for AMAUserLinkCP.</value>
        public Lanlavik.Rights.RightType AMAUserLinkCPRightType
        {
            get
            {
                return LinkCollabPlatformRightType == RightType.FullAccess && FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Exploitation ? RightType.FullAccess : RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Gets the right for the element AdminUserLinkCP
        /// </summary>
        /// <value>The RightType for AdminUserLinkCP.</value>
        public Lanlavik.Rights.RightType AdminUserLinkCPRightType
        {
            get
            {
                return LinkCollabPlatformRightType == RightType.FullAccess && FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Pedology && FunctionManagerClientHelper.GetIsUserAdmin(Lanlavik.Windows.Rights.FunctionManager.Instance) ? RightType.FullAccess : RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Gets the right for the element AMPUserLinkCP
        /// </summary>
        /// <value>The RightType for AMPUserLinkCP.</value>
        public Lanlavik.Rights.RightType AMPUserLinkCPRightType
        {
            get
            {
                return LinkCollabPlatformRightType == RightType.FullAccess && FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Pedology && FunctionManagerClientHelper.GetUserKind(Lanlavik.Windows.Rights.FunctionManager.Instance) == UserKind.Patrimony ? RightType.FullAccess : RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Gets the right for the element ConsentLinkCP
        /// </summary>
        /// <value>The RightType for ConsentLinkCP.</value>
        public Lanlavik.Rights.RightType ConsentLinkCPRightType
        {
            get
            {
                return AMPUserLinkCPRightType == RightType.FullAccess || AMAUserLinkCPRightType == RightType.FullAccess ? RightType.FullAccess : RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Gets the right for the element DeleteLinkCP
        /// </summary>
        /// <value>The RightType for DeleteLinkCP.</value>
        public Lanlavik.Rights.RightType DeleteLinkCPRightType
        {
            get
            {
                return AdminUserLinkCPRightType == RightType.FullAccess || AMAUserLinkCPRightType == RightType.FullAccess ? RightType.FullAccess : RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Gets the right for the element AddLinkCollabPlatform
        /// </summary>
        /// <value>The RightType for AddLinkCollabPlatform.</value>
        [DependOn("IsCheckedLinkCP")]
        public Lanlavik.Rights.RightType AddLinkCollabPlatformRightType
        {
            get
            {
                return this.IsCheckedLinkCP ? RightType.FullAccess : RightType.ReadOnly;
            }
        }

        public Lanlavik.Rights.RightType GeofolinkDiagRightType
        {
            get
            {
                return LinkCollabPlatformRightType == RightType.FullAccess && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("10554").RightType == RightType.FullAccess ? RightType.FullAccess : RightType.ReadOnly;
            }
        }
        /// <summary>
        /// Initializes a new instance of the CollabPlatformView class.
        /// </summary>
        public CollabPlatformView()

        {
            SubscriptionCodeInputProperty.MaxLength = 30;
        }
        /// <summary>
        /// Gets or sets the value of the SubscriptionCodeInput property.
        /// </summary>
        public string SubscriptionCodeInput
        {
            get { return this.GetValue(SubscriptionCodeInputProperty); }
            set { this.SetValue(SubscriptionCodeInputProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the IsCheckedLinkCP property.
        /// </summary>
        public bool IsCheckedLinkCP
        {
            get
            {
                return this.GetValue(IsCheckedLinkCPProperty);
            }
            set
            {
                this.SetValue(IsCheckedLinkCPProperty, value);
            }
        }

        /// <summary>
        /// Gets the ToolTip with AMP count
        /// </summary>
        public string ToolTipAMPCount
        {
            get
            {
                return !string.IsNullOrEmpty(this.AMPSubscribed) ? this.AMPSubscribed : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputSpecification.InputSpecificationForm.ToolTipAMPCountEmpty");
            }
        }

        public string ExportDataTransfers
        {
            get
            {
                StringBuilder taskPVExport = new StringBuilder();
                StringBuilder taskPVImport = new StringBuilder();
                if (this.IEIds != null)
                {
                    foreach (Guid guid in this.IEIds)
                    {
                        if (!GuidHelper.IsNullOrEmpty(guid))
                        {
                            BusinessResult<TaskPV> result = ServiceProviderHelper<ITaskPVManagerService>.Instance.GetTaskPV(guid);
                            if (this.CheckBusinessResult(result) && result.Value != null)
                            {
                                if (result.Value.Kind == TaskPVKind.TaskPVExport)
                                {
                                    taskPVExport.AppendLine("• " + ApplicationResources.Instance.GetString("ReferenceResources." + result.Value.Name));
                                }
                                else if (result.Value.Kind == TaskPVKind.TaskPVImport)
                                {
                                    taskPVImport.AppendLine("• " + ApplicationResources.Instance.GetString("ReferenceResources." + result.Value.Name));
                                }
                            }
                        }
                    }
                }

                this.ImportDataTransfers = taskPVImport.ToString();

                return taskPVExport.ToString();
            }
        }

        public string ImportDataTransfers
        {
            get;
            set;
        }

        public string AMPConsentCountText
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputSpecification.InputSpecificationForm.AMPConsentCount", this.AMPConsentCount);
            }
        }
    }
    public partial class CollabPlatformView : EntityViewBase<CollabPlatform>
    {

        #region Generated Code

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<CollabPlatform, CollabPlatformView>
            CollabPlatformViewInstance = new EntityInstanceProperty<CollabPlatform, CollabPlatformView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.Guid>
            SpecificationIdProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.Guid>("SpecificationId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.Guid>
            FarmGroupIdProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.Guid>("FarmGroupId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.Guid>
            SubscriptionIdProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.Guid>("SubscriptionId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>
            SubscriptionCodeProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>("SubscriptionCode");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>
            SubscriptionNameProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>("SubscriptionName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>
            PartnerNameProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>("PartnerName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<CollabPlatform, CollabPlatformView, System.Guid> IEIdsProperty =
            new EntityListPrimitiveProperty<CollabPlatform, CollabPlatformView, System.Guid>("IEIds");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.Int32?>
            AMPConsentCountProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.Int32?>("AMPConsentCount");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>
            AMPSubscribedProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.String>("AMPSubscribed");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CollabPlatform, CollabPlatformView, System.Boolean?>
            ConsentProperty = new EntityValueProperty<CollabPlatform, CollabPlatformView, System.Boolean?>("Consent");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SpecificationId
        {
            get
            {
                return this.GetValue(SpecificationIdProperty);
            }
            set
            {
                this.SetValue(SpecificationIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmGroupId
        {
            get
            {
                return this.GetValue(FarmGroupIdProperty);
            }
            set
            {
                this.SetValue(FarmGroupIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SubscriptionId
        {
            get
            {
                return this.GetValue(SubscriptionIdProperty);
            }
            set
            {
                this.SetValue(SubscriptionIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String SubscriptionCode
        {
            get
            {
                return this.GetValue(SubscriptionCodeProperty);
            }
            set
            {
                this.SetValue(SubscriptionCodeProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String SubscriptionName
        {
            get
            {
                return this.GetValue(SubscriptionNameProperty);
            }
            set
            {
                this.SetValue(SubscriptionNameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String PartnerName
        {
            get
            {
                return this.GetValue(PartnerNameProperty);
            }
            set
            {
                this.SetValue(PartnerNameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> IEIds
        {
            get
            {
                return this.GetValue(IEIdsProperty);
            }
            set
            {
                this.SetValue(IEIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int32? AMPConsentCount
        {
            get
            {
                return this.GetValue(AMPConsentCountProperty);
            }
            set
            {
                this.SetValue(AMPConsentCountProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String AMPSubscribed
        {
            get
            {
                return this.GetValue(AMPSubscribedProperty);
            }
            set
            {
                this.SetValue(AMPSubscribedProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Boolean? Consent
        {
            get
            {
                return this.GetValue(ConsentProperty);
            }
            set
            {
                this.SetValue(ConsentProperty, value);
            }
        }

        #endregion
    }
}
