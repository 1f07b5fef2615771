namespace Lanlavik.PV.Core.Map
{
  /// <summary>
  /// Describes the reading mode.
  /// </summary>
  public enum ReadingDataMode
  {
    /// <summary>
    /// First member, so an unassigned reading mode defaults to Undefined.
    /// </summary>
    Undefined,
    /// <summary>
    /// Read from database.
    /// </summary>
    DataBase,
    /// <summary>
    /// Read from a list.
    /// </summary>
    DataList
  }
}
