using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Settings of the plot filter (PV.PlotFilterSettings): the kinds of plot shown (short columns: 1 shown,
    /// 0 not) and the date at which plots existed.</summary>
    public class PlotFilterSettings : SettingsBase
    {
        /// <summary>Values of <see cref="DateToday"/> (PV.PlotFilterSettings.IsDateToday): whether the date is today's or the one given.</summary>
        public static class DateTodayEnum
        {
            public const short None = 0;
            public const short Today = 1;
            public const short Date = 2;
        }

        public Guid ThirdId { get; set; }

        public short DateToday { get; set; }

        /// <summary>Date at which the plots existed, when DateToday is not Today.</summary>
        public DateTime? FilterDate { get; set; }

        public short IsMainPlotVisible { get; set; }

        public short IsSecondaryPlotVisible { get; set; }

        public short IsUndersownPlotVisible { get; set; }

        public short IsTraceVisible { get; set; }

        /// <summary>Kinds of plot kept, as the visible flags give them; Undefined (no flag) keeps them all.</summary>
        public PVPlotKinds Kinds
        {
            get
            {
                PVPlotKinds kinds = PVPlotKinds.Undefined;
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
            set
            {
                IsMainPlotVisible = (short)((value & PVPlotKinds.Main) != 0 ? 1 : 0);
                IsSecondaryPlotVisible = (short)((value & PVPlotKinds.Secondary) != 0 ? 1 : 0);
                IsUndersownPlotVisible = (short)((value & (PVPlotKinds.PreviousUndersown | PVPlotKinds.NextUndersown)) != 0 ? 1 : 0);
                IsTraceVisible = (short)((value & PVPlotKinds.Trace) != 0 ? 1 : 0);
            }
        }

        /// <summary>True when kinds of plot are chosen.</summary>
        public bool HaveKinds()
        {
            return Kinds != PVPlotKinds.Undefined;
        }

        public PVPlotKinds GetKinds()
        {
            return Kinds;
        }
    }
}
