using System.Windows;
using Lanlavik.PV.Common.Referential;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Vue sur l'entité Referential
    /// </summary>
    public partial class ReferentialView
    {
        public string ServerAddress { get; set; }
        public string ServerDeployment { get; set; }

        /// <summary>
        /// Gestion du retrait d'information après changement de valeur pour la version d'application minimum dans la vue
        /// </summary>
        /// <param name="sender">L'entité en cours de visu.</param>
        /// <param name="e">
        /// Paramètres de l'évènement de changement de la valeur de la propriété
        /// </param>
        private void ApplicationMinVersionProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Referential.Referential, ReferentialView, string> e)
        {
            // A violation from comparing the minimum and maximum versions can sit on the maximum
            // field too, so editing the minimum clears it there. Nothing is cleared while the
            // value is null or empty.
            if (!string.IsNullOrEmpty(e.CurrentValue))
            {
                ApplicationMaxVersionProperty.ClearViolations(e.EntityView);
            }
        }

        /// <summary>
        /// Gestion du retrait d'information après changement de valeur pour la version d'application maximum dans la vue
        /// </summary>
        /// <param name="sender">L'entité en cours de visu.</param>
        /// <param name="e">
        /// Paramètres de l'évènement de changement de la valeur de la propriété
        /// </param>
        private void ApplicationMaxVersionProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Referential.Referential, ReferentialView, string> e)
        {
            // Same rule mirrored: editing the maximum clears any comparison violation left on the
            // minimum field.
            if (!string.IsNullOrEmpty(e.CurrentValue))
            {
                ApplicationMinVersionProperty.ClearViolations(e.EntityView);
            }
        }

        /// <summary>
        /// Méthode appelée lors de l'événement de validation de l'entité en cours de visualisation
        /// </summary>
        /// <param name="sender">L'entité en cours de visu.</param>
        /// <param name="e">
        /// Paramètres de l'évènement de validation
        /// </param>
        private void ReferentialViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Referential.Referential, ReferentialView> e)
        {
            // The checks run in order and each stops on the first violations. Version formats are
            // checked only once the required fields are present, and versions are compared only
            // when both are well formed, so each stage can rely on the previous one.
            ReferentialRule referentialRule = new ReferentialRule();
            referentialRule.CheckRequiredFields(e.EntityView.UpdatingEntity, e.BusinessResult);
            if (e.BusinessResult.HasViolations()) return;

            referentialRule.CheckReferentialVersions(e.EntityView.UpdatingEntity, e.BusinessResult);
            if (e.BusinessResult.HasViolations()) return;
            referentialRule.CompareReferentialVerions(e.EntityView.UpdatingEntity, e.BusinessResult);
        }
    }
}
