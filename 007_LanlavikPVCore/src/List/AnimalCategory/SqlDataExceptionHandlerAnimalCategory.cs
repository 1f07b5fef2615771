/*
 * Turns SQL foreign-key errors raised while working on an animal category into business violations
 * on a BusinessResult. AnimalCategoryRuleService creates an instance in its SqlException catch and
 * passes it the exception through Analyze. This override handles only the constraint on the
 * national identifier link. It attaches the violation to the entity's NationalId property when an
 * entity is given, and otherwise to the result's general violations.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Resources;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Gestionnaire des exceptions base de donnes pour les entits catégories animale.
    /// </summary>
    public class SqlDataExceptionHandlerAnimalCategory : SqlDataExceptionHandler<Common.List.AnimalCategory.AnimalCategory>
    {
        /// <summary>
        /// Analyse des erreurs SQL de type cl trangre. <see cref="SqlDataExceptionHandler{T}.ForeignKeyAnalysis"/>
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.List.AnimalCategory.AnimalCategory entity, BusinessResult businessResult)
        {
            // Only this constraint name is recognised; any other foreign-key error leaves
            // businessResult unchanged in this override.
            if (err.ConstraintName == DatabaseConstraint.AnimalCategory.FK_AnimalCategory_AnimalCategory_NationalId)
            {
                // The entity may be null, in which case the violation cannot be tied to one
                // category.
                if (entity != null)
                {
                    // Keying by entity and property lets the error be shown against the NationalId
                    // field of that category.
                    businessResult.EntitiesRef[entity].PropertiesRef["NationalId"].Violations.Add
                        (BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error,
                        "Core.List.AnimalCategory.Message.AnimalCategoryFKNationalAnimalCategory");
                }
                else
                {
                    // Same kind, level and message key, but recorded at result level with no field
                    // attached.
                    businessResult.Violations.Add
                        (BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error,
                        "Core.List.AnimalCategory.Message.AnimalCategoryFKNationalAnimalCategory");
                }
            }
        }
    }
}
