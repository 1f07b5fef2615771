/*
 * Translates a foreign key violation raised while saving a phyto composition into a business
 * violation with a localized message id. Two constraint names are recognised, and a name matching
 * neither adds nothing. When an entity is given, the violation is attached to one of its
 * properties so it shows against that field. Otherwise it goes on the result as a whole.
 */
using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Catches SQL Exceptions when saving PhytoComposition and update BusinessResult.
    /// </summary>
    public class SqlDataExceptionHandlerPhytoComposition : Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<Lanlavik.PV.Common.Supply.Phyto.PhytoComposition>
    {
        #region Foreign key analysis

        /// <summary>
        /// Analyses SQL errors and add correct messageId to business result.
        /// </summary>
        /// <param name="err">The SQL Error.</param>
        /// <param name="entity">The PhytoComposition entity.</param>
        /// <param name="businessResult">The business result.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Supply.Phyto.PhytoComposition entity, BusinessResult businessResult)
        {
            // The active substance reference failed, so the violation is attached to the
            // ActiveSubstanceId property.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoComposition.FK_PhytoComposition_ActiveSubstance_ActiveSubstanceId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["ActiveSubstanceId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoCompositionFKActiveSubstance");
                }
                else
                {
                    // Without an entity there is no entry to attach to, so the same message goes
                    // on the result's own violations.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoCompositionFKActiveSubstance");
                }
            }
            else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoComposition.FK_PhytoComposition_Phyto_PhytoId)
            {
                if (entity != null)
                {
                    // For the phyto reference the violation is attached to the Id property, not to
                    // a separate phyto id property.
                    businessResult.EntitiesRef[entity].PropertiesRef["Id"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoCompositionFKPhyto");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoCompositionFKPhyto");
                }
            }
        }
        #endregion
    }
}
