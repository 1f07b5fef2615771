using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Settings of the plot filter: the kinds of plot shown and the date at which plots existed.</summary>
    public class PlotFilterSettings
    {
        /// <summary>Whether the date is today's or the one given.</summary>
        public enum DateTodayEnum
        {
            None = 0,
            Today = 1,
            Date = 2
        }

        /// <summary>Kinds of plot kept; Undefined keeps them all.</summary>
        public PVPlotKinds Kinds { get; set; }

        public DateTodayEnum DateToday { get; set; }

        /// <summary>Date at which the plots existed, when DateToday is not Today.</summary>
        public DateTime? FilterDate { get; set; }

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
