/*
 * Maps SQL foreign-key violations raised while saving a PERMethanation to business violations with
 * localised message ids. For farm and harvest-year constraints, the violation is attached to the
 * entity's property when an entity is known, and otherwise to the result as a whole.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.Methanation;

namespace Lanlavik.PV.Core.Fertilizing.Methanation {
    /// <summary>
    /// Implements PERMethanation SqlDataExceptionHandler.
    /// </summary>
    public class SqlDataExceptionHandlerPERMethanation : SqlDataExceptionHandler<PERMethanation> {
        #region overrides #region ForeignKeyAnalysis

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PERMethanation entity, BusinessResult businessResult) {
            // Constraint names not listed here add nothing, so a foreign-key error from any other
            // constraint produces no business violation from this method.
            switch (err.ConstraintName) {
                case Common.DatabaseConstraint.PERMethanation.FK_PERMethanation_Farm_FarmId:
                    if (entity != null) {
                        businessResult.EntitiesRef[entity].PropertiesRef[PERMethanationProperties.FarmId].Violations.Add(Data.BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.Methanation.Message.MethanationFKFarm");
                    } else {
                        businessResult.Violations.Add(Data.BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.Methanation.Message.MethanationFKFarm");
                    }
                    break;
                case Common.DatabaseConstraint.PERMethanation.FK_PERMethanation_HarvestYear_HarvestYearId:
                    if (entity != null) {
                        businessResult.EntitiesRef[entity].PropertiesRef[PERMethanationProperties.HarvestYearId].Violations.Add(Data.BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.Methanation.Message.MethanationFKHarvestYearId");
                    } else {
                        businessResult.Violations.Add(Data.BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.Methanation.Message.MethanationFKHarvestYearId");
                    }
                    break;
                // The domain case always records the violation at result level, even when an
                // entity is supplied, because there is no property entry for it.
                case Common.DatabaseConstraint.PERMethanation.FK_PERMethanation_Domain_DomainId:
                    businessResult.Violations.Add(Data.BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.Methanation.Message.MethanationFKDomainId");
                    break;
            }
        }
        #endregion #endregion
    }
}
