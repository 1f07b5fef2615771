/*
 * Immutable record that holds an organic fertilizer quantity, its nitrogen content and a livestock
 * origin value, and derives a nitrogen amount from them through the shared fertilizing rule.
 */
namespace Lanlavik.PV.Core.Fertilizing.EffluentStock;

public record StandardizedOrganicFertilizerQuantity
{
    #region Constants

    /// <summary>
    /// Fixed divisor handed to the rule on every read; it has no setter, so all instances share the
    /// same scale.
    /// </summary>
    public static decimal? UnitConversion => 1000000;

    #endregion

    #region Owned properties

    private readonly decimal? quantity;
    public decimal? Quantity
    {
        get => quantity;
        init => quantity = value;
    }

    private readonly decimal? contentN;
    public decimal? ContentN
    {
        get => contentN;
        init => contentN = value;
    }

    private readonly decimal? livestockOrigin;
    public decimal? LivestockOrigin
    {
        get => livestockOrigin;
        init => livestockOrigin = value;
    }

    /// <summary>
    /// Pondération suivant la taille d'élevage de la quantité d'azote fournie par plan d'épandage d'engrais ENTRANT
    /// Quantité * contenu_N * taille_élevage / 1000000
    /// </summary>
    public decimal QuantityN
    {
        get
        {
            // Null quantity, content or origin values are passed to the rule as zero, and the
            // divisor is checked first so a zero divisor yields 0 instead of reaching the rule.
            var res = UnitConversion != null && UnitConversion != 0
                ? Core.Fertilizing.FertilizingRule.ComputeElementQuantityFromOrganicfertilizer(Quantity.GetValueOrDefault(), ContentN.GetValueOrDefault(), UnitConversion.GetValueOrDefault(decimal.One), LivestockOrigin.GetValueOrDefault())
                : 0;

            return res;
        }
    }

    #endregion
}
