using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Parcels.Plot.PlotBusinessFilter
{
    public class PlotFilterSettingsView : SettingsBaseView<PlotFilterSettings>
    {
        [DependOn(nameof(DateToday))]
        public bool IsDateToday
        {
            get { return DateToday == 1; }
            set
            {
                if (value)
                {
                    DateToday = 1;
                    FilterDate = null;
                }
                else
                {
                    DateToday = 0;
                }
            }
        }

        [DependOn(nameof(IsDateToday))]
        public bool IsDateInput => !IsDateToday;

        public void UpdateFromEntity(PlotFilterSettings settings)
        {
            bool isEditing = IsEditing;
            if (!isEditing)
            {
                BeginEdit();
            }

            DateToday = settings.DateToday;
            FilterDate = settings.FilterDate;
            IsMainPlotVisible = settings.IsMainPlotVisible;
            IsTraceVisible = settings.IsTraceVisible;
            IsSecondaryPlotVisible = settings.IsSecondaryPlotVisible;
            IsUndersownPlotVisible = settings.IsUndersownPlotVisible;
            SettingsId = settings.SettingsId;
            ThirdId = settings.ThirdId;

            if (!isEditing && Validate(CultureInfo.CurrentCulture))
            {
                EndEdit();
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView> PlotFilterSettingsViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?> DateTodayProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?>("DateToday");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? DateToday
        {
            get { return GetValue(DateTodayProperty); }
            set { SetValue(DateTodayProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.DateTime?> FilterDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.DateTime?>("FilterDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.DateTime? FilterDate
        {
            get { return GetValue(FilterDateProperty); }
            set { SetValue(FilterDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?> IsMainPlotVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?>("IsMainPlotVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsMainPlotVisible
        {
            get { return GetValue(IsMainPlotVisibleProperty); }
            set { SetValue(IsMainPlotVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?> IsTraceVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?>("IsTraceVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsTraceVisible
        {
            get { return GetValue(IsTraceVisibleProperty); }
            set { SetValue(IsTraceVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?> IsSecondaryPlotVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?>("IsSecondaryPlotVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsSecondaryPlotVisible
        {
            get { return GetValue(IsSecondaryPlotVisibleProperty); }
            set { SetValue(IsSecondaryPlotVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?> IsUndersownPlotVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Int16?>("IsUndersownPlotVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsUndersownPlotVisible
        {
            get { return GetValue(IsUndersownPlotVisibleProperty); }
            set { SetValue(IsUndersownPlotVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Guid> ThirdIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings, PV.Core.Parcels.Plot.PlotBusinessFilter.PlotFilterSettingsView, System.Guid>("ThirdId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId
        {
            get { return GetValue(ThirdIdProperty); }
            set { SetValue(ThirdIdProperty, value); }
        }
    }
}
