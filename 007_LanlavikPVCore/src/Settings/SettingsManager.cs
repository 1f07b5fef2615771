using System;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using System.Linq;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common;
using System.Globalization;
namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Centralise les traitements concernant les paramétres métier à charger/enregistrer
    /// </summary>               
    public static partial class SettingsManager     
    {
        #region Methods

        /// <summary>
        /// Retourne les paramètres d'Unités pour l'ensemble d'une base donnée
        /// </summary>
        /// <param name="connect">Connection à la base de données</param>
        /// <returns>Paramètres d'Unités</returns>
        public static BusinessResult<UnitSettings> GetUnitSettings(ConnectBase connect)
        {
            BusinessResult<UnitSettings> oUnitSettings = new BusinessResult<UnitSettings>();

            // The connection is cast to Connect; if it is some other ConnectBase, the service gets
            // null.
            UnitSettingsDalService Ds = new UnitSettingsDalService();
            Ds.Connect = connect as Lanlavik.Progiciel.Data.Connect;
            Ds.Br = oUnitSettings;

            // Guid.Empty is passed to ask for the settings of the whole database rather than those
            // of one entity.
            oUnitSettings.Value = Ds.Load(Guid.Empty);

            return oUnitSettings;

        }
        /// <summary>
        /// Retourne les paramètres d'Unités d'une culture donnée
        /// </summary>
        /// <param name="plotKind">Culture</param>
        /// <param name="connect">Connection à la base de données</param>
        /// <returns>Paramètres d'Unités d'une culture donnée</returns>
        public static BusinessResult<PlotKindSurfaceUnit> GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType plotKind, ConnectBase connect = null)
        {
            BusinessResult<UnitSettings> oUnitSettings = null;
            BusinessResult<PlotKindSurfaceUnit> oBrPlotKindSurfaceUnit = new BusinessResult<PlotKindSurfaceUnit>();

            oUnitSettings = GetUnitSettings(connect);
            // Merging first passes any load failures on to the caller; the lookup runs only when
            // there are none.
            oBrPlotKindSurfaceUnit.Merge(oUnitSettings);
            if (oBrPlotKindSurfaceUnit.IsSuccess)
            {
                // Each PlotKindId is turned into a string with the invariant culture and then read
                // back as the enum to compare with the requested kind. With no match the result
                // succeeds with a null value.
                oBrPlotKindSurfaceUnit.Value = oUnitSettings.Value.PlotKindSurfaceUnitCollection.FirstOrDefault(item => EnumHelperPV.EnumValueOf<PlotKindSurfaceUnitType>(item.PlotKindId.ToString(CultureInfo.InvariantCulture)) == plotKind);
            }

            return oBrPlotKindSurfaceUnit;
        }

        /// <summary>
        /// Retourne les paramètres d'export pour tous les niveaux des paramètres pour l'utilisateur passé en paramètre (client, exploitation et parcelle)
        /// </summary>
        /// <param name="level">Le niveaux des paramètres</param>
        /// <param name="connect">Connection à la base de données</param>
        /// <returns>Retourne les paramètres d'export</returns>
        /// <remarks>Dans un souci de copiabilité du code, de pas mettre cette méthode dans exhange biller</remarks>
        public static BusinessResult<ExchangeExportSettings> GetExchangeExportSettings(PVContextLevel level, ConnectBase connect)
        {
            BusinessResult<ExchangeExportSettings> businessResult = new BusinessResult<ExchangeExportSettings>();
            ExchangeSettingsDalService exchangeSettingsDalService = new ExchangeSettingsDalService();
            // Passing null as the second argument loads the export settings without naming a
            // particular third.
            BusinessResult<SettingsBase> loadRes = exchangeSettingsDalService.LoadSettings(level, null, connect as Lanlavik.Progiciel.Data.Connect);
            if (loadRes.IsSuccess)
            {
                // A value of another settings type becomes null through the cast, not an error.
                businessResult.Value = (loadRes.Value) as ExchangeExportSettings;
            }
            else
            {
                // Only failures are merged, so a successful result carries the value and nothing
                // from the load result.
                businessResult.Merge(loadRes);
            }
            return businessResult;
        }
        #endregion
    }
}
