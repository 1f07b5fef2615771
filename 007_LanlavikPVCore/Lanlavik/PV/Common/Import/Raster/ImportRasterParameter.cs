using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Import.Raster
{
    /// <summary>
    /// The raster import parameters of the domain (the parameter row its raster settings hang on), with those settings,
    /// read and saved at the parameter's level; and the wizard's choices of a run: the files (or the web service's address),
    /// how they are georeferenced, and the projection of the images.
    /// </summary>
    public class ImportRasterParameter
    {
        public Guid Id { get; set; }

        public RasterSettings RasterSettings { get; set; }

        /// <summary>The image files chosen.</summary>
        public List<string> SelectedFiles { get; set; }

        /// <summary>Where the georeferencing of the images is read (a file beside each, or the images' own).</summary>
        public RasterGeorefFormat RasterGeorefFormat { get; set; }

        /// <summary>The spatial reference system of the images (id of PV.SpatialReferenceSystem).</summary>
        public int SpatialRefSystemId { get; set; }

        /// <summary>The address of the web map service imported (images of the WMS format).</summary>
        public string UrlEcwp { get; set; }
    }
}
