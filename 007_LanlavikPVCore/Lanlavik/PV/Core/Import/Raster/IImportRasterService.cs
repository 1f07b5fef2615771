/*
 * Reads and writes the raster import parameters and checks whether a database exists. Load and
 * save report their outcome through an out BusinessResult, while the check wraps its bool answer
 * in BusinessResult<bool>.
 */
using Lanlavik.PV.Common.Import.Raster;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Import.Raster
{
    /// <summary>
    /// Contrat du service ImportRasterService
    /// </summary>
    public interface IImportRasterService
    {
        ImportRasterParameter LoadImportRasterParameters(out BusinessResult businessResult);

        void SaveImportRasterParameters(ImportRasterParameter parameter, out BusinessResult businessResult);

        BusinessResult<bool> CheckExistDataBase();
    }
}
