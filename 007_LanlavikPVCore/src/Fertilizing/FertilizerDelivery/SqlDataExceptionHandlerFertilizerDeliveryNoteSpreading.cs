/*
 * Turns SQL foreign-key violations raised while saving a fertilizer delivery note spreading line
 * into Error-level FKViolation entries. ForeignKeyAnalysis checks the violated constraint against
 * the crop and plot foreign keys. A match goes on the result itself when entity is null, and
 * otherwise on that entity's entry in EntitiesRef. Other constraint names add nothing.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    public class SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading : SqlDataExceptionHandler<FertilizerDeliveryNoteSpreading>
    {
        /// <summary>
        /// Both branches of each check use the same message key, so the null and non-null cases
        /// differ only in where the violation is stored.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, FertilizerDeliveryNoteSpreading entity, BusinessResult businessResult)
        {
            //Si la violation est une FK sur le Crop
            if (err.ConstraintName == DatabaseConstraint.FertilizerDeliveryNote_Spreading.FK_FertilizerDeliveryNote_Spreading_Crop_CropId)
            {
                if (entity == null)
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDeliveryNoteSpreading.Message.FertilizerDeliveryNoteSpreadingFKCrop");
                }
                else
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDeliveryNoteSpreading.Message.FertilizerDeliveryNoteSpreadingFKCrop");
                }
            }

            //Si la violation est une FK sur le Plot
            if (err.ConstraintName == DatabaseConstraint.FertilizerDeliveryNote_Spreading.FK_FertilizerDeliveryNote_Spreading_Plot_PlotId)
            {
                if (entity == null)
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDeliveryNoteSpreading.Message.FertilizerDeliveryNoteSpreadingFKPlot");
                }
                else
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDeliveryNoteSpreading.Message.FertilizerDeliveryNoteSpreadingFKPlot");
                }
            }
        }
    }
}
