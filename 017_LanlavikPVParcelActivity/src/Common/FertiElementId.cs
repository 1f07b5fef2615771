namespace Lanlavik.PV.Common;

/// <summary>
/// Fertilizing elements of the fertilizing results (PV.FertiPlotResult.FertiElementId).
/// </summary>
public enum FertiElementId
{
    Nitrogen = 1
}
