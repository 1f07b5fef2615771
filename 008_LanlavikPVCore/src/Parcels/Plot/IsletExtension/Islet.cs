/*
 * Holds one islet's ids, its plots and two geometries, and reports whether any plot is selected.
 * Plots starts empty and has no public setter, so callers fill it in place. An empty list yields
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
    public class Islet
    {
        #region Properties

        public Guid Id { get; set; }
        public Guid MapObjectId { get; set; }
        public List<Plot> Plots { get; private set; }
        public GeometryBase Geometry { get; set; }
        public GeometryBase Noded { get; set; }
        #endregion
        #region Constructors

        public Islet()
        {
            this.Plots = new List<Plot>();
        }
        #endregion
        #region Methods

        public bool HaveSelectedPlots()
        {
            return this.Plots.Any(plot => plot.IsSelected);
        }
        #endregion

    }
}
