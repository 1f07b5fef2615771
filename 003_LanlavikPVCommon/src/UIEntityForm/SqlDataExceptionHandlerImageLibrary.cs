/*
 * Turns SQL foreign-key violations on the image tables into business violations. The override
 * compares the violated constraint's name with three known constraints (image to domain,
 * image-kind link to domain, image-kind link to image) and adds an FKViolation error with a
 * matching message key. ImageLibraryService creates one of these in each SqlException handler and
 * passes the exception to Analyze.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>Implémentation du gestionnaire de violations de base de données concernant le contexte Image librairie.</summary>
    public class SqlDataExceptionHandlerImageLibrary : SqlDataExceptionHandler<Image>
    {
        /// <summary>
        /// Gestion des exceptions FK liées à la classe Image.
        /// </summary>
        /// <param name="err">Exception</param>
        /// <param name="entity">Entité</param>
        /// <param name="businessResult">Résultat</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Image entity, BusinessResult businessResult)
        {
            // With an entity the violation is filed under that entity in EntitiesRef; without one
            // it goes on the result itself. Each constraint below repeats this pattern.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Image.FK_Image_Domain_DomainId)
            {
                // gestion de la FK ummDomain
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Common.Message.ImageDalFKDomain");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Common.Message.ImageDalFKDomain");
                }
            }

            // The checks are separate ifs and there is no base call, so a constraint name matching
            // none of the three adds no violation here.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Image_ImageKind.FK_Image_ImageKind_Domain_DomainId)
            {
                // gestion de la FK ummDomain
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Common.Message.ImageDalFKImageKind");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Common.Message.ImageDalFKImageKind");
                }
            }

            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Image_ImageKind.FK_Image_ImageKind_Image_ImageId)
            {
                // gestion de la FK Image
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Common.Message.ImageKind_ImageDalFKDomain");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Common.Message.ImageKind_ImageDalFKDomain");
                }
            }
        }
    }
}
