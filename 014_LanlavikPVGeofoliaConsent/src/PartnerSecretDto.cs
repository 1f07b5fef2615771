using System;

namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// Structure de données contenant les données nécessaires à la création de secrets API.
/// </summary>
/// <param name="LastGenerationDate">Date de dernière génération du secret.</param>
/// <param name="LastSendingDate">Date de dernier envoi et/ou changement du secret.</param>
/// <param name="Label">Libellé du partenaire concerné.</param>
public sealed record PartnerSecretDto(DateTime? LastGenerationDate, DateTime? LastSendingDate, string Label);
