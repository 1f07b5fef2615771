/*
 * Turns foreign-key violations reported by the database for an Operation into business violations
 * that carry a resource message key. Each known constraint name is compared in turn. On a match,
 * an Error-level FKViolation is attached to the relevant property of the entity when one is given,
 * or to the result as a whole when the entity is null. Constraint names not listed here add
 * nothing.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Operation;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.List.Operation
{
  /// <summary>Gestionnaire d'erreur pour un objet de type <see cref="Lanlavik.PV.Common.List.Operation.Operation"/>.</summary>
  public class SqlDataExceptionHandlerOperation : SqlDataExceptionHandler<PV.Common.List.Operation.Operation>
  {
    /// <inheritdoc />
    public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.List.Operation.Operation entity, Data.BusinessResult businessResult)
    {
      // This constraint's violation is attached to the Name property, while the checks below use
      // the property named in their constraint.
      if (err.ConstraintName == DatabaseConstraint.Operation.FK_Operation_Operation_NationalId)
      {
        // EntitiesRef is indexed by the entity instance itself; without an entity the message
        // cannot be tied to a field and goes to the general violation list.
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKOperation");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKOperation");
      }
      // Each check is a separate if rather than an else-if, and each match adds one violation.
      if (err.ConstraintName == DatabaseConstraint.Operation.FK_Operation_ZNTKind_ZNTKindId)
      {
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["ZNTKindId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKZNTKind");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKZNTKind");
      }
      if (err.ConstraintName == DatabaseConstraint.Operation.FK_Operation_BurryingMode_BurryingModeId)
      {
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["BurryingModeId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKBurryingMode");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKBurryingMode");
      }

      if (err.ConstraintName == DatabaseConstraint.Operation.FK_Operation_BurryingDelay_BurryingDelayId)
      {
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["BurryingDelayId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKBurryingDelay");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKBurryingDelay");
      }

      // The message key follows the same pattern as the others, with the referenced table name
      // after OperationFK.
      if (err.ConstraintName == DatabaseConstraint.Operation.FK_Operation_Motivation_MotivationId)
      {
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["MotivationId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKMotivation");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationFKMotivation");
      }
    }
  }
}
