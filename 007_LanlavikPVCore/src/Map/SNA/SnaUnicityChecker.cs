/*
 * Checks whether another SNA record in the current domain has the same number, farm and harvest
 * year, and returns that record's Id or Guid.Empty if there is none. The constructor creates one
 * session and one command, which each Execute call reuses until Dispose completes and releases
 * them.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.SNA
{
    public class SnaUnicityChecker : IDisposable
    {
        DataAccessSession<SqlDataExceptionHandlerSna> _session;
        DataAccessCommand _cmd;

        public SnaUnicityChecker()
        {
            _session = new DataAccessSession<SqlDataExceptionHandlerSna>(new BusinessResult());
            
            // The Id <> @Id condition leaves out the record being checked, so a saved record
            // compared with itself finds no duplicate.
            _cmd = _session.CreateSqlCommand(@"
SELECT Id
FROM PV.Sna 
WHERE 
    PV.Sna.SNANumber = @SNANumber
    AND PV.Sna.FarmId = @FarmId
    AND PV.Sna.HarvestYearId = @HarvestYearId
    AND PV.Sna.Id <> @Id 
    AND PV.Sna.DomainId = @DomainId;");
                
        }
        
        ~SnaUnicityChecker()
        {
            Dispose(false);
        }

        void Dispose(bool disposing)
        {
            if (_session != null)
            {
                // Only an explicit Dispose completes and releases the command and session; the
                // finalizer path just drops the references.
                if (disposing)
                {
                    _cmd.Dispose();
                    _session.Complete();
                    _session.Dispose();
                }
                _cmd = null;
                _session = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Guid Execute(Sna sna)
        {
            // Parameters are cleared first because the same command is reused across calls.
            _cmd.ClearParams();
            _cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
            _cmd.SetParam("@Id", sna.Id);
            _cmd.SetParam("@SNANumber", sna.Number);
            _cmd.SetParam("@FarmId", sna.FarmId);
            _cmd.SetParam("@HarvestYearId", sna.HarvestYearId);

            using (var result = _cmd.ExecuteReader())
            {
                // returns the guid of the first match, otherwise an empty guid
                if (result.Read())
                {
                    return result.GetGuidValue("Id");
                }

                return Guid.Empty;
            }
        }
    }
}
