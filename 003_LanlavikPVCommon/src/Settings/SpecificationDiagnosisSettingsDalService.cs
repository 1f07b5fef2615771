/*
 * Provides static create, update, upsert and delete operations on
 * PV.SpecificationDiagnosisSettings rows, each keyed by SettingsId within the domain given by
 * SqlQueryService.GetCurrentDomainId. Each row stores a URL, a login and a password encrypted with
 * AESEncodingHelper.EncryptToString. Upsert combines the other two writes: it runs Update first
 * and calls Add only when the update reported zero affected rows. Each method opens its own
 * DataAccessSession, completes it only when the result reports success, and returns SQL errors
 * through the BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.SqlClient;
using System;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Classe <c>SpecificationDiagnosisSettingsDalService</c>.
    /// Cette classe est le Dal service de l'objet <c>SpecificationDiagnosisSettings</c>.
    /// </summary>
    /// <remarks>
    /// This type is thread safe.
    /// </remarks>
    public static class SpecificationDiagnosisSettingsDalService
    {
        /// <summary>
        /// Add a <c>SpecificationDiagnosisSettings</c> into the datbase.
        /// </summary>
        /// <param name="specificationDiagnosisSettings"> <c>SpecificationDiagnosisSettings</c> to add.</param>
        /// <param name="connect"></param>
        public static BusinessResult<Guid> Add(SpecificationDiagnosisSettings specificationDiagnosisSettings, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(specificationDiagnosisSettings, "specificationDiagnosisSettings");

            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();
            string query = "INSERT INTO PV.SpecificationDiagnosisSettings (Id, DomainId, URL, Login, Password, IsLoggingActivated) \r\n" +
                           "                                                       VALUES (@Id, @DomainId, @URL, @Login, @Password, 0)";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@Id", specificationDiagnosisSettings.SettingsId);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@URL", specificationDiagnosisSettings.Url ?? "");
                    cmd.SetParam("@Login", specificationDiagnosisSettings.Login ?? "");
                    // A null password is encrypted as an empty string, so the column always
                    // receives the output of EncryptToString.
                    cmd.SetParam("@Password", new AESEncodingHelper().EncryptToString(specificationDiagnosisSettings.Password ?? ""));
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                    // The id is set only after a successful completion; on failure Value keeps its
                    // default.
                    businessResult.Value = specificationDiagnosisSettings.SettingsId;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Update a <c>SpecificationDiagnosisSettings</c> into the datbase.
        /// </summary>
        /// <param name="specificationDiagnosisSettings"> <c>SpecificationDiagnosisSettings</c> to update.</param>
        /// <param name="connect"></param>
        public static BusinessResult<int> Update(SpecificationDiagnosisSettings specificationDiagnosisSettings, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(specificationDiagnosisSettings, "specificationDiagnosisSettings");

            BusinessResult<int> businessResult = new BusinessResult<int>();
            businessResult.Value = 0;
            string query = "UPDATE PV.SpecificationDiagnosisSettings \r\n" +
                           "                            SET Url = @URL,\r\n" +
                           "                                Login = @Login,\r\n" +
                           "                                Password = @Password\r\n" +
                           "                            WHERE Id = @Id AND \r\n" +
                           "                                  DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@URL", specificationDiagnosisSettings.Url);
                    cmd.SetParam("@Login", specificationDiagnosisSettings.Login);
                    cmd.SetParam("@Password", new AESEncodingHelper().EncryptToString(specificationDiagnosisSettings.Password ?? ""));
                    cmd.SetParam("@Id", specificationDiagnosisSettings.SettingsId);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Upsert relies on this count to decide whether an insert is needed.
                    businessResult.Value = cmd.ExecuteNonQuery().CommandResult;
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Update or Add a <c>SpecificationDiagnosisSettings</c> into the datbase.
        /// </summary>
        /// <param name="specificationDiagnosisSettings"> <c>SpecificationDiagnosisSettings</c> to update or add.</param>
        /// <param name="connect"></param>
        public static BusinessResult<Guid> Upsert(SpecificationDiagnosisSettings specificationDiagnosisSettings, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(specificationDiagnosisSettings, "specificationDiagnosisSettings");

            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();
            BusinessResult<int> updateResult = Update(specificationDiagnosisSettings, connect);
            businessResult.Merge(updateResult);
            if (updateResult.Value == 0)
            {
                 businessResult.Merge(Add(specificationDiagnosisSettings, connect));
            }

            if (businessResult.IsSuccess)
            {
                // On success Value is the SettingsId whether the row was updated or inserted.
                businessResult.Value = specificationDiagnosisSettings.SettingsId;
            }

            return businessResult;
        }

        /// <summary>
        /// Delete a <c>SpecificationDiagnosisSettings</c> into the datbase.
        /// </summary>
        /// <param name="specificationDiagnosisSettingsId">Id of the <c>SpecificationDiagnosisSettings</c> to delete.</param>
        /// <param name="connect"></param>
        public static BusinessResult Delete(Guid specificationDiagnosisSettingsId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(specificationDiagnosisSettingsId, "specificationDiagnosisSettings");

            BusinessResult businessResult = new BusinessResult();
            string query = "DELETE PV.SpecificationDiagnosisSettings\r\n" +
                          "                                        WHERE Id = @Id AND \r\n" +
                          "                                              DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@Id", specificationDiagnosisSettingsId);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
    }
}
