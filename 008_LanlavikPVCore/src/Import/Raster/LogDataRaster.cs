/*
 * Holds the outcome of a raster import as plain settable properties: completion and cancellation
 * flags, lists of file names grouped by the reason each file was rejected or imported, and counts
 * of tiles generated and computed.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;


namespace Lanlavik.PV.Core.Import.Raster {
    public class LogDataRaster

    {
        public bool ImportCompleted { get; set; }
        public bool IsCancelled { get; set; }
        public bool ExistDataBase { get; set; }
        /// <summary>
        /// None of these lists is initialized here, so each one stays null until a caller assigns
        /// it.
        /// </summary>
        public List<String> RasterFilesNotCopied { get; set; }
        public List<String> GeorefFilesNotFound { get; set; }
        public List<String> NotGeoreferencedFiles { get; set; }
        public List<String> IncorrectResolutionFiles { get; set; }
        public List<String> IncorrectRotationFiles { get; set; }
        public List<String> IncorrectSrsFiles { get; set; }
        public List<String> OpenFailedFiles { get; set; }
        public List<String> RasterFileImported { get; set; }
        public int NbTilesGenerated { get; set; } 
        public int NbTilesComputed { get; set; } 
        public String GeorefType { get; set; } 
    }
}
