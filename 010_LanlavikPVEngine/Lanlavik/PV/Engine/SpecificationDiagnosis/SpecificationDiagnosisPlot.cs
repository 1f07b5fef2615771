using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>A plot the specification diagnosis checks: its name, campaign, town code, species and variety codes, surface, farm, kind (main or other) and specifications.</summary>
    public class SpecificationDiagnosisPlot
    {
        public Guid CurrentPlotId { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public int? Campagne { get; set; }

        public string CodeInsee { get; set; }

        public bool IsMainPlot { get; set; }

        public string SpeciesAeeCode { get; set; }

        public string VarietyAeeCode { get; set; }

        public decimal Surface { get; set; }

        public Guid FarmId { get; set; }

        public string FarmCode { get; set; }

        public int PlotKind { get; set; }

        /// <summary>The sowing date (ISO 8601 text), unset when none (perennial crops).</summary>
        public string SowingDate { get; set; }

        public string HarvestDate { get; set; }

        /// <summary>The main plot of a plot that is not a main plot; unset on main plots.</summary>
        public Guid? MainPlotId { get; set; }

        public List<SpecificationDiagnosisPlotSpecification> Specifications { get; set; }
    }
}
