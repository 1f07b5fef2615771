using System;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;

namespace Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice
{
    public class SupplyEntryDescriptionView : Lanlavik.Windows.Data.EntityViewBase<SupplyEntryDescription>
    {
        /// <summary>
        /// Propriété du montant de la remise en pourcentage
        /// ViewValueProperty utilisé afin d'empêcher la sauvegarde automatique en base
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<SupplyEntryDescription>.ViewValueProperty<SupplyEntryDescriptionView, decimal?>
                                            PercentageAmountProperty;

        /// <summary>
        /// Propriété du montant net
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<SupplyEntryDescription>.ViewValueProperty<SupplyEntryDescriptionView, decimal?>
                                            NetAmountProperty;

        /// <summary>
        /// Gets or sets the remise en pourcentage
        /// </summary>
        public decimal? PercentageAmount
        {
            get { return this.GetValue(PercentageAmountProperty); }
            set { this.SetValue(PercentageAmountProperty, value); }
        }
        /// <summary>
        /// Gets or sets the montant net
        /// </summary>
        public decimal? NetAmount
        {
            get { return this.GetValue(NetAmountProperty); }
            set { this.SetValue(NetAmountProperty, value); }
        }

        /// <summary>
        /// Montant Brut 
        /// </summary>
        [DependOn("NetAmount")]
        public decimal? RegroupGrossAmountWithoutSupplyReturn
        {
            get
            {
                decimal? result;
                if (GrossAmount == null)
                {
                    result = 0;
                }
                else if (SupplyEntryKind == 2)
                {
                    result = 0;
                }
                else
                {
                    result = GrossAmount;
                }
                return result;
            }
        }
        /// <summary>
        /// Montant Brut 
        /// RG8211 => En fct de la libellé, il faut que ce soit positif ou négatif
        /// </summary>
        [DependOn("SupplyEntryKind")]
        [DependOn("GrossAmount")]
        public decimal? GrossAmountDetailControl
        {
            get
            {
                if (SupplyEntryKind == 2)
                {
                    return GrossAmount != null
                        ? -GrossAmount.GetValueOrDefault()
                        : null as decimal?;
                }
                return GrossAmount;
            }
        }

        #region ***** Constructeur statique *****
        static SupplyEntryDescriptionView()
        {
            #region ***** Initialisation des paramètres *****
            PercentageAmountProperty =
                new Windows.Data.Internal.ViewBase<SupplyEntryDescription>.ViewValueProperty<
                    SupplyEntryDescriptionView, decimal?>("PercentageAmount");
            NetAmountProperty =
                new Windows.Data.Internal.ViewBase<SupplyEntryDescription>.ViewValueProperty<
                    SupplyEntryDescriptionView, decimal?>("NetAmount");
            #endregion

            #region ***** Valeurs minimals et maximales des paramètres *****
            DiscountAmountProperty.MinValue = 0;
            PercentageAmountProperty.MinValue = 0;
            PercentageAmountProperty.MaxValue = 100;
            #endregion

            #region ***** Chargement des propriétés *****
            SupplyEntryDescriptionViewInstance.Initialized += (sender, e) =>
            {
                if (e.Trigger == Windows.Data.PropertyDescription.EntityInstancePropertyInitializedTrigger.Restore)
                    return;

                if (e.EntityView.DiscountAmount is not null && e.EntityView.GrossAmount is not null && e.EntityView.GrossAmount > 0)
                {
                    e.EntityView.PercentageAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputePercentageAmount(e.EntityView);
                    e.EntityView.NetAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputeNetAmount(e.EntityView);
                    return;
                }

                if (e.EntityView.SupplyEntryKind.HasValue && e.EntityView.SupplyEntryKind.Value == 1)
                {
                    e.EntityView.NetAmount = e.EntityView.GrossAmount;
                    return;
                }

                e.EntityView.NetAmount = e.EntityView.GrossAmount is null ? default : -e.EntityView.GrossAmount;
                e.EntityView.SetValueWithoutEdit(GrossAmountProperty, e.EntityView.GrossAmount is null ? default : -e.EntityView.GrossAmount);
            };

            DiscountAmountProperty.Changed +=
                DiscountAmountProperty_Changed;
            PercentageAmountProperty.Changed +=
                PercentageAmountProperty_Changed;
            SupplyEntryKindProperty.Changed +=
                SupplyEntryKindProperty_Changed;
            #endregion
        }

