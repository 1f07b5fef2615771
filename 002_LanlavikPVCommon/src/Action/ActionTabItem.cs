namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// The tabs of the action input form, by their index (the form's CurrentTabControlIndex): the plots (whose grid shows
    /// the diagnosis alerts), the applied products (the supplies, which the fertilizing screens open on), the thirds,
    /// the equipments, the harvests, the motivation, the weather, the documents and the synthesis.
    /// </summary>
    public enum ActionTabItem
    {
        Plots = 0,
        AppliedProducts = 1,
        Thirds = 2,
        Equipments = 3,
        Harvests = 4,
        Motivation = 5,
        Weather = 6,
        Documents = 7,
        Summary = 8,
        /// <summary>The plots tab, where the diagnosis issues of the action show.</summary>
        DiagnosisIssue = Plots,
        /// <summary>The applied products tab, the fertilizing screens' one.</summary>
        Fertilisation = AppliedProducts
    }
}
