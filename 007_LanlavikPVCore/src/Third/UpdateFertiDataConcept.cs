namespace Lanlavik.PV.Core.Third
{
  public enum UpdateFertiDataConcept
  {
    /// <summary>
    /// Values are implicit from 0, so inserting a member shifts every later stored number.
    /// </summary>
    Undefined,
    FertiPlotCrop,
    FertiPlotVariety,
    Supply,
    GrowthStage,
    Plot,
    FertiPlot,
    FarmGroup,
    Farm,

    /// <summary>
    /// Enables or disables the burial methods.
    /// </summary>
    BuryingMode,
    /// <summary>
    /// Enables or disables the appropriate burial time.
    /// </summary>
    BuryingDelay,
  }
}
