/*
 * Keeps each transfer invoice line's quantity, price and total in step as a user edits them, and
 * picks a unit when the supply changes. Values live behind the static property descriptors and are
 * read and written through GetValue and SetValue. The static constructor attaches the change
 * handlers once for the whole type. TotalPrice is a view-only value: it is first set to Quantity *
 * Price when an instance is initialized, recomputed when the user edits the quantity or the price,
 * and, when the user edits the total, turned back into a price or a quantity. Two right properties
 * make cells writable once a supply is chosen, and make the total cell writable only once the
 * quantity or the price is non-zero.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice
{
  /// <summary>Type représentant la vue des lignes des factures de transfert de l'entreprise</summary>
  public class TransferInvoiceItemView : EntityViewBase<TransferInvoiceItem>
  {
    /// <summary>Description de la propriété calculée <see cref="TotalPrice" />.</summary>
    public static readonly ViewBase<TransferInvoiceItem>.ViewValueProperty<TransferInvoiceItemView, Decimal?> TotalPriceProperty = new ViewBase<TransferInvoiceItem>.ViewValueProperty<TransferInvoiceItemView, Decimal?>("TotalPrice", ViewPropertyOptions.Updatable);

    /// <summary>
    /// This descriptor's Initialized event is where the handler below first computes TotalPrice for
    /// a new instance.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<TransferInvoiceItem, TransferInvoiceItemView> TransferInvoiceItemViewInstance = new EntityInstanceProperty<TransferInvoiceItem, TransferInvoiceItemView>();

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Guid> IdProperty = new EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Guid>("Id");

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Guid> SupplyIdProperty = new EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Guid>("SupplyId");

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Guid> UnitIdProperty = new EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Guid>("UnitId");

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Decimal?> QuantityProperty = new EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Decimal?>("Quantity");

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Decimal?> PriceProperty = new EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, Decimal?>("Price");

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, short?> SupplyOrderProperty = new EntityValueProperty<TransferInvoiceItem, TransferInvoiceItemView, short?>("SupplyOrder");

    static TransferInvoiceItemView()
    {
      // Each change handler is attached once for the type and forwards the event to the line it
      // concerns, so quantity, price, total and unit stay in step from the first edit on.
      SupplyIdProperty.Changed += (sender, e) => e.EntityView.SupplyIdProperty_Changed(sender, e);
      QuantityProperty.Changed += (sender, e) => e.EntityView.QuantityProperty_Changed(sender, e);
      PriceProperty.Changed += (sender, e) => e.EntityView.PriceProperty_Changed(sender, e);
      TotalPriceProperty.Changed += (sender, e) => e.EntityView.TotalPriceProperty_Changed(sender, e);
      // Without this, TotalPrice would stay unset until the user first edits the quantity or the
      // price, because TotalPrice is not a field of the entity.
      TransferInvoiceItemViewInstance.Initialized += (sender, e) => e.EntityView.TransferInvoiceItemViewInstance_Initialized(sender, e);
    }

    /// <summary>Obtient le droit des cellules dépendant de la fourniture.</summary>
    [DependOn("SupplyId")]
    public RightType SupplyDependCellRightType
    {
      get
      {
        // A null or empty SupplyId means no supply has been chosen yet, so every supply-dependent
        // cell stays read-only.
        if (!GuidHelper.IsNullOrEmpty(SupplyId))
        {
          return RightType.Write;
        }
        return RightType.Read;
      }
    }

    /// <summary>Obtient le droit de la cellule du montant total.</summary>
    [DependOn("SupplyId")]
    [DependOn("Quantity")]
    [DependOn("Price")]
    public RightType TotalCellRightType
    {
      get
      {
        // The total cell is writable only when a supply is set and at least one of quantity or
        // price is non-zero. Example: quantity 0 and price null gives Read; quantity 0 and price 5
        // gives Write. This matches the total handler, which needs one of them to derive the
        // other.
        if (!GuidHelper.IsNullOrEmpty(SupplyId)
            && ((Quantity.HasValue && Quantity.Value != 0) || (Price.HasValue && Price.Value != 0)))
        {
          return RightType.Write;
        }
        return RightType.Read;
      }
    }

    /// <summary>Obtient ou définit le montant total de la ligne.</summary>
    public Decimal? TotalPrice
    {
      get
      {
        return base.GetValue<Decimal?>(TotalPriceProperty);
      }
      set
      {
        base.SetValue(TotalPriceProperty, value);
      }
    }

    private void TransferInvoiceItemViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<TransferInvoiceItem, TransferInvoiceItemView> e)
    {
      // Lifted multiplication gives null when either operand is null. Example: quantity 4 and
      // price 7.5 give 30; quantity null gives a null total.
      TotalPrice = Quantity * Price;
    }

    /// <summary>Gère le changement de valeur de la propriété calculée <see cref="TotalPrice" />.</summary>
    private void TotalPriceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TransferInvoiceItem, TransferInvoiceItemView, Decimal?> e)
    {
      // Only changes whose trigger is User are acted on; a total set with any other trigger leaves
      // price and quantity as they are.
      if (e.PropertyChangeTrigger == PropertyChangeTrigger.User)
      {
        // The price is derived from a non-zero quantity. Example: total 30 with quantity 4 gives a
        // price of 7.5.
        if (Quantity.HasValue && Quantity.Value != 0)
        {
          Price = e.CurrentValue / Quantity;
        }
        else
        {
          // This is reached when the quantity is null or 0. The quantity is then derived from
          // the price. Example: total 30 with price 7.5 gives a quantity of 4.
          Quantity = e.CurrentValue / Price;
        }
      }
    }

    /// <summary>Gère le changement de valeur de la propriété <see cref="Price" />.</summary>
    private void PriceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TransferInvoiceItem, TransferInvoiceItemView, Decimal?> e)
    {
      if (e.PropertyChangeTrigger == PropertyChangeTrigger.User)
      {
        // Example: the user sets the price to 8 while the quantity is 4, so the total becomes 32.
        // If the quantity is null, the total becomes null.
        TotalPrice = e.CurrentValue * Quantity;
      }
    }

    /// <summary>Gère le changement de valeur de la propriété <see cref="Quantity" />.</summary>
    private void QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TransferInvoiceItem, TransferInvoiceItemView, Decimal?> e)
    {
      if (e.PropertyChangeTrigger == PropertyChangeTrigger.User)
      {
        // Example: the user sets the quantity to 5 while the price is 7.5, so the total becomes
        // 37.5. If the price is null, the total becomes null.
        TotalPrice = e.CurrentValue * Price;
      }
    }

    /// <summary>Gère le changement de valeur de la propriété <see cref="SupplyId" />.</summary>
    private void SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TransferInvoiceItem, TransferInvoiceItemView, Guid> e)
    {
      // Unlike the other handlers, this one does not check the trigger, so it runs on any change
      // of SupplyId. With no Module there is no data provider to query, and the unit is left
      // unchanged.
      if (Module != null)
      {
        // If the lookup returns null, newUnitId stays Guid.Empty and the check below skips the
        // assignment.
        LookupSupply lookupSupply = Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(e.CurrentValue);
        Guid newUnitId = Guid.Empty;
        if (lookupSupply != null)
        {
          // PurchaseUnitId is nullable and takes precedence. UnitId is used only when the purchase
          // unit is null or empty.
          if (!GuidHelper.IsNullOrEmpty(lookupSupply.PurchaseUnitId))
          {
            newUnitId = lookupSupply.PurchaseUnitId.Value;
          }
          else if (!GuidHelper.IsNullOrEmpty(lookupSupply.UnitId))
          {
            newUnitId = lookupSupply.UnitId;
          }
        }
        // The unit is written only when the chosen unit is non-empty and differs from the current
        // one. So choosing a supply that has no unit, or one with the same unit, leaves UnitId
        // untouched.
        if (!GuidHelper.IsNullOrEmpty(newUnitId) && !newUnitId.Equals(UnitId))
        {
          // The view carried by the event is put into edit mode before its UnitId is assigned.
          e.EntityView.BeginEdit();
          e.EntityView.UnitId = newUnitId;
        }
      }
    }

    /// <summary>
    /// These accessors simply forward to the static descriptors declared above. Change handlers
    /// attach to those descriptors, not to these properties.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Guid Id
    {
      get
      {
        return base.GetValue<Guid>(IdProperty);
      }
      set
      {
        base.SetValue(IdProperty, value);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Guid SupplyId
    {
      get
      {
        return base.GetValue<Guid>(SupplyIdProperty);
      }
      set
      {
        base.SetValue(SupplyIdProperty, value);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Guid UnitId
    {
      get
      {
        return base.GetValue<Guid>(UnitIdProperty);
      }
      set
      {
        base.SetValue(UnitIdProperty, value);
      }
    }

    /// <summary>
    /// A null quantity makes every computed total null, and in the total handler it selects the
    /// branch that derives the quantity from the price.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Decimal? Quantity
    {
      get
      {
        return base.GetValue<Decimal?>(QuantityProperty);
      }
      set
      {
        base.SetValue(QuantityProperty, value);
      }
    }

    /// <summary>
    /// Writing Price from code, as the total handler does, goes through the same descriptor whose
    /// Changed handler recomputes the total only for user-triggered changes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Decimal? Price
    {
      get
      {
        return base.GetValue<Decimal?>(PriceProperty);
      }
      set
      {
        base.SetValue(PriceProperty, value);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public short? SupplyOrder
    {
      get
      {
        return base.GetValue<short?>(SupplyOrderProperty);
      }
      set
      {
        base.SetValue(SupplyOrderProperty, value);
      }
    }
  }
}
