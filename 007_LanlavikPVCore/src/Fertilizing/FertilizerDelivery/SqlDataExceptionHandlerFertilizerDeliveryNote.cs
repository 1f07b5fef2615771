/*
 * Turns SQL foreign-key violations raised while saving a fertilizer delivery note into Error-level
 * FKViolation entries that carry message keys. ForeignKeyAnalysis compares the violated constraint
 * name with three constraints: fertilizer, producer third party and receiver third party. A
 * constraint name that matches none of them adds nothing. A match is recorded on the result itself
 * when no entity is supplied, and otherwise on that entity's entry in EntitiesRef.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    public class SqlDataExceptionHandlerFertilizerDeliveryNote : SqlDataExceptionHandler<FertilizerDeliveryNote>
    {
        /// <summary>
        /// The three checks are independent ifs, but a single violation has one constraint name, so
        /// at most one of them adds a message.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, FertilizerDeliveryNote entity, BusinessResult businessResult)
        {
            //Si la violation est une FK sur le fertilisant
            if (err.ConstraintName == DatabaseConstraint.FertilizerDeliveryNote.FK_FertilizerDeliveryNote_Fertilizer_FertilizerId)
            {
                // With no entity there is nothing to attach the error to, so it goes on the
                // overall result's violation list.
                if (entity == null)
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDelivery.Message.FertilizerDeliveryNoteFKFertilizer");
                }
                else
                {
                    // EntitiesRef is indexed by the entity itself, so the error is reported
                    // against that specific note rather than globally.
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDeliveryNote.Message.FertilizerDeliveryNoteFKFertilizer");
                }
            }

            //Si la violation est une FK sur le tiers producteur
            if (err.ConstraintName == DatabaseConstraint.FertilizerDeliveryNote.FK_FertilizerDeliveryNote_Third_ProducerId)
            {
                if (entity == null)
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDelivery.Message.FertilizerDeliveryNoteFKProducer");
                }
                else
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDeliveryNote.Message.FertilizerDeliveryNoteFKProducer");
                }
            }

            //Si la violation est une FK sur le tiers destinataire
            if (err.ConstraintName == DatabaseConstraint.FertilizerDeliveryNote.FK_FertilizerDeliveryNote_Third_ReceiverId)
            {
                if (entity == null)
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDelivery.Message.FertilizerDeliveryNoteFKReceiver");
                }
                else
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.FertilizerDeliveryNote.Message.FertilizerDeliveryNoteFKReceiver");
                }
            }
        }
    }
}
