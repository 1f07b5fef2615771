/*
 * Presents one operation kind in a plot synthesis display by summing its sub-kind views into a
 * single total, shown as hours or as cost. UpdateData first pushes the display kind and divider to
 * every sub-kind, then stores them here and raises a change on Data. Through the DependOn chain,
 * that change refreshes the label, the formatted value and the tooltip. The crop or variety name
 * and the harvest year come from whichever of three parent view types holds this view. The unit
 * text used in the tooltip is set only by UpdateData.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// OperationItemKindView
    /// </summary>
    public partial class OperationItemKindView : EntityViewBase<OperationItemKind>
    {
        /// <summary>
        /// This unit suffix is appended to every tooltip value and stays empty until UpdateData
        /// first runs.
        /// </summary>
        private string _amountKindUnit = string.Empty;
        /// <summary>
        /// This holds the same divider handed to each sub-kind in UpdateData and starts at 1.
        /// </summary>
        public decimal Divider { get; set; } = 1;

        #region Properties

        /// <summary>API property <see cref="OperationDisplayedDataKindProperty"/>
        /// </summary>
        public Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind OperationDisplayedDataKind
        {
            get => GetValue(OperationDisplayedDataKindProperty);
            set => SetValue(OperationDisplayedDataKindProperty, value);
        }

        /// <summary>
        /// The default is AmountKind, so a view that has not yet been updated formats its total as
        /// hours.
        /// </summary>
        public static readonly ViewBase<OperationItemKind>.ViewValueProperty<OperationItemKindView, Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind> OperationDisplayedDataKindProperty = new ViewBase<OperationItemKind>.ViewValueProperty<OperationItemKindView, Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind>(nameof(OperationDisplayedDataKind), Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind.AmountKind);

        [DependOn(nameof(OperationDisplayedDataKind))]
        public decimal Data
        {
            // An empty sub-kind list gives 0, which the label and the tooltip both treat as having
            // no data.
            get => OperationItemSubKinds.Sum((oisk) => oisk.Data);
        }

        [DependOn(nameof(Data))]
        public string DataLabelText
        {
            get
            {
                string result = " ";
                // Totals of zero or below give a single space instead of a number.
                if (Data > 0)
                {
                    // Math.Round uses banker's rounding here, so 2.5 becomes "2 h" and 3.5 becomes
                    // "4 h". In cost mode, the country's main currency symbol replaces "h".
                    result = $"{Math.Round(Data).ToString(System.Globalization.CultureInfo.CurrentCulture)} {(OperationDisplayedDataKind == Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind.AmountKind ? "h" : PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol)}";
                }

                return result;
            }
        }

        [DependOn(nameof(Data))]
        public string FormatedData
        {
            get
            {
                string result = string.Empty;
                // Any displayed kind other than AmountKind or Cost leaves the result empty.
                if (OperationDisplayedDataKind == Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind.AmountKind)
                {
                    result = OperationItemHelper.FormatDataToTime(Data);
                }
                else if (OperationDisplayedDataKind == Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind.Cost)
                {
                    // The total is rounded to two decimals with banker's rounding, so 12.345 shows
                    // as 12.34.
                    result = $"{Math.Round(Data, 2).ToString(System.Globalization.CultureInfo.CurrentCulture)} {PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol}";
                }

                return result;
            }
        }

        public Brush SolidBrushColor
        {
            get
            {
                // Color must hold a value, because reading Value on a null int? throws. On
                // little-endian machines, byte 0 is the lowest byte. So 0x00FF8000 gives bytes
                // [00, 80, FF, 00] and the colour R=FF, G=80, B=00. The high byte is ignored and
                // alpha is forced to 255.
                byte[] colors = BitConverter.GetBytes(Color.Value);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, colors[2], colors[1], colors[0]));
            }
        }

        [DependOn(nameof(Data))]
        public string DataToolTipText
        {
            get
            {
                // An exact zero total returns null rather than empty text.
                if (Data == 0)
                {
                    return null;
                }

                StringBuilder toolTip = new StringBuilder();

                string toolTipLine = string.Empty;

                // The header line reads name, crop or variety, harvest year number, formatted
                // total and unit. The year comes from a lookup by the parent's harvest year id.
                toolTipLine = $"{OperationName} - {CropOrVarietyName} - {Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(HarvestYearId).YearId.ToString(System.Globalization.CultureInfo.InvariantCulture)} - {FormatedData} {_amountKindUnit}"; toolTip.AppendLine(toolTipLine);

                toolTip.AppendLine();

                int maxLength = 0;
                if (EnumerableHelper.IsNotNullOrEmpty(OperationItemSubKinds))
                {
                    // The pad width is the longest sub-kind value text plus one, so the
                    // figure-space padding lines values up before the tab. The width counts
                    // sub-kinds that the loop later skips.
                    maxLength = OperationItemSubKinds.Max(oik => $"{oik.FormatedData} {_amountKindUnit}".Length) + 1;

                }
                foreach (var subItem in OperationItemSubKinds.OrderBy(o => o.SubOperationName))
                {
                    // Sub-kinds that round to zero at two decimals, such as 0.004, are left out of
                    // the tooltip.
                    if (Math.Round(subItem.Data, 2) == 0)
                    {
                        continue;
                    }

                    toolTipLine = $"{OperationItemHelper.FillWithFigureSpaces($"{subItem.FormatedData} {_amountKindUnit}", maxLength)}\t{subItem.SubOperationName}";
                    toolTip.AppendLine(toolTipLine);
                }

                return toolTip.ToString();
            }
        }

        [DependOn(nameof(OperationDisplayedDataKind))]
        private string CropOrVarietyName
        {
            get
            {
                string result = string.Empty;
                // Any parent other than these three view types yields an empty name.
                if (ParentView is OperationItemCropView)
                {
                    result = (ParentView as OperationItemCropView).CropName;
                }
                else if (ParentView is OperationItemVarietyView)
                {
                    result = (ParentView as OperationItemVarietyView).VarietyName;
                }
                else if (ParentView is OperationItemHarvestYearView)
                {
                    result = (ParentView as OperationItemHarvestYearView).CropOrVarietyName;
                }

                return result;
            }
        }

        [DependOn(nameof(OperationDisplayedDataKind))]
        private Guid HarvestYearId
        {
            get
            {
                // Any parent other than these three view types yields Guid.Empty.
                Guid result = Guid.Empty;
                if (ParentView is OperationItemCropView)
                {
                    result = (ParentView as OperationItemCropView).HarvestYearId;
                }
                else if (ParentView is OperationItemVarietyView)
                {
                    result = (ParentView as OperationItemVarietyView).HarvestYearId;
                }
                else if (ParentView is OperationItemHarvestYearView)
                {
                    result = (ParentView as OperationItemHarvestYearView).HarvestYearId;
                }

                return result;
            }
        }
        #endregion

        /// <summary>
        /// Sub-kinds are updated before Data is raised, so the sum reads their new values. The
        /// explicit raise also refreshes dependents when only the divider or unit changed, since
        /// neither of those sends a notification of its own.
        /// </summary>
        public void UpdateData(Common.Parcels.Plot.Synthesis.OperationDisplayedDataKind odk, decimal divider, string amountKindUnit)
        {
            foreach (OperationItemSubKindView oiskView in OperationItemSubKinds)
            {
                oiskView.UpdateData(odk, divider);
            }

            OperationDisplayedDataKind = odk;
            Divider = divider;
            _amountKindUnit = amountKindUnit;
            RaisePropertyChanged(nameof(Data));
        }

        /// <summary>
        /// This returns the unit stored by the last UpdateData call, or an empty string before the
        /// first one.
        /// </summary>
        public string GetAmountKindUnit()
        {
            return _amountKindUnit;
        }
    }
}
