using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupModule pour sélectionner un(e) LookupPACSpecification
    /// </summary>
    public class LookupPACSpecificationModule : UICustomLookupModule<LookupPACSpecificationModule, LookupPACSpecification, System.Guid, LookupPACSpecificationFilter>
    {
        /// <summary>
        /// Transforme un <see cref="LookupPACSpecification"/>  en string
        /// </summary>
        /// <param name="view"><see cref="EntityViewBase{LookupPACSpecification}"/></param>
        /// <returns>Chaîne d'identification de ce EntityViewBase</returns>
        protected override string ViewToText(EntityViewBase<LookupPACSpecification> view)
        {
            // Only ShortName is shown, so two specifications sharing a short name look the same in
            // the list.
            return view.Entity.ShortName;
        }

        /// <summary>
        /// Récupère le type complexe LookupPACSpecification en fonction de son identifiant
        /// </summary>
        /// <param name="key">Identifiant du cahier des charges à récupérer</param>
        /// <returns><see cref="LookupPACSpecification"/></returns>
        protected override LookupPACSpecification KeyToEntity(System.Guid key)
        {
            // Resolves through the shared Description, so it is served by the same provider and
            // cache as the list.
            return InstanceFor<LookupPACSpecificationDataProvider>(
                LookupPACSpecificationDataProvider.Description).GetEntity(key);
        }


        /// <summary>
        /// Récupère la collection des LookupPACSpecification
        /// </summary>
        /// <returns>Collection d'objets LookupPACSpecification</returns>
        protected override System.Collections.Generic.IEnumerable<LookupPACSpecification> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity must be a LookupPACSpecificationFilter, or the cast throws.
            var LookupPACSpecifications = InstanceFor<LookupPACSpecificationDataProvider>(
                LookupPACSpecificationDataProvider.Description).GetEntities((LookupPACSpecificationFilter)Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return LookupPACSpecifications;
        }
    }
}
