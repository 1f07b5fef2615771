namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

using System;

/// <summary>
/// Année de récolte.
/// L'année de récolte est rattachée à l'exploitation.
/// </summary>
public class HarvestYear
{
    /// <summary>
    /// Id
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Désignation
    /// </summary>
    public string Name { get; set; }
}
