namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
    using Lanlavik.PV.Core.Parcels.Plot.PlotSynthesis.Crop;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Visifire.Charts;

    /// <summary>
    /// Represents the CropEconomicItemView entity view type.
    /// </summary>
    public class CropEconomicItemView : EntityViewBase<CropEconomicItem>
    {
        #region constantes

        /// <summary>
        /// The _comparison margin
        /// </summary>
        private const int _comparisonMargin = 5;

        /// <summary>
        /// The _max character
        /// </summary>
        private const int _maxChar = 10;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current harvest year surface.
        /// </summary>
        /// <value>
        /// The current harvest year surface.
        /// </value>
        public decimal? CurrentHarvestYearSurface
        {
            get { return CurrentHarvestYearMainSurface + CurrentHarvestYearSecondarySurface; }
        }

        /// <summary>
        /// Gets the crop solid brush color.
        /// </summary>
        /// <value>
        /// The crop solid brush color.
        /// </value>
        public System.Windows.Media.Brush CropSolidBrushColor
        {
            get
            {
                if (!CropColor.HasValue)
                {
                    return new System.Windows.Media.SolidColorBrush();
                }
                else
                {
                    byte[] argb = BitConverter.GetBytes(CropColor.Value);
                    return new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(255, argb[2], argb[1], argb[0]));
                }
            }
        }

        /// <summary>
        /// Gets the crop distribution label text.
        /// </summary>
        /// <value>
        /// The crop distribution label text.
        /// </value>
        public string CropDistributionLabelText
        {
            get { return this.CropDistributionPercentValue; }
        }

        /// <summary>
        /// Gets the crop distribution label style.
        /// </summary>
        /// <value>
        /// The crop distribution label style.
        /// </value>
        public static LabelStyles CropDistributionLabelStyle
        {
            get { return LabelStyles.Inside; }
        }

        /// <summary>
        /// Gets the crop distribution tool tip text.
        /// </summary>
        /// <value>
        /// The crop distribution tool tip text.
        /// </value>
        public string CropDistributionToolTipText
        {
            get
            {
                if (!(Module is PlotSynthesisModule))
                {
                    return string.Empty;
                }

                return
                    Common.ResourcesString.GetString(
                        "Core.Parcels.Plot.%Activity%.PlotSynthesisForm.CropDistributionDonutToolTip",
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "{0:N2}",
                            this.CurrentHarvestYearMainSurface + this.CurrentHarvestYearSecondarySurface),
                        ((PlotSynthesisModule)Module).PlotSurfaceUnitSymbol,
                        this.CropDistributionPercentValue,
                        this.CropName);
            }
        }

        /// <summary>
        /// Gets the crop distribution value.
        /// </summary>
        /// <value>
        /// The crop distribution value.
        /// </value>
        private string CropDistributionPercentValue
        {
            get
            {
                if (!(Module is PlotSynthesisModule))
                {
                    return string.Empty;
                }

                Decimal
                    totalSurface =
                        ((PlotSynthesisModule)Module).CurrentItem.CropEconomic.TotalCurrentHarvestYearMainSurface
                        + ((PlotSynthesisModule)Module).CurrentItem.CropEconomic.
                            TotalCurrentHarvestYearSecondarySurface;
                if (!CurrentHarvestYearSurface.HasValue || ParentView == null || totalSurface == 0)
                {
                    totalSurface = 0.0M;
                }
                else
                {
                    totalSurface = CurrentHarvestYearSurface.Value / totalSurface;
                }

                return totalSurface.ToString("#0%", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Récupère une graduation comparative
        /// </summary>
        [DependOn("CurrentHarvestYearQuantity")]
        [DependOn("PreviousHarvestYearQuantity")]
        public int HarvestQuantityComparison
        {
            get
            {
                return CropEconomicHelper.ComputeMarginComparison(
                    PreviousHarvestYearQuantity, CurrentHarvestYearQuantity, _comparisonMargin);
            }
        }

        /// <summary>
        /// Récupère une graduation comparative
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemMargin")]
        [DependOn("ConvertPreviousHarvestYearEconomicItemMargin")]
        public int EconomicMarginComparison
        {
            get
            {
                return CropEconomicHelper.ComputeMarginComparison(
                    ConvertPreviousHarvestYearEconomicItemMargin,
                    ConvertCurrentHarvestYearEconomicItemMargin,
                    _comparisonMargin);
            }
        }

        /// <summary>
        /// Gets the max.
        /// </summary>
        public int Maxi
        {
            get
            {
                return
                    (int)
                    (ConvertCurrentHarvestYearEconomicItemFertilizer + ConvertCurrentHarvestYearEconomicItemFuelLubricant + ConvertCurrentHarvestYearEconomicItemOperation + ConvertCurrentHarvestYearEconomicItemEquipment + ConvertCurrentHarvestYearEconomicItemOtherCost + ConvertCurrentHarvestYearEconomicItemOtherSupply + ConvertCurrentHarvestYearEconomicItemPhyto + ConvertCurrentHarvestYearEconomicItemSeedPlant + ConvertCurrentHarvestYearEconomicItemFarmLabor) / 9;
            }
        }

        /// <summary>
        /// Calculate the tooltip of the graph.
        /// </summary>
        /// <param name="kind"> Type of charge. </param>
        /// <param name="value"> The amount. </param>
        /// <returns> The tooltip text. </returns>
        private string CalculateToolTipText2(CalculatedEconomicKind kind, decimal value)
        {
            // Construction de la donnée
            string text = CropName + "\n";

            // cas des carburants
            if (kind == CalculatedEconomicKind.FuelLubricant)
            {
                text += ApplicationResources.Instance.GetString("ReferenceResources.PV.EconomicItem.FuelLubricant");
            }
            else
            {
                text += EnumHelper.GetResourceString(kind);
            }

            // récuperation du tooltip
            return ApplicationResources.Instance.GetString(
                "Core.Parcels.Plot.PlotSynthesisForm.CropProductionCostToolTip",
                text,
                string.Format(CultureInfo.CurrentUICulture, "{0:### ##0.##}", value),
                (Module as PlotSynthesisModule).UnitEconomicalGraphics);
        }

        /// <summary>
        /// Gets The tooltip of the graph seed and plant.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemSeedPlant")]
        public string ToolTipTextSeed
        {
            get
            {
                if (ConvertCurrentHarvestYearEconomicItemSeedPlant == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(
                        CalculatedEconomicKind.SeedPlant, ConvertCurrentHarvestYearEconomicItemSeedPlant);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph phyto.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemPhyto")]
        public string ToolTipTextPhyto
        {
            get
            {
                if (CurrentHarvestYearEconomicItemPhyto.GetValueOrDefault() == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(CalculatedEconomicKind.Phyto, ConvertCurrentHarvestYearEconomicItemPhyto);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph fertilizer.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemFertilizer")]
        public string ToolTipTextFertilizer
        {
            get
            {
                if (ConvertCurrentHarvestYearEconomicItemFertilizer == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(
                        CalculatedEconomicKind.Fertilizer, ConvertCurrentHarvestYearEconomicItemFertilizer);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph other supply.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemOtherSupply")]
        public string ToolTipTextOtherSupply
        {
            get
            {
                if (ConvertCurrentHarvestYearEconomicItemOtherSupply == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(
                        CalculatedEconomicKind.OtherSupply, ConvertCurrentHarvestYearEconomicItemOtherSupply);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph fuel.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemFuelLubricant")]
        public string ToolTipTextFuel
        {
            get
            {
                if (ConvertCurrentHarvestYearEconomicItemFuelLubricant == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(
                        CalculatedEconomicKind.FuelLubricant, ConvertCurrentHarvestYearEconomicItemFuelLubricant);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph operation.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemOperation")]
        public string ToolTipTextOperation
        {
            get
            {
                if (ConvertCurrentHarvestYearEconomicItemOperation == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(
                        CalculatedEconomicKind.Operation, ConvertCurrentHarvestYearEconomicItemOperation);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph OtherCost.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemOtherCost")]
        public string ToolTipTextOtherCost
        {
            get
            {
                if (ConvertCurrentHarvestYearEconomicItemOtherCost == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(
                        CalculatedEconomicKind.OtherCost, ConvertCurrentHarvestYearEconomicItemOtherCost);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph equipment.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemEquipment")]
        public string ToolTipTextEquipment
        {
            get
            {
                if (CurrentHarvestYearEconomicItemEquipment.GetValueOrDefault() == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return this.CalculateToolTipText2(
                        CalculatedEconomicKind.Equipment, ConvertCurrentHarvestYearEconomicItemEquipment);
                }
            }
        }

        /// <summary>
        /// Gets The tooltip of the graph farm labor.
        /// </summary>
        [DependOn("ConvertCurrentHarvestYearEconomicItemFarmLabor")]
        public string ToolTipTextFarmLabor
        {
            get
            {
                if (CurrentHarvestYearEconomicItemFarmLabor.GetValueOrDefault() == decimal.Zero)
                {
                    return null;
                }
                else
                {
                    // récuperation du tooltip
                    return
                        this.CalculateToolTipText2(
                            CalculatedEconomicKind.FarmLabor, ConvertCurrentHarvestYearEconomicItemFarmLabor);
                }
            }
        }

        /// <summary>
        /// Gets the tool tip text sum.
        /// </summary>
        /// <value>
        /// The tool tip text sum.
        /// </value>
        public static string ToolTipTextSum
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the color sum.
        /// </summary>
        /// <value>
        /// The color sum.
        /// </value>
        public static System.Windows.Media.SolidColorBrush ColorSum
        {
            get
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
        }

        /// <summary>
        /// Gets or sets sum
        /// </summary>
        public int Sum
        {
            get { return GetValue(SumProperty); }
            set { SetValue(SumProperty, value); }
        }

        /// <summary>
        /// Gets The sum and unit string.
        /// </summary>
        [DependOn("Sum")]
        public string SumAndUnit
        {
            get
            {
                if (Sum == 0)
                {
                    return null;
                }
                else
                {
                    return string.Format(CultureInfo.CurrentUICulture, "{0:### ##0.##}", Sum) + " "
                           + PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol;
                }
            }
        }

        /// <summary>
        /// Gets The short crop name. Keep only 10 characters
        /// </summary>
        public string ShortCropName
        {
            get
            {
                string value = CropName;
                if (value.Length > _maxChar)
                {
                    value = CropName.Substring(0, _maxChar);
                }

                return value;
            }
        }

        /// <summary>
        /// Gets the amount kind.
        /// </summary>
        /// <value>
        /// The amount kind.
        /// </value>
        public AmountKind AmountKind
        {
            get
            {
                if (Module is PlotSynthesisModule)
                {
                    return (Module as PlotSynthesisModule).AmountKind;
                }

                return AmountKind.TotalAmount;
            }
        }

        /// <summary>
        /// Gets the yield unit conversion.
        /// </summary>
        /// <value>
        /// The yield unit conversion.
        /// </value>
        public decimal YieldUnitConversion
        {
            get
            {
                if (Module is PlotSynthesisModule)
                {
                    return (Module as PlotSynthesisModule).YieldUnitConversion;
                }

                return 1M;
            }
        }

        /// <summary>
        /// Gets The current harvest year economic item fertilizer converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemFertilizer
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemFertilizer.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item fuel lubricant converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemFuelLubricant
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemFuelLubricant.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item margin converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemMargin
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemMargin.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item operation converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemOperation
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemOperation.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item OtherCost converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemOtherCost
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemOtherCost.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item Other Supply converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemOtherSupply
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemOtherSupply.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item phyto converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemPhyto
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemPhyto.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item Seed Plant converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemSeedPlant
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemSeedPlant.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item farm labor converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemFarmLabor
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemFarmLabor.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets The current harvest year economic item equipment converted according to the AmountKind.
        /// </summary>
        [DependOn("AmountKind")]
        public decimal ConvertCurrentHarvestYearEconomicItemEquipment
        {
            get { return Convert(AmountKind, CurrentHarvestYearEconomicItemEquipment.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets the convert previous harvest year economic item margin.
        /// </summary>
        /// <value>
        /// The convert previous harvest year economic item margin.
        /// </value>
        [DependOn("AmountKind")]
        public decimal ConvertPreviousHarvestYearEconomicItemMargin
        {
            get
            {
                switch (AmountKind)
                {
                    case AmountKind.TotalAmount:
                        return PreviousHarvestYearEconomicItemMargin.GetValueOrDefault();
                    case AmountKind.PerUnit:
                        if (PreviousHarvestYearQuantity.GetValueOrDefault() == 0)
                        {
                            return decimal.Zero;
                        }

                        return PreviousHarvestYearEconomicItemMargin.GetValueOrDefault()
                               / PreviousHarvestYearQuantity.GetValueOrDefault();
                    case AmountKind.PerSurface:
                        if (PreviousHarvestYearRealizedYield.GetValueOrDefault() == 0 || PreviousHarvestYearQuantity.GetValueOrDefault() == 0)
                        {
                            return decimal.Zero;
                        }

                        return PreviousHarvestYearEconomicItemMargin.GetValueOrDefault()
                               / ((PreviousHarvestYearRealizedYield.GetValueOrDefault() / YieldUnitConversion)
                                  * PreviousHarvestYearQuantity.GetValueOrDefault());
                    default:
                        return PreviousHarvestYearEconomicItemMargin.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// Convert the specified data, amount kind.
        /// </summary>
        /// <param name="amountKind">Type of the amount kind.</param>
        /// <param name="value">Type of the value.</param>
        /// <returns>The current harvest year total amount value.</returns>
        private decimal Convert(AmountKind amountKind, decimal value)
        {
            switch (amountKind)
            {
                case AmountKind.TotalAmount:
                    return value;
                case AmountKind.PerUnit:
                    if (CurrentHarvestYearQuantity.GetValueOrDefault() == 0)
                    {
                        return decimal.Zero;
                    }

                    return value / this.CurrentHarvestYearQuantity.GetValueOrDefault();
                case AmountKind.PerSurface:
                    if (CurrentHarvestYearRealizedYield.GetValueOrDefault() != 0 && CurrentHarvestYearQuantity.GetValueOrDefault() != 0)
                    {
                        return value
                               / ((this.CurrentHarvestYearRealizedYield.GetValueOrDefault() / this.YieldUnitConversion)
                                  * this.CurrentHarvestYearQuantity.GetValueOrDefault());
                    }

                    return decimal.Zero;
                default:
                    return value;
            }
        }

        #endregion

        /// <summary>
        /// raise dependon for convert
        /// </summary>
        internal void AmountKindChanged()
        {
            this.RaiseDependOn("AmountKind");
        }

        #region Generated Property

        /// <summary>
        /// View value property descriptor for the Sum property.
        /// </summary>
        public static readonly ViewValueProperty<CropEconomicItemView, int> SumProperty = new ViewValueProperty<CropEconomicItemView, int>("Sum");

        /// <summary>
        /// Gets the CropEconomicItemView instance.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<CropEconomicItem, CropEconomicItemView> CropEconomicItemViewInstance = new EntityInstanceProperty<CropEconomicItem, CropEconomicItemView>();

        /// <summary>
        /// View value property descriptor for the CropColor property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, int?> CropColorProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, int?>("CropColor");

        /// <summary>
        /// View value property descriptor for the CropId property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, Guid> CropIdProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, Guid>("CropId");

        /// <summary>
        /// View value property descriptor for the CropName property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, string> CropNameProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, string>("CropName");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemFertilizer property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemFertilizerProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemFertilizer");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemFuelLubricant property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemFuelLubricantProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemFuelLubricant");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemMargin property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemMarginProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemMargin");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemOperation property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemOperationProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemOperation");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemOtherCost property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemOtherCostProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemOtherCost");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemOtherSupply property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemOtherSupplyProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemOtherSupply");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemPhyto property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemPhytoProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemPhyto");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemSeedPlant property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemSeedPlantProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemSeedPlant");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemFarmLabor property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemFarmLaborProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemFarmLabor");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearEconomicItemEquipment property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearEconomicItemEquipmentProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearEconomicItemEquipment");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearMainSurface property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearMainSurfaceProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearMainSurface");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearQuantity property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearQuantityProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearQuantity");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearRealizedYield property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearRealizedYieldProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearRealizedYield");

        /// <summary>
        /// View value property descriptor for the CurrentHarvestYearSecondarySurface property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> CurrentHarvestYearSecondarySurfaceProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("CurrentHarvestYearSecondarySurface");

        /// <summary>
        /// View value property descriptor for the HarvestUnitId property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, Guid> HarvestUnitIdProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, Guid>("HarvestUnitId");

        /// <summary>
        /// View value property descriptor for the HarvestUnitSymbol property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, string> HarvestUnitSymbolProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, string>("HarvestUnitSymbol");

        /// <summary>
        /// View value property descriptor for the PreviousHarvestYearEconomicItemMargin property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> PreviousHarvestYearEconomicItemMarginProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("PreviousHarvestYearEconomicItemMargin");

        /// <summary>
        /// View value property descriptor for the PreviousHarvestYearMainSurface property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> PreviousHarvestYearMainSurfaceProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("PreviousHarvestYearMainSurface");

        /// <summary>
        /// View value property descriptor for the PreviousHarvestYearQuantity property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> PreviousHarvestYearQuantityProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("PreviousHarvestYearQuantity");

        /// <summary>
        /// View value property descriptor for the PreviousHarvestYearSecondarySurface property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> PreviousHarvestYearSecondarySurfaceProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("PreviousHarvestYearSecondarySurface");

        /// <summary>
        /// View value property descriptor for the PreviousHarvestYearRealizedYield property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?> PreviousHarvestYearRealizedYieldProperty = new EntityValueProperty<CropEconomicItem, CropEconomicItemView, decimal?>("PreviousHarvestYearRealizedYield");

        /// <summary>
        /// Gets or sets the CropColor value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? CropColor
        {
            get { return this.GetValue(CropColorProperty); }
            set { this.SetValue(CropColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CropId value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid CropId
        {
            get { return this.GetValue(CropIdProperty); }
            set { this.SetValue(CropIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CropName value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CropName
        {
            get { return this.GetValue(CropNameProperty); }
            set { this.SetValue(CropNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemFertilizer value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemFertilizer
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemFertilizerProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemFertilizerProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemFuelLubricant value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemFuelLubricant
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemFuelLubricantProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemFuelLubricantProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemMargin value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemMargin
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemMarginProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemOperation value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemOperation
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemOperationProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemOperationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemOtherCost value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemOtherCost
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemOtherCostProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemOtherCostProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemOtherSupply value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemOtherSupply
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemOtherSupplyProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemOtherSupplyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemPhyto value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemPhyto
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemPhytoProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemPhytoProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemSeedPlant value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemSeedPlant
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemSeedPlantProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemSeedPlantProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemFarmLabor value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemFarmLabor
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemFarmLaborProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemFarmLaborProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearEconomicItemEquipment value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearEconomicItemEquipment
        {
            get { return this.GetValue(CurrentHarvestYearEconomicItemEquipmentProperty); }
            set { this.SetValue(CurrentHarvestYearEconomicItemEquipmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearMainSurface value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearMainSurface
        {
            get { return this.GetValue(CurrentHarvestYearMainSurfaceProperty); }
            set { this.SetValue(CurrentHarvestYearMainSurfaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearQuantity value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearQuantity
        {
            get { return this.GetValue(CurrentHarvestYearQuantityProperty); }
            set { this.SetValue(CurrentHarvestYearQuantityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearRealizedYield value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearRealizedYield
        {
            get { return this.GetValue(CurrentHarvestYearRealizedYieldProperty); }
            set { this.SetValue(CurrentHarvestYearRealizedYieldProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentHarvestYearSecondarySurface value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CurrentHarvestYearSecondarySurface
        {
            get { return this.GetValue(CurrentHarvestYearSecondarySurfaceProperty); }
            set { this.SetValue(CurrentHarvestYearSecondarySurfaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HarvestUnitId value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestUnitId
        {
            get { return this.GetValue(HarvestUnitIdProperty); }
            set { this.SetValue(HarvestUnitIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HarvestUnitSymbol value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string HarvestUnitSymbol
        {
            get { return this.GetValue(HarvestUnitSymbolProperty); }
            set { this.SetValue(HarvestUnitSymbolProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PreviousHarvestYearEconomicItemMargin value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousHarvestYearEconomicItemMargin
        {
            get { return this.GetValue(PreviousHarvestYearEconomicItemMarginProperty); }
            set { this.SetValue(PreviousHarvestYearEconomicItemMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PreviousHarvestYearMainSurface value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousHarvestYearMainSurface
        {
            get { return this.GetValue(PreviousHarvestYearMainSurfaceProperty); }
            set { this.SetValue(PreviousHarvestYearMainSurfaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PreviousHarvestYearQuantity value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousHarvestYearQuantity
        {
            get { return this.GetValue(PreviousHarvestYearQuantityProperty); }
            set { this.SetValue(PreviousHarvestYearQuantityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PreviousHarvestYearSecondarySurface value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousHarvestYearSecondarySurface
        {
            get { return this.GetValue(PreviousHarvestYearSecondarySurfaceProperty); }
            set { this.SetValue(PreviousHarvestYearSecondarySurfaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PreviousHarvestYearRealizedYield value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousHarvestYearRealizedYield
        {
            get { return this.GetValue(PreviousHarvestYearRealizedYieldProperty); }
            set { this.SetValue(PreviousHarvestYearRealizedYieldProperty, value); }
        }

        #endregion
    }
}
