namespace Lanlavik.PV.Core.Supply
{
  /// <summary>
  /// Result of association between referencial supplies.
  /// </summary>
  public enum SetReferentialAssociationResult
  {
    /// <summary>
    /// First member, so a result that was never assigned reads as Undefined, not NotFound.
    /// </summary>
    Undefined,
    /// <summary>
    /// At least one Supply or SupplyCompo unknow.
    /// </summary>
    NotFound,
    /// <summary>
    /// At least one function throws an error
    /// </summary>
    NoAssociated,
    /// <summary>
    /// Association successed.
    /// </summary>
    Associated,
  }
}
