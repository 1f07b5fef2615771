/*
 * Looks up one OFAGCrop by code in the current domain and returns it in a BusinessResult. It uses
 * a DataAccessSession that is completed only while the result still reports success.
 */
using System;
using Lanlavik.Data;
using System.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.PER
{
    public static class LoadOFAGCropDalService
    {
        public static BusinessResult<OFAGCrop> GetOFAGCropByCode(string code)
        {
            var result = new BusinessResult<OFAGCrop>();
            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OFAGCrop>>(result);
            const string selectOFAGCrop = @"SELECT Id, Code
                              FROM PV.OFAGCrop
                              WHERE DomainId = @DomainId
                              AND Code = @Code ";
            using var dacSelectOFAGCrop = dataAccessSession.CreateSqlCommand(selectOFAGCrop);
            // The domain comes from CreateLanlavikDomainIdParameter, so only crops of that domain
            // can match.
            dacSelectOFAGCrop.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            dacSelectOFAGCrop.SetParam("@Code", code);
            using var dataReader = dacSelectOFAGCrop.ExecuteReader();

            // Each row overwrites Value, so with several matches the last row read is kept. With
            // no match, Value keeps the result's initial value.
            while (dataReader.Read())
            {
                result.Value = new()
                {
                    Id = dataReader.GetValue<Guid>("Id"),
                    Code = dataReader.GetStringValue("Code")
                };
            }
            if (result.IsSuccess)
            {
                dataAccessSession.Complete();
            }

            return result;
        }
    }
}
