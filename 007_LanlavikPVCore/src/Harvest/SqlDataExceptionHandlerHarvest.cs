/*
 * Turns foreign-key errors raised for a harvest into business violations.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Harvest;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Harvest
{
    public class SqlDataExceptionHandlerHarvest : SqlDataExceptionHandler<Common.Harvest.Harvest>
    {
        /// <summary>
        /// Only the harvest unit foreign key is handled; other constraint names add nothing here.
        /// With an entity, the violation goes on the UnitId property of that harvest's
        /// HarvestDescription; without one it goes on the result's own violations.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Harvest.Harvest entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.Harvest.FK_Harvest_Unit_UnitId)
            {
                if (entity != null)
                    businessResult.EntitiesRef[entity].PropertiesRef["HarvestDescription"].EntityChildRef[entity.HarvestDescription].PropertiesRef["UnitId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Harvest.Message.HarvestDalFKUnit");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Harvest.Message.HarvestDalFKUnit");
            }
        }
    }
}
