using Lanlavik.Data;
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor
{
    /// <summary>
    /// View for managing third kinds.
    /// </summary>
    public class ThirdKindView : EntityViewBase<Lanlavik.PV.Common.Third.ThirdKind>
    {
        #region Properties

        /// <summary>
        /// True if partner is a client.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsClientProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsClient");

        /// <summary>
        /// True if partner is a client.  
        /// </summary>
        public Boolean IsClient
        {
            // IsClient reads and writes the "IsClient" value through IsClientProperty.
            get { return this.GetValue(ThirdKindView.IsClientProperty); }
            // The flags are independent, so setting one never clears the others.
            set { this.SetValue(ThirdKindView.IsClientProperty, value); }
        }

        /// <summary>
        /// True if partner is a supplier.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsSupplierProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsSupplier");

        /// <summary>
        /// True if partner is a supplier.  
        /// </summary>
        public Boolean IsSupplier
        {
            // IsSupplier goes through IsSupplierProperty, which maps to "IsSupplier".
            get { return this.GetValue(ThirdKindView.IsSupplierProperty); }
            set { this.SetValue(ThirdKindView.IsSupplierProperty, value); }
        }

        /// <summary>
        /// True if partner is a cooperative.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsCooperativeProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsCooperative");

        /// <summary>
        /// True if partner is a cooperative.  
        /// </summary>
        public Boolean IsCooperative
        {
            // IsCooperative goes through IsCooperativeProperty, which maps to "IsCooperative".
            get { return this.GetValue(ThirdKindView.IsCooperativeProperty); }
            set { this.SetValue(ThirdKindView.IsCooperativeProperty, value); }
        }

        /// <summary>
        /// True if partner is a trade.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsTradeProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsTrade");

        /// <summary>
        /// True if partner is a trade.  
        /// </summary>
        public Boolean IsTrade
        {
            // IsTrade goes through IsTradeProperty, which maps to "IsTrade".
            get { return this.GetValue(ThirdKindView.IsTradeProperty); }
            set { this.SetValue(ThirdKindView.IsTradeProperty, value); }
        }

        /// <summary>
        /// True if partner is a ETA.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsEtaProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsEta");

        /// <summary>
        /// True if partner is a ETA.  
        /// </summary>
        public Boolean IsEta
        {
            // IsEta goes through IsEtaProperty, which maps to "IsEta".
            get { return this.GetValue(ThirdKindView.IsEtaProperty); }
            set { this.SetValue(ThirdKindView.IsEtaProperty, value); }
        }

        /// <summary>
        /// True if partner is a CUMA.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsCumaProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsCuma");

        /// <summary>
        /// True if partner is a CUMA.  
        /// </summary>
        public Boolean IsCuma
        {
            // IsCuma goes through IsCumaProperty, which maps to "IsCuma".
            get { return this.GetValue(ThirdKindView.IsCumaProperty); }
            set { this.SetValue(ThirdKindView.IsCumaProperty, value); }
        }

        /// <summary>
        /// True if partner is a workProvider.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsWorkProviderProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsWorkProvider");

        /// <summary>
        /// True if partner is a workProvider.  
        /// </summary>
        public Boolean IsWorkProvider
        {
            // IsWorkProvider goes through IsWorkProviderProperty, which maps to "IsWorkProvider".
            get { return this.GetValue(ThirdKindView.IsWorkProviderProperty); }
            set { this.SetValue(ThirdKindView.IsWorkProviderProperty, value); }
        }

        /// <summary>
        /// True if partner is a serviceProvider.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsServiceProviderProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsServiceProvider");

        /// <summary>
        /// True if partner is a serviceProvider.  
        /// </summary>
        public Boolean IsServiceProvider
        {
            // IsServiceProvider goes through IsServiceProviderProperty, which maps to
            // "IsServiceProvider".
            get { return this.GetValue(ThirdKindView.IsServiceProviderProperty); }
            set { this.SetValue(ThirdKindView.IsServiceProviderProperty, value); }
        }

        /// <summary>
        /// True if partner is a equipmentSupplier.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsEquipmentSupplierProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsEquipmentSupplier");

        /// <summary>
        /// True if partner is a equipmentSupplier.  
        /// </summary>
        public Boolean IsEquipmentSupplier
        {
            // IsEquipmentSupplier goes through IsEquipmentSupplierProperty, which maps to
            // "IsEquipmentSupplier".
            get { return this.GetValue(ThirdKindView.IsEquipmentSupplierProperty); }
            set { this.SetValue(ThirdKindView.IsEquipmentSupplierProperty, value); }
        }

        /// <summary>
        /// True if partner is a semence professionnel.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsSeedGrowerProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsSeedGrower");

        /// <summary>
        /// True if partner is a semence professionnel.  
        /// </summary>
        public Boolean IsSeedGrower
        {
            // IsSeedGrower goes through IsSeedGrowerProperty, which maps to "IsSeedGrower".
            get { return this.GetValue(ThirdKindView.IsSeedGrowerProperty); }
            set { this.SetValue(ThirdKindView.IsSeedGrowerProperty, value); }
        }

        /// <summary>
        /// True if partner is a laboratory.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsLaboratoryProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsLaboratory");

        /// <summary>
        /// True if partner is a laboratory.  
        /// </summary>
        public Boolean IsLaboratory
        {
            // IsLaboratory goes through IsLaboratoryProperty, which maps to "IsLaboratory".
            get { return this.GetValue(ThirdKindView.IsLaboratoryProperty); }
            set { this.SetValue(ThirdKindView.IsLaboratoryProperty, value); }
        }

        /// <summary>
        /// True if partner is a tenant.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsTenantProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsTenant");

        /// <summary>
        /// True if partner is a tenant.  
        /// </summary>
        public Boolean IsTenant
        {
            // IsTenant goes through IsTenantProperty, which maps to "IsTenant".
            get { return this.GetValue(ThirdKindView.IsTenantProperty); }
            set { this.SetValue(ThirdKindView.IsTenantProperty, value); }
        }

        /// <summary>
        /// True if partner is a owner.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsOwnerProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsOwner");

        /// <summary>
        /// True if partner is a owner.  
        /// </summary>
        public Boolean IsOwner
        {
            // IsOwner goes through IsOwnerProperty, which maps to "IsOwner".
            get { return this.GetValue(ThirdKindView.IsOwnerProperty); }
            set { this.SetValue(ThirdKindView.IsOwnerProperty, value); }
        }

        /// <summary>
        /// True if partner is a notaire.  
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean> IsNotaryProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView, Boolean>("IsNotary");

        /// <summary>
        /// True if partner is a notaire.  
        /// </summary>
        public Boolean IsNotary
        {
            // IsNotary goes through IsNotaryProperty, which maps to "IsNotary".
            get { return this.GetValue(ThirdKindView.IsNotaryProperty); }
            set { this.SetValue(ThirdKindView.IsNotaryProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Third kind view constructor
        /// </summary>
        public ThirdKindView()
            : base()
        {
        }

        #endregion

        #region PropertyDescription view

        /// <summary>
        /// Third kind instance
        /// </summary>
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView> ThirdKindViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Third.ThirdKind, ThirdKindView>();

        #endregion
    }
}
