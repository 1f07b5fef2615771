/*
 * Supplies LookupLayerDXF entities for the lookup module, which gets this provider through
 * InstanceFor with ContextDescription. It reads nothing from storage. Instead it filters the layer
 * list carried in the filter object. The out-parameter LoadEntities overload hands off to the
 * BusinessResult overload. That overload keeps the layers that match at least one requested
 * geometry type, unless the loading level is NAMING.
 */
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Repository des LookupLayerDXF.
    /// </summary>
    public class LookupLayerDXFDataProvider : DataProviderBase<string, LookupLayerDXF, LookupLayerDXFFilter>
    {
        /// <summary>
        /// The scope is PerApp, and LookupLayerDXFModule passes this description to InstanceFor to
        /// obtain the provider.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupLayerDXFDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupLayerDXFDataProvider>(ObjectScope.PerApp);

        /// <summary>
        /// Méthode permettant de récuperer des entités
        /// </summary>
        /// <param name="parameters">Paramètres de recherche</param>
        /// <param name="loadingKind">Type de chargement</param>
        /// <param name="businessResult">Résultat</param>
        /// <returns>Liste d'entités</returns>
        protected override IEnumerable<LookupLayerDXF> LoadEntities(LookupLayerDXFFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // The filtering is done by the overload below, and its outcome is copied into a plain
            // BusinessResult for the out parameter.
            BusinessResult<IEnumerable<LookupLayerDXF>> result = LoadEntities(parameters, loadingKind);

            businessResult = new BusinessResult();
            businessResult.Merge(result);

            return result.Value;
        }

        protected override BusinessResult<IEnumerable<LookupLayerDXF>> LoadEntities(Common.Import.LookupLayerDXFFilter parameters, LoadingKind loadingKind)
        {
            BusinessResult<IEnumerable<LookupLayerDXF>> result = new BusinessResult<IEnumerable<LookupLayerDXF>>();

            List<LookupLayerDXF> lstLayersDXF = new List<LookupLayerDXF>();
            // At the NAMING level, or when no layer list is given, the list is passed through
            // unchanged, and it may then be null.
            if (!(parameters.LoadingLevel == Common.LoadingLevel.NAMING) && parameters.LayerDXFs != null)
            {
                foreach (LookupLayerDXF llDXF in parameters.LayerDXFs)
                {
                    foreach (Lanlavik.IC.Core.Geometries.GeometryType gType in parameters.ObjectKinds)
                    {
                        // A layer is added the first time one of its ObjectKinds matches a
                        // requested type, and Contains keeps duplicates out. For example, with
                        // Point and Line requested, a layer holding only Line is skipped on Point
                        // and added on Line. Once a layer is listed, a requested type it lacks is
                        // removed from the ObjectKinds of the listed entry.
                        if (llDXF.ObjectKinds.Contains(gType) && !lstLayersDXF.Contains(llDXF))
                            lstLayersDXF.Add(llDXF);
                        else if (!llDXF.ObjectKinds.Contains(gType) && lstLayersDXF.Contains(llDXF))
                            lstLayersDXF[lstLayersDXF.IndexOf(llDXF)].ObjectKinds.Remove(gType);
                    }
                }
            }
            else
            {
                lstLayersDXF = parameters.LayerDXFs;
            }

            result.Value = lstLayersDXF;
            return result;
        }
    }
}
