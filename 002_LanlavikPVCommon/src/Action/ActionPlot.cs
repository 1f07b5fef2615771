using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A plot an action works on (PV.ActionSupport joined with its plot).</summary>
    public class ActionPlot : ActionSupport
    {
        /// <summary>A deep copy (as the action's own), for a generated or split action.</summary>
        public ActionPlot Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }

        public Guid PlotId { get; set; }

        public Guid FarmId { get; set; }

        /// <summary>Recognition id of the PV.ActionSupport row.</summary>
        public Guid ActionSupportId { get; set; }

        /// <summary>Worked surface, in the plot unit.</summary>
        public decimal WorkedSurface { get; set; }

        public Guid SurfaceKindId { get; set; }

        /// <summary>Key of the surface of the plot the action works on (kind and plot), as the surface lookups key it.</summary>
        public Lanlavik.Data.EntityKey PlotSurfaceId { get; set; }

        /// <summary>Order of the plot among the action's supports; null: after the others.</summary>
        public int? SupportOrder { get; set; }

        public Guid? SPEKindId { get; set; }

        public Guid? ZNTKindId { get; set; }

        public Guid? GrowthStageId { get; set; }

        public Guid? GuidanceId { get; set; }

        public short? PhenologicalStageId { get; set; }

        public string Comment { get; set; }

        public Guid? DuplicateGuidanceId { get; set; }

        /// <summary>A flag the action screen flips to mark the plot modified without changing a value (not stored).</summary>
        public bool SimulateEditing { get; set; }

        /// <summary>The specification diagnosis results of the plot, as the action screen's diagnosis last gave them (not stored).</summary>
        public System.Collections.Generic.List<Lanlavik.PV.Common.Diagnosis.SpecificationDiagnosisManagerResultUrl> SpecificationDiagnosisResults { get; set; }
    }
}
