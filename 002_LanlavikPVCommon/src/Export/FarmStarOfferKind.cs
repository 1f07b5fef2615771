namespace Lanlavik.PV.Common.Export
{
    /// <summary>The Farmstar offer an export is made for (the export's parameters keep it; no kind is named by the screens).</summary>
    public enum FarmStarOfferKind
    {
    }
}
