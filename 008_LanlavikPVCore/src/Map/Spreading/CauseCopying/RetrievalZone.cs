/*
 * Holds retrieval zone data: a zone with optional farm and farm group ids, and an extended zone
 * with a required farm group, whose geometry the tool module draws.
 */
using Lanlavik.IC.Core.Geometries;
using System;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    public class RetrievalZone
    {
        public Guid Id { get; set; }

        public GeometryBase Geo { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? FarmGroupId { get; set; }
    }

    public class ExtendedRetrievalZone
    {
        public GeometryBase Geo { get; set; }

        public Guid FarmGroupId { get; set; }
    }

}
