/*
 * Turns a foreign-key failure on the settings' document category into an error violation with a
 * message key. The violation is added to the entity's own violations when an entity is known, and
 * to the result otherwise. Any other constraint name adds nothing here.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Printing.DocumentCategory
{
    public class SqlDataExceptionHandlerAsyncPrintingSettings : SqlDataExceptionHandler<Common.Settings.AsyncPrintingSettings>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Settings.AsyncPrintingSettings entity, BusinessResult businessResult)
        {
            // Both branches use the same error kind, level and message key, and only the target
            // list differs.
            if (err.ConstraintName == DatabaseConstraint.AsyncPrintingSettings.FK_AsyncPrintingSettings_DocumentCategory_DocumentCategoryId)
            {
                if (entity is not null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Data.BusinessViolationLevel.Error, "Core.Printing.DocumentCategory.Message.AsyncPrintingSettingsFKDocumentCategory");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Data.BusinessViolationLevel.Error, "Core.Printing.DocumentCategory.Message.AsyncPrintingSettingsFKDocumentCategory");
                }
            }
        }
    }
}
