/*
 * Specializes the generic SQL exception handler for MapSettings. Its foreign key analysis override
 * adds no violations to the business result.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    public class SqlDataExceptionHandlerMapSettings : SqlDataExceptionHandler<MapSettings>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Settings.MapSettings entity, BusinessResult businessResult)
        {
        }
    }
}
