using Lanlavik.PV.ParcelActivity.Activities.Services;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form to fill the worked field fertilizer detail of a piece of work.
/// </summary>
/// <seealso cref="Lanlavik.PV.ParcelActivity.Activities.BusinessEntities.WorkedFieldSupplyDetail" />
public sealed class WorkedFieldFertilizerDetail : WorkedFieldSupplyDetail
{
    /// <summary>
    /// Gets or sets the n.
    /// </summary>
    public decimal? N { get; set; }

    /// <summary>
    /// Gets or sets the p2 o5.
    /// </summary>
    public decimal? P2O5 { get; set; }

    /// <summary>
    /// Gets or sets the k2 o.
    /// </summary>
    public decimal? K2O { get; set; }

    /// <summary>
    /// Gets or sets the ca o.
    /// </summary>
    public decimal? CAO { get; set; }

    /// <summary>
    /// Gets or sets the mg o.
    /// </summary>
    public decimal? MGO { get; set; }

    /// <summary>
    /// Gets or sets the s o3.
    /// </summary>
    public decimal? SO3 { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer n content.
    /// </summary>
    public decimal? FertilizerNContent { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer p content.
    /// </summary>
    public decimal? FertilizerPContent { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer k content.
    /// </summary>
    public decimal? FertilizerKContent { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer mg content.
    /// </summary>
    public decimal? FertilizerMGContent { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer s content.
    /// </summary>
    public decimal? FertilizerSContent { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer ca content.
    /// </summary>
    public decimal? FertilizerCaContent { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer equivalence coeff n.
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffN { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer equivalence coeff p.
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffP { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer equivalence coeff k.
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffK { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer equivalence coeff mg.
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffMG { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer equivalence coeff s.
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffS { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer equivalence coeff ca.
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffCa { get; set; }

    /// <summary>
    /// Gets or sets the use apparent coeff n.
    /// </summary>
    public decimal? UseApparentCoeffN { get; set; }

    /// <summary>
    /// Gets or sets the remains after winter coef.
    /// </summary>
    public decimal? RemainsAfterWinterCoef { get; set; }

    /// <summary>
    /// Gets or sets the autumn application coefficient of use.
    /// </summary>
    public decimal? AutumnAppCoeffUse { get; set; }

    /// <summary>
    /// Gets or sets the neutralizing content ca.
    /// </summary>
    public decimal? NeutralizingContentCa { get; set; }

    /// <summary>
    /// Gets or sets the intake dose before winter n.
    /// </summary>
    public decimal? IntakeDoseBeforeWinterN { get; set; }

    /// <summary>
    /// Gets or sets the persistence.
    /// </summary>
    public int? Persistence { get; set; }
}
