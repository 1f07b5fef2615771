/*
 * Defines the posted shape of an activity and its nested worked fields and supplies, with limits
 * stated as DataAnnotations attributes that a validator checks. List properties start as empty
 * lists, so an omitted collection reads as empty instead of null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    public class ActivityPostDTO
    {
        public Guid? Id { get; set; }

        /// <summary>
        /// Nullable Guids marked Required fail validation when left null, which is why they are
        /// declared nullable.
        /// </summary>
        [Required]
        public Guid? OperationId { get; set; }

        public Guid? MotivationId { get; set; }

        [Range(0, 99999)]
        public int? Duration { get; set; }

        /// <summary>
        /// Required cannot catch an omitted non-nullable int, but the default value 0 fails
        /// Range(1, 2).
        /// </summary>
        [Required]
        [Range(1, 2, ErrorMessage = "Activity must be realized (1) or planned (2)")]
        public int Status { get; set; }

        [Range(0d, 999999.99)]
        public decimal? DrenchVolume { get; set; }

        [Range(-148d, 373d)]
        public decimal? Temperature { get; set; }

        [Range(0d, 100d)]
        public decimal? Hygrometry { get; set; }

        [Range(0d, 4000d)]
        public decimal? ThreeDaysPrecipitation { get; set; }

        [Range(0d, 500d)]
        public decimal? WindSpeed { get; set; }

        /// <summary>
        /// Sector numbers 1 to 8, the same range that ActivityGetConverterV1 produces from a wind
        /// angle.
        /// </summary>
        [Range(1, 8)]
        public int? WindDirection { get; set; }

        [Range(1, 7)]
        public int? Weather { get; set; }

        [StringLength(2000)]
        public string MotivationComment { get; set; } = string.Empty;

        /// <summary>
        /// Accepts, for example, 2024-05-10 and 2024-05-10T08:30:00. It rejects 2024-05-10T24:00:00
        /// because the hour is capped at 23, and it rejects any time-zone suffix.
        /// </summary>
        [Required]
        [RegularExpression("^\\d{4}-(0[1-9]|1[0-2])-(0[1-9]|[12]\\d|3[01])(T([01]\\d|2[0-3]):[0-5]\\d:[0-5]\\d)?$",
            ErrorMessage = "Formats yyyy-MM-ddTHH:mm:ss and yyyy-MM-dd accepted only.")]
        public string StartingDate { get; set; } = string.Empty;

        /// <summary>
        /// Not Required, and RegularExpressionAttribute treats an empty string as valid, so the
        /// default empty value passes.
        /// </summary>
        [RegularExpression("^\\d{4}-(0[1-9]|1[0-2])-(0[1-9]|[12]\\d|3[01])(T([01]\\d|2[0-3]):[0-5]\\d:[0-5]\\d)?$",
            ErrorMessage = "Formats yyyy-MM-ddTHH:mm:ss and yyyy-MM-dd accepted only.")]
        public string EndingDate { get; set; } = string.Empty;

        [Range(1, 2)]
        public int? SourceCode { get; set; }

        [StringLength(500)]
        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// Required only rejects null, so an empty list still passes.
        /// </summary>
        [Required]
        public List<WorkedFieldPostDTO> Fields { get; set; } = new();

        public List<OtherSupplyActivityPostDTO> OtherSupplies { get; set; } = new();
        public List<PppActivityPostDTO> Ppps { get; set; } = new();
        public List<FertiActivityPostDTO> Fertilizers { get; set; } = new();
        public List<SeedPlantActivityPostDTO> SeedPlants { get; set; } = new();
    }

    public class WorkedFieldPostDTO
    {
        [Required]
        public Guid? Id { get; set; }

        [Required]
        [Range(0.0000001, 9999999.9999)]
        public decimal? WorkedSurface { get; set; }
    }

    public class OtherSupplyActivityPostDTO
    {
        [Required]
        public Guid? Id { get; set; }

        public List<WorkedFieldDetailPostDTO> WorkedFieldDetails { get; set; } = new();
    }

    public class PppActivityPostDTO
    {
        [Required]
        public Guid? Id { get; set; }
        public Guid? TreatmentKindId { get; set; }
        public string TargetCode { get; set; } = string.Empty;
        public List<WorkedFieldDetailPostDTO> WorkedFieldDetails { get; set; } = new();
    }

    public class SeedPlantActivityPostDTO
    {
        [Required]
        public Guid? Id { get; set; }

        [Range(0d, 9999.9)]
        public decimal? Pmg { get; set; }

        public List<string> BatchNumbers { get; set; } = new();

        public List<WorkedFieldDetailPostDTO> WorkedFieldDetails { get; set; } = new();
    }

    public class WorkedFieldDetailPostDTO
    {
        [Required]
        public Guid? FieldId { get; set; }

        /// <summary>
        /// Non-nullable, so an omitted Dose or Quantity arrives as 0, which lies within the range.
        /// </summary>
        [Range(0d, 9999999.99999)]
        public decimal Dose { get; set; }

        [Range(0d, 9999999.99999)]
        public decimal Quantity { get; set; }
    }

    public class FertiActivityPostDTO
    {
        [Required]
        public Guid? Id { get; set; }

        public List<WorkedFieldFertiDetailPostDTO> WorkedFieldDetails { get; set; } = new();
    }
}
