namespace Lanlavik.PV.Core.Guidance
{
  /// <summary>
  /// Enumerates delete modes.
  /// </summary>
  public enum DeleteReferenceLinesMode
  {
    /// <summary>
    /// First member, so an unassigned mode defaults to Undefined.
    /// </summary>
    Undefined,
    /// <summary>
    /// Delete from guidance identifier.
    /// </summary>
    GuidanceId,
    /// <summary>
    /// Delete from reference lines identifiers.
    /// </summary>
    ReferenceLineIds,
  }
}
