/*
 * Maps SQL foreign key violations raised while saving a leaf analysis to business errors. For the
 * laboratory and farm group constraints it attaches the error to the matching Description property
 * when the entity is known, and otherwise adds a general FKViolation error with the base message.
 */
using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Analysis.Leaf;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    public class SqlDataExceptionHandlerLeafAnalysis : SqlDataExceptionHandler<LeafAnalysis>
    {
        public override void ForeignKeyAnalysis(Data.SqlClient.SqlBusinessViolation err, LeafAnalysis entity, BusinessResult businessResult)
        {
            // Violations of any other constraint add no error in this override, since it does not
            // call the base method.
            if (err.ConstraintName == DatabaseConstraint.LeafAnalysis.FK_LeafAnalysis_Third_LaboratoryId)
            {
                if (entity != null)
                    businessResult.AddError(() => entity.Description.LaboratoryId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Analysis.Leaf.Message.LeafAnalysisDalFKLaboratory");
                else
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, base.FKViolationMessage);
            }
            if (err.ConstraintName == DatabaseConstraint.LeafAnalysis.FK_LeafAnalysis_FarmGroup_FarmGroupId)
            {
                if (entity != null)
                    businessResult.AddError(() => entity.Description.FarmGroupId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Analysis.Leaf.Message.LeafAnalysisDalFKFarmGroup");
                else
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, base.FKViolationMessage);
            }
        }
    }
}
