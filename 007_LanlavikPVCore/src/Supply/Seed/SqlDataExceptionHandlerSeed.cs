/*
 * Turns a foreign-key violation raised by the database while saving a seed into a business error
 * on the result. The constraint name picks which seed property the error concerns. Whether an
 * entity was passed decides if the error is attached to that entity's property or to the result as
 * a whole.
 */
namespace Lanlavik.PV.Core.Supply.Seed
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Constraint = Lanlavik.PV.Common.DatabaseConstraint;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Supply.Seed;

    /// <summary>
    /// Class SqlDataExceptionHandlerSeed.
    /// </summary>
    public class SqlDataExceptionHandlerSeed : SqlDataExceptionHandler<Seed>
    {
        /// <summary>
        /// Foreigns the key analysis.
        /// </summary>
        /// <param name="err">The err.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="businessResult">The business result.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Seed entity, BusinessResult businessResult)
        {
            // Farm group link: with an entity, the error is recorded on its FarmGroupId property;
            // without one, it goes on the result itself with a message key that has no activity
            // placeholder.
            if (err.ConstraintName == Constraint.Seed.FK_Seed_FarmGroup_FarmGroupId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Seed.%Activity%.Message.SeedFKFarmGroup");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Seed.Message.SeedFKFarmGroup");
                }
            }

            // The variety link is handled the same way, but the entity-level error is recorded
            // under the VarietyHarvestId property name.
            if (err.ConstraintName == Constraint.Seed.FK_Seed_Variety_VarietyId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["VarietyHarvestId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Seed.%Activity%.Message.SeedFKVariety");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Seed.%Activity%.Message.SeedFKVariety");
                }
            }
        }
    }
}
