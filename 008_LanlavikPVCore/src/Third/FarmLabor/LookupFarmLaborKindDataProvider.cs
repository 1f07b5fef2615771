using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
  /// <summary>
  /// Description de <see cref="LookupFarmLaborKindDataProvider"/>.
  /// Décrit le DataProvider du lookup LookupFarmLaborKindModule.
  /// <code lang="c#">
  /// // Utilisation
  /// LookupFarmLaborKindDataProvider dataProvider = ContextRegistry.GetContext().Resolve{LookupFarmLaborKindDataProvider}();
  /// // ou
  /// LookupFarmLaborKindDataProvider dataProvider = ContextRegistry.GetContext().Resolve(LookupFarmLaborKindDataProvider.ContextDescription)
  /// </code>
  /// </summary>
  public class LookupFarmLaborKindDataProvider : DataProviderBase<int, LookupFarmLaborKind, LookupFarmLaborKindFilter>
  {
    #region IObjectDescription


    /// <summary>
    /// Description du contexte.
    /// Permet de configurer le Dataprovider suivant le context soit : Caching, Synchrone, Asynchrone.
    /// </summary>
    public static readonly BusinessDataProviderDescription<LookupFarmLaborKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupFarmLaborKindDataProvider>(ObjectScope.Caching);

    #endregion
    #region Methodes de classe

    /// <summary>
    /// Permet de charger les entités en fonction des critères fournit.
    /// </summary>
    /// <param name="parameters">Paramètre de filtrage. (<see cref="LoadingKind"/>)</param>
    /// <param name="loadingKind">Chargement synchrone ou asynchrone</param>
    /// <param name="businessResult">Retourne les infomations du résultat de la production (Anomalie et information) (Peut retourner Nothing)</param>
    /// <returns>Retourne la liste des entités récupérées.</returns>
    /// <exception cref="System.Exception">Exception - Echec du chargement pour le filtre '@(filter)'.</exception>
    protected override IEnumerable<LookupFarmLaborKind> LoadEntities(LookupFarmLaborKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
    {
      // parameters and loadingKind are ignored; every call loads the full list of kinds.
      return ServiceProviderHelper<Core.Third.ILoadThirdService>.Instance.LoadFarmLaborKinds(out businessResult);
    }
    #endregion
  }
}
