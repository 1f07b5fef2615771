using System;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The view of the plot generation settings (ParcelsGenerationModule): the source and destination harvest years,
    /// what is kept, and the number of plots the generation would create (PlotCount, the view's own value).
    /// </summary>
    public class ParcelsGenerationSettingsView : EntityViewBase<ParcelsGenerationSettings>
    {
        public static readonly EntityInstanceProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView> ParcelsGenerationSettingsViewInstance = new EntityInstanceProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView>();

        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid> DestinationHarvestYearIdProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid>(nameof(DestinationHarvestYearId));
        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid> PlotSourceHarvestYearIdProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid>(nameof(PlotSourceHarvestYearId));
        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid> IsletSourceHarvestYearIdProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid>(nameof(IsletSourceHarvestYearId));
        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, ParcelsGenerationSource> SourceProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, ParcelsGenerationSource>(nameof(Source));
        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, short> IsCropsKeptProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, short>(nameof(IsCropsKept));
        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, short> IsSIEKeptProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, short>(nameof(IsSIEKept));
        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, short> IsNewHarvestYearBecomeCurrentProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, short>(nameof(IsNewHarvestYearBecomeCurrent));
        public static readonly EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, bool> IsRetakeRealizedActionsProperty = new EntityValueProperty<ParcelsGenerationSettings, ParcelsGenerationSettingsView, bool>(nameof(IsRetakeRealizedActions));

        /// <summary>The number of plots the generation would create (computed by the module).</summary>
        public static readonly ViewValueProperty<ParcelsGenerationSettingsView, int> PlotCountProperty = new ViewValueProperty<ParcelsGenerationSettingsView, int>(nameof(PlotCount), ViewPropertyOptions.ViewOnly);

        /// <summary>The harvest year generated.</summary>
        public Guid DestinationHarvestYearId
        {
            get { return GetValue(DestinationHarvestYearIdProperty); }
            set { SetValue(DestinationHarvestYearIdProperty, value); }
        }

        /// <summary>The harvest year the plots are generated from.</summary>
        public Guid PlotSourceHarvestYearId
        {
            get { return GetValue(PlotSourceHarvestYearIdProperty); }
            set { SetValue(PlotSourceHarvestYearIdProperty, value); }
        }

        /// <summary>The harvest year the islets are generated from.</summary>
        public Guid IsletSourceHarvestYearId
        {
            get { return GetValue(IsletSourceHarvestYearIdProperty); }
            set { SetValue(IsletSourceHarvestYearIdProperty, value); }
        }

        /// <summary>What the plots are generated from.</summary>
        public ParcelsGenerationSource Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>1 when the crops of the source plots are kept.</summary>
        public short IsCropsKept
        {
            get { return GetValue(IsCropsKeptProperty); }
            set { SetValue(IsCropsKeptProperty, value); }
        }

        /// <summary>1 when the SIE of the source year are kept.</summary>
        public short IsSIEKept
        {
            get { return GetValue(IsSIEKeptProperty); }
            set { SetValue(IsSIEKeptProperty, value); }
        }

        /// <summary>1 when the generated year becomes the current one.</summary>
        public short IsNewHarvestYearBecomeCurrent
        {
            get { return GetValue(IsNewHarvestYearBecomeCurrentProperty); }
            set { SetValue(IsNewHarvestYearBecomeCurrentProperty, value); }
        }

        /// <summary>Whether the realized actions of the source plots are taken again.</summary>
        public bool IsRetakeRealizedActions
        {
            get { return GetValue(IsRetakeRealizedActionsProperty); }
            set { SetValue(IsRetakeRealizedActionsProperty, value); }
        }

        /// <summary>The number of plots the generation would create.</summary>
        public int PlotCount
        {
            get { return GetValue(PlotCountProperty); }
            set { SetValue(PlotCountProperty, value); }
        }
    }
}
