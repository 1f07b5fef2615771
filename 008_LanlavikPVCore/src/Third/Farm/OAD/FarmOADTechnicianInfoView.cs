using System;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm.OAD;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.OAD
{
    public class FarmOADTechnicianInfoView : EntityViewBase<FarmOADTechnicianInfo>
    {
        static FarmOADTechnicianInfoView()
        {
            FarmOADTechnicianInfoViewInstance = new EntityInstanceProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView>();
            IdProperty = new EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid>("Id");
            PartnerIdProperty = new EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid>("PartnerId");
            ContractIdProperty = new EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid?>("ContractId");
            MainTechnicianIdProperty = new EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid>("MainTechnicianId");
            SecondTechnicianIdProperty = new EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid?>("SecondTechnicianId");
            CommentProperty = new EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, string>("Comment");
            PartnerIdProperty.Changed += PartnerIdProperty_Changed;
            MainTechnicianIdProperty.Changed += MainTechnicianIdProperty_Changed;
        }

        private static void MainTechnicianIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid> e)
        {
            e.EntityView.SecondTechnicianId = null;
        }

        private static void PartnerIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid> e)
        {
            e.EntityView.ContractId = null;
        }

        [DependOn(nameof(PartnerId))]
        public RightType PartnerCellRightType
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(PartnerId))
                {
                    return RightType.ReadOnly;
                }

                return RightType.Normal;
            }
        }
        
        [DependOn(nameof(MainTechnicianId))]
        [DependOn(nameof(PartnerId))]
        public RightType SecondTechnicianCellRightType
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(MainTechnicianId) || GuidHelper.IsNullOrEmpty(PartnerId))
                {
                    return RightType.ReadOnly;
                }

                return RightType.Normal;
            }
        }

        #region Autogenerate

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView> FarmOADTechnicianInfoViewInstance;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid> IdProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid> PartnerIdProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid?> ContractIdProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid> MainTechnicianIdProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, Guid?> SecondTechnicianIdProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FarmOADTechnicianInfo, FarmOADTechnicianInfoView, string> CommentProperty;
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid PartnerId
        {
            get
            {
                return GetValue(PartnerIdProperty);
            }
            set
            {
                SetValue(PartnerIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? ContractId
        {
            get
            {
                return GetValue(ContractIdProperty);
            }
            set
            {
                SetValue(ContractIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MainTechnicianId
        {
            get
            {
                return GetValue(MainTechnicianIdProperty);
            }
            set
            {
                SetValue(MainTechnicianIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? SecondTechnicianId
        {
            get
            {
                return GetValue(SecondTechnicianIdProperty);
            }
            set
            {
                SetValue(SecondTechnicianIdProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            get
            {
                return GetValue(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
            }
        }
        
        #endregion
    }
}
