/*
 * Pairs a plot geometry with its farm id, which SnaSubstractComputer uses to pick only SNAs of
 * that farm.
 */
namespace Lanlavik.PV.Core.Map.SNA.Substract
{
    using System;
    using Lanlavik.IC.Core.Geometries;

    public class Target
    {
        public Target()
        {
        }

        public GeometryBase Geometry { get; set; }

        public Guid FarmId { get; set; }
    }
}
