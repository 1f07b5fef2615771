/*
 * An exclusion zone for spreading computation: its geometry, surface kind, distances per cause,
 * and an optional spreading ability marked bad.
 */
using Lanlavik.IC.Core.Geometries;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
	public interface IExclusionZone
	{
		 GeometryBase Geometry { get; }
		 SurfaceKind SurfaceKind { get;}
		 IEnumerable<CauseDistance> CauseDistances { get; }
		 Common.Map.Spreading.SpreadingAbilities? BadAbility { get; }
	}
}
