/*
 * Exposes the three lookup lists (measure efficiencies, preventive measures, autonomous
 * communities) as service calls. Each method creates a result and assigns it as the DAL's BR, so
 * database errors land on the returned object. It then replaces the placeholder empty Value with
 * what LoadAll returns.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public class LoadCuadernoService : Lanlavik.ServiceModel.ServiceBase, ILoadCuadernoService
    {
        public BusinessResult<List<LookupMeasureEfficiency>> LoadAllMeasureEfficiencies()
        {
            var result = new BusinessResult<List<LookupMeasureEfficiency>>()
            {
                Value = new List<LookupMeasureEfficiency>(),
            };

            MeasureEfficiencyDAL dataAccess = new MeasureEfficiencyDAL();
            dataAccess.BR = result;

            // Value is overwritten even when the load fails, so callers must check IsSuccess
            // rather than read an empty list as meaning no rows.
            result.Value = dataAccess.LoadAll();

            return result;
        }

        public BusinessResult<List<LookupPreventiveMeasure>> LoadAllPreventiveMeasures()
        {
            var result = new BusinessResult<List<LookupPreventiveMeasure>>()
            {
                Value = new List<LookupPreventiveMeasure>()
            };

            PreventiveMeasureDAL dataAccess = new PreventiveMeasureDAL();
            dataAccess.BR = result;

            result.Value = dataAccess.LoadAll();

            return result;
        }

        public BusinessResult<List<LookupAutonomousCommunity>> LoadAllAutonomousCommunities()
        {
            var result = new BusinessResult<List<LookupAutonomousCommunity>>()
            {
                Value = new List<LookupAutonomousCommunity>()
            };

            AutonomousCommunityDAL dataAccess = new AutonomousCommunityDAL();
            dataAccess.BR = result;

            result.Value = dataAccess.LoadAll();

            return result;
        }
    }
}
