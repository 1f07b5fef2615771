/*
 * Immutable value record holding a Guid, a parallelogram and an optional page number, which stays
 * null unless one is given.
 */
using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Engine.Printing.PrintingZones
{
    internal readonly record struct PrintingZoneForReport(Guid Id, Parallelogram Parallelogram, int? PageNumber = null);
}
