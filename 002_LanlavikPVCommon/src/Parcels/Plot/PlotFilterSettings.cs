using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Settings of the plot filter (PV.PlotFilterSettings): the kinds of plot shown and the date at which plots existed.
    /// Each flag is a smallint column, 1 for shown and 0 for hidden; the kinds are read from and written to the flags.
    /// </summary>
    public class PlotFilterSettings : SettingsBase
    {
        /// <summary>The values of <see cref="DateToday"/> (column IsDateToday).</summary>
        public static class DateTodayEnum
        {
            public const short None = 0;
            public const short Today = 1;
            public const short Date = 2;
        }

        public Guid ThirdId { get; set; }

        /// <summary>1 when the plots are those existing today, else those existing at <see cref="FilterDate"/> if given.</summary>
        public short DateToday { get; set; }

        /// <summary>Date at which the plots existed, when DateToday is not Today.</summary>
        public DateTime? FilterDate { get; set; }

        public short IsMainPlotVisible { get; set; }

        public short IsSecondaryPlotVisible { get; set; }

        /// <summary>The undersown plots, previous and next.</summary>
        public short IsUndersownPlotVisible { get; set; }

        public short IsTraceVisible { get; set; }

        /// <summary>Kinds of plot kept; Undefined keeps them all.</summary>
        public PVPlotKinds Kinds
        {
            get => GetKinds();
            set => SetKinds(value);
        }

        /// <summary>True when kinds of plot are chosen.</summary>
        public bool HaveKinds()
        {
            return GetKinds() != PVPlotKinds.Undefined;
        }

        public PVPlotKinds GetKinds()
        {
            var kinds = PVPlotKinds.Undefined;
            if (IsMainPlotVisible == 1)
                kinds |= PVPlotKinds.Main;
            if (IsSecondaryPlotVisible == 1)
                kinds |= PVPlotKinds.Secondary;
            if (IsUndersownPlotVisible == 1)
                kinds |= PVPlotKinds.PreviousUndersown | PVPlotKinds.NextUndersown;
            if (IsTraceVisible == 1)
                kinds |= PVPlotKinds.Trace;
            return kinds;
        }

        public void SetKinds(PVPlotKinds kinds)
        {
            IsMainPlotVisible = (short)((kinds & PVPlotKinds.Main) != 0 ? 1 : 0);
            IsSecondaryPlotVisible = (short)((kinds & PVPlotKinds.Secondary) != 0 ? 1 : 0);
            IsUndersownPlotVisible = (short)((kinds & (PVPlotKinds.PreviousUndersown | PVPlotKinds.NextUndersown)) != 0 ? 1 : 0);
            IsTraceVisible = (short)((kinds & PVPlotKinds.Trace) != 0 ? 1 : 0);
        }
    }
}
