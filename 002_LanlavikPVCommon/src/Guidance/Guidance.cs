/*
 * A guidance record: the plot it works, its dates, pause point, headland and display settings, the
 * equipment used, and the map objects, points and reference lines it uses.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>A guidance (PV.Guidance): the work of a plot by a guided equipment.</summary>
    public class Guidance
    {
        public Guid Id { get; set; }

        public Guid? PlotId { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// Always holds a value, unlike BeginDate and EndDate, which may be null.
        /// </summary>
        public DateTime CreateDate { get; set; }

        public DateTime? BeginDate { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? DateAjust { get; set; }

        public GuidanceMode Mode { get; set; }

        public int Pause { get; set; }

        public decimal PauseX { get; set; }

        public decimal PauseY { get; set; }

        public int Temporary { get; set; }

        /// <summary>
        /// Held as short, not bool, as are WithAutoHeadLand, WithAutoSL, AllVisible and
        /// GridVisible.
        /// </summary>
        public short FromAcquisition { get; set; }

        public short WithAutoHeadLand { get; set; }

        /// <summary>
        /// Nullable, unlike WithAutoHeadLand, so the width can be absent.
        /// </summary>
        public decimal? AutoHeadLandWidth { get; set; }

        public short WithAutoSL { get; set; }

        public int? NudgeIncrement { get; set; }

        public int? OutlineGuidanceCount { get; set; }

        /// <summary>Work time, in seconds.</summary>
        public int? WorkTime { get; set; }

        public int? SurfaceUnitId { get; set; }

        public int? DistanceUnitId { get; set; }

        public short AllVisible { get; set; }

        public decimal? LastPosX { get; set; }

        public decimal? LastPosY { get; set; }

        public int? LastScale { get; set; }

        public short GridVisible { get; set; }

        public int? GridStep { get; set; }

        /// <summary>Equipment (and vehicle) the guidance is worked with.</summary>
        public GuidanceEquipment GuidanceEquipment { get; set; }

        /// <summary>Map object of the outline of the guided area.</summary>
        public Guid OutLineMapObjectId { get; set; }

        /// <summary>
        /// These lists and collections get no initializer, so they stay null until assigned;
        /// callers must check before looping.
        /// </summary>
        public List<Guid> TrackPolygonMapObjectIds { get; set; }

        public List<Guid> WorkedHeadLandPolygonMapObjectIds { get; set; }

        public List<Guid> NotWorkedHeadLandPolygonMapObjectIds { get; set; }

        public GuidancePointCollection GuidancePoints { get; set; }

        public ReferenceLineCollection ReferenceLines { get; set; }
    }
}
