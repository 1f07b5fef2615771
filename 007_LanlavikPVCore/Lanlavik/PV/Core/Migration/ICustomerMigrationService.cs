/*
 * Declares the customer migration contract: country code lookups, checks on converters, plots,
 * formats and migration errors, and writes of map settings. Most calls return a BusinessResult,
 * but HasMigrationError returns a plain bool and SaveMapSettings hands its result back through an
 * out parameter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Migration;

namespace Lanlavik.PV.Core.Migration
{
    /// <summary>
    /// Contrat du service CustomerMigrationService
    /// </summary>
    public interface ICustomerMigrationService
    {
        BusinessResult<string> GetCountryCodeIso(string countryIsoCode3);

        BusinessResult<Boolean> HasConverter(Guid converterId);

        /// <summary>
        /// Takes a list of Exploitation and returns a list of the same type; its Siret twin has the
        /// same shape.
        /// </summary>
        BusinessResult<List<Exploitation>> GetFarmsWithPlotAlreadyRecordedWithFarmName(List<Exploitation> exploitations);

        BusinessResult<List<Exploitation>> GetFarmsWithPlotAlreadyRecordedWithSiret(List<Exploitation> exploitations);

        BusinessResult<List<Folder>> GetFolderFilter(List<Folder> folder, ApplicationToMigrateKind application);

        BusinessResult<bool> HasPlotForThisDomain();

        bool HasMigrationError(Guid taskLogId, int nbExecutedMigration);

        void SaveMapSettings(MapSettings mapSettings, PVContextLevel level, out BusinessResult businessResult);

        BusinessResult<bool> HasFormat(int formId, PVContextLevel level);

        BusinessResult<bool> CreateOpeningMapSettings(PVContextLevel level);

        BusinessResult<int> GetDefaultProjectionSystemCode(string countryIsoCode3);

        BusinessResult<string> GetBellatroMargeCredential();
    }
}
