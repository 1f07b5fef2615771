namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

using Lanlavik.PV.ParcelActivity.Activities.Enums;
using System;

/// <summary>
/// Représente les paramètres agronomiques d'une culture sur une parcelle
/// </summary>
public class FieldCrop
{
    /// <summary>
    /// Identifiant de la parcelle concernée
    /// </summary>
    public Guid FieldId { get; set; }

    #region Prog

    /// <summary>
    /// Identifiant de la prog
    /// </summary>
    public Guid CropId { get; set; }

    /// <summary>
    /// Code EDI de la prog
    /// </summary>
    public string EDICropCode { get; set; }

    /// <summary>
    /// Désignation de la prog
    /// </summary>
    public string CropName { get; set; }

    #endregion

    #region Variété

    /// <summary>
    /// Identifiant de la variété
    /// </summary>
    public Guid? VarietyId { get; set; }

    /// <summary>
    /// Désignation de la variété
    /// </summary>
    public string VarietyName { get; set; }

    /// <summary>
    /// Code variété
    /// </summary>
    public string VarietyCode { get; set; }

    /// <summary>
    /// Code variété national
    /// </summary>
    public string VarietyNationalCode { get; set; }

    #endregion

    #region Rendement

    /// <summary>
    /// Unité du rendement
    /// </summary>
    public UnitKinds YieldUnitKind { get; set; }

    /// <summary>
    /// Rendement réalisé
    /// </summary>
    public decimal? RealizedYield { get; set; }

    /// <summary>
    /// Symbole de l'unité de rendement réalisé
    /// </summary>
    public string RealizedYieldUnitSymbol { get; set; }

    /// <summary>
    /// Facteur de conversion de l'unité de rendement réalisé
    /// </summary>
    public decimal? RealizedYieldUnitConversion { get; set; }

    /// <summary>
    /// Rendement objectif
    /// </summary>
    public decimal? ObjectiveYield { get; set; }

    /// <summary>
    /// Symbole de l'unité de rendement objectif
    /// </summary>
    public string ObjectiveYieldUnitSymbol { get; set; }

    /// <summary>
    /// Facteur de conversion de l'unité de rendement objectif
    /// </summary>
    public decimal? ObjectiveYieldUnitConversion { get; set; }

    #endregion

    #region Destination

    /// <summary>
    /// Destination
    /// </summary>
    public int? CropDestinationId { get; set; }

    /// <summary>
    /// Libellé destination
    /// </summary>
    public string CropDestinationName { get; set; }

    #endregion

    #region Semis

    /// <summary>
    /// Date de semis
    /// </summary>
    public DateTime? SowingDate { get; set; }

    /// <summary>
    /// Numéro de semaine des semis
    /// </summary>
    public int? SowingWeekNumber { get; set; }

    #endregion

    #region Récolte

    /// <summary>
    /// Date de récolte
    /// </summary>
    public DateTime? HarvestDate { get; set; }

    /// <summary>
    /// Identifiant du type de repousse
    /// </summary>
    public int? RegrowthId { get; set; }

    #endregion

    #region Résidus

    /// <summary>
    /// Libellé du résidu du précédent
    /// </summary>
    public string ResiduesName { get; set; }

    /// <summary>
    /// Identifiant du résidu du précédent
    /// </summary>
    public int? ResiduesId { get; set; }

    #endregion

    #region Reliquat pour le calcul des doses en azote
    /// <summary>
    /// Reliquat pour le calcul des doses en azote
    /// </summary>
    public decimal? NDoseBeforeIntake { get; set; }

    #endregion

    #region Information for harvest declaration

    /// <summary>
    /// Is crop frost-riven pulse associated ?  ; Agriculturel Plugin - PSE2
    /// </summary>
    public Int16? IsFrostRivenPulseCropAssociated { get; set; }

    /// <summary>
    /// Crop n1 EDI code ; Agriculturel Plugin - PSE2
    /// </summary>
    public string N1EdiCropCode { get; set; }

    /// <summary>
    /// Crop n1 EDI name ; Agriculturel Plugin - PSE2
    /// </summary>
    public string N1EdiCropName { get; set; }

    /// <summary>
    /// Crop n2 EDI code ; Agriculturel Plugin - PSE2
    /// </summary>
    public string N2EdiCropCode { get; set; }

    /// <summary>
    /// Crop n2 EDI name ; Agriculturel Plugin - PSE2
    /// </summary>
    public string N2EdiCropName { get; set; }

    /// <summary>
    /// Crop n3 EDI code ; Agriculturel Plugin - PSE2
    /// </summary>
    public string N3EdiCropCode { get; set; }

    /// <summary>
    /// Crop n3 EDI name ; Agriculturel Plugin - PSE2
    /// </summary>
    public string N3EdiCropName { get; set; }

    #endregion
}
