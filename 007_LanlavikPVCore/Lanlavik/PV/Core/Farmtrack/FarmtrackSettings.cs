/*
 * Holds settings tied to one farm and one harvest year: a token, an optional resource id and
 * geofence threshold, and an optional last import date.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Farmtrack
{
    public class FarmtrackSettings
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public string Token { get; set; }

        public int? ResourceId { get; set; }

        public int? GeofenceThreshold { get; set; }

        public Guid HarvestYearId { get; set; }

        public DateTime? LastImportDate { get; set; }
    }
}
