/*
 * Request models for creating or updating an activity: a header with timing, weather and status,
 * the worked fields, and one list per supply kind, each supply carrying per-field doses that point
 * back to fields by FieldId. The DataAnnotations attributes state the limits a validator applies,
 * while ActivityOrchestrator itself only checks that Fields is not empty.
 */
using System.ComponentModel.DataAnnotations;

// ReSharper disable InconsistentNaming

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities;

public class ActivityPostDTO
{
    public Guid? Id { get; set; }
    /// <summary>
    /// Required on a Guid? is what rejects a missing id; with a non-nullable Guid an absent value
    /// would bind as Guid.Empty and pass.
    /// </summary>
    [Required]
    public Guid? OperationId { get; set; }
    public Guid? MotivationId { get; set; }
    /// <summary>
    /// Range lets null through, so the optional numbers are checked only when present.
    /// </summary>
    [Range(0, 99999)]
    public int? Duration { get; set; }
    /// <summary>
    /// Status is a non-nullable int, so Required can never fail; Range does the work, rejecting 0,
    /// which is what an omitted value binds to.
    /// </summary>
    [Required]
    [Range(1, 2, ErrorMessage = "Activity must be realized (1) or planned (2)")]
    public int Status { get; set; }
    [Range(0, 999999.99)]
    public decimal? DrenchVolume { get; set; }
    [Range(-148, 373)]
    public decimal? Temperature { get; set; }
    [Range(0, 100)]
    public decimal? Hygrometry { get; set; }
    [Range(0, 4000)]
    public decimal? ThreeDaysPrecipitation { get; set; }
    [Range(0, 500)]
    public decimal? WindSpeed { get; set; }
    [Range(1,8)]
    public int? WindDirection { get; set; }
    [Range(1,7)]
    public int? Weather { get; set; }
    [Range(1,2)]
    public int? SourceCode { get; set; }

    [StringLength(2000)]
    public string MotivationComment { get; set; } = string.Empty;

    /// <summary>
    /// Month 01-12 and day 01-31 are checked separately, so day 31 passes in any month. The time
    /// part is optional, and a time zone or fractional seconds are rejected.
    /// </summary>
    [Required]
    [RegularExpression(@"^\d{4}-(0[1-9]|1[0-2])-(0[1-9]|[12]\d|3[01])(T([01]\d|2[0-3]):[0-5]\d:[0-5]\d)?$", ErrorMessage = "Formats yyyy-MM-ddTHH:mm:ss and yyyy-MM-dd accepted only.")]
    public string StartingDate { get; set; } = string.Empty;
    /// <summary>
    /// Not required: RegularExpression treats an empty string as valid, so the default empty
    /// EndingDate passes.
    /// </summary>
    [RegularExpression(@"^\d{4}-(0[1-9]|1[0-2])-(0[1-9]|[12]\d|3[01])(T([01]\d|2[0-3]):[0-5]\d:[0-5]\d)?$", ErrorMessage = "Formats yyyy-MM-ddTHH:mm:ss and yyyy-MM-dd accepted only.")]
    public string EndingDate { get; set; } = string.Empty;

    [StringLength(500)]
    public string Comment { get; set; } = string.Empty;

    /// <summary>
    /// The list starts non-null, so Required passes even when it is empty; PostActivity and
    /// PutActivity reject the empty list instead.
    /// </summary>
    [Required]
    public List<WorkedFieldPostExternalDTO> Fields { get; set; } = new();
    public List<OtherSupplyActivityPostExternalDTO> OtherSupplies { get; set; } = new();
    public List<PppActivityPostExternalDTO> Ppps { get; set; } = new();
    public List<FertiActivityPostExternalDTO> Fertilizers { get; set; } = new();
    public List<SeedPlantActivityPostExternalDTO> SeedPlants { get; set; } = new();
}

public class WorkedFieldPostExternalDTO
{
    [Required]
    public Guid? Id { get; set; }
    [Required]
    [Range(0.0000001, 9999999.9999)]
    public decimal? WorkedSurface { get; set; }
}

public class OtherSupplyActivityPostExternalDTO
{
    [Required]
    public Guid? Id { get; set; }

    public List<WorkedFieldDetailPostExternalDTO> WorkedFieldDetails { get; set; } = new();
}

public class PppActivityPostExternalDTO
{
    [Required]
    public Guid? Id { get; set; }
    public Guid? TreatmentKindId { get; set; }
    public string TargetCode { get; set; } = string.Empty;
    public List<WorkedFieldDetailPostExternalDTO> WorkedFieldDetails { get; set; } = new();
}

public class SeedPlantActivityPostExternalDTO
{
    [Required]
    public Guid? Id { get; set; }
    [Range(0, 9999.9)]
    public decimal? Pmg { get; set; }
    public List<string> BatchNumbers { get; set; } = new();
    public List<WorkedFieldDetailPostExternalDTO> WorkedFieldDetails { get; set; } = new();
}

public class WorkedFieldDetailPostExternalDTO
{
    [Required]
    public Guid? FieldId { get; set; }
    [Range(0, 9999999.99999)]
    public decimal Dose { get; set; }
    [Range(0, 9999999.99999)]
    public decimal Quantity { get; set; }
}

public class FertiActivityPostExternalDTO
{
    [Required]
    public Guid? Id { get; set; }

    public List<WorkedFieldFertiDetailPostExternalDTO> WorkedFieldDetails { get; set; } = new();
}

/// <summary>
/// Same as WorkedFieldDetailPostExternalDTO plus optional nutrient values, each between 0 and 9999
/// when given.
/// </summary>
public class WorkedFieldFertiDetailPostExternalDTO
{
    [Required]
    public Guid? FieldId { get; set; }
    [Range(0, 9999999.99999)]
    public decimal Dose { get; set; }
    [Range(0, 9999999.99999)]
    public decimal Quantity { get; set; }
    [Range(0, 9999)]
    public decimal? N { get; set; }
    [Range(0, 9999)]
    public decimal? P2O5 { get; set; }
    [Range(0, 9999)]
    public decimal? K2O { get; set; }
    [Range(0, 9999)]
    public decimal? CAO { get; set; }
    [Range(0, 9999)]
    public decimal? MGO { get; set; }
    [Range(0, 9999)]
    public decimal? SO3 { get; set; }
}
