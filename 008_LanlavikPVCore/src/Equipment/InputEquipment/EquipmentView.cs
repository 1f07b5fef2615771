namespace Lanlavik.PV.Core.Equipment.InputEquipment
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Lanlavik.Data;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.Resources;
    using Lanlavik.Windows.Rights;
    using Lanlavik.PV.Common.UIEntityForm;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    public class EquipmentView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Equipment.Equipment>
    {
        private RightType _horsePowerOverrideRightType;
        private RightType _capacityOverrideRightType;
        private RightType _registrationOverrideRightType;

        public EquipmentView() : base()
        {
            CapacityProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Equipment, EquipmentView, Nullable<decimal>>>(CapacityPropertyChanging);
            HorsePowerProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Equipment, EquipmentView, Nullable<decimal>>>(HorsePowerPropertyChanging);
            PurchaseDateProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Equipment, EquipmentView, Nullable<DateTime>>>(PurchaseDateProperty_Changed);
        }

        [Lanlavik.Data.DependOnAttribute("ImageId")]
        public object PathImageComputed
        {
            get
            {
                ImageDataProvider dataProvider = this.Module.InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription);
                return dataProvider?.KeyToImage(this.ImageId)?.IdResource;
            }
        }

        [Lanlavik.Data.DependOnAttribute("Name")]
        public string TitleImage
        {
            get
            {
                return this.Name;
            }
        }

        [Lanlavik.Data.DependOnAttribute("EquipmentKindId")]
        public RightType HorsePowerOverrideRightType
        {
            get
            {
                //Activer le champ Puissance quand le régime du matériel est: Pulvérisateur
                EquipmentRule rule = new EquipmentRule();
                List<EquipmentKindInfo> kinds = rule.GetEquipmentKindInfos((EquipmentKindKinds)this.EquipmentKindId.Value);
                if (kinds != null && kinds.Contains(EquipmentKindInfo.Sprayer))
                {
                    _horsePowerOverrideRightType = RightType.ReadWriteRight;
                }
                else
                {
                    _horsePowerOverrideRightType = RightType.Denied;
                }
                return _horsePowerOverrideRightType;
            }
        }

        [Lanlavik.Data.DependOnAttribute("EquipmentKindId")]
        public RightType CapacityOverrideRightType
        {
            get
            {
                EquipmentRule rule = new EquipmentRule();
                List<EquipmentKindInfo> kinds = rule.GetEquipmentKindInfos((EquipmentKindKinds)this.EquipmentKindId.Value);
                if (kinds != null && kinds.Contains(EquipmentKindInfo.Spreader))
                {
                    _capacityOverrideRightType = RightType.ReadWriteRight;
                }
                else
                {
                    _capacityOverrideRightType = RightType.Denied;
                }
                return _capacityOverrideRightType;
            }
        }


        /// <summary>
        /// Méthode qui calcule le RightType du champ NumeroImmatriculation
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("EquipmentKindId")]
        public RightType RegistrationOverrideRightType
        {
            get
            {
                EquipmentRule rule = new EquipmentRule();
                List<EquipmentKindInfo> kinds = rule.GetEquipmentKindInfos((EquipmentKindKinds)this.EquipmentKindId.Value);
                if (kinds != null && kinds.Contains(EquipmentKindInfo.NumberMatriculation))
                {
                    _registrationOverrideRightType = RightType.ReadWriteRight;
                }
                else
                {
                    _registrationOverrideRightType = RightType.Denied;
                }
                return _registrationOverrideRightType;
            }
        }

        /// <summary>
        /// Méthode qui calcule le RightType du champ Matériel motorisé
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("EquipmentKindId")]
        public RightType IsSelfPropelledOverrideRightType
        {
            get
            {
                //Activer le champ motorisé quand le régime du matériel est: Tracteur
                EquipmentRule rule = new EquipmentRule();
                List<EquipmentKindInfo> kinds = rule.GetEquipmentKindInfos((EquipmentKindKinds)this.EquipmentKindId.Value);
                if (kinds != null && kinds.Contains(EquipmentKindInfo.Tractor))
                {
                    return RightType.ReadWriteRight;
                }
                else
                {
                    return RightType.Denied;                    
                }
            }
        }

        /// <summary>
        /// Méthode qui calcule le RightType du champ Personnalisé (EditionCustomCheckBox)
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("IsReadOnly")]
        public RightType IsCustomOverrideRightType
        {
            get
            {
                if (IsReadOnly)
                {
                    return RightType.ReadOnlyRight;
                }
                else
                {
                    return RightType.ReadWriteRight;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView> EquipmentViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView>();
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, System.Guid>("Id");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string>("Name");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>> EquipmentKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>>("EquipmentKindId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string> RegistrationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string>("Registration");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<decimal>> HorsePowerProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<decimal>>("HorsePower");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<decimal>> CapacityProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<decimal>>("Capacity");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>> CapacityUnitIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>>("CapacityUnitId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string> CommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string>("Comment");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<short>> IsVisibleProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<short>>("IsVisible");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>> CompanyIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>>("CompanyId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>> FarmGroupIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>>("FarmGroupId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, System.Guid> ImageIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, System.Guid>("ImageId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, System.Guid> SupportIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, System.Guid>("SupportId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<short>> IsSelfPropelledProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<short>>("IsSelfPropelled");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Lanlavik.PV.Common.Equipment.EquipmentGuidance, EquipmentGuidanceView> EquipmentGuidanceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Lanlavik.PV.Common.Equipment.EquipmentGuidance, EquipmentGuidanceView>("EquipmentGuidance");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>> OrderProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>>("Order");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string> ROMANumberProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string>("ROMANumber");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.DateTime>> PurchaseDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.DateTime>>("PurchaseDate");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.DateTime>> LastControlDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.DateTime>>("LastControlDate");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string> ControlReferenceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string>("ControlReference");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Lanlavik.PV.Common.Equipment.EquipmentMaintenance, EquipmentMaintenanceView> EquipmentMaintenancesProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Lanlavik.PV.Common.Equipment.EquipmentMaintenance, EquipmentMaintenanceView>("EquipmentMaintenances");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Lanlavik.PV.Common.Equipment.EquipmentRepartition, EquipmentRepartitionView> EquipmentRepartitionsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Lanlavik.PV.Common.Equipment.EquipmentRepartition, EquipmentRepartitionView>("EquipmentRepartitions");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<decimal>> PurchaseAmountProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<decimal>>("PurchaseAmount");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>> DepreciationHarvestYearCountProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>>("DepreciationHarvestYearCount");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>> PurchaseHarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>>("PurchaseHarvestYearId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<bool>> PropertyProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<bool>>("Property");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string> ReganipNumberProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string>("ReganipNumber");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<bool>> ManualApplicationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<bool>>("ManualApplication");

        static EquipmentView()
        {
            // ROMANumber
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, string>)ROMANumberProperty).MaxLength = 20;
            // Order
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>>)OrderProperty).MaxValue = 999999;
#pragma warning disable CS0472 // La valeur du résultat d'une comparaison peut être connue à l'avance, car le type est trop petit pour effectuer la comparaison
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>>)OrderProperty).MinValue = 0;
#pragma warning restore CS0472 // La valeur du résultat d'une comparaison peut être connue à l'avance, car le type est trop petit pour effectuer la comparaison
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<int>>)OrderProperty).MaxLength = 6;
            // FarmGroupId
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>>)FarmGroupIdProperty).IsNullable = false;
            // CompanyId
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Equipment.Equipment, EquipmentView, Nullable<System.Guid>>)CompanyIdProperty).IsNullable = false;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return base.GetValue<string>(NameProperty);
            }
            set
            {
                base.SetValue<string>(NameProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> EquipmentKindId
        {
            get
            {
                return base.GetValue<Nullable<int>>(EquipmentKindIdProperty);
            }
            set
            {
                base.SetValue<Nullable<int>>(EquipmentKindIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Registration
        {
            get
            {
                return base.GetValue<string>(RegistrationProperty);
            }
            set
            {
                base.SetValue<string>(RegistrationProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> HorsePower
        {
            get
            {
                return base.GetValue<Nullable<decimal>>(HorsePowerProperty);
            }
            set
            {
                base.SetValue<Nullable<decimal>>(HorsePowerProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Capacity
        {
            get
            {
                return base.GetValue<Nullable<decimal>>(CapacityProperty);
            }
            set
            {
                base.SetValue<Nullable<decimal>>(CapacityProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<System.Guid> CapacityUnitId
        {
            get
            {
                return base.GetValue<Nullable<System.Guid>>(CapacityUnitIdProperty);
            }
            set
            {
                base.SetValue<Nullable<System.Guid>>(CapacityUnitIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            get
            {
                return base.GetValue<string>(CommentProperty);
            }
            set
            {
                base.SetValue<string>(CommentProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsVisible
        {
            get
            {
                return base.GetValue<Nullable<short>>(IsVisibleProperty);
            }
            set
            {
                base.SetValue<Nullable<short>>(IsVisibleProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<System.Guid> CompanyId
        {
            get
            {
                return base.GetValue<Nullable<System.Guid>>(CompanyIdProperty);
            }
            set
            {
                base.SetValue<Nullable<System.Guid>>(CompanyIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<System.Guid> FarmGroupId
        {
            get
            {
                return base.GetValue<Nullable<System.Guid>>(FarmGroupIdProperty);
            }
            set
            {
                base.SetValue<Nullable<System.Guid>>(FarmGroupIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ImageId
        {
            get
            {
                return base.GetValue<System.Guid>(ImageIdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(ImageIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SupportId
        {
            get
            {
                return base.GetValue<System.Guid>(SupportIdProperty);
            }
            set
            {
                base.SetValue<System.Guid>(SupportIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsSelfPropelled
        {
            get
            {
                return base.GetValue<Nullable<short>>(IsSelfPropelledProperty);
            }
            set
            {
                base.SetValue<Nullable<short>>(IsSelfPropelledProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public EquipmentGuidanceView EquipmentGuidance
        {
            get
            {
                return base.GetValue<EquipmentGuidanceView>(EquipmentGuidanceProperty);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> Order
        {
            get
            {
                return base.GetValue<Nullable<int>>(OrderProperty);
            }
            set
            {
                base.SetValue<Nullable<int>>(OrderProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ROMANumber
        {
            get
            {
                return base.GetValue<string>(ROMANumberProperty);
            }
            set
            {
                base.SetValue<string>(ROMANumberProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<System.DateTime> PurchaseDate
        {
            get
            {
                return base.GetValue<Nullable<System.DateTime>>(PurchaseDateProperty);
            }
            set
            {
                base.SetValue<Nullable<System.DateTime>>(PurchaseDateProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<System.DateTime> LastControlDate
        {
            get
            {
                return base.GetValue<Nullable<System.DateTime>>(LastControlDateProperty);
            }
            set
            {
                base.SetValue<Nullable<System.DateTime>>(LastControlDateProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ControlReference
        {
            get
            {
                return base.GetValue<string>(ControlReferenceProperty);
            }
            set
            {
                base.SetValue<string>(ControlReferenceProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<EquipmentMaintenanceView> EquipmentMaintenances
        {
            get
            {
                return base.GetValue<Lanlavik.Windows.Data.ListView<EquipmentMaintenanceView>>(EquipmentMaintenancesProperty);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<EquipmentRepartitionView> EquipmentRepartitions
        {
            get
            {
                return base.GetValue<Lanlavik.Windows.Data.ListView<EquipmentRepartitionView>>(EquipmentRepartitionsProperty);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> PurchaseAmount
        {
            get
            {
                return base.GetValue<Nullable<decimal>>(PurchaseAmountProperty);
            }
            set
            {
                base.SetValue<Nullable<decimal>>(PurchaseAmountProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> DepreciationHarvestYearCount
        {
            get
            {
                return base.GetValue<Nullable<int>>(DepreciationHarvestYearCountProperty);
            }
            set
            {
                base.SetValue<Nullable<int>>(DepreciationHarvestYearCountProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<System.Guid> PurchaseHarvestYearId
        {
            get
            {
                return base.GetValue<Nullable<System.Guid>>(PurchaseHarvestYearIdProperty);
            }
            set
            {
                base.SetValue<Nullable<System.Guid>>(PurchaseHarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// sera à Vrai si une date d'achat du matériel a été saisie
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> Property
        {
            get
            {
                return base.GetValue<Nullable<bool>>(PropertyProperty);
            }
            set
            {
                base.SetValue<Nullable<bool>>(PropertyProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ReganipNumber
        {
            get
            {
                return base.GetValue<string>(ReganipNumberProperty);
            }
            set
            {
                base.SetValue<string>(ReganipNumberProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> ManualApplication
        {
            get
            {
                return base.GetValue<Nullable<bool>>(ManualApplicationProperty);
            }
            set
            {
                base.SetValue<Nullable<bool>>(ManualApplicationProperty, value);
            }
        }

        [Lanlavik.Data.DependOnAttribute("EquipmentKindId")]
        public RightType ManualApplicationRightType
        {
            get
            {
                return EquipmentRule.CalcManualApplicationRightType(FunctionManager.Instance.GetFunction("303").RightType, EquipmentKindId);
            }
        }
        public void HorsePowerPropertyChanging(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Equipment, EquipmentView, Nullable<decimal>> e)
        {
            decimal? value = e.ProposedValue;
            if (value <= 0)
            {
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["HorsePower"].Violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Equipment.Message.HorsePowerRequired");
            }
        }
        public void CapacityPropertyChanging(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Equipment, EquipmentView, Nullable<decimal>> e)
        {
            decimal? value = e.ProposedValue;
            if (value <= 0)
            {
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["Capacity"].Violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Equipment.Message.CapacityRequired");
            }
        }

        private void PurchaseDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Equipment, EquipmentView, DateTime?> e)
        {
            //Si le pays du client est l'Espagne, la valeur de Property sera à true si PurchaseDate est renseignée
            if (ClientContextHelper.ClientContext.InstalledLicence.Country == "ES")
            {
                if (e.CurrentValue.HasValue)
                    Property = true;
                else
                    Property = false;
            }
        }

        [Lanlavik.Data.DependOnAttribute("PurchaseAmount")]
        [Lanlavik.Data.DependOnAttribute("DepreciationHarvestYearCount")]
        public string Depreciation
        {
            get
            {
                if (!DepreciationHarvestYearCount.HasValue
                    || (DepreciationHarvestYearCount.HasValue && DepreciationHarvestYearCount == 0)
                    || !PurchaseAmount.HasValue
                    || PurchaseAmount.Value == 0)
                {
                    return string.Empty;
                }
                return ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.Depreciation",
                    String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:N}", PurchaseAmount / DepreciationHarvestYearCount),
                    PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol);
            }
        }
    }
}
