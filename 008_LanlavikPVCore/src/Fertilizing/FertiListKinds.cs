namespace Lanlavik.PV.Core.Fertilizing
{
    using System;

    /// <summary>
    /// The nested lists of the fertilizing screen to load (InputFertiModule.Initialize_CurrentFertiList): the list data
    /// (the coefficients the plot's methods read) and the groups. The screen's occasions name what they reload: a method
    /// change its list data, the other occasions (the current plot, the working plot changing, everything) both.
    /// </summary>
    [Flags]
    public enum FertiListKinds
    {
        None = 0,
        ListData = 1,
        Group = 2,
        All = ListData | Group,
        CurrentAll = All,
        CurFerti = All,
        Working = All,
        Method = ListData
    }
}
