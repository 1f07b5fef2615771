using System;
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.GeofoliaConsent.Consents;

/// <summary>
///     Structure de données contenant les <see cref="ConsentDomain" />.
///     A utiliser pour retourner des données au Web (Command / Query).
/// </summary>
public record ConsentDomainDTO
{
    /// <summary>
    ///     Identification du domaine auquel concerne le consentement.
    /// </summary>
    public required string DomainId { get; init; }
    
    /// <summary>
    ///     Date de départ du consentement sur le domaine.
    /// </summary>
    public DateTime? StartingDate { get; init; }

    /// <summary>
    ///     Date de fin du consentement sur le domaine.
    /// </summary>
    public DateTime? ExpiryDate { get; init; }
}
