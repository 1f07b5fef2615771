using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
  /// <summary>
  /// Description de <see cref="LookupFarmLaborKindModule"/>.
  ///
  /// </summary>
  public class LookupFarmLaborKindModule : UICustomLookupModule<LookupFarmLaborKindModule, LookupFarmLaborKind, int, LookupFarmLaborKindFilter>
  {
    #region Methodes de classe

    /// <summary>
    /// Convertit une clé en instance de l'entité.
    /// </summary>
    /// <param name="key">Identifiant de l'entité à retourner.</param>
    /// <returns>Attention, normalement cette méthode ne doit jamais retourner <b>null</b>... mais il se peut que cela arrive ;)</returns>
    protected override LookupFarmLaborKind KeyToEntity(int key)
    {
      // Goes through the provider registered with the caching description, so repeated keys are
      // served from its cache. The result can be null when the key is unknown.
      return InstanceFor<LookupFarmLaborKindDataProvider>(LookupFarmLaborKindDataProvider.ContextDescription).GetEntity(key);
    }

    /// <summary>
    /// Charge les entités suivant les critères passés en paramêtres (<see cref="LookupModuleBase{TEntity,TKey,TParams}.Params "/>).
    /// </summary>
    protected override IEnumerable<LookupFarmLaborKind> LoadEntities()
    {
      BusinessResult blbusinessResult;
      // Params.Entity is the lookup filter.
      IEnumerable<LookupFarmLaborKind> lookupItems = InstanceFor<LookupFarmLaborKindDataProvider>(LookupFarmLaborKindDataProvider.ContextDescription).GetEntities(Params.Entity, out blbusinessResult);

      // Business violations are raised as an exception instead of returning a partial list.
      if (blbusinessResult.HasViolations())
      {
        ThrowBusinessResult(blbusinessResult);
      }
      return lookupItems;
    }

    /// <summary>
    /// Retourne l'information à afficher en libellé.
    /// </summary>
    /// <param name="view">
    /// Objet à convertir en libellé.
    /// </param>
    protected override string ViewToText(EntityViewBase<LookupFarmLaborKind> view)
    {
      // Entity is dereferenced with no null check, so the view must wrap a loaded entity.
      return view.Entity.FarmLaborKind;
    }

    #endregion
  }
}
