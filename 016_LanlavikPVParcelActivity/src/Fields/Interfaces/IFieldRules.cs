using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Fields.Interfaces;

/// <summary>
/// Partie business des parcelles
/// </summary>
public interface IFieldRules
{
    /// <summary>
    /// Vérifie si les parcelles existent et si ce sont des cultures
    /// </summary>
    /// <param name="fieldIds">Identifiants des parcelles à vérifier.</param>
    /// <returns>Le résultat de la vérification.</returns>
    Result AreFieldsExistAndMainSecondaryOrCIP(List<Guid> fieldIds);

    /// <summary>
    /// Reports through a Result whether all given fields share one harvest year.
    /// </summary>
    Result DoFieldsHaveSameHarvestYear(List<Guid> fieldIds);
}
