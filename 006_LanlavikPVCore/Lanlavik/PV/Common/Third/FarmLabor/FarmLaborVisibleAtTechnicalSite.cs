namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Whether a farm labor is still shown at the technical site (its description's IsVisible flag): a deleted
    /// labor still named by data is hidden instead.</summary>
    public enum FarmLaborVisibleAtTechnicalSite : short
    {
        NotVisible = 0,
        Visible = 1
    }
}
