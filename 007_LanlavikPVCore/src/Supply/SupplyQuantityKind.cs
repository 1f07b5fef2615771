namespace Lanlavik.PV.Core.Supply
{
  /// <summary>
  /// Defines quantity kind.
  /// </summary>
  internal enum SupplyQuantityKind
  {
    /// <summary>
    /// First member, so default(SupplyQuantityKind) is Undefined rather than Action.
    /// </summary>
    Undefined,
    /// <summary>
    /// Action with Labor, Duration.
    /// </summary>
    Action,
    /// <summary>
    /// Effluent Stock Entry.
    /// </summary>
    EffluentStock,
    /// <summary>
    /// Supply Entry By Stock Unit.
    /// </summary>
    SupplyEntryByUnit,
    /// <summary>
    /// Supply Entry By Purchase Unit.
    /// </summary>
    SupplyEntryByPurchaseUnit,
  }
}
