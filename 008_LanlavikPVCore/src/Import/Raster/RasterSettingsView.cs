/*
 * Exposes a RasterSettings entity's directory path and raster file format as view properties. The
 * accessors keep no state of their own: they read and write through GetValue and SetValue, using a
 * static descriptor that all instances share.
 */
using Lanlavik.PV.Common.Import.Raster;
using Lanlavik.PV.Core;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.Raster
{
    /// <summary>
    /// View over the raster import settings: the directory the images are taken from and their format.
    /// </summary>
    public class RasterSettingsView : EntityViewBase<RasterSettings>
    {
        /// <summary>
        /// One static descriptor serves every view instance, and the string passed names the value
        /// it handles.
        /// </summary>
        public static readonly EntityValueProperty<RasterSettings, RasterSettingsView, string> DirectoryPathProperty = new EntityValueProperty<RasterSettings, RasterSettingsView, string>("DirectoryPath");

        public string DirectoryPath
        {
            get { return GetValue(DirectoryPathProperty); }
            set { SetValue(DirectoryPathProperty, value); }
        }

        /// <summary>
        /// The type is RasterFileFormat, so this holds a format value rather than an extension
        /// string.
        /// </summary>
        public static readonly EntityValueProperty<RasterSettings, RasterSettingsView, RasterFileFormat> RasterExtensionProperty = new EntityValueProperty<RasterSettings, RasterSettingsView, RasterFileFormat>("RasterExtension");

        public RasterFileFormat RasterExtension
        {
            get { return GetValue(RasterExtensionProperty); }
            set { SetValue(RasterExtensionProperty, value); }
        }
    }
}
