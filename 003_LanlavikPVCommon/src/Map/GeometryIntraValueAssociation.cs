/*
 * Pairs a geometry with an optional numeric value that may be null.
 */
using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Common.Map
{
	public class GeometryIntraValueAssociation
	{
		public GeometryBase Geometry{ get; set; }

		public Double? Value{ get; set; }
	}
}
