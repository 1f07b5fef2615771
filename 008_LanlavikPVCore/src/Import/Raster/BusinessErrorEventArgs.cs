using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
namespace Lanlavik.PV.Core.Import.Raster
{
    /// <summary>
    /// Event data carrying a business result.
    /// </summary>
    public class BusinessErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// get/set the BusinessResult.
        /// </summary>
        public Lanlavik.Data.BusinessResult BusinessResult { get; set; }
    }
}
