/*
 * Declares the initialization contract for a domain and its starting data. It covers checking and
 * activating the domain, attaching the geographic database, creating companies, harvest years,
 * labors, farm groups, roles and default filter settings, and handling synchronization versions.
 * Creation methods return the new entity's Guid, or the FarmGroup itself, with the outcome in an
 * out BusinessResult, while other methods return BusinessResult directly, so the two styles sit
 * side by side.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.Common.Initialization;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Initialization
{
    /// <summary>
    /// Contrat du service InitializationService
    /// </summary>
    public interface IInitializationService
    {
        void ActivateDomain(out BusinessResult businessResult);

        /// <summary>
        /// Two overloads exist. The parameterless one reports only through an out BusinessResult,
        /// while the other receives the application database name, a domain id as a string and a
        /// data source, and returns its BusinessResult.
        /// </summary>
        void AttachGeoDataBase(out BusinessResult businessResult);

        BusinessResult AttachGeoDataBase(string applicationDatabaseName, string lanlavikDomainId, string dataSource);

        /// <summary>
        /// Answers three questions at once through out flags: whether the tool domain exists,
        /// whether the PV domain exists and whether that domain is initialized. The outcome comes
        /// back in br.
        /// </summary>
        void DomainExistsInDatabase(int domainId, string currentApplicationName, string dataSetLabel, bool checkOldSqlServerInstances, out bool isToolDomainExist, out bool isPVDomainExist, out bool isPVDomainInitialized, out BusinessResult br);

        bool CheckDomainExistence(out bool isInitialized, out BusinessResult businessResult);

        /// <summary>
        /// Has the same signature as the method in the long-running initialization contract.
        /// </summary>
        void DeleteDomainInitialization(bool deleteDomainTableData, out BusinessResult businessResult);

        Guid InitializeCompanies(CompanyInitializationInfo initializationInfo, out BusinessResult businessResult);

        void InitializeDomain(out BusinessResult businessResult);

        void InitializeDomainData(DomainDataInitializationInfo domainDataInitializationInfo, out BusinessResult businessResult);

        BusinessResult InitializeCharacteristics();

        Guid InitializeFarmLabor(User user, Guid farmGroupId, Guid harvestId, out BusinessResult businessResult);

        Guid InitializeHarvestYear(HarvestYearInitializationInfo initializationInfo, out BusinessResult businessResult);

        Guid InitializeCompanyLabor(CompanyLaborInitializationInfo initializationInfo, out BusinessResult businessResult);

        FarmGroup InitializeFarmGroup(out BusinessResult businessResult);

        void InitializeDefaultFilterSettings(DefaultFilterSettingsInitializationInfo initializationInfo, out BusinessResult businessResult);

        void InitializeRoles(RoleInitializationInfo initializationInfo, out BusinessResult businessResult);

        BusinessResult DuplicateSynchronization(SynchronizationInitializationInfo initializationInfo);

        User GetUser(Guid userId, out BusinessResult businessResult);

        void UpdateDefaultFilterSettings(Guid farmId, out BusinessResult businessResult);

        BusinessResult<string> InitializeDataSetLabel(DataBaseInitializationInfo initializationInfo);

        SilentInitializationInfos GetOrganismMobilitySilentInitializationInfos(out BusinessResult businessResult);

        BusinessResult<List<SyncVersionsInitializationInfo>> LoadSyncVersionsInitializationInfos();

        BusinessResult AddReferentialSyncVersion(Version applicationVersion);

        BusinessResult UpdateDatabaseCompatibilityLevel();
    }
}
