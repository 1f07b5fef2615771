#region Imports

using System;

#endregion Imports

namespace Lanlavik.PV.ParcelActivity.Fields.Entities
{
    /// <summary>
    /// DTO de l'objet métier Culture de parcelle en lecture
    /// </summary>
    public class FieldCropGetDTO
    {
        #region Properties

        /// <summary>
        /// Identifiant de la parcelle
        /// </summary>
        public Guid FieldId { get; set; }

        /// <summary>
        /// Entité Culture
        /// </summary>
        public Guid CropId { get; set; }

        /// <summary>
        /// Code EDI de la culture
        /// </summary>
        public string EDICropCode { get; set; }

        /// <summary>
        /// Libellé de la culture
        /// </summary>
        public string CropName { get; set; }

        /// <summary>
        /// Entité variété
        /// </summary>
        public Guid? VarietyId { get; set; }

        /// <summary>
        /// Libellé de la variété principale
        /// </summary>
        public string VarietyName { get; set; }

        /// <summary>
        /// Code de la variété principale
        /// </summary>
        public string VarietyCode { get; set; }

        /// <summary>
        /// Code national de la variété principale
        /// </summary>
        public string VarietyNationalCode { get; set; }

        /// <summary>
        /// Type d'unité de rendement
        /// </summary>
        public int? YieldUnitKind { get; set; }

        /// <summary>
        /// Rendement réalisé
        /// </summary>
        public decimal? RealizedYield { get; set; }

        /// <summary>
        /// Unité du rendement réalisé
        /// </summary>
        public string RealizedYieldUnitSymbol { get; set; }

        /// <summary>
        /// Valeur de conversion de l'unité deu rendement réalisé
        /// </summary>
        public decimal? RealizedYieldUnitConversion { get; set; }

        /// <summary>
        /// Rendement objectif
        /// </summary>
        public decimal? ObjectiveYield { get; set; }

        /// <summary>
        /// Unité du rendement objectif
        /// </summary>
        public string ObjectiveYieldUnitSymbol { get; set; }

        /// <summary>
        /// Valeur de conversion de l'unité du rendement objectif
        /// </summary>
        public decimal? ObjectiveYieldUnitConversion { get; set; }

        /// <summary>
        /// Valeur enum de la destination de la culture
        /// </summary>
        public int? CropDestinationId { get; set; }

        /// <summary>
        /// Libellé de la destination de la culture
        /// </summary>
        public string CropDestinationName { get; set; }

        /// <summary>
        /// Date de semis
        /// </summary>
        public DateTime? SowingDate { get; set; }

        /// <summary>
        /// Sowing week number, carried alongside the sowing date. Being nullable, it may be sent
        /// without a date, and the date without it, so neither can be assumed to be derived from
        /// the other or to agree with it.
        /// </summary>
        public int? SowingWeekNumber { get; set; }

        /// <summary>
        /// Date de récolte
        /// </summary>
        public DateTime? HarvestDate { get; set; }

        /// <summary>
        /// Valeur enum de la destination des pailles
        /// </summary>
        public int? PreviousCropDestinationId { get; set; }

        /// <summary>
        /// Valeur enum du mode de destruction des résidus
        /// </summary>
        public int? ResiduesDestructionId { get; set; }

        /// <summary>
        /// Libellé du mode de destruction des résidus
        /// </summary>
        public string ResiduesDestructionName { get; set; }

        /// <summary>
        /// N conseillé en kg/ha (remplacé par la dose finale si modifiée)
        /// </summary>
        public decimal? NDoseAdvised { get; set; }

        /// <summary>
        /// Présence d'une intercropping
        /// </summary>
        public bool IsIntercropping { get; set; }

        /// <summary>
        /// Code EDI de la culture associée N1
        /// </summary>
        public string N1EdiCropCode { get; set; }

        /// <summary>
        /// Libellé de la culture associée N1
        /// </summary>
        public string N1EdiCropName { get; set; }

        /// <summary>
        /// Code EDI de la culture associée N2
        /// </summary>
        public string N2EdiCropCode { get; set; }

        /// <summary>
        /// Libellé de la culture associée N2
        /// </summary>
        public string N2EdiCropName { get; set; }

        /// <summary>
        /// Code EDI de la culture associée N3
        /// </summary>
        public string N3EdiCropCode { get; set; }

        /// <summary>
        /// Libellé de la culture associée N3
        /// </summary>
        public string N3EdiCropName { get; set; }

        #endregion Properties
    }
}
