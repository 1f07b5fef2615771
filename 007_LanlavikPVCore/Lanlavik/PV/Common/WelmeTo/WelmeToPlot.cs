/*
 * WelmeTo plot record that ties a plot Guid to its support, farm and farm group, with a name, a
 * decimal surface, an optional crop Guid and a variety name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToPlot
    {
        public int DomainId { get; set; }

        public Guid Id { get; set; }

        public Guid SupportId { get; set; }

        public Guid FarmId { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// This is typed as object, like WKT, so any value including null can be stored here and
        /// readers must cast it.
        /// </summary>
        public object Year { get; set; }

        public Guid? CropId { get; set; }

        public object WKT { get; set; }

        public decimal Surface { get; set; }

        public string VarietyName { get; set; }
    }
}
