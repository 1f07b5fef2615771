namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Whether an operation shows the targets of its treatments (DisplayTarget): the 0/1 flag of the operation the operation view sets.</summary>
    public enum EnumDisplayTargetOp : short
    {
        Inactive = 0,
        Active = 1
    }
}
