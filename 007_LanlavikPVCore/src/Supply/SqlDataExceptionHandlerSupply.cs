/*
 * Turns foreign-key errors raised while saving a supply into violations on the BusinessResult.
 * Each known constraint name is tested in turn. A match adds an FK violation with the base class's
 * FKViolationMessage. The four constraints of the supply table attach it to a property of the
 * entity's SupplyDescription child, and the toxicity link constraint attaches it to the entity
 * itself. With no entity, each violation goes on the result as a whole, and a constraint name that
 * matches none adds nothing.
 */
namespace Lanlavik.PV.Core.Supply
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

    /// <summary>
    /// Represent a  Sql Exceptions Handler to manage SupplyAndCommercialSupply SQL errors.
    /// </summary>
    public class SqlDataExceptionHandlerSupply : SqlDataExceptionHandler<Common.Supply.Supply>
    {
        /// <summary>
        /// Analyze Sql errors.
        /// </summary>
        /// <param name="err">Sql business error.</param>
        /// <param name="entity">PV parent entity or null if there is no parent entity.</param>
        /// <param name="businessResult">Current business result.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Supply.Supply entity, BusinessResult businessResult)
        {
            // The tests are separate if blocks with no else, so every block whose constant equals
            // the name adds its own violation.
            if (err.ConstraintName == DatabaseConstraint.Supply.FK_Supply_Supply_NationalSupplyId)
            {
                if (entity != null)
                {
                    // The path goes from the entity to its SupplyDescription property, then to the
                    // child entity held there, then to that child's ReferentialSupplyId property.
                    // This marks the field the constraint refers to.
                    businessResult.EntitiesRef[entity].PropertiesRef["SupplyDescription"].EntityChildRef[entity.SupplyDescription].PropertiesRef["ReferentialSupplyId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
                else
                {
                    // With no parent entity there is nothing to navigate, so the same violation is
                    // recorded at result level.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
            }

            // Same pattern as above, pointing at the description's UnitId property.
            if (err.ConstraintName == DatabaseConstraint.Supply.FK_Supply_Unit_UnitId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["SupplyDescription"].EntityChildRef[entity.SupplyDescription].PropertiesRef["UnitId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
            }

            // PurchaseUnitId gets its own constraint and property, distinct from UnitId.
            if (err.ConstraintName == DatabaseConstraint.Supply.FK_Supply_Unit_PurchaseUnitId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["SupplyDescription"].EntityChildRef[entity.SupplyDescription].PropertiesRef["PurchaseUnitId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
            }

            // Targets the description's ImageId property.
            if (err.ConstraintName == DatabaseConstraint.Supply.FK_Supply_Image_ImageId)
            {
                if (@entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["SupplyDescription"].EntityChildRef[entity.SupplyDescription].PropertiesRef["ImageId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
            }
            
            // This constraint belongs to the supply–toxicity link table and no single description
            // field matches it, so the violation goes on the entity as a whole.
            if (err.ConstraintName == DatabaseConstraint.Supply_Toxicity.FK_Supply_Toxicity_Supply_SupplyId)
            {
                if (entity != null)
                {
                    // Unlike the blocks above, no SupplyDescription navigation is done here.
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, this.FKViolationMessage);
                }
            }
        }
    }
}
