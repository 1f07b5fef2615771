/*
 * Carries the values used to set up a plot as one mutable object with public setters and no
 * behaviour. Nothing here validates or defaults them, so Guid members start as Guid.Empty, bools
 * as false, and collection and list members as null until a caller assigns them.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class InitPlotParameters
    {
        public Guid Id { get; set; }
        public PVPlotKinds PVPlotKind { get; set; }
        public Guid? FarmId { get; set; }
        public Guid HarvestYearId { get; set; }
        /// <summary>
        /// Kept alongside HarvestYearId; nothing in this class keeps the two consistent.
        /// </summary>
        public int HarvestYear { get; set; }
        public SpecificAreaKind? SpecificAreaKind { get; set; }
        public bool IsPACManaged { get; set; }
        public bool IsPERManaged { get; set; }
        public string CityId { get; set; }
        public PlotZNTSpreadingSurfaceCollection PlotZNTSpreadingSurfaces { get; set; }
        public SPESpreadingSurfaceCollection SPESpreadingSurfaces { get; set; }
        public Guid? MainPlotId { get; set; }
        public Guid ImageId { get; set; }
        public bool IsOtherPlot { get; set; }
        public Guid SurfaceUnitId { get; set; }
        public List<PlotCadastralPlot> PlotCadastralPlots { get; set; }
        public ZNTReductionAqua ZntReductionAqua { get; set; }
        public ZNTReductionResident ZntReductionResident { get; set; }
        public bool IsDrained { get; set; }
        public bool IsSIEXManaged { get; set; }
        public bool HaveCropCyle { get; set; }
    }
}
