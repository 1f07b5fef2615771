namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

using System;

/// <summary>
/// Représente les infos agronomiques complémentaires de la parcelle.
/// FieldSpecification = Cépage (Produit avec kind = Variété)
/// </summary>
public class FieldSpecification
{
    /// <summary>
    /// L'identifiant de la parcelle de champ
    /// </summary>
    public Guid PlotId { get; set; }


    /// <summary>
    /// L'identifiant du cépage
    /// </summary>
    public Guid Id { get; set; }


    /// <summary>
    /// Désignation du cépage de la parcelle de champ
    /// </summary>
    public string Name { get; set; }


    /// <summary>
    /// Numéro Franceagrimer
    /// </summary>
    public string ContractNumber { get; set; }
}
