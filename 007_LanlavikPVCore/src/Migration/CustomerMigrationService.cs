/*
 * Gathers the service-level operations used during a customer migration. Most methods forward to
 * CustomerMigrationDalService and return its BusinessResult as is. HasFormat and
 * CreateOpeningMapSettings instead build their own SQL, open a Connect inside a new RequiresNew
 * transaction scope, and limit the statements to the current domain and, at third-party level, to
 * the current third. CreateOpeningMapSettings copies grid columns and a display mode from the
 * format stored under the Lanlavik domain, so those reference rows must already exist.
 * GetBellatroMargeCredential decrypts a stored login and password and encrypts them again as one
 * connection fragment.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Credential;
using Lanlavik.PV.Common.Migration;
using System.Data.Common;


namespace Lanlavik.PV.Core.Migration
{
    /// <summary/>
    public class CustomerMigrationService : ServiceBase, ICustomerMigrationService
    {

        /// <summary>
        /// Récupère le code ISO d'un pays à partir de son ISO3
        /// </summary>
        /// <param name="countryIsoCode3"></param>
        /// <returns></returns>
        public BusinessResult<string> GetCountryCodeIso(string countryIsoCode3)
        {
            return CustomerMigrationDalService.GetCountryCodeIso(countryIsoCode3);
        }

        /// <summary>
        /// The existence check for converterId is done by the data layer, and the boolean answer
        /// comes back in the result's Value.
        /// </summary>
        public BusinessResult<Boolean> HasConverter(Guid converterId)
        {
            return CustomerMigrationDalService.HasConverter(converterId);
        }

        /// <summary>
        /// Récupère les exploitations ayant des parcelles déjà exportées au sein de la configuration dans le domain range et exportationrange
        /// </summary>
        /// <param name="exploitations"></param>
        /// <returns></returns>
        public BusinessResult<List<Exploitation>> GetFarmsWithPlotAlreadyRecordedWithFarmName(List<Exploitation> exploitations)
        {
            // Differs from GetFarmsWithPlotAlreadyRecordedWithSiret only in the data-layer method
            // it calls, GetFarmsWithPlotAlreadyRecordedWithNames; the input list is passed on
            // unchanged.
            return CustomerMigrationDalService.GetFarmsWithPlotAlreadyRecordedWithNames(exploitations);
        }

        /// <summary>
        /// Récupère les exploitations ayant des parcelles déjà exportées au sein de la configuration dans le domain range et exportationrange
        /// </summary>
        /// <param name="exploitations"></param>
        /// <returns></returns>
        public BusinessResult<List<Exploitation>> GetFarmsWithPlotAlreadyRecordedWithSiret(List<Exploitation> exploitations)
        {
            return CustomerMigrationDalService.GetFarmsWithPlotAlreadyRecordedWithSirets(exploitations);
        }

        /// <summary>
        /// Récupère les dossiers filtrés pour l'application à migrer
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="application"></param>
        /// <returns></returns>
        public BusinessResult<List<Folder>> GetFolderFilter(List<Folder> folder, ApplicationToMigrateKind application)
        {
            return CustomerMigrationDalService.GetFolderFilter(folder,application);
        }

        public BusinessResult<bool> HasPlotForThisDomain()
        {
            return CustomerMigrationDalService.HasPlotForThisDomain();
        }

        /// <summary>
        /// Returns a plain bool rather than a BusinessResult; taskLogId and the count of executed
        /// migrations are handed to the data layer unchanged.
        /// </summary>
        public bool HasMigrationError(Guid taskLogId, int nbExecutedMigration)
        {
            return CustomerMigrationDalService.HasMigrationError(taskLogId, nbExecutedMigration);
        }

        /// <summary>
        /// Only the MapDomainSettings part of mapSettings is saved at the given level. A null
        /// mapSettings throws NullReferenceException when that property is read.
        /// </summary>
        public void SaveMapSettings(MapSettings mapSettings, PVContextLevel level, out BusinessResult businessResult)
        {
            // This empty result is replaced because SaveSettings assigns the same variable through
            // its own out parameter, so the caller receives the data layer's outcome.
            businessResult = new BusinessResult();
            MapDomainSettingsDalService mapDomainSettingsDalService = new MapDomainSettingsDalService();
            mapDomainSettingsDalService.SaveSettings(mapSettings.MapDomainSettings, level, out businessResult);
        }

        /// <summary>
        /// Counts PV.Format rows for formId in the current domain and narrows them by level.
        /// ThirdParty keeps only the current third's rows, CompanyDomain keeps only rows with no
        /// third, and any other level counts every row of the domain. For example, CompanyDomain
        /// with formId 10 appends "AND ThirdId IS NULL" and returns true when at least one such row
        /// exists.
        /// </summary>
        public BusinessResult<bool> HasFormat(int formId, PVContextLevel level)
        {
            BusinessResult<bool> businessResult = new BusinessResult<bool>();
            Boolean hasFormat = false;
            Guid thirdPartyId = Guid.Empty;

            // The current third is looked up only at third-party level. Otherwise thirdPartyId
            // stays Guid.Empty and is never bound.
            if (level == PVContextLevel.ThirdParty)
            {
                thirdPartyId = PVContextService.GetCurrentThird(null, businessResult);
            }

            // The trailing space lets the level condition be appended directly to the query text.
            string sqlQuery = @"Select count(*) as Nombre from PV.Format WHERE FormId=@formId AND DomainId=@DomainId ";
            
            if (level == PVContextLevel.ThirdParty)
            {
                sqlQuery += "AND ThirdId=@ThirdId";
            }
            else if(level == PVContextLevel.CompanyDomain)
            {
                sqlQuery += "AND ThirdId IS NULL";
            }

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@formId", formId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // @ThirdId is bound only when the query text contains it, which keeps
                            // the placeholders and parameters in step.
                            if (level == PVContextLevel.ThirdParty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdPartyId));

                            }

                            // COUNT(*) comes back as a boxed int, so the cast is direct; any count
                            // above zero means the format exists.
                            hasFormat = (int)command.ExecuteScalar() > 0;
                        }
                    }
                    catch (SqlException sExp)
                    {
                        // SQL errors are recorded in businessResult rather than thrown. In that
                        // case hasFormat keeps its initial false.
                        new SqlDataExceptionHandler<object>().Analyze(sExp, businessResult);
                    }
                    // The read-only scope is completed after the try block, whether or not a
                    // SqlException was caught.
                    scope.Complete();
                }
            }

            businessResult.Value = hasFormat;
            return businessResult;
        }

        /// <summary>
        /// Inside one new transaction, creates a PV.Format row for the opening-map form in the
        /// current domain. The row is tied to the current third at ThirdParty level and has a null
        /// third otherwise. The method then copies that form's grid columns and display mode from
        /// the Lanlavik domain's format onto the new format. Value ends true only if the format
        /// insert affects 1 row, the column copy more than 1, and the display-mode copy exactly 1.
        /// Commit depends on businessResult.IsSuccess, not on Value.
        /// </summary>
        public BusinessResult<bool> CreateOpeningMapSettings(PVContextLevel level)
        {
            BusinessResult<bool> businessResult = new BusinessResult<bool>();
            businessResult.Value = true;
            Guid thirdPartyId = Guid.Empty;
            int formIdOpeningMap = 10; // 10 = Carte Ouvertures dans Plot.FormId; (en dur car pas de Entité associée)
            // All three inserts bind this fresh identifier as @FormatId, so the copied column and
            // display-mode rows point at the new format.
            Guid formatId = Guid.NewGuid();
            int res = 0;

            // Récupération de l'identifiant du tiers
            if (level == PVContextLevel.ThirdParty)
            {
                thirdPartyId = PVContextService.GetCurrentThird(null, businessResult);
            }

            // The INSERT names no columns, so its four values are matched to PV.Format's columns
            // by position.
            string sqlQuery = @"INSERT INTO PV.Format VALUES(@FormatId, ";

            if (level == PVContextLevel.ThirdParty)
            {
                sqlQuery += "@ThirdId, ";
            }
            else
            {
                // Every level other than ThirdParty stores a null third.
                sqlQuery += "NULL, ";
            }

            sqlQuery += "@FormId, @DomainId);";

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        // Enregistrement du format
                        using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FormatId", formatId));

                            if (level == PVContextLevel.ThirdParty)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdPartyId));
                            }

                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@FormId", formIdOpeningMap));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            res = command.ExecuteNonQuery();
                            // Exactly one inserted row counts as success for the format itself.
                            businessResult.Value = res == 1;
                        }

                        // Enregistrement des colonnes
                        sqlQuery = @"INSERT INTO PV.Format_DataGridColumn (
                        FormatId, 
                        DomainId,
                        DataGridColumnId,   
                        Width, 
                        IsVisible,
                        IsGroup, 
                        IsSort, 
                        FormatDataGridColumnOrder, 
                        OrderSort ) 
                        SELECT 
                        @FormatId, 
                        @DomainId, 
                        DataGridColumnId,   
                        Width, 
                        IsVisible,
                        IsGroup, 
                        IsSort, 
                        FormatDataGridColumnOrder, 
                        OrderSort
                        FROM PV.Format_DataGridColumn fdc
                        INNER JOIN PV.Format f ON fdc.FormatId = f.Id
                        Where f.DomainId = @LanlavikDomainId AND f.FormId =@FormId";

                        // Source rows are selected by @LanlavikDomainId and the opening-map form
                        // id, while the copies are written under the new format and the current
                        // @DomainId. This is why both domain parameters are bound.
                        using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                        {
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FormatId", formatId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@FormId", formIdOpeningMap));

                            res = command.ExecuteNonQuery();
                            // The column copy must insert more than one row, so a reference format
                            // with zero or one column leaves Value false, and &= keeps any earlier
                            // false. Example: the format insert returns 1 and five columns are
                            // copied, so Value is true and true, which is true.
                            businessResult.Value &= res>1;
                        }


                        // Enregistrement du DisplayMode
                        sqlQuery = @"INSERT INTO PV.Format_DisplayMode(
                               FormatId
                              ,DisplayModeId
                              ,DomainId
                              ,LayoutTypeId
                              ,IsDetailExpanded
                              ,IsCurrentDisplayMode
                              ,IsSidebarOpen
                              ,SidebarWidth
                              ,IndexCurrentSidebarItem
                              ,MasterSize
                              ,DetailSize)
                            SELECT 
                               @FormatId
                              ,3
                              ,@DomainId
                              ,LayoutTypeId
                              ,0
                              ,1
                              ,IsSidebarOpen
                              ,SidebarWidth
                              ,IndexCurrentSidebarItem
                              ,MasterSize
                              ,DetailSize
                            FROM PV.Format_DisplayMode fdm            
                            INNER JOIN PV.Format f ON fdm.FormatId = f.Id
                            WHERE f.FormId =@FormId AND f.DomainId = @LanlavikDomainId";

                        // The copy writes DisplayModeId 3 with IsDetailExpanded 0 and
                        // IsCurrentDisplayMode 1. The other fields are taken from the reference
                        // display mode.
                        using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                        {
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FormatId", formatId));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@FormId", formIdOpeningMap));

                            res = command.ExecuteNonQuery();
                            // Exactly one display-mode row must be copied. If the reference format
                            // has several display modes, Value ends false.
                            businessResult.Value &= res == 1;
                        }

                    }
                    catch (SqlException sExp)
                    {
                        // A SqlException stops the remaining statements and is recorded in
                        // businessResult instead of being thrown.
                        new SqlDataExceptionHandler<object>().Analyze(sExp, businessResult);
                    }
                    // Without Complete, the RequiresNew scope rolls back when disposed, undoing
                    // whichever of the three inserts had already run.
                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                // Returning inside the using blocks still disposes the connection and then the
                // scope before the caller gets the result.
                return businessResult;
            }
        }

        public BusinessResult<int> GetDefaultProjectionSystemCode(string countryIsoCode3)
        {
            // Passes null as the second data-layer argument, next to the ISO3 code.
            return CustomerMigrationDalService.GetDefaultProjectionSystemCode(countryIsoCode3, null);
        }

        /// <summary>
        /// Cette méthode permet de récuprer le login et mot de passe chiffrés dont a besoin l'import BellatroMarge
        /// </summary>
        /// <returns></returns>
        public BusinessResult<string> GetBellatroMargeCredential()
        {
            BusinessResult<string> businessResult = new BusinessResult<string>();
            // récupération du login et mot de passe pour se connecter à la base de données externe
            // et à l'application BellatroMarge associée
            new  ThirdPartyAppCredentialGetter(null, businessResult)
                  .GetDecryptedCredential(ThirdPartyAppCredentialDal.BellatroMargeDbCode, out var login, out var password);
            // When retrieval recorded a failure, no value is assigned and the result is returned
            // with only its error state.
            if (businessResult.IsSuccess)
            {
                
                // The decrypted login and password are used only to build a connection fragment,
                // which is encrypted again, so callers receive only the encrypted string. Example:
                // login "u" and password "p" give "Uid=u;Pwd=p;" before encryption.
                businessResult.Value = new AESEncodingHelper().EncryptToString($"Uid={login};Pwd={password};");
            }
            return businessResult;
        }
    }
}
