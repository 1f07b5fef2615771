/*
 * Shows one line of an input's stock and price history as a bindable view whose raw values (date,
 * id, kind, quantity, worked surface, price) are read and written through static property
 * descriptors. Most display properties branch on ItemKind to choose an icon, label, tooltip,
 * colour or formatted text. Quantity and price display goes through the parent
 * StockPriceSupplyView's Convert and ReverseConvert, and surfaces are divided by the unit
 * conversion of the owning InputStockPriceSupplyModule. The running stock is rebuilt on each read
 * by walking the parent's ItemStockPriceSupplies from the previous ending stock up to this line,
 * so parent and module must be set before these properties are read.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;

using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using System.Windows.Controls;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply
{
    /// <summary>
    /// Each public static descriptor below binds a value name to this view type, and the matching
    /// property wrappers pass it to GetValue and SetValue.
    /// </summary>
    public class ItemStockPriceSupplyView : EntityViewBase<ItemStockPriceSupply>
    {
        /// <summary>
        /// Descriptor for the view instance itself; it is declared here and not read anywhere in
        /// this class.
        /// </summary>
        public static readonly EntityInstanceProperty<ItemStockPriceSupply, ItemStockPriceSupplyView> ItemStockPriceSupplyViewInstance = new EntityInstanceProperty<ItemStockPriceSupply, ItemStockPriceSupplyView>();

        /// <summary>
        /// The string passed to each descriptor is the stored value's name, so it must stay equal
        /// to the name of its wrapper property.
        /// </summary>
        public static readonly EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, DateTime?> DateItemProperty = new EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, DateTime?>("DateItem");

        public static readonly EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, Guid> ItemIdProperty = new EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, Guid>("ItemId");

        public static readonly EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, ItemKind> ItemKindProperty = new EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, ItemKind>("ItemKind");

        public static readonly EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, decimal?> QuantityProperty = new EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, decimal?>("Quantity");

        public static readonly EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, decimal?> WorkedSurfaceProperty = new EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, decimal?>("WorkedSurface");

        public static readonly EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, decimal?> PriceProperty = new EntityValueProperty<ItemStockPriceSupply, ItemStockPriceSupplyView, decimal?>("Price");

        #region Properties

        /// <summary>
        /// Retourne l'identifiant de l'icône selon le type de ligne.
        /// </summary>
        public string IconId
        {
            // Invoice and InvoiceStock share one icon, and so do both transfer kinds; EndingStock
            // and EndingStockPrevious fall through to the empty string.
            get
            {
                // Récupération de la valeur où récupération d'une chaine vide.
                switch (ItemKind)
                {
                    case ItemKind.Invoice:
                        return "IconeSaisieFacturesFourn";

                    case ItemKind.InvoiceStock:
                        return "IconeSaisieFacturesFourn";

                    case ItemKind.WorkPlanIntervention:
                        return "IconeSaisieIntervention";

                    case ItemKind.Inventory:
                        return "IconeInventaire";

                    case ItemKind.EquipmentAction:
                        return "Icone-2614C5E7";

                    case ItemKind.TransferInvoice:
                    case ItemKind.ImportTransferInvoice:
                        return "IconeParametrageTransfertFactureEDI";

                    case ItemKind.Pickings:
                        return "Icone-5544BD32";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Retourne la surface travaillé avec la convertion stock.
        /// </summary>
        public decimal WorkedSurfaceInUserUnit
        {
            // Gives 0 when no surface is recorded; e.g. a WorkedSurface of 20000 with a PlotUnit
            // conversion of 10000 yields 2.
            get
            {
                if (WorkedSurface.HasValue)
                {
                    return WorkedSurface.Value / StockModule.PlotUnit.Conversion;
                }
                return 0;
            }
        }

        /// <summary>
        /// Retourne la surface travaillé avec en chaine de caractère.
        /// </summary>
        public string StrWorkedSurfaceInUserUnit
        {
            get
            {
                // Only intervention lines carry a meaningful surface, so every other kind shows an
                // empty cell.
                if (ItemKind == ItemKind.WorkPlanIntervention)
                {
                    // The module's surface format is spliced into a composite format item, giving
                    // for instance "{0:" + format + "}" for the conventional surface unit.
                    var format = ParcelRule.SurfaceFormat(StockModule.UnitSettings, PlotKindSurfaceUnitType.Conventional);
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:" + format + "}", this.WorkedSurfaceInUserUnit);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Retourne la dose.
        /// </summary>
        public decimal Dose
        {
            get
            {
                // Both checks keep the division defined; when either is missing the dose is 0. For
                // example, a converted quantity of 50 over 2 surface units gives 25.
                if (Quantity != null && WorkedSurfaceInUserUnit != 0)
                {
                    return this.StockPriceSupplyView.Convert(Quantity).Value / WorkedSurfaceInUserUnit;
                }
                return 0;
            }
        }

        /// <summary>
        /// Retourne la dose en chaine de caractère
        /// </summary>
        public string StrDose
        {
            get
            {
                // Dose is computed for any kind but displayed only on intervention lines, with
                // thousands grouping and two decimals in the current culture.
                if (ItemKind == ItemKind.WorkPlanIntervention)
                {
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,##0.00}", Dose);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Retourne le stock en chaine de caractère
        /// </summary>
        public string StrStock
        {
            get
            {
                // The two ending-stock summary lines show no running stock; every other line shows
                // Stock, the balance after that line.
                if (ItemKind == ItemKind.EndingStock || ItemKind == ItemKind.EndingStockPrevious)
                {
                    return string.Empty;
                }
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,###,##0.00}", Stock);
            }
        }

        /// <summary>
        /// Retourne le prix en chaine de caractère
        /// </summary>
        public string StrPrice
        {
            get
            {
                // Price is shown only for kinds that carry a price (purchases, inventory,
                // transfers, pickings), after ReverseConvert from the parent view.
                switch (ItemKind)
                {
                    case ItemKind.Invoice:
                    case ItemKind.Inventory:
                    case ItemKind.InvoiceStock:
                    case ItemKind.TransferInvoice:
                    case ItemKind.ImportTransferInvoice:
                    case ItemKind.Pickings:
                        return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:###,##0.00}", this.StockPriceSupplyView.ReverseConvert(Price));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Retourne la quantité achats ventes en chaine de caractère
        /// </summary>
        public string StrSupplyQuantity
        {
            get
            {
                // Quantity is converted first, and the sign is then flipped for outflow kinds, the
                // same kinds that Stock subtracts.
                decimal? value = this.StockPriceSupplyView.Convert(Quantity);
                switch (ItemKind)
                {
                    case ItemKind.WorkPlanIntervention:
                    case ItemKind.InvoiceStock:
                    case ItemKind.EquipmentAction:
                    case ItemKind.ImportTransferInvoice:
                        value = -value;
                        break;
                }
                // The three format sections give a leading "+" to positives, "-" to negatives and
                // "0.00" to zero; e.g. an intervention converted to 12 shows "-12.00" and an
                // invoice of 5 shows "+5.00".
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:+###,###,##0.00;-###,###,##0.00;0.00}", value);
            }
        }

        /// <summary>
        /// Retourne Double clique ou rien
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Returns null, which leaves the line without a tooltip, unless the line kind can
                // be opened by double click.
                Function findFunction;
                switch (ItemKind)
                {
                    // Document kinds always get the double-click hint, without any rights check.
                    case ItemKind.Invoice:
                    case ItemKind.Inventory:
                    case ItemKind.InvoiceStock:
                    case ItemKind.TransferInvoice:
                    case ItemKind.ImportTransferInvoice:
                    case ItemKind.Pickings:
                        return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.ToolTipDoubleClick");
                    case ItemKind.WorkPlanIntervention:
                        // Intervention lines get the hint only when the function found by this
                        // code exists and its right is not Invisible; otherwise control breaks out
                        // and null is returned.
                        findFunction = FunctionManager.Instance.GetFunction("99");
                        if (findFunction != null && findFunction.RightType != Rights.RightType.Invisible)
                        {
                            return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.ToolTipDoubleClick");
                        }
                        break;
                    case ItemKind.EquipmentAction:
                        // Equipment actions follow the same rule as interventions, using their own
                        // function code.
                        findFunction = FunctionManager.Instance.GetFunction("285");
                        if (findFunction != null && findFunction.RightType != Rights.RightType.Invisible)
                        {
                            return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.ToolTipDoubleClick");
                        }
                        break;
                }
                return null;
            }
        }

        /// <summary>
        /// Retourne la couleur de la ligne dispo théorique
        /// </summary>
        public SolidColorBrush ForegroundSupplyQuantity
        {
            get
            {
                // Only the EndingStock line is coloured; a quantity that is negative after
                // rounding to two decimals turns red, so -0.004 rounds to zero and stays black.
                if (ItemKind == ItemKind.EndingStock)
                {
                    // Quantity.Value is read without a null check, so ending stock lines need a
                    // quantity.
                    if (Math.Round(Math.RoundKind.Standard, Quantity.Value, 2) < 0)
                    {
                        return new SolidColorBrush(Colors.Red);
                    }
                }
                // A new brush is created on each read; every case except a negative ending stock
                // is black.
                return new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Retourne le libellé des ligne dispo initiale, dispo théorique, intervention et facture.
        /// </summary>
        public string KindLabel
        {
            get
            {
                switch (ItemKind)
                {
                    // The two ending-stock headers come from the module, which supplies them,
                    // while the other labels are looked up in the application resources.
                    case ItemKind.EndingStockPrevious:
                        return StockModule.EndingStockPreviousYearHeader;
                    case ItemKind.InvoiceStock:
                    case ItemKind.Invoice:
                        return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Invoice");
                    case ItemKind.WorkPlanIntervention:
                        return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Action");
                    case ItemKind.Inventory:
                        return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Inventory");
                    case ItemKind.EndingStock:
                        return StockModule.EndingStockHeader;
                    case ItemKind.EquipmentAction:
                        return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Maintenance");
                    case ItemKind.TransferInvoice:
                    case ItemKind.ImportTransferInvoice:
                        return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.TransferInvoice");
                    case ItemKind.Pickings:
                        return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.Picking");
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Retourne la valeur du module appelant
        /// </summary>
        public InputStockPriceSupplyModule StockModule
        {
            get
            {
                // The as cast gives null when the view's module is another type, and
                // IconId-independent members such as WorkedSurfaceInUserUnit and KindLabel then
                // fail when they dereference it.
                return Module as InputStockPriceSupplyModule;
            }
        }

        /// <summary>
        /// Retourne la StockPriceSupply View associé
        /// </summary>
        public StockPriceSupplyView StockPriceSupplyView
        {
            get
            {
                // The parent view supplies the unit conversions, the previous ending stock and the
                // ordered list of lines that this view belongs to.
                return ParentView as StockPriceSupplyView;
            }
        }

        /// <summary>
        /// Retourne le stock associé
        /// </summary>
        public decimal Stock
        {
            get
            {
                // With no previous ending stock there is no starting balance, so the running stock
                // is reported as 0.
                if ((ParentView as StockPriceSupplyView).EndingStockPrevious == null)
                {
                    return 0;
                }
                // Running balance in stock units: start from the previous ending stock and apply
                // each line in list order, so the result depends on that order.
                decimal value = (ParentView as StockPriceSupplyView).EndingStockPrevious.Value;
                foreach (ItemStockPriceSupplyView item in (ParentView as StockPriceSupplyView).ItemStockPriceSupplies)
                {
                    switch (item.ItemKind)
                    {
                        // Outflow kinds are subtracted; the same kinds are shown negated in
                        // StrSupplyQuantity.
                        case ItemKind.WorkPlanIntervention:
                        case ItemKind.InvoiceStock:
                        case ItemKind.EquipmentAction:
                        case ItemKind.ImportTransferInvoice:
                            value -= item.Quantity.Value;
                            break;
                        // Inflow kinds and inventory are added; ending-stock lines match no case
                        // and leave the balance unchanged.
                        case ItemKind.Invoice:
                        case ItemKind.TransferInvoice:
                        case ItemKind.Pickings:
                            value += item.Quantity.Value;
                            break;
                        case ItemKind.Inventory:
                            value += item.Quantity.Value;
                            break;

                    }
                    // The reference comparison stops the walk just after this line has been
                    // applied, so each line shows the stock after itself. For example, 100
                    // previous, an invoice of 30, then an intervention of 20 gives 130 on the
                    // invoice and 110 on the intervention; a line missing from the list gets the
                    // total over all lines.
                    if ((object)item == (object)this)
                    {
                        break;
                    }
                }
                // Only the final balance is converted, once, after the raw quantities have been
                // summed.
                return this.StockPriceSupplyView.Convert(value).Value;
            }
        }

        /// <summary>
        /// Date de la ligne
        /// </summary>
        public DateTime? DateItem
        {
            get
            {
                // Each wrapper below reads and writes its value through its descriptor rather than
                // a backing field.
                return GetValue<DateTime?>(DateItemProperty);
            }
            set
            {
                SetValue<DateTime?>(DateItemProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la ligne
        /// </summary>
        public Guid ItemId
        {
            get
            {
                return GetValue<Guid>(ItemIdProperty);
            }
            set
            {
                SetValue<Guid>(ItemIdProperty, value);
            }
        }

        /// <summary>
        /// Type de la ligne
        /// </summary>
        public ItemKind ItemKind
        {
            get
            {
                return GetValue<ItemKind>(ItemKindProperty);
            }
            set
            {
                SetValue<ItemKind>(ItemKindProperty, value);
            }
        }

        /// <summary>
        /// Quantité de la ligne
        /// </summary>
        public decimal? Quantity
        {
            get
            {
                return GetValue<decimal?>(QuantityProperty);
            }
            set
            {
                SetValue<decimal?>(QuantityProperty, value);
            }
        }

        /// <summary>
        /// Surface travaillée
        /// </summary>
        public decimal? WorkedSurface
        {
            get
            {
                return GetValue<decimal?>(WorkedSurfaceProperty);
            }
            set
            {
                SetValue<decimal?>(WorkedSurfaceProperty, value);
            }
        }

        /// <summary>
        /// Prix de la ligne
        /// </summary>
        public decimal? Price
        {
            get
            {
                return GetValue<decimal?>(PriceProperty);
            }
            set
            {
                SetValue<decimal?>(PriceProperty, value);
            }
        }

        #endregion Properties
    }
}
