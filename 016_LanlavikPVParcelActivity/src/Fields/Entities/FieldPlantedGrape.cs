namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

using System;

/// <summary>
/// Représente les paramètres agronomiques d'une plantation sur une parcelle
/// </summary>
public class FieldPlantedGrape
{
    /// <summary>
    /// Id of fieldplantedgrape element
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Identifiant de la parcelle concernée
    /// </summary>
    public Guid FieldId { get; set; }

    #region Porte-greffe

    /// <summary>
    /// Porte-greffe
    /// </summary>
    public string RootStock { get; set; }

    #endregion

    #region Appelation

    /// <summary>
    /// Appelation
    /// </summary>
    public string Appelation { get; set; }

    #endregion

    #region Revendication de l’appellation

    /// <summary>
    /// Revendication de l’appellation
    /// </summary>
    public string AppelationClaim { get; set; }

    #endregion

    #region Type de taille

    /// <summary>
    /// Type de taille Id
    /// </summary>
    public int? CutKind { get; set; }

    /// <summary>
    /// Type de taille label
    /// </summary>
    public string CutKindName { get; set; }

    #endregion

    #region Type de palissage

    /// <summary>
    /// Type de palissage Id
    /// </summary>
    public int? TrellisingKind { get; set; }

    /// <summary>
    /// Type de palissage label
    /// </summary>
    public string TrellisingKindName { get; set; }

    #endregion

    #region Surface

    /// <summary>
    /// Surface
    /// </summary>
    public decimal Surface { get; set; }

    #endregion

    #region Date de semise

    /// <summary>
    /// Date de semise
    /// </summary>
    public DateTime? SowingDate { get; set; }

    #endregion

    #region DateArrachage

    /// <summary>
    /// Date de l'arrachage
    /// </summary>
    public DateTime? SnatchingDate { get; set; }

    #endregion

    #region Nb pieds vigne existants

    /// <summary>
    /// Nb pieds vigne existants
    /// </summary>
    public int? RealVineFeetNumber { get; set; }

    #endregion

    #region Nb pieds morts ou manquants

    /// <summary>
    /// Nb pieds morts ou manquants
    /// </summary>
    public int? DeadVineFeetNumber { get; set; }

    #endregion

    #region Nombre théorique de pieds

    /// <summary>
    /// Nombre théorique de pieds
    /// </summary>
    public int? TheoreticalFeetNumber { get; set; }

    #endregion

    #region Densité

    /// <summary>
    /// Densité
    /// </summary>
    public int? Density { get; set; }

    #endregion

    #region Écartement entre pieds

    /// <summary>
    /// Écartement entre pieds
    /// </summary>
    public int? SpaceBetweenFeet { get; set; }

    #endregion

    #region Écartement entre rangs

    /// <summary>
    /// Écartement entre rangs
    /// </summary>
    public int? GapBetweenRows { get; set; }

    #endregion
}
