using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A line of the Suisse-Bilanz balance: its label and its N and P values.</summary>
    public class SuissBilanzSynthesisItem
    {
        public string Label { get; set; }

        public int? NValue { get; set; }

        public int? PValue { get; set; }
    }
}
