using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core;

namespace Lanlavik.PV.Common.Import.Raster
{
    /// <summary>Settings of the raster import (PV.RasterSettings): the directory the images are taken from and their format.</summary>
    public class RasterSettings : SettingsBase
    {
        public string DirectoryPath { get; set; }

        public RasterFileFormat RasterExtension { get; set; }
    }
}
