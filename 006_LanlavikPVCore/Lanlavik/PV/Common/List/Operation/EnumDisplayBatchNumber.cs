namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Whether an operation shows the batch numbers of its supplies (DisplayBatchNumber): the 0/1 flag of the operation the operation view sets.</summary>
    public enum EnumDisplayBatchNumber : short
    {
        Inactive = 0,
        Active = 1
    }
}
