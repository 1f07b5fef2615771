namespace Lanlavik.PV.Core.Import
{
  /// <summary>
  /// Defines the kind of import to do.
  /// </summary>
  public enum DeleteMode
  {
    /// <summary>
    /// Delete from business identifiers from the tables Data and BusinessUnit.
    /// </summary>
    FromBusinessIds,
    /// <summary>
    /// Delete from FarmGroup identifiers from the tables Data and BusinessUnit.
    /// </summary>
    FromFarmGroupIds,
    /// <summary>
    /// Delete from Third identifiers from the tables Data and BusinessUnit.
    /// </summary>
    FromThirdIds,
  }
}
