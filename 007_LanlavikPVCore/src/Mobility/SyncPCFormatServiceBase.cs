using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Core.Mobility;

/// <summary>
///     Classe de service de synchro<br />
///     @Version:2.8.0.0
/// </summary>
public abstract class SyncPCFormatServiceBase<TEntity, TKey> : SyncPCFormatExtendedServiceBase<TEntity, TEntity, TKey> where TEntity : class, new()
    where TKey : struct
{
    /// <summary>
    ///     Méthode chargement des filtres spécifiques d'url<br />
    ///     @Version:2.8.0.0
    /// </summary>
    protected abstract LoadPCFormatFilter GetLoadPCFormatFilter();

    /// <summary>
    ///     Méthode de chargement des filtres de mise à jour spécifiques d'url<br />
    ///     @Version:2.8.0.0
    /// </summary>
    protected abstract UpdatePCFormatFilter GetUpdatePCFormatFilter();

    /// <summary>
    /// This type has no separate parent, so each parent field is copied from the entity's own
    /// value: same node, threshold concept and id attribute name.
    /// </summary>
    protected sealed override LoadPCFormatFilterExtended GetLoadPCFormatFilterExtended()
    {
        var extended = new LoadPCFormatFilterExtended();
        var initial = GetLoadPCFormatFilter();

        extended.PCFormatNode = initial.PCFormatNode;
        extended.ParentPCFormatNode = initial.PCFormatNode;
        extended.ThresholdConcept = initial.ThresholdConcept;
        extended.ParentThresholdConcept = initial.ThresholdConcept;
        extended.IdAttributeName = initial.IdAttributeName;
        extended.ParentIdAttributeName = initial.IdAttributeName;
        extended.Criterias = initial.Criterias;

        return extended;
    }

    /// <summary>
    ///     Méthode de chargement des filtres de mise à jour spécifiques d'url<br />
    ///     @Version:2.8.0.0
    /// </summary>
    protected sealed override UpdatePCFormatFilterExtended GetUpdatePCFormatFilterExtended()
    {
        // Only the node is carried over for updates, and the parent node is the same as the entity
        // node.
        var extended = new UpdatePCFormatFilterExtended();
        var initial = GetUpdatePCFormatFilter();

        extended.PCFormatNode = initial.PCFormatNode;
        extended.ParentPCFormatNode = initial.PCFormatNode;

        return extended;
    }
}