        private static void SupplyEntryKindProperty_Changed(
            object sender,
            Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<SupplyEntryDescription, SupplyEntryDescriptionView, int?> e
        )
        {
            if (e.CurrentValue.HasValue)
            {
                if (e.CurrentValue.Value != 1)
                {
                    if (!e.EntityView.IsEditing)
                    {
                        e.EntityView.BeginEdit();
                    }

                    e.EntityView.DiscountAmount = null;
                    e.EntityView.PercentageAmount = null;

                    var parentView = (SupplyEntryView)e.EntityView.ParentView;
                    if (parentView.ItemSupplyEntries == null)
                    {
                        parentView.InitItemSupplyEntries();
                    }

                    foreach (var itemSupplyEntryVI in parentView.ItemSupplyEntries)
                    {
                        if (!itemSupplyEntryVI.IsEditing)
                        {
                            itemSupplyEntryVI.BeginEdit();
                        }
                        itemSupplyEntryVI.DiscountAmount = null;
                        itemSupplyEntryVI.PercentageAmount = null;
                    }
                }

                e.EntityView.ComputeDiscountWithSupplyEntryOrigin(string.Empty);
            }
        }

        /// <summary>
        /// Occurs when [percentage amount property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs{SupplyEntryDescription, SupplyEntryDescriptionView, System.Nullable{Decimal}}"/> instance containing the event data.</param>
        private static void PercentageAmountProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<SupplyEntryDescription, SupplyEntryDescriptionView, decimal?> e)
        {
            if (e.PropertyChangeTrigger == Lanlavik.Windows.Data.PropertyDescription.PropertyChangeTrigger.None)
            {
                e.EntityView.ComputeDiscountWithSupplyEntryOrigin(e.Property.Name);
            }
        }

