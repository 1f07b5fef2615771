/*
 * Turns SQL foreign-key violations raised while saving a sheet into business violations. It
 * recognises the sheet-to-business-kind key and the Sheet_Domain key that points to a user sheet
 * data source, and gives each its own message key. Any other constraint name adds nothing here.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Sync;
using Lanlavik.IC.Common;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    public class SqlDataExceptionHandlerSheet : Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<Common.Map.Config.Sheet.Sheet>
    {
        public override void ForeignKeyAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, Common.Map.Config.Sheet.Sheet entity, BusinessResult businessResult)
        {            
            // When the failing entity is known, the violation is attached to that sheet. Otherwise
            // it goes on the result as a whole, so a batch failure with no entity is still
            // reported.
            if (err.ConstraintName == DatabaseConstraint.Sheet.FK_Sheet_SheetBusinessKind_SheetBusinessKindId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetDalFKSheetBusinessKind");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetDalFKSheetBusinessKind");
                }
            }
            // This check is separate from the one above and is not an else branch, so each
            // constraint name is compared against both constants.
            if (err.ConstraintName == Common.DatabaseConstraint.Sheet_Domain.FK_Sheet_Domain_SheetDataSource_User_SheetDataSourceUserId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetDalFKSheetSourceBusinessKind");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetDalFKSheetSourceBusinessKind");
                }
            }
        }
    }
}
