using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Mobility.Internal;

namespace Lanlavik.PV.Core.Mobility;

/// <summary>
///     Classe de service de synchro PC qui étend le format de filtre pour passer les filtres en plus des filtres par
///     URL/ID Parent/Domaine/Ortho.<br />
///     @Version:2.8.0.0
/// </summary>
/// <typeparam name="TEntity">Type de l'entité mobility</typeparam>
/// <typeparam name="TParentEntity">Type de l'entité parent</typeparam>
/// <typeparam name="TKey">Type de la clé de l'entité</typeparam>
public abstract class SyncPCFormatExtendedServiceBase<TEntity, TParentEntity, TKey> : InternalSyncPCFormatServiceBase<TEntity, TParentEntity, TKey, InternalLoadPCFormatFilter, InternalUpdatePCFormatFilter>
    where TEntity : class, new()
    where TParentEntity : class, new()
    where TKey : struct
{
    /// <summary>
    ///     Méthode chargement des filtres spécifiques d'url<br />
    ///     @Version:2.8.0.0
    /// </summary>
    protected abstract LoadPCFormatFilterExtended GetLoadPCFormatFilterExtended();

    /// <summary>
    ///     Méthode de chargement des filtres de mise à jour spécifiques d'url<br />
    ///     @Version:2.8.0.0
    /// </summary>
    protected abstract UpdatePCFormatFilterExtended GetUpdatePCFormatFilterExtended();

    /// <summary>
    ///     Méthode de récupération des filtres de chargement.<br />
    ///     @Version:3.1.0.0
    /// </summary>
    /// <param name="syncFilter">Filtres de synchro.</param>
    /// <returns>Filtre de chargement</returns>
    protected sealed override InternalLoadPCFormatFilter GetLoadDataFilter(DeviceSyncFilter syncFilter)
    {
        // The base filter is built first and only its PC format part is replaced, so the other
        // filters stay as the base class builds them.
        var filters = base.GetLoadDataFilter(syncFilter);
        filters.PCFormatFilter = GetLoadPCFormatFilterExtended();
        return filters;
    }

    /// <summary>
    ///     Méthode de récupération des filtres de mise à jour.<br />
    ///     @Version:3.1.0.0
    /// </summary>
    /// <param name="syncFilter">Filtres de synchro.</param>
    /// <returns>Filtre de mise à jour</returns>
    protected sealed override InternalUpdatePCFormatFilter GetUpdateDataFilter(DeviceSyncFilter syncFilter)
    {
        var filters = base.GetUpdateDataFilter(syncFilter);
        filters.PCFormatFilter = GetUpdatePCFormatFilterExtended();
        return filters;
    }
}
