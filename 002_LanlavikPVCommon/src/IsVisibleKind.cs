namespace Lanlavik.PV.Common
{
    /// <summary>The values of an IsVisible flag stored as a short: a hidden item is offered no more in the lookups.</summary>
    public enum IsVisibleKind : short
    {
        NotVisible = 0,
        Visible = 1
    }
}
