/*
 * Turns foreign-key violations raised by SQL on FertiCeilingCropGroup into business errors. After
 * the base analysis, the failed constraint name is compared with three known keys: the link to
 * FertiCeiling and the two keys of the group-to-crop table. On a match, the corresponding resource
 * message is added, attached to the entity when one is given.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;

namespace Lanlavik.PV.Engine.Fertilizing;

/// <summary>
/// Classe de traitement des erreurs SQL de FertiCeilingCropGroup
/// </summary>
public class SqlDataExceptionHandlerFertiCeilingCropGroup : SqlDataExceptionHandler<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingCropGroup>
{
    public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingCropGroup entity, BusinessResult businessResult)
    {
        // The base analysis runs first, so its violations come before those added here.
        base.ForeignKeyAnalysis(err, entity, businessResult);

        // The checks are separate ifs, each comparing the name with ordinal, case-sensitive string
        // equality.
        if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.FertiCeilingCropGroup.FK_FertiCeilingCropGroup_FertiCeiling_FertiCeilingId)
        {
            // Without an entity the error goes on the result as a whole instead of on the entity's
            // Id.
            if (entity != null)
            {
                businessResult.AddError(() => entity.Id, BusinessErrorKindsPV.SQL.FKViolation, "Core.Fertilizing.FertiCeiling.Message.FertiCeilingCropGroupFKFertiCeiling");
            }
            else
            {
                businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Fertilizing.FertiCeiling.Message.FertiCeilingCropGroupFKFertiCeiling");
            }
        }

        if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.FertiCeilingCropGroup_Crop.FK_FertiCeilingCropGroup_Crop_FertiCeilingCropGroup_FertiCeilingCropGroupId)
        {
            if (entity != null)
            {
                businessResult.AddError(() => entity.Id, BusinessErrorKindsPV.SQL.FKViolation, "Core.Fertilizing.FertiCeiling.Message.FertiCeilingCropGroup_CropFKFertiCeilingCropGroup");
            }
            else
            {
                businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Fertilizing.FertiCeiling.Message.FertiCeilingCropGroup_CropFKFertiCeilingCropGroup");
            }
        }

        if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.FertiCeilingCropGroup_Crop.FK_FertiCeilingCropGroup_Crop_Crop_CropId)
        {
            if (entity != null)
            {
                // For the crop key the error is bound to CropIds rather than Id, pointing at the
                // crop list.
                businessResult.AddError(() => entity.CropIds, BusinessErrorKindsPV.SQL.FKViolation, "Core.Fertilizing.FertiCeiling.Message.FertiCeilingCropGroup_CropFKCrop");
            }
            else
            {
                businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Fertilizing.FertiCeiling.Message.FertiCeilingCropGroup_CropFKCrop");
            }
        }
    }
}
