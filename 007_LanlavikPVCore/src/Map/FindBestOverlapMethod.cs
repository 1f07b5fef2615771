namespace Lanlavik.PV.Core.Map
{
  /// <summary>
  /// Describes the method to find best overlap.
  /// </summary>
  public enum FindBestOverlapMethod
  {
    /// <summary>
    /// Intersect and remove non existing entries from the current best data.
    /// </summary>
    IntersectAndUnion,
    /// <summary>
    /// Intersect, keeping all potential data.
    /// </summary>
    Intersect,
  }
}
