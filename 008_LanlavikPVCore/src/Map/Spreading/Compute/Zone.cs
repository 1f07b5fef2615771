/*
 * Zone is one exclusion zone on a surface kind, either caused by an object kind at an optional
 * distance or carrying a BadAbility. Zones indexes caused zones by the pair of cause and surface
 * kind, so each pair holds at most one zone.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{

    public class Zone : IExclusionZone
    {
        public Guid Id { get; private set; }
        public GeometryBase Geometry { get; private set; }
        public Cause Cause { get; private set; }
        public SurfaceKind SurfaceKind { get; private set; }
        public double? Distance { get; private set; }
        public IEnumerable<CauseDistance> CauseDistances
        {
            get
            {
                // Yields no item for an ability zone and exactly one for a caused zone;
                // ExcludedAreaSaver collects causes from this.
                if (Cause == null)
                {
                    return Enumerable.Empty<CauseDistance>();
                }
                return new CauseDistance(Cause.ObjectKind, Distance).Yield();
            }
        }
        public SpreadingAbilities? BadAbility { get; private set; }

        public Zone(Guid id, GeometryBase geo, Cause cause, SurfaceKind surfaceKind, double? distance)
        {
            Id = id;
            Geometry = geo;
            Cause = cause;
            SurfaceKind = surfaceKind;
            Distance = distance;
            BadAbility = null;
        }

        /// <summary>
        /// Ability zones have an empty Id and no cause or distance, so they add to an area's bad
        /// abilities but not to its causes.
        /// </summary>
        public Zone(GeometryBase geo, SurfaceKind surfaceKind, SpreadingAbilities badAbility)
        {
            Id = Guid.Empty;
            Geometry = geo;
            Cause = null;
            SurfaceKind = surfaceKind;
            Distance = null;
            BadAbility = badAbility;
        }
    }

    public class Zones
    {
        private struct Key : IEquatable<Key>
        {
            public Cause Cause { get; }
            public SurfaceKind SurfaceKind { get; }

            public Key(Cause cause, SurfaceKind surfaceKind)
            {
                Cause = cause;
                SurfaceKind = surfaceKind;
            }
            public override bool Equals(object obj)
            {
                return Equals((Key)obj);
            }

            public bool Equals(Key other)
            {
                return Cause == other.Cause && SurfaceKind == other.SurfaceKind;
            }

            public override int GetHashCode()
            {
                // Calls GetHashCode on Cause, so a key needs a non-null Cause; zones from the
                // ability constructor cannot be stored here.
                return Cause.GetHashCode() ^ SurfaceKind.GetHashCode();
            }
        }

        readonly Dictionary<Key, Zone> _items;

        public Zones()
        {
            _items = new Dictionary<Key, Zone>();
        }

        public int Count { get { return _items.Count; } }

        public void Clear()
        {
            _items.Clear();
        }

        public Zone Find(Cause cause, SurfaceKind kind)
        {
            // Returns null when no zone exists for the pair.
            _items.TryGetValue(new Key(cause, kind), out Zone first);

            return first;
        }

        public void Add(Zone zone)
        {
            // Throws on a second zone for the same cause and surface kind; Find can tell whether
            // one is already stored.
            _items.Add(new Key(zone.Cause, zone.SurfaceKind), zone);
        }

        public IEnumerable<Zone> Values
        {
            get
            {
                return _items.Values;
            }
        }
    }
}
