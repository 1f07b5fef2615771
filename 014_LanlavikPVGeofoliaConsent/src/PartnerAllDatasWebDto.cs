using System.Collections.Generic;

namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// Structure de données contenant les données renvoyées au Web pour un partenaire.
/// </summary>
/// <param name="Name">Nom du partenaire.</param>
/// <param name="Code">Code du partenaire.</param>
/// <param name="SecretEmailAddresses">Liste des adresses mail associées à des secrets API, pour le partenaire.</param>
/// <param name="DomainOwnerships">Liste des domaines du partenaire.</param>
public sealed record PartnerAllDatasWebDto(string Name, string Code, List<string> SecretEmailAddresses, List<int> DomainOwnerships);
