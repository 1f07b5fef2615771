namespace Lanlavik.PV.Common
{
    /// <summary>The kind of the user of the application.</summary>
    public enum UserKind
    {
        Undefined = 0,
        User = 1,
        Administrator = 2,
        Operator = 3
    }
}
