namespace Lanlavik.PV.Common.Right
{
    /// <summary>What a farm group stands for in the texts shown to the user (its name in messages).</summary>
    public enum FarmGroupResourceKind
    {
        None = 0,
        FarmGroup = 1,
        Farm = 2,
        Company = 3,
        Group = 4,
        Collaborator = 5
    }
}
