/*
 * Turns SQL foreign-key violations raised while writing an ActiveSubstanceRestriction into
 * business errors. ForeignKeyAnalysis checks the violated constraint name against two known
 * constraints. For each match, it wraps the entity in a temporary Specification so the error can
 * be attached to the property path of the entity's ActiveSubstanceIds, together with a message key
 * specific to that constraint.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Parcels.Plot.Specification;


namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Méthodes de traitement pour les exceptions de type SqlBusinessViolation levées lors de l'écriture en base de données d'un objet ActiveSubstanceRestriction
    /// </summary>
    /// <remarks>
    /// Les méthodes de traitement sont désignées par leur constraintName
    /// </remarks>
    public sealed class SQLDataHandlerActiveSubstanceRestriction
        : SqlDataExceptionHandler<ActiveSubstanceRestriction>
    {
        #region Méthodes de traitement du code des BusinessErrors

        /// <summary>
        /// Traite l'exception sur FK_RestrictionActiveSubstanceGroup_Crop_CropId 
        /// </summary>
        /// <param name="err">SqlBusinessViolation</param>
        /// <param name="entity">ActiveSubstanceRestriction</param>
        /// <param name="businessResult">résultat à compléter avec l'erreur traitée</param>
        public override void ForeignKeyAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, ActiveSubstanceRestriction entity, Lanlavik.Data.BusinessResult businessResult)
        {
            // Any other constraint name falls through both branches and adds nothing to
            // businessResult. A null entity also leaves businessResult unchanged, even when the
            // constraint matches.
            if (err.ConstraintName == RestrictionActiveSubstanceGroup.FK_RestrictionActiveSubstanceGroup_Crop_CropId)
            {
                if (entity != null)
                {
                    // The Specification exists only to give the error a property path. The lambda
                    // resolves to ActiveSubstanceRestrictions[0].ActiveSubstanceIds, so index 0
                    // must be the entity just added to the fresh collection.
                    var specification = new Common.Parcels.Plot.Specification.Specification();
                    specification.Id = entity.Id;
                    specification.ActiveSubstanceRestrictions = new ActiveSubstanceRestrictionCollection();
                    specification.ActiveSubstanceRestrictions.Add(entity);
                    businessResult.AddError(() => specification.ActiveSubstanceRestrictions[0].ActiveSubstanceIds, Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, "Core.Parcels.Plot.InputSpecification.Message.ActiveSubstanceRestrictionFKCropId");
                }
            }
            else if (err.ConstraintName == RestrictionActiveSubstanceGroup_ActiveSubstance.FK_RestrictionActiveSubstanceGroup_ActiveSubstance_ActiveSubstance_ActiveSubstanceId)
            {
                if (entity != null)
                {
                    // Unlike the crop branch, this Specification is given no Id. Apart from that,
                    // only the constraint tested and the message key differ between the two
                    // branches.
                    var specification = new Common.Parcels.Plot.Specification.Specification();
                    specification.ActiveSubstanceRestrictions = new ActiveSubstanceRestrictionCollection();
                    specification.ActiveSubstanceRestrictions.Add(entity);

                    businessResult.AddError(() => specification.ActiveSubstanceRestrictions[0].ActiveSubstanceIds, Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, "Core.Parcels.Plot.InputSpecification.Message.ActiveSubstanceRestrictionFKActiveSubstanceId");
                }
            }
        }
        #endregion
    }
}
