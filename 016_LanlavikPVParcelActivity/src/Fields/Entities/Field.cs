/*
 * Holds one field record of a harvest year as a mutable property bag with no logic: descriptive
 * values, keys into reference tables, and names such as crop and farm carried alongside those
 * keys.
 */
using Lanlavik.PV.ParcelActivity.Fields.Enums;

namespace Lanlavik.PV.ParcelActivity.Fields.Entities
{
    public class Field
    {
        #region Liste à valeurs fixe
        public Guid Id { get; set; }
        public HarvestYear HarvestYear { get; set; }
        public Guid FarmId { get; set; }
        public string Name { get; set; }
        public int Kind { get; set; }
        public string FieldCode { get; set; }
        public Guid? PreviousFieldId { get; set; }
        public string FieldGroup { get; set; }
        public int? IrrigationKind { get; set; }
        public string IsletCode { get; set; }
        public decimal Surface { get; set; }
        public decimal? MapSurface { get; set; }
        public string TraceabilityCode { get; set; }
        public FarmingPractice? FarmingPractice { get; set; }
        public Guid MainFieldId { get; set; }
        public bool IsDrained { get; set; }
        public string SoilKindName { get; set; }
        public string CityNationalCode { get; set; }
        public string ExternalId { get; set; }
        /// <summary>
        /// This list has no initializer, so it stays null until a caller assigns it; readers should
        /// not assume an empty list.
        /// </summary>
        public List<NonSpreadableArea> NonSpreadableAreas { get; set; }
        public bool? IsTraceabilityValidated { get; set; }
        public string TraceabilityValidationUser { get; set; }
        public DateTime? TraceabilityValidationDate { get; set; }
        #endregion

        #region Contre référence vers les tables de références
        /// <summary>
        /// CropId, VarietyId and SoilKindId may be null, but CityId and YieldUnitId are plain Guids
        /// that read as Guid.Empty, not null, when unset.
        /// </summary>
        public Guid? CropId { get; set; }
        public int? ResiduesId { get; set; }
        public Guid CityId { get; set; }
        public Guid? VarietyId { get; set; }
        public decimal? RealizedYield { get; set; }
        public decimal? ObjectiveYield { get; set; }
        public Guid YieldUnitId { get; set; }
        public DateTime? SowingDate { get; set; }
        public DateTime? HarvestDate { get; set; }
        public Guid? SoilKindId { get; set; }
        #endregion

        #region Resolve table
        public string CropName { get; set; }
        public string FarmName { get; set; }
        public OrganicAgricultureConduct? OrganicAgricultureConduct { get; set; }

        #endregion
        /// <summary>
        /// The constructor sets nothing, so strings, the list and nullable values start null, and
        /// numbers start at zero.
        /// </summary>
        public Field()
        {
        }
    }
}
