using System;
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.GeofoliaConsent.Consents;

/// <summary>
/// Structure de données contenant les <see cref="Entities.Consent"/>.
/// A utiliser pour retourner des données au Web (Command / Query).
/// </summary>
public record ConsentDTO
{
    /// <summary>
    /// Identification du contrat associé au consentement (dans la base de donnée GEOFOLIA).
    /// </summary>
    public required Guid ContractId { get; init; }

    /// <summary>
    /// Identification du concept auquel concerne le consentement.
    /// </summary>
    public required string ConceptId { get; init; }

    /// <summary>
    /// Identification de l'instance du concept, pour le concept en question.
    /// </summary>
    public required string ConceptInstanceId { get; init; }
    
    /// <summary>
    /// Date de départ du consentement sur le concept.
    /// </summary>
    public DateTime? StartingDate { get; init; }

    /// <summary>
    /// Date de fin du consentement sur le concept.
    /// </summary>
    public DateTime? ExpiryDate { get; init; }
}
