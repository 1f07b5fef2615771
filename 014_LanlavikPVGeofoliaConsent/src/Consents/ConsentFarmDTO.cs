using System;
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.GeofoliaConsent.Consents;

/// <summary>
///     Structure de données contenant les <see cref="ConsentFarm" />.
///     A utiliser pour retourner des données au Web (Command / Query).
/// </summary>
public record ConsentFarmDTO
{
    /// <summary>
    ///     Identification de la ferme associée au consentement.
    /// </summary>
    public required Guid FarmId { get; init; }
    
    /// <summary>
    ///     Date de départ du consentement.
    /// </summary>
    public DateTime? StartingDate { get; init; }

    /// <summary>
    ///     Date de fin du consentement.
    /// </summary>
    public DateTime? ExpiryDate { get; init; }
}
