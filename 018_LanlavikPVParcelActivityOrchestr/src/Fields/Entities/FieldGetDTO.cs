#region Imports

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#endregion Imports

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities
{
    /// <summary>
    /// DTO de l'objet métier Parcelle en lecture
    /// </summary>
    public class FieldGetDTO
    {
        #region Properties

        /// <summary>
        /// Identifiant
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Identifiant de l'exploitation
        /// </summary>
        public Guid FarmId { get; set; }

        /// <summary>
        /// Identifiant de la période d'activité associée à la parcelle
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Année agricole associée à la parcelle
        /// </summary>
        public int HarvestYear { get; set; }

        /// <summary>
        /// Libellé
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type de parcelle
        /// </summary>
        public int Kind { get; set; }

        /// <summary>
        /// Code de la parcelle
        /// </summary>
        public string FieldCode { get; set; }

        /// <summary>
        /// Identifiant de la parcelle de l'année N-1 portant les informations du culturales et le calcul de dose du N
        /// </summary>
        public Guid? PreviousFieldId { get; set; }

        /// <summary>
        /// Groupe de la parcelle
        /// </summary>
        public string FieldGroup { get; set; }

        /// <summary>
        /// Mode d'irrigation de la parcelle
        /// </summary>
        public int? IrrigationKind { get; set; }

        /// <summary>
        /// Code de l'îlot (déprécié)
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string IsletCode { get; set; }

        /// <summary>
        /// Surface utile en Ha
        /// </summary>
        public decimal Surface { get; set; }

        /// <summary>
        /// Surface cartographique en Ha
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal? MapSurface { get; set; }

        /// <summary>
        /// Code de traçabilité
        /// </summary>
        public string TraceabilityCode { get; set; }

        /// <summary>
        /// Profondeur du labour
        /// </summary>
        public bool IsPlowing { get; set; }

        /// <summary>
        /// Id de l'îlot
        /// </summary>
        public Guid MainFieldId { get; set; }

        /// <summary>
        /// Drainage de la parcelle
        /// </summary>
        public bool IsDrained { get; set; }

        /// <summary>
        /// La couleur de la terre
        /// </summary>
        public string SoilKindName { get; set; }

        /// <summary>
        /// Code national de la commune de la parcelle
        /// </summary>
        public string CityNationalCode { get; set; }

        /// <summary>
        /// Code EDE de la parcelle
        /// </summary>
        public string ExternalCode { get; set; }

        /// <summary>
        /// Zone de la parcelle
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public List<NonSpreadableAreaGetDTO> NonSpreadableAreas { get; set; }

        /// <summary>
        /// Traceability validation state of the field. Null is distinct from false, so consumers
        /// must not treat a missing value as "not validated" without checking for null first.
        /// </summary>
        public bool? IsTraceabilityValidated { get; set; }
        /// <summary>
        /// User who validated the traceability, sent as a plain string with no check here that it
        /// is filled in when IsTraceabilityValidated is true.
        /// </summary>
        public string TraceabilityValidationUser { get; set; }
        /// <summary>
        /// Date of the traceability validation. It is nullable and is not tied by this type to the
        /// validation flag or the user.
        /// </summary>
        public DateTime? TraceabilityValidationDate { get; set; }
        
        /// <summary>
        /// Objet métier Culture associé à la parcelle
        /// </summary>
        public Guid? CropId { get; set; }

        #endregion Properties
    }
}
