using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Fertilising elements (PV.FertiPlotResult.FertiElementId, PV.FertiMethod.FertiElementId).
    /// A set of flags (the diagnosis tests exceeded elements with HasFlag); the data value of each member is its
    /// FertiElementId, read by DataAccessDalService.GetFertiElementId (1 N, 2 P, 3 K, 4 MG, as the 010 ferti plot
    /// query joins PV.FertiPlotResult). The flag numbers are chosen here.</summary>
    [Flags]
    public enum FertiElements
    {
        Undefined = 0,
        None = Undefined,
        /// <summary>Organic nitrogen.</summary>
        NOrganicO = 1,
        [EnumValueDescription("N", "1")]
        N = 1,
        [EnumValueDescription("P", "2")]
        P = 2,
        /// <summary>Phosphorus, as the ferti export names it.</summary>
        [EnumValueDescription("P205", "2")]
        P205 = P,
        [EnumValueDescription("K", "3")]
        K = 4,
        [EnumValueDescription("MG", "4")]
        MG = 8
    }
}
