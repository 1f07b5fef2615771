/*
 * Turns SQL foreign key violations raised while saving unsubscription elements into business
 * errors. ForeignKeyAnalysis overrides the base handler's hook; for the farm or harvest year
 * constraint it attaches an error to the matching property of the failing entity, or to the result
 * as a whole when no entity is given. Other constraint names add nothing here.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Import
{
    public class SqlDataExceptionHandlerIEUnsubscriptionElement : SqlDataExceptionHandler<IEUnsubscriptionElement>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, IEUnsubscriptionElement entity, BusinessResult businessResult)
        {
            // The two constraint checks are independent, each matching one named foreign key.
            if (err.ConstraintName == DatabaseConstraint.IEUnsubscriptionElement.FK_IEUnsubscriptionElement_Farm_FarmId)
            {
                if (entity != null)
                {
                    // The entity is the key in EntitiesRef, so the error is tied to that element's
                    // FarmId property; the last argument is a message resource key.
                    businessResult.EntitiesRef[entity].PropertiesRef["FarmId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Import.Message.IEUnsubcriptionElementFKFarmId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Import.Message.IEUnsubcriptionElementFKFarmId");
                }                
            }
            // Same handling as for the farm key, aimed at the HarvestYearId property.
            if (err.ConstraintName == DatabaseConstraint.IEUnsubscriptionElement.FK_IEUnsubscriptionElement_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["HarvestYearId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Import.Message.IEUnsubscriptionElementFKHarvestYearId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Import.Message.IEUnsubscriptionElementFKHarvestYearId");
                }                
            }
        }
    }
}