        /// <summary>
        /// Occurs when [discount amount property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs{SupplyEntryDescription, SupplyEntryDescriptionView, System.Nullable{Decimal}}"/> instance containing the event data.</param>
        private static void DiscountAmountProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<SupplyEntryDescription, SupplyEntryDescriptionView, decimal?> e)
        {
            if (e.PropertyChangeTrigger == Lanlavik.Windows.Data.PropertyDescription.PropertyChangeTrigger.None)
            {
                e.EntityView.ComputeDiscountWithSupplyEntryOrigin(e.Property.Name);
            }
        }

        /// <summary>
        /// Permet de calculer les montants des items de l'ecriture et de l'ecriture de fourniture
        /// </summary>
        public void ComputeDiscountWithSupplyEntryOrigin(string propertyName)
        {
            var parentView = (SupplyEntryView)ParentView;

            if (!IsEditing)
            {
                BeginEdit();
            }

            if (propertyName.Equals(DiscountAmountProperty.Name))
            {
                if (DiscountAmount == null)
                {
                    PercentageAmount = null;
                    NetAmount = GrossAmount;
                }
                else
                {
                    PercentageAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputePercentageAmount(this);
                    NetAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputeNetAmount(this);
                }
            }

            if (propertyName.Equals(PercentageAmountProperty.Name))
            {
                if (PercentageAmount == null)
                {
                    DiscountAmount = null;
                    NetAmount = GrossAmount;
                }
                else
                {
                    DiscountAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputeDiscountAmount(this);
                    NetAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputeNetAmount(this);
                }
            }

            if (parentView.ItemSupplyEntries == null)
            {
                parentView.InitItemSupplyEntries();
            }

            foreach (var itemSupplyEntryVI in parentView.ItemSupplyEntries)
            {
                if (!itemSupplyEntryVI.IsEditing)
                {
                    itemSupplyEntryVI.BeginEdit();
                }

                if (itemSupplyEntryVI.GrossAmount != null)
                {
                    itemSupplyEntryVI.PercentageAmount = PercentageAmount;
                    itemSupplyEntryVI.DiscountAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputeDiscountAmount(itemSupplyEntryVI);
                    itemSupplyEntryVI.NetAmount = UI.Economic.Supply.SupplyEntryComputeHelper.ComputeNetAmount(itemSupplyEntryVI);
                    itemSupplyEntryVI.NetPrice = UI.Economic.Supply.SupplyEntryComputeHelper.ComputeNetPrice(itemSupplyEntryVI);
                }
            }

            UI.Economic.Supply.SupplyEntryComputeHelper.ComputeTotalAmount(parentView);
        }
        #endregion

        #region ***** Autorisation de modification du tiers *****
        /// <summary>
        /// Gets a value indicating whether this instance is thirds edition authorized.
        /// </summary>
        [DependOn(nameof(FarmId))]
        public Rights.RightType ThirdOverrideRightType
        {
            get
            {
                if (Windows.Rights.FunctionManager.Instance.GetFunction("127") != null &&
                    Windows.Rights.FunctionManager.Instance.GetFunction("127").RightType != Rights.RightType.Allow)
                {
                    return Rights.RightType.Allow;
                }

                return !FarmId.IsNullOrEmpty()
                    ? Rights.RightType.Allow
                    : Rights.RightType.Forbid;
            }
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets the value of the EntryDate property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> EntryDate
        {
            get
            {
                return GetValue(EntryDateProperty);
            }
            set
            {
                SetValue(EntryDateProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the Description property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Description
        {
            get
            {
                return GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the Comment property.</summary>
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
        
        /// <summary>Gets or sets the value of the FarmId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId
        {
            get
            {
                return GetValue(FarmIdProperty);
            }
            set
            {
                SetValue(FarmIdProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the HarvestYearId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId
        {
            get
            {
                return GetValue(HarvestYearIdProperty);
            }
            set
            {
                SetValue(HarvestYearIdProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the ThirdId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> ThirdId
        {
            get
            {
                return GetValue(ThirdIdProperty);
            }
            set
            {
                SetValue(ThirdIdProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the SupplyEntryKind property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> SupplyEntryKind
        {
            get
            {
                return GetValue(SupplyEntryKindProperty);
            }
            set
            {
                SetValue(SupplyEntryKindProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the GrossAmount property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> GrossAmount
        {
            get
            {
                return GetValue(GrossAmountProperty);
            }
            set
            {
                SetValue(GrossAmountProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the DiscountAmount property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> DiscountAmount
        {
            get
            {
                return GetValue(DiscountAmountProperty);
            }
            set
            {
                SetValue(DiscountAmountProperty, value);
            }
        }
        
        /// <summary>Gets or sets the value of the BellatroComptaCode property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string BellatroComptaCode
        {
            get
            {
                return GetValue(BellatroComptaCodeProperty);
            }
            set
            {
                SetValue(BellatroComptaCodeProperty, value);
            }
        }
        #endregion
        
        #region Fields descriptors
        /// <summary>A descriptor that represents the instance property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView> SupplyEntryDescriptionViewInstance = new Windows.Data.PropertyDescription.EntityInstanceProperty<Common.Economic.Supply.SupplyEntryDescription, SupplyEntryDescriptionView>();
        
        /// <summary>A descriptor that represents the EntryDate property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<System.DateTime>> EntryDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<System.DateTime>>("EntryDate");
        
        /// <summary>A descriptor that represents the Description property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, string> DescriptionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, string>("Description");
        
        /// <summary>A descriptor that represents the Comment property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, string> CommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, string>("Comment");
        
        /// <summary>A descriptor that represents the FarmId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Guid> FarmIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Guid>("FarmId");
        
        /// <summary>A descriptor that represents the HarvestYearId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Guid> HarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Guid>("HarvestYearId");
        
        /// <summary>A descriptor that represents the ThirdId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<System.Guid>> ThirdIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<System.Guid>>("ThirdId");
        
        /// <summary>A descriptor that represents the SupplyEntryKind property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<int>> SupplyEntryKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<int>>("SupplyEntryKind");
        
        /// <summary>A descriptor that represents the GrossAmount property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<decimal>> GrossAmountProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<decimal>>("GrossAmount");
        
        /// <summary>A descriptor that represents the DiscountAmount property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<decimal>> DiscountAmountProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, System.Nullable<decimal>>("DiscountAmount");
        
        /// <summary>A descriptor that represents the BellatroComptaCode property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, string> BellatroComptaCodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.SupplyEntryDescription, Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice.SupplyEntryDescriptionView, string>("BellatroComptaCode");
        #endregion
    }
}
