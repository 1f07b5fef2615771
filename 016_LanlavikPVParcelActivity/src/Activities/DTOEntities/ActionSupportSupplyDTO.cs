namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

/// <summary>
/// Sealed record with init-only members, so an instance cannot change after it is built; use a with
/// expression to get a modified copy. The nullable numbers keep "no value" apart from zero, so
/// coalescing a null to 0 changes its meaning. Record equality and hash code compare every
/// property, including the two linked objects at the end. Adding a property therefore changes which
/// instances compare equal.
/// </summary>
public sealed record ActionSupportSupplyDTO
{
    /// <summary>
    /// Identifiant de la table Action
    /// </summary>
    public Guid ActionId { get; init; }

    /// <summary>
    ///Identifiant du l’approvisionnement de l’action
    /// </summary>
    public Guid SupplyId { get; init; }

    /// <summary>
    ///Identifiant du l’apport de l’action
    /// </summary>
    public Guid SupportId { get; init; }

    /// <summary>
    /// Identifiant du domaine
    /// </summary>
    public int DomainId { get; init; }

    /// <summary>
    /// Quantité
    /// </summary>
    public decimal? Quantity { get; init; }

    /// <summary>
    /// Ordre d'apparition de l'apport
    /// </summary>
    public int? SupportOrder { get; init; }

    #region Fertilisation équivalence

    /// <summary>
    /// Coefficient d’équivalence engrais azote
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffN { get; init; }

    /// <summary>
    /// Coefficient d’équivalence engrais phosphate
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffP { get; init; }

    /// <summary>
    /// Coefficient d’équivalence engrais potasse
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffK { get; init; }

    /// <summary>
    /// Coefficient d’équivalence engrais chaux
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffCa { get; init; }

    /// <summary>
    /// Coefficient d’utilisation PAN
    /// </summary>
    public decimal? UseApparentCoeffN { get; init; }

    /// <summary>
    /// Dose apports organiques N
    /// </summary>
    public decimal? ActionOrganicIntakeDoseN { get; init; }

    /// <summary>
    /// Dose apports organiques P
    /// </summary>
    public decimal? ActionOrganicIntakeDoseP { get; init; }

    /// <summary>
    /// Dose apports organiques K
    /// </summary>
    public decimal? ActionOrganicIntakeDoseK { get; init; }

    /// <summary>
    /// Dose apports organiques Ca
    /// </summary>
    public decimal? ActionOrganicIntakeDoseCa { get; init; }

    /// <summary>
    /// Dose apports minéraux N
    /// </summary>
    public decimal? ActionMineralIntakeDoseN { get; init; }

    /// <summary>
    /// Dose apports minéraux P
    /// </summary>
    public decimal? ActionMineralIntakeDoseP { get; init; }

    /// <summary>
    /// Dose apports minéraux K
    /// </summary>
    public decimal? ActionMineralIntakeDoseK { get; init; }

    /// <summary>
    /// Dose apports minéraux Ca
    /// </summary>
    public decimal? ActionMineralIntakeDoseCa { get; init; }

    /// <summary>
    /// Coefficient de restitution d’après hiver
    /// </summary>
    public decimal? RemainsAfterWinterCoef { get; init; }

    /// <summary>
    /// Coefficient d’utilisation apparent d’automne
    /// </summary>
    public decimal? AutumnAppCoeffUse { get; init; }

    /// <summary>
    /// Dose apports organiques MG
    /// </summary>
    public decimal? ActionOrganicIntakeDoseMG { get; init; }

    /// <summary>
    /// Dose apports minéraux MG
    /// </summary>
    public decimal? ActionMineralIntakeDoseMG { get; init; }

    /// <summary>
    /// Coefficient d’équivalence engrais mgo
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffMG { get; init; }

    /// <summary>
    /// Dose apports organiques S
    /// </summary>
    public decimal? ActionOrganicIntakeDoseS { get; init; }

    /// <summary>
    /// Dose apports minéraux S
    /// </summary>
    public decimal? ActionMineralIntakeDoseS { get; init; }

    /// <summary>
    /// Coefficient d’équivalence engrais s
    /// </summary>
    public decimal? FertilizerEquivalenceCoeffS { get; init; }

    /// <summary>
    /// Teneur en neutralisant Ca
    /// </summary>

    public decimal? NeutralizingContentCa { get; init; }

    /// <summary>
    /// Dose d'apport avant hiver N
    /// </summary>
    public decimal? IntakeDoseBeforeWinterN { get; init; }

    /// <summary>
    /// Teneur en Azote N
    /// </summary>
    public decimal? FertilizerNContent { get; init; }

    /// <summary>
    /// Teneur en Phosphore [P2O5]
    /// </summary>
    public decimal? FertilizerPContent { get; init; }

    /// <summary>
    /// Teneur en K2O [K2O]
    /// </summary>
    public decimal? FertilizerKContent { get; init; }

    /// <summary>
    /// Teneur en MgO [MgO]
    /// </summary>
    public decimal? FertilizerMGContent { get; init; }

    /// <summary>
    /// Teneur en Soufre [S]
    /// </summary>
    public decimal? FertilizerSContent { get; init; }

    /// <summary>
    /// Teneur en Calcium [CaO]
    /// </summary>
    public decimal? FertilizerCaContent { get; init; }

    /// <summary>
    /// Durée de persistance du produit
    /// </summary>
    public int? Persistence { get; init; }

    #endregion

    /// <summary>
    /// Nullable, so check it before reading through it. It takes part in this record's equality
    /// through its own Equals. Two supplies with identical values but different ActionSupport
    /// instances compare equal only if ActionSupportDTO defines value equality.
    /// </summary>
    public ActionSupportDTO? ActionSupport { get; init; }

    /// <summary>
    /// Nullable as well, and also part of this record's equality and hash code. If the linked
    /// object changes after this record's hash is used, as a dictionary key for example, lookups
    /// can miss.
    /// </summary>
    public ActionSupportSupplyTfiDTO? ActionSupportSupplyTfi { get; init; }
}
