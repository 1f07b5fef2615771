using Lanlavik.PV.Common.Third;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data.Details;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Classe définissant les règles de gestion concernant les tiers.
    /// </summary>
    public class ThirdRule
    {

        /// <summary>
        /// Vérification de la présence du nom (champ obligatoire) d'un tiers.
        /// </summary>
        /// <param name="third">Le tiers à vérifier.</param>
        /// <param name="resourceContext">Le contexte de la resources des textes à remonter.</param>
        /// <param name="businessResult">Le résultat de la vérification.</param>
        protected void CheckNameRequired<TThird>(TThird third, string resourceContext, BusinessResult businessResult)
            where TThird : Common.Third.Third
        {
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(third.ThirdDescription, "third.ThirdDescription");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // A name made only of whitespace counts as missing. Unlike RoleRule, the stored value
            // is not trimmed.
            if (string.IsNullOrEmpty(third.ThirdDescription.Name) || string.IsNullOrEmpty(third.ThirdDescription.Name.Trim()))
            {
                // The violation is placed on the nested ThirdDescription entity, so the error
                // binds to the Name field of the description rather than to the third party
                // itself.
                businessResult.EntitiesRef[third].PropertiesRef["ThirdDescription"].EntityChildRef[third.ThirdDescription]
                .PropertiesRef[lambda.Name(() => third.ThirdDescription.Name)].Violations.Add(
                   BusinessErrorKindsPV.FieldRef.Required,
                   BusinessViolationLevel.Error,
                   resourceContext + ".NameRequiredError");
            }
        }

        /// <summary>
        /// Vérification de la présence du prénom (champ obligatoire) d'un tiers.
        /// </summary>
        /// <param name="third">Le tiers à vérifier.</param>
        /// <param name="resourceContext">Le contexte de la resources des textes à remonter.</param>
        /// <param name="businessResult">Le résultat de la vérification.</param>
        protected void CheckFirstNameRequired<TThird>(TThird third, string resourceContext, BusinessResult businessResult)
            where TThird : Common.Third.Third
        {
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(third.ThirdDescription, "third.ThirdDescription");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The same whitespace rule applies to FirstName.
            if (string.IsNullOrEmpty(third.ThirdDescription.FirstName) || string.IsNullOrEmpty(third.ThirdDescription.FirstName.Trim()))
            {
                businessResult.EntitiesRef[third].PropertiesRef["ThirdDescription"].EntityChildRef[third.ThirdDescription]
                    .PropertiesRef[lambda.Name(() => third.ThirdDescription.FirstName)].Violations.Add(
                   BusinessErrorKindsPV.FieldRef.Required,
                   BusinessViolationLevel.Error,
                   resourceContext + ".FirstNameRequiredError");
            }
        }

        #region InitializeDefaultValues

        /// <summary>
        /// Renseigner les propriétés par défaut d'une nouvelle description de tiers.
        /// </summary>
        /// <param name="newThirdDescription">La nouvelle description de tiers.</param>
        public static void InitializeDefaultValues(ThirdDescription newThirdDescription)
        {
            // An empty Guid is normalized to null so that "no image" has a single representation.
            // newThirdDescription must not be null.
            if (GuidHelper.IsNullOrEmpty(newThirdDescription.ImageId))
            {
                newThirdDescription.ImageId = null;
            }
            newThirdDescription.HasAllFarmGroupRights = 1; // Accès à toutes les exploitations du tiers
        }

        #endregion

    }
}
