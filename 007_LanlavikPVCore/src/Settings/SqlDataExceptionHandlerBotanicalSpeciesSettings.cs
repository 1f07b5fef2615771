/*
 * Specializes the generic SQL exception handler for BotanicalSpeciesSettings. Its foreign key
 * analysis override leaves the business result unchanged, whatever the violation.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    public class SqlDataExceptionHandlerBotanicalSpeciesSettings : SqlDataExceptionHandler<BotanicalSpeciesSettings>
    {
        /// <summary>Evaluation of foreign key violations</summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, BotanicalSpeciesSettings entity, BusinessResult businessResult)
        {
            
        }
    }
}
