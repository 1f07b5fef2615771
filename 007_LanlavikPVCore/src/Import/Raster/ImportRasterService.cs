/*
 * Loads and saves the raster import parameters. The DAL service finds the parameters' Id, and the
 * raster settings attached to that Id at Parameter context level are loaded or saved through
 * RasterSettingsDalService. Violations from each step are reported through out BusinessResult
 * values.
 */
using IServiceBase = Lanlavik.ServiceModel.IServiceBase;
using ServiceBase = Lanlavik.ServiceModel.ServiceBase;
using Lanlavik.PV.Common.Import.Raster;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Import.Raster
{
    public class ImportRasterService: ServiceBase, IImportRasterService
    {
        #region Public methods

        /// <summary>
        /// Loads the raster import parameters with their raster settings
        /// </summary>
        /// <param name="businessResult">The busineesResult of the method</param>
        /// <returns>ImportRasterParameter</returns>
        public ImportRasterParameter LoadImportRasterParameters(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ImportRasterParameter result = new ImportRasterDalService().LoadImportRasterParameters(businessResult);

            // Settings are fetched only when a row was found without violations. The cast yields
            // null settings if the loaded object is not RasterSettings, and the sub-result's
            // violations are merged in.
            if(businessResult.HasViolations() == false && result != null)
            {
                //Récupération des paramètres raster
                result.RasterSettings = new RasterSettingsDalService().LoadSettings(PVContextLevel.Parameter, result.Id, null, out BusinessResult businessResultSub) as RasterSettings;
                businessResult.Merge(businessResultSub);
            }
            return result;
        }

        public void SaveImportRasterParameters(ImportRasterParameter parameter, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(parameter, "parameter");

            businessResult = new BusinessResult();

            // The businessResult created above is replaced by the one SaveSettings returns, so
            // that is what the caller receives.
            new RasterSettingsDalService().SaveSettings(parameter.RasterSettings, PVContextLevel.Parameter, parameter.Id, out businessResult);
        }

        public BusinessResult<bool> CheckExistDataBase()
        {
            return RasterDalService.ExistGeoDataBase(null);
        }

        #endregion
    }
}
