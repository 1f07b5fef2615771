/*
 * Subtracts from a plot geometry the SNA geometries of the same farm and returns what remains. The
 * target and the matching SNAs are cloned into one list that the noder, snapper and sweep-line
 * operator all share, so that list must be filled before the three operators run in the order
 * shown.
 */
namespace Lanlavik.PV.Core.Map.SNA.Substract
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.IC.Common.Collections;
    using Lanlavik.IC.Core.Geometries;
    using Lanlavik.IC.Core.Geometries.Operations;
    using Lanlavik.PV.Core.Map.Spreading.Compute;

    public class SnaSubstractComputer
    {
        private readonly Noder _noder;
        private readonly Snapper _snapper;
        private readonly SweepLineCpg _cpg;
        private readonly List<GeometryBase> _geometries;

        public Snas Snas { get; set; }

        public SnaSubstractComputer()
        {
            this._geometries = new List<GeometryBase>();
            this._noder = new Noder();
            this._noder.Geometries = this._geometries;
            this._snapper = new Snapper();
            this._snapper.Geometries = this._geometries;
            this._snapper.Tolerance = 1e-6;
            this._cpg = new SweepLineCpg();
            this._cpg.Geometries = this._geometries;
            this._cpg.OgcConformant = false;
        }

        public GeometryBase Execute(Target target)
        {
            this._geometries.Clear();
            // The target must sit at index 0, because the final predicate identifies it by that
            // index.
            this._geometries.Add(target.Geometry.Clone());
            this._geometries.AddRange(
                this.Snas.Find(target.Geometry.Bounding.Rect)
                .Where(sna => sna.FarmId == target.FarmId)
                .Select(item => item.Geometry.Clone()));
            // No SNA of the same farm was found in the target's bounding rectangle, so the plot
            // comes back whole and the operators are skipped.
            if (this._geometries.Count == 1)
            {
                return target.Geometry.Clone();
            }

            this._noder.Execute();
            this._snapper.Execute();
            this._cpg.Prepare();
            // This set holds only index 0, so the predicate keeps pieces covered by the target and
            // by no SNA.
            var onlyTarget = this._cpg.EmptySet.Add(0);
            return this._cpg.Extract(ts => ts == onlyTarget);
        }
    }
}
