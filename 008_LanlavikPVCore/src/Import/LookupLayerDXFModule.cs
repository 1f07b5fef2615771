using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Import;
using System.Windows;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Module de lookup sur les LookupLayerDXF.
    /// </summary>
    public class LookupLayerDXFModule : UICustomLookupModule<LookupLayerDXFModule, LookupLayerDXF, string, LookupLayerDXFFilter>
    {

        /// <summary>
        /// Chargement de entité correspondante à un code.
        /// </summary>
        /// <param name="key">code de l'entité à charger.</param>
        /// <returns>l'entité en question.</returns>
        protected override LookupLayerDXF KeyToEntity(string key)
        {
            return this.InstanceFor<LookupLayerDXFDataProvider>(LookupLayerDXFDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Chargement de la liste des entités en fonction des paramètres.
        /// </summary>
        /// <returns>Liste des entités.</returns>
        protected override IEnumerable<LookupLayerDXF> LoadEntities()
        {
            BusinessResult businessResult;

            // Filters with the parameters held by the lookup; a failing result is thrown before
            // the list is returned.
            IEnumerable<LookupLayerDXF> result = this.InstanceFor<LookupLayerDXFDataProvider>(LookupLayerDXFDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return result;
        }

        /// <summary>
        /// Conversion de l'objet de valeur en chaine de caractères.
        /// </summary>
        /// <param name="view">Entity View.</param>
        /// <returns>String.</returns>
        protected override string ViewToText(EntityViewBase<LookupLayerDXF> view)
        {
            // The layer name is the text shown for a selected layer.
            return view.Entity.Name;
        }
    }
}
