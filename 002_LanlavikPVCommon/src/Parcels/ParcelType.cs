namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Whether a plot's crop is annual (PlotCrop.IsCropPerennial 0) or perennial.</summary>
    public enum ParcelType
    {
        Annual = 0
    }
}
