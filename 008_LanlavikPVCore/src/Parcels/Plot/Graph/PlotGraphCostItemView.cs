using System;
using System.Text;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using System.CodeDom.Compiler;
using System.Windows.Media;
using System.Globalization;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Economic;
using Lanlavik.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// Vue de type Entity du Type PlotGraphCostItem.
    /// </summary>
    public class PlotGraphCostItemView : EntityViewBase<PlotGraphCostItem>
    {
        // Les décorations
        #region Entity

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphCostItemView" "PlotGraphCostItemViewInstance".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotGraphCostItem, PlotGraphCostItemView> PlotGraphCostItemViewInstance = new EntityInstanceProperty<PlotGraphCostItem, PlotGraphCostItemView>();

        #endregion Entity

        #region Attributes

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphCostItemView" "EconomicItemIdProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphCostItem, PlotGraphCostItemView, Guid> EconomicItemIdProperty = new EntityValueProperty<PlotGraphCostItem, PlotGraphCostItemView, Guid>("EconomicItemId");

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphCostItemView" "LabelProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphCostItem, PlotGraphCostItemView, string> LabelProperty = new EntityValueProperty<PlotGraphCostItem, PlotGraphCostItemView, string>("Label");

        /// <summary>
        /// Descriptor pour la propriété de type "PlotGraphCostItemView" "ValueProperty".
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphCostItem, PlotGraphCostItemView, decimal?> ValueProperty = new EntityValueProperty<PlotGraphCostItem, PlotGraphCostItemView, decimal?>("Value");

        #endregion Attributes

        private static readonly string _currencySymbol;
        static PlotGraphCostItemView()
        {
            IFunctionManager functionManager = FunctionManager.Instance;
            _currencySymbol = FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(functionManager).CurrencySymbol;
        }

        /// <summary>
        /// Propriété "ComputedValue" représentant...
        /// </summary>
        public decimal ComputedValue
        {
            get
            {
                return Value.Value;
            }
        }

        /// <summary>
        /// Propriété "ToolTip" représentant...
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (((PlotGraphPopupModule)this.Module).AmountKind == AmountKind.AmountByUnit)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.ToolTipCost", new object[] { Label, ((PlotGraphView)this.ParentView).Area == 0 ? "0" : (Value.Value / ((PlotGraphView)this.ParentView).Area).ToString("0.##", CultureInfo.InvariantCulture), _currencySymbol + "/" + ((PlotGraphView)this.ParentView).PlotUnitSymbol, ComputePourcent().ToString("0.##", CultureInfo.InvariantCulture) });
                }
                if (((PlotGraphPopupModule)this.Module).AmountKind == AmountKind.AmountByQuintal && ((PlotGraphView)this.ParentView).Yield > 0)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.ToolTipCost", new object[] { Label, (Value.Value / ((PlotGraphView)this.ParentView).Yield).ToString("0.##", CultureInfo.InvariantCulture), _currencySymbol + "/" + ((PlotGraphView)this.ParentView).PlotYieldSymbol, ComputePourcent().ToString("0.##", CultureInfo.InvariantCulture) });
                }
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.ToolTipCost", new object[] { Label, Value.Value.ToString("0.##", CultureInfo.InvariantCulture), _currencySymbol, ComputePourcent().ToString("0.##", CultureInfo.InvariantCulture) });
            }
        }

        /// <summary>
        /// Propriété "LabelText" représentant...
        /// </summary>
        public string LabelText
        {
            get
            {
                Decimal value;
                if (((PlotGraphPopupModule)this.Module).AmountKind == AmountKind.AmountByUnit)
                {
                    if (((PlotGraphView)this.ParentView).Area == 0)
                        value = 0;
                    else
                        value = Value.Value / ((PlotGraphView)this.ParentView).Area;
                }
                else if (((PlotGraphPopupModule)this.Module).AmountKind == AmountKind.AmountByQuintal && ((PlotGraphView)this.ParentView).Yield > 0)
                {
                    value = Value.Value / ((PlotGraphView)this.ParentView).Yield;
                }
                else
                {
                    value = Value.Value;
                }
                if (value < 1)
                {
                    return " ";
                }
                else
                {
                    return value.ToString("0.##", CultureInfo.InvariantCulture) + _currencySymbol;
                }

            }
        }

        private Decimal ComputePourcent()
        {
            if (((PlotGraphView)this.ParentView).SumCosts == 0)
            {
                return 0;
            }
            return Decimal.Round((Value.Value * 100) / ((PlotGraphView)this.ParentView).SumCosts, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Propriété "Color" utilisé par le graph pour la couleur de la barre...
        /// </summary>
        public Color Color
        {
            get
            {
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.PlantProductionUsedOnFarm.GetDataValue())))
                    return Color.FromRgb((byte)255, (byte)192, (byte)0);
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.ContractorWorks.GetDataValue())))
                    return Color.FromRgb((byte)165, (byte)165, (byte)165);
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.PlantSeed.GetDataValue())))
                    return Color.FromRgb((byte)146, (byte)184, (byte)207);
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.Maintenance.GetDataValue())))
                    return Color.FromRgb((byte)237, (byte)125, (byte)49);
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.Plastic.GetDataValue())))
                    return Color.FromRgb((byte)177, (byte)204, (byte)89);

                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.AnimalFood.GetDataValue())))
                    return Color.FromRgb((byte)110, (byte)105, (byte)170);
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.ProductProtection.GetDataValue())))
                    return Color.FromRgb((byte)159, (byte)98, (byte)100);

                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.FarmInput.GetDataValue())))
                    return Color.FromRgb((byte)214, (byte)91, (byte)156);
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.Fuel.GetDataValue())))
                    return Color.FromRgb((byte)91, (byte)156, (byte)214);
                else
                    return Colors.Black;
            }
        }

        /// <summary>
        /// Propriété "ColorBrush" utilisé par le graph pour la couleur de la barre...
        /// </summary>
        public Brush ColorBrush
        {
            get
            {
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.PlantProductionUsedOnFarm.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)255, (byte)192, (byte)0));
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.ContractorWorks.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)165, (byte)165, (byte)165));
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.PlantSeed.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)146, (byte)184, (byte)207));
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.Maintenance.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)237, (byte)125, (byte)49));
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.Plastic.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)177, (byte)204, (byte)89));

                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.AnimalFood.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)110, (byte)105, (byte)170));
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.ProductProtection.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)159, (byte)98, (byte)100));

                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.FarmInput.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)214, (byte)91, (byte)156));
                if (EconomicItemId.IsEqual(new Guid(CalculatedEconomicKind.Fuel.GetDataValue())))
                    return new SolidColorBrush(Color.FromRgb((byte)91, (byte)156, (byte)214));
                else
                    return new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Propriété "EconomicItemId" représentant E.I ou C.E - Article Economique ou Calcul Eco avec Guid.Empty pour 'Aucun'.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid EconomicItemId
        {
            get
            {
                return GetValue(EconomicItemIdProperty);
            }

            set
            {
                SetValue(EconomicItemIdProperty, value);
            }
        }

        /// <summary>
        /// Propriété "Label" représentant Libellé de l'article économique ou du calcul économique.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Label
        {
            get
            {
                return GetValue(LabelProperty);
            }

            set
            {
                SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Propriété "Value" représentant Valeur de la ligne.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Value
        {
            get
            {
                return GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }
}
