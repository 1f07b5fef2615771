using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// A component, singleton, to hold data used when generating the fertilizer synthesis report.
    /// </summary>
    public class ReportComponent
    {
        /// <summary>The current harvest year identifier</summary>
        public Guid HarvestYearId { get; set; }
        /// <summary>Holds the quantity of fertilised elements per synthesis type</summary>
        public Dictionary<AllFertiElements, decimal?> FertilisedElements { get; set; }
        /// <summary>Holds the livestock origin</summary>
        public decimal? LivestockOrigin { get; set; }

        /// <summary>
        /// Private so Instance is the only way to obtain one.
        /// </summary>
        private ReportComponent()
        {
            HarvestYearId = Guid.Empty;
            FertilisedElements = new Dictionary<AllFertiElements, decimal?>();
        }

        private static ReportComponent _instance;
        public static ReportComponent Instance
        {
            get
            {
                // Created on first access, with an empty dictionary and Guid.Empty year;
                // LivestockOrigin starts null.
                if (_instance == null)
                {
                    _instance = new ReportComponent();
                }
                return _instance;
            }
        }

        // Clear the singleton
        public static void Clear()
        {
            // The next Instance access builds a fresh holder; references already taken keep the
            // old data.
            _instance = null;
        }

    }
}
