/*
 * Writes one diagnostic row into PV.SpecificationDiagnosisLog: the JSON sent and received, the URL
 * and login taken from the settings, and an optional stack trace. All of this happens inside a
 * single data-access session, which is completed only if no error was recorded.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data.SqlClient;
using System;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    public static class SpecificationDiagnosisLogsDalService
    {
        public static void AddSpecificationDiagnosisLog(string jsonSend, string jsonReceived, SpecificationDiagnosisSettings settings, string exceptionStackTrace, ConnectBase connect = null)
        {
            BusinessResult result = new BusinessResult();
            // The session and the command share `result`, so any failure they record is seen by
            // the success check below.
            using (DataAccessSession dataAccessSession = new DataAccessSession(connect, result))
            {
                string sqlQuery =
                    "INSERT INTO PV.SpecificationDiagnosisLog\r\n(Id, DomainId, JsonSend, JsonReceived, DateTime, URL, Login, ExceptionStackTrace) VALUES \r\n(@Id, @DomainId, @JsonSend, @JsonReceived, @Datetime, @URL, @Login, @ExceptionStackTrace);";
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    // Each call gets a new Guid as its key, so repeated identical calls insert
                    // separate rows.
                    dataAccessCommand.SetParam("@Id", Guid.NewGuid());
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataAccessCommand.SetParam("@JsonSend", jsonSend);
                    dataAccessCommand.SetParam("@JsonReceived", jsonReceived);
                    // The timestamp is the server's local time, not UTC.
                    dataAccessCommand.SetParam("@Datetime", DateTime.Now);
                    dataAccessCommand.SetParam("@URL", settings.Url);
                    dataAccessCommand.SetParam("@Login", settings.Login);
                    dataAccessCommand.SetParam("@ExceptionStackTrace", exceptionStackTrace);
                    dataAccessCommand.ExecuteNonQuery();
                }
                // Complete is called only when `result` still reports success. Otherwise the
                // session is disposed without it.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }
    }
}
