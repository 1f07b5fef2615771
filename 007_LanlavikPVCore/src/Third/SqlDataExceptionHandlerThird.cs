/*
 * Turns a foreign-key violation reported by SQL Server into a business error attached to the Third
 * property that caused it. ForeignKeyAnalysis compares the violated constraint's name with known
 * constraint constants for the Third, Third_FarmGroup and UserRole_Third tables. On a match, it
 * walks the BusinessResult's nested maps (entity, property, child entity, property) down to the
 * offending field. There it adds an FKViolation error carrying the inherited FKViolationMessage.
 * When the entity, or for user roles its attached user, is absent, the error goes on the result's
 * top-level Violations list instead.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Third
{
    using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;
    /// <summary>
    /// Gere les exceptions SQL liees a la table Third : identifie les violations
    /// de cles etrangeres et les rattache aux proprietes concernees avec
    /// un message plus clair que le message de base de l'exception SQL
    /// </summary>
    /// <typeparam name="TThird">Il doit s'agir d'une entite de type Third</typeparam>
    public class SqlDataExceptionHandlerThird<TThird> : SqlDataExceptionHandler<TThird>
        where TThird : Common.Third.Third
    {
        #region FK
        /// <summary>
        /// Analyse les erreurs de violation d'integrite referentielle
        /// </summary>
        /// <param name="err"> Piece violee </param>;
        /// <param name="entity"> Entité faite le traitement </param>;
        /// <param name="businessResult"> Structure contenant les ereurs </param>;
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, TThird entity, BusinessResult businessResult)
        {
            // A null result is replaced by a new local instance so the Add calls below have a
            // non-null target. The caller's variable still refers to null.
            if (businessResult == null) { businessResult = new BusinessResult(); }

            // Each constraint test is a separate if, not an else-if. A constraint name matching
            // none of the ten constants adds nothing and the method returns silently.
            if (err.ConstraintName == DatabaseConstraint.Third.FK_Third_City_CityId)
            {
                // The entity itself is the key of the first map level. Without it there is no path
                // to build, so the null case falls back to the global list.
                if (entity != null)
                {
                    // Path for a city foreign key: entity → ThirdDescription → PostalAddress →
                    // CityId. The ThirdDescription and PostalAddress objects themselves are the
                    // keys of each child map.
                    businessResult.EntitiesRef[entity].PropertiesRef["ThirdDescription"].EntityChildRef[entity.ThirdDescription].PropertiesRef["PostalAddress"].EntityChildRef[entity.ThirdDescription.PostalAddress].PropertiesRef["CityId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    // The error is still reported, but only at result level, with no property
                    // attached.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // Same address path as the city check above; only the leaf property changes, to
            // PostalCodeCityId.
            if (err.ConstraintName == DatabaseConstraint.Third.FK_Third_City_PostalCodeCityId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["ThirdDescription"].EntityChildRef[entity.ThirdDescription].PropertiesRef["PostalAddress"].EntityChildRef[entity.ThirdDescription.PostalAddress].PropertiesRef["PostalCodeCityId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // Post-office city reference, stored on the same PostalAddress child as the other city
            // keys.
            if (err.ConstraintName == DatabaseConstraint.Third.FK_Third_City_PostOfficeCityId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["ThirdDescription"].EntityChildRef[entity.ThirdDescription].PropertiesRef["PostalAddress"].EntityChildRef[entity.ThirdDescription.PostalAddress].PropertiesRef["PostOfficeCityId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // Fourth city-related key on the address. The leaf property is
            // PostOfficePostalCodeCityId.
            if (err.ConstraintName == DatabaseConstraint.Third.FK_Third_City_PostOfficePostalCodeCityId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["ThirdDescription"].EntityChildRef[entity.ThirdDescription].PropertiesRef["PostalAddress"].EntityChildRef[entity.ThirdDescription.PostalAddress].PropertiesRef["PostOfficePostalCodeCityId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // The region constraint's name refers to RegionLevel2LocationId, but the error is
            // attached to the RegionCode property.
            if (err.ConstraintName == DatabaseConstraint.Third.FK_Third_RegionLevel2_RegionLevel2LocationId)
            {
                if (entity != null)
                {
                    // Same address path as the city checks, with RegionCode as the leaf.
                    businessResult.EntitiesRef[entity].PropertiesRef["ThirdDescription"].EntityChildRef[entity.ThirdDescription].PropertiesRef["PostalAddress"].EntityChildRef[entity.ThirdDescription.PostalAddress].PropertiesRef["RegionCode"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // The image reference belongs to ThirdDescription itself, not to the postal address.
            if (err.ConstraintName == DatabaseConstraint.Third.FK_Third_Image_ImageId)
            {
                if (entity != null)
                {
                    // The path stops one level higher than the address cases: entity →
                    // ThirdDescription → ImageId.
                    businessResult.EntitiesRef[entity].PropertiesRef["ThirdDescription"].EntityChildRef[entity.ThirdDescription].PropertiesRef["ImageId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // Both Third_FarmGroup constraints, one on the Third side and one on the FarmGroup
            // side, are reported on the same FarmGroupRights property.
            if (err.ConstraintName == DatabaseConstraint.Third_FarmGroup.FK_Third_FarmGroup_Third_ThirdId)
            {
                if (entity != null)
                {
                    // FarmGroupRights sits directly on the root entity entry, with no child-entity
                    // step.
                    businessResult.EntitiesRef[entity].PropertiesRef["FarmGroupRights"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // FarmGroup side of the link table; it resolves to the same target as the Third side
            // above.
            if (err.ConstraintName == DatabaseConstraint.Third_FarmGroup.FK_Third_FarmGroup_FarmGroup_FarmGroupId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["FarmGroupRights"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }

            // For user roles, AttachedUser is the key of a child map, so it must be non-null as
            // well as the entity. Either being null sends the error to the global list.
            if (err.ConstraintName == DatabaseConstraint.UserRole_Third.FK_UserRole_Third_UserRole_UserRoleId)
            {
                if (entity != null && entity.AttachedUser != null)
                { businessResult.EntitiesRef[entity].PropertiesRef["AttachedUser"].EntityChildRef[entity.AttachedUser].PropertiesRef["Roles"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage); }
                else

                { businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage); }
            }

            // Third side of the UserRole_Third link. It is handled exactly like the UserRole side
            // and lands on the same Roles property.
            if (err.ConstraintName == DatabaseConstraint.UserRole_Third.FK_UserRole_Third_Third_ThirdId)
            {
                if (entity != null && entity.AttachedUser != null)
                {
                    // Path: entity → AttachedUser → Roles. The attached user object is the child
                    // key.
                    businessResult.EntitiesRef[entity].PropertiesRef["AttachedUser"].EntityChildRef[entity.AttachedUser].PropertiesRef["Roles"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    // Also reached when the entity exists but has no attached user.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
                }
            }
        }
        #endregion
    }
}
