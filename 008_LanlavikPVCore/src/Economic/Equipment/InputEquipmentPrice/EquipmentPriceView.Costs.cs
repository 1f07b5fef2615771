using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice
{
    /// <summary>
    ///     Vue en lecture seule de l'entité <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice" />.
    /// </summary>
    public partial class EquipmentPriceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice>
    {
        private LookupUnit _plotUnit; 

        /// <summary>
        /// Initialisation des descripteurs de propriétés.
        /// </summary>
        static EquipmentPriceView()
        {
            // A negative price is rejected by the price descriptor.
            PriceProperty.MinValue = 0;
        }

        /// <summary>
        /// Paramètres des unités.
        /// </summary>
        public static UnitSettings UnitSettings
        {
            get
            {
                return SettingsManager.GetSettings<UnitSettings>();
            }
        }

        /// <summary>
        /// Récupération ou initialisation pour la première lecture,
        /// de l'unité de surface des parcelles.
        /// </summary>
        public LookupUnit PlotUnit
        {
            get
            {
                if (_plotUnit == null)
                {
                    // First throws if no plot-kind surface unit matches. The result is cached for
                    // the life of this instance, so later changes to the settings are not seen.
                    var unitId = UnitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Plot), CultureInfo.InvariantCulture)).UnitId;
                    _plotUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }

                return _plotUnit;
            }
        }

        /// <summary>
        /// Identifiant de l'unité : 1 pour l'heure, 2 sinon.
        /// </summary>
        public short UnitId
        {
            get
            {
                // This throws when IsHourUnit is null, so the unit must be set before UnitId is
                // read.
                return IsHourUnit.Value ? (short)1 : (short)2;
            }
            set
            {
                // Any value other than 1 selects the surface unit.
                IsHourUnit = value == 1 ? true : false;
            }
        }

        /// <summary>
        /// Coût de campagne du matériel.
        /// </summary>
        [DependOn("Price")]
        [DependOn("MaintenanceCostByDurationOrWorkedSurface")]
        public decimal HarvestYearCost
        {
            get
            {
                // A missing price counts as 0, so the yearly cost is never null.
                return Price.GetValueOrDefault() + MaintenanceCostByDurationOrWorkedSurface;
            }
        }

        /// <summary>
        /// Coût des frais de maintenance par heure ou par unité de surface travaillée l'année de campagne en cours.
        /// </summary>
        [DependOn("IsHourUnit")]
        [DependOn("MaintenanceCost")]
        [DependOn("Duration")]
        [DependOn("WorkedSurface")]
        public decimal MaintenanceCostByDurationOrWorkedSurface
        {
            get
            {
                if (IsHourUnit.HasValue)
                {
                    if (IsHourUnit.Value)
                    {
                        if (Duration.HasValue && Duration.Value != 0)
                        {
                            // Duration holds minutes. It is turned into whole hours before
                            // dividing, so 200 minutes gives 3.33, rounded to 3 hours, and a cost
                            // of 300 gives 100 per hour.
                            int hours = (int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Standard, Duration.Value / 60, 0);
                            // A duration short enough to round to 0 hours would divide by zero, so
                            // the cost per hour falls back to 0.
                            if (hours != 0)
                            {
                                // This needs MaintenanceCost to have a value whenever Duration is
                                // nonzero, since .Value throws on null.
                                return MaintenanceCost.Value / hours;
                            }
                        }

                        return 0;
                    }
                    else
                    {
                        if (WorkedSurface.HasValue && WorkedSurface.Value != 0)
                        {
                            // The worked surface is brought into the plot unit first. For example,
                            // 20000 with a Conversion of 10000 gives 2 units, so a cost of 300
                            // gives 150 per unit. PlotUnit.Conversion must not be zero.
                            return MaintenanceCost.Value / (WorkedSurface.Value / PlotUnit.Conversion);
                        }

                        return 0;
                    }
                }

                // When no unit is chosen, there is no maintenance share.
                return 0;
            }
        }

        /// <summary>
        /// Image d'info-bulle.
        /// </summary>
        public static string InformationImageId
        {
            get
            {
                return "IconeInformation";
            }
        }

        /// <summary>
        /// Conversion en chaîne de caractère des décimaux pour l'affichage.
        /// </summary>
        /// <param name="value">Valeur à inscrire en tant que chaîne de caractère.</param>
        /// <returns>Retourne une chaîne de caractère à partir d'une valeur.</returns>
        public static string DecimalToString(decimal? value)
        {
            if (!value.HasValue)
            {
                // A missing value shows as nothing rather than as 0.
                return null;
            }

            // The value is grouped by thousands with two decimals in the user's culture, so 1234.5
            // shows as "1,234.50" in en-US.
            return string.Format(CultureInfo.CurrentCulture, "{0:###,###,##0.00}", value);
        }

        /// <summary>
        /// Conversion du nombre d'heures, ou de minutes, en chaîne au format HH:mm.
        /// </summary>
        /// <param name="value">Nombre total d'heures, ou de minutes, à convertir.</param>
        /// <returns>Chaine au format HH:mm à partir d'un nombre de minutes total.</returns>
        public static string HourToString(decimal value)
        {
            CommonRule rule = new CommonRule();
            return rule.ConvertIntInHoursMinutesString((int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Standard, value, 0));
        }

        /// <summary>
        /// Infos détaillées sur la construction du coût.
        /// </summary>
        public string ToolTipLines
        {
            get
            {
                var textToolTip = new System.Text.StringBuilder();
                if (MaintenanceCost.HasValue)
                {
                    // The currency symbol is fetched only when there is a cost to show.
                    string Monetary = FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol;

                    textToolTip.AppendLine(ApplicationResources.Instance.GetString("Core.Economic.Equipment.InputEquipmentPriceForm.ToolTipTotalMaintenanceCost", DecimalToString(MaintenanceCost.Value), Monetary));
                   
                    if (IsHourUnit.HasValue && IsHourUnit.Value)
                    {
                        // In hour mode the tooltip needs Duration to be set. HourToString receives
                        // minutes here, not hours.
                        textToolTip.AppendLine(ApplicationResources.Instance.GetString("Core.Economic.Equipment.InputEquipmentPriceForm.ToolTipTotalHour", HourToString(Duration.Value)));
                        textToolTip.Append(ApplicationResources.Instance.GetString("Core.Economic.Equipment.InputEquipmentPriceForm.ToolTipMaintenanceCostHour", DecimalToString(MaintenanceCostByDurationOrWorkedSurface), Monetary));
                    }
                    else
                    {
                        // This branch also runs when IsHourUnit is null, and it then needs
                        // WorkedSurface and a nonzero Conversion.
                        textToolTip.AppendLine(ApplicationResources.Instance.GetString("Core.Economic.Equipment.InputEquipmentPriceForm.ToolTipTotalSurface", DecimalToString(WorkedSurface.Value / PlotUnit.Conversion), PlotUnit.Symbol));
                        textToolTip.Append(ApplicationResources.Instance.GetString("Core.Economic.Equipment.InputEquipmentPriceForm.ToolTipMaintenanceCostSurface", DecimalToString(MaintenanceCostByDurationOrWorkedSurface), Monetary, PlotUnit.Symbol));
                    }
                    
                    return textToolTip.ToString();
                }

                // With no maintenance cost there is no tooltip text at all.
                return null;
            }
        }

        /// <summary>
        /// Cout des dépréciations (achat/amortissement + maintenance).
        /// </summary>
        public decimal DepreciationCost
        {
            get
            {
                // A missing part of the depreciation counts as 0.
                return PurchaseDepreciation.GetValueOrDefault() + MaintenanceDepreciation.GetValueOrDefault();
            }
        }
    }
}
