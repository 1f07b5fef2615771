/*
 * Maps a foreign-key violation raised on PV.Motivation into a BusinessResult violation with a
 * client message.
 */
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.Data;
using DCMotivation = Lanlavik.PV.Common.DatabaseConstraint.Motivation;

namespace Lanlavik.PV.Core.List.Motivation
{
    public class SqlDataExceptionHandlerMotivation : SqlDataExceptionHandler<Common.List.Motivation.Motivation>
    {
        /// <summary>
        /// Only the ReferentialMotivationId constraint is handled; any other constraint name
        /// records nothing in this override.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.List.Motivation.Motivation entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DCMotivation.FK_Motivation_Motivation_ReferentialMotivationId)
            {
                // With an entity, the error points at its ReferentialId property. Otherwise, as
                // from the delete and load paths, it goes on the result as a whole.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["ReferentialId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ReturnToClient, "Core.List.Motivation.Message.MotivationDalFKMotivation");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ReturnToClient, "Core.List.Motivation.Message.MotivationDalFKMotivation");
                }
            }
        }
    }
}
