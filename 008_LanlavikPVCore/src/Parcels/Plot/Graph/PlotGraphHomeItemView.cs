using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Windows;
using Lanlavik;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using Lanlavik.PV.Core.UI;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// Implementation of the class PlotGraphHomeItemView
    /// </summary>
    public class PlotGraphHomeItemView : EntityViewBase<PlotGraphHomeItem>
    {
        /// <summary>
        /// Implements the Property HarvestLabel
        /// </summary>
        public string HarvestLabel
        {
            get
            {
                if (IsHarvestingDateLocked.Value)
                {
                    if (HarvestingDateDar.HasValue && DateTime.Compare(HarvestingDateDar.Value, HarvestingDateLockedOrInit.Value) > 0)
                    {
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.AvailableHarvest");
                    }
                    else
                    {
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.RealizedHarvest");
                    }
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.AvailableHarvest");
                }
            }
        }
        /// <summary>
        /// Implements the Property YieldLabel
        /// </summary>
        public string YieldLabel
        {
            get
            {
                if (IsRealizedYield.Value)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.RealizedYield");
                }
                else
                {
                    //Il s'agit du rendement prévisionnel donc de l'objectif de rendement
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.ObjectifYield");
                }
            }
        }
        /// <summary>
        /// Implements the Property YieldValueLabel
        /// </summary>
        public string YieldValueLabel
        {
            get
            {
                if (Yield == null || Yield == default(decimal))
                {
                    return string.Empty;
                }
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##} {1}", Yield,
                    YieldUnitSymbol);
            }
        }
        /// <summary>
        /// Implements the Property RemainingDays
        /// </summary>
        public string RemainingDays
        {
            get
            {
                if (string.IsNullOrEmpty(ShortHarvestingDate) || ShortHarvestingDate == DateTime.Now.ToShortDateString())
                {
                    return string.Empty;
                }
                int difference = (int)Math.Round(Math.RoundKind.Nearest, (HarvestingDate - DateTime.Now).TotalDays, 0);
                if (difference <= 0)
                {
                    return string.Empty;
                }
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.DDay", difference);
            }
        }
        private DateTime HarvestingDate
        {
            get
            {
                DateTime result = DateTime.MinValue;
                if (HarvestingDateLockedOrInit.HasValue)
                {
                    result = HarvestingDateLockedOrInit.Value;
                }
                if (HarvestingDateDar.HasValue)
                {
                    if (IsHarvestingDateLocked.Value)
                    {
                        if (DateTime.Compare(HarvestingDateDar.Value, result) > 0)
                        {
                            result = HarvestingDateDar.Value;
                        }
                    }
                    else
                    {
                        result = HarvestingDateDar.Value;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Implements the Property ShortHarvestingDate
        /// </summary>
        public string ShortHarvestingDate
        {
            get
            {
                if (HarvestingDate == DateTime.MinValue)
                {
                    if (HasActivity)
                    {
                        return DateTime.Now.ToShortDateString();
                    }
                    return string.Empty;
                }
                else
                {
                    return HarvestingDate.ToShortDateString();
                }
            }
        }

        private bool HasActivity
        {
            get
            {
                return (!string.IsNullOrEmpty(LastOperationDate) && LastOperationDate != DateTime.MinValue.ToShortDateString());
            }
        }

        /// <summary>
        /// Implements the Property RatioProgressLastActionValue
        /// </summary>
        public string RatioProgressLastActionValue
        {
            get
            {
                if (HasActivity)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", RatioProgressLastAction);
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Implements the Property RatioProgressLastActionLabel
        /// </summary>
        public string RatioProgressLastActionLabel
        {
            get
            {
                if (HasActivity)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.RatioProgressLastAction");
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Implements the Property Yield
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Yield
        {
            get
            {
                return base.GetValue<decimal?>(YieldProperty);
            }
            set
            {
                base.SetValue<decimal?>(YieldProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property YieldUnitSymbol
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string YieldUnitSymbol
        {
            get
            {
                return base.GetValue<string>(YieldUnitSymbolProperty);
            }
            set
            {
                base.SetValue<string>(YieldUnitSymbolProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property IsRealizedYield
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsRealizedYield
        {
            get
            {
                return base.GetValue<bool?>(IsRealizedYieldProperty);
            }
            set
            {
                base.SetValue<bool?>(IsRealizedYieldProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property LastOperationName
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LastOperationName
        {
            get
            {
                return base.GetValue<string>(LastOperationNameProperty);
            }
            set
            {
                base.SetValue<string>(LastOperationNameProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property LastOperationDate
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LastOperationDate
        {
            get
            {
                return base.GetValue<string>(LastOperationDateProperty);
            }
            set
            {
                base.SetValue<string>(LastOperationDateProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property LastTreatmentSupply
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LastTreatmentSupply
        {
            get
            {
                return base.GetValue<string>(LastTreatmentSupplyProperty);
            }
            set
            {
                base.SetValue<string>(LastTreatmentSupplyProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property LastTreatmentDate
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LastTreatmentDate
        {
            get
            {
                return base.GetValue<string>(LastTreatmentDateProperty);
            }
            set
            {
                base.SetValue<string>(LastTreatmentDateProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property HarvestingDateLockedOrInit
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? HarvestingDateLockedOrInit
        {
            get
            {
                return base.GetValue<DateTime?>(HarvestingDateLockedOrInitProperty);
            }
            set
            {
                base.SetValue<DateTime?>(HarvestingDateLockedOrInitProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property HarvestingDateDar
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? HarvestingDateDar
        {
            get
            {
                return base.GetValue<DateTime?>(HarvestingDateDarProperty);
            }
            set
            {
                base.SetValue<DateTime?>(HarvestingDateDarProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property IsHarvestingDateLocked
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsHarvestingDateLocked
        {
            get
            {
                return base.GetValue<bool?>(IsHarvestingDateLockedProperty);
            }
            set
            {
                base.SetValue<bool?>(IsHarvestingDateLockedProperty, value);
            }
        }
        /// <summary>
        /// Implements the Property RatioProgressLastAction
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? RatioProgressLastAction
        {
            get
            {
                return base.GetValue<decimal?>(RatioProgressLastActionProperty);
            }
            set
            {
                base.SetValue<decimal?>(RatioProgressLastActionProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotGraphHomeItem, PlotGraphHomeItemView> PlotGraphHomeItemViewInstance = new EntityInstanceProperty<PlotGraphHomeItem, PlotGraphHomeItemView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, decimal?> YieldProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, decimal?>("Yield");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string> YieldUnitSymbolProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string>("YieldUnitSymbol");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, bool?> IsRealizedYieldProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, bool?>("IsRealizedYield");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string> LastOperationNameProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string>("LastOperationName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string> LastOperationDateProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string>("LastOperationDate");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string> LastTreatmentSupplyProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string>("LastTreatmentSupply");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string> LastTreatmentDateProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, string>("LastTreatmentDate");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, DateTime?> HarvestingDateLockedOrInitProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, DateTime?>("HarvestingDateLockedOrInit");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, DateTime?> HarvestingDateDarProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, DateTime?>("HarvestingDateDar");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, bool?> IsHarvestingDateLockedProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, bool?>("IsHarvestingDateLocked");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, decimal?> RatioProgressLastActionProperty = new EntityValueProperty<PlotGraphHomeItem, PlotGraphHomeItemView, decimal?>("RatioProgressLastAction");
    }
}
