/*
 * Result gathers, for one SpreadingTarget, the exclusion zones found for it and the excluded areas
 * built from them; Results indexes these Result objects by target.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class Result
    {
        public SpreadingTarget SpreadingTarget { get; private set; }
        public HashSet<IExclusionZone> Zones { get; private set; }
        public ExcludedAreas ExcludedAreas { get; set; }

        public Result(SpreadingTarget st)
        {
            this.SpreadingTarget = st;
            this.Zones = new HashSet<IExclusionZone>();
            this.ExcludedAreas = new ExcludedAreas();
        }
    }

    public class Results
    {
        /// <summary>
        /// SpreadingTarget does not override equality, so lookups match the same target instance,
        /// not targets with equal ids.
        /// </summary>
        readonly Dictionary<SpreadingTarget, Result> _items;

        public Results()
        {
            _items = new Dictionary<SpreadingTarget, Result>();
        }

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public void Clear()
        {
            _items.Clear();
        }


        /// <summary>
        /// Dictionary.Add throws if a Result for the same target is already present.
        /// </summary>
        public void Add(Result result)
        {
            _items.Add(result.SpreadingTarget, result);
        }

        public Result Get(SpreadingTarget st)
        {
            // Returns null when the target has no Result.
            _items.TryGetValue(st, out Result result);
            return result;
        }

        public IEnumerable<Result> Values
        {
            get
            {
                return _items.Values;
            }
        }

        public IEnumerable<IExclusionZone> AllZones()
        {
            // A zone shared by several results appears once; for Zone, which keeps default
            // equality, that means the same instance.
            return Values.SelectMany(res => res.Zones).Distinct();
        }
    }
}
