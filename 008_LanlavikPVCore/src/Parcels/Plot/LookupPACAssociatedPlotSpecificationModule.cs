using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupModule pour sélectionner un(e) LookupPACAssociatedPlotSpecification
    /// </summary>
    public class LookupPACAssociatedPlotSpecificationModule : UICustomLookupModule<LookupPACAssociatedPlotSpecificationModule, LookupPACAssociatedPlotSpecification, System.Guid, LookupPACAssociatedPlotSpecificationFilter>
    {
        /// <summary>
        /// Transforme un <see cref="LookupPACAssociatedPlotSpecification"/>  en string
        /// </summary>
        /// <param name="view"><see cref="EntityViewBase{LookupPACAssociatedPlotSpecification}"/></param>
        /// <returns>Chaîne d'identification de ce EntityViewBase</returns>
        protected override string ViewToText(EntityViewBase<LookupPACAssociatedPlotSpecification> view)
        {
            string result;
            // The number is converted to text before the check, so a null or empty result shows
            // the name alone. Otherwise the text reads as number, " - ", then name, for example
            // "12 - Name".
            if (view.Entity.PACNumber.ToString().IsNullOrEmpty())
            {
                result = view.Entity.Name;
            }
            else
            {
                result = view.Entity.PACNumber.ToString() + " - " + view.Entity.Name;
            }
            return result;
        }

        /// <summary>
        /// Récupère le type complexe LookupPACAssociatedPlotSpecification en fonction de son identifiant
        /// </summary>
        /// <param name="key">Identifiant de l'élément à récupérer</param>
        /// <returns><see cref="LookupPACAssociatedPlotSpecification"/></returns>
        protected override LookupPACAssociatedPlotSpecification KeyToEntity(System.Guid key)
        {
            // The lookup uses the same shared Description as LoadEntities, so both go through the
            // same provider and cache settings.
            return InstanceFor<LookupPACAssociatedPlotSpecificationDataProvider>(
                LookupPACAssociatedPlotSpecificationDataProvider.Description).GetEntity(key);
        }


        /// <summary>
        /// Récupère la collection des LookupPACAssociatedPlotSpecification
        /// </summary>
        /// <returns>Collection d'objets LookupPACAssociatedPlotSpecification</returns>
        protected override System.Collections.Generic.IEnumerable<LookupPACAssociatedPlotSpecification> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity is cast directly, so it must hold a
            // LookupPACAssociatedPlotSpecificationFilter or the cast throws.
            var LookupPACAssociatedPlotSpecifications = InstanceFor<LookupPACAssociatedPlotSpecificationDataProvider>(
                LookupPACAssociatedPlotSpecificationDataProvider.Description).GetEntities((LookupPACAssociatedPlotSpecificationFilter)Params.Entity, out businessResult);
            // Violations are raised before the collection is returned, so the lookup never shows a
            // partial list silently.
            ThrowBusinessResult(businessResult);
            return LookupPACAssociatedPlotSpecifications;
        }
    }
}
