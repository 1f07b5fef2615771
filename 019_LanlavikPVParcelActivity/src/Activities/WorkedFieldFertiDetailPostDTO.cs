/*
 * Carries one field's fertilizer figures in a POST body, with data-annotation bounds checked
 * during model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.ParcelActivity.Activities;

public class WorkedFieldFertiDetailPostDTO
{
    /// <summary>
    /// Nullable so that Required can reject a missing id.
    /// </summary>
    [Required]
    public Guid? FieldId { get; set; }

    [Range(0, 9999999.99999)]
    public decimal Dose { get; set; }

    [Range(0, 9999999.99999)]
    public decimal Quantity { get; set; }

    /// <summary>
    /// Nutrient values are optional, and Range accepts null, so only values that are given must lie
    /// between 0 and 9999.
    /// </summary>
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
