using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Data access of the botanical species settings: the preferred unit of each botanical species of a domain, one row
    /// a species in PV.BotaSpecSettings_BotaSpec (BotanicalSpeciesSettingsId, BotanicalSpeciesId, UnitId, DomainId), the
    /// table the species lookup (LoadListService), the plot and harvest rules and the unit rule read the preferred unit
    /// from. Written from the settings service, the settings sync service and the user deleter that call it, and from the
    /// settings DALs beside it. The settings list every botanical species of the Lanlavik domain, each with the domain's
    /// preferred unit, or the species' own unit when the domain has none.
    /// </summary>
    public class BotanicalSpeciesSettingsDalService : SettingsBaseDalService
    {
        private const string LoadQuery = @"SELECT PV_System.BotanicalSpecies.Id,
       PV_System.BotanicalSpecies.Name,
       PV_System.BotanicalSpecies.Code,
       PV_System.BotanicalSpecies.EDIBotanicalSpeciesCode,
       PV_System.BotanicalSpecies.UnitId AS ReferentialUnitId,
       PV.BotaSpecSettings_BotaSpec.UnitId AS PreferentialUnitId,
       PV.BotaSpecSettings_BotaSpec.BotanicalSpeciesSettingsId
FROM PV_System.BotanicalSpecies
    LEFT OUTER JOIN PV.BotaSpecSettings_BotaSpec ON (PV.BotaSpecSettings_BotaSpec.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
                                                     AND PV.BotaSpecSettings_BotaSpec.DomainId = @DomainId)
WHERE PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId
ORDER BY PV_System.BotanicalSpecies.Name;";

        private const string SaveQuery = @"MERGE INTO PV.BotaSpecSettings_BotaSpec WITH (HOLDLOCK) BSS
USING (SELECT @BotanicalSpeciesId AS BotanicalSpeciesId) S
ON (BSS.DomainId = @DomainId AND BSS.BotanicalSpeciesId = S.BotanicalSpeciesId)
WHEN MATCHED THEN
    UPDATE SET UnitId = @UnitId, BotanicalSpeciesSettingsId = @BotanicalSpeciesSettingsId
WHEN NOT MATCHED THEN
    INSERT (BotanicalSpeciesSettingsId, BotanicalSpeciesId, UnitId, DomainId)
    VALUES (@BotanicalSpeciesSettingsId, S.BotanicalSpeciesId, @UnitId, @DomainId);";

        /// <summary>Out-parameter form of the load below.</summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            BusinessResult<SettingsBase> loadResult = LoadDataBaseSettings(level, null, thirdId, domainId, connect);
            businessResult = new BusinessResult();
            businessResult.Merge(loadResult);
            return loadResult.Value;
        }

        /// <summary>
        /// The domain's settings: every botanical species with its preferred unit. Null when the domain has no row yet,
        /// so that the settings base goes on to the next level (the Lanlavik domain's rows).
        /// </summary>
        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            var businessResult = new BusinessResult<SettingsBase>();
            var settings = new BotanicalSpeciesSettings { BotanicalSpecies = new BotanicalSpeciesCollection() };
            Guid? settingsId = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerBotanicalSpeciesSettings>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(LoadQuery))
                {
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid? preferentialUnitId = reader.GetNullableValue<Guid>("PreferentialUnitId");
                            settingsId ??= reader.GetNullableValue<Guid>("BotanicalSpeciesSettingsId");
                            settings.BotanicalSpecies.Add(new BotanicalSpecies
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                                Code = reader.GetStringValue("Code"),
                                EDIBotanicalSpeciesCode = reader.GetStringValue("EDIBotanicalSpeciesCode"),
                                UnitId = preferentialUnitId ?? reader.GetValue<Guid>("ReferentialUnitId"),
                            });
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            if (settingsId.HasValue)
            {
                settings.SettingsId = settingsId.Value;
                businessResult.Value = settings;
            }

            return businessResult;
        }

        /// <summary>Out-parameter form of the save below.</summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = SaveDataBaseSettings(level, thirdId, domainId, settings, connect);
        }

        /// <summary>The preferred unit of each species of the settings, in the given domain, under the settings' id.</summary>
        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
        {
            var businessResult = new BusinessResult();
            Save((BotanicalSpeciesSettings)settings, domainId, connect, businessResult);
            return businessResult;
        }

        /// <summary>The domain's settings, for the synchronisation (none when the domain has no row).</summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            var settingsCollection = new SettingsBaseCollection();
            SettingsBase settings = LoadDataBaseSettings(PVContextLevel.Domain, null, SqlQueryService.GetCurrentDomainId(), connect, out businessResult);
            if (settings != null)
            {
                settingsCollection.Add(settings);
            }

            return settingsCollection;
        }

        /// <summary>Saves each synchronised botanical species settings in the current domain.</summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            foreach (BotanicalSpeciesSettings settings in settingsBases.OfType<BotanicalSpeciesSettings>())
            {
                Save(settings, SqlQueryService.GetCurrentDomainId(), connect, businessResult);
            }
        }

        /// <summary>
        /// The rows are the domain's and carry no third: deleting a user's settings leaves them in place.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
        }

        private static void Save(BotanicalSpeciesSettings settings, int domainId, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settings, "settings");
            using (var session = new DataAccessSession<SqlDataExceptionHandlerBotanicalSpeciesSettings>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(SaveQuery))
                {
                    foreach (BotanicalSpecies botanicalSpecies in settings.BotanicalSpecies ?? new BotanicalSpeciesCollection())
                    {
                        command.ClearParams();
                        command.SetParam("@BotanicalSpeciesSettingsId", settings.SettingsId);
                        command.SetParam("@BotanicalSpeciesId", botanicalSpecies.Id);
                        command.SetParam("@UnitId", botanicalSpecies.UnitId);
                        command.SetParam("@DomainId", domainId);
                        command.ExecuteNonQuery();
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
