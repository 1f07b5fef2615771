namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The write a DAL is asked to make: the plots' specification links are saved for an added, updated, deleted or
    /// merged plot, and the links of its ZNT plots follow from it.
    /// </summary>
    public enum DalOperations
    {
        Add,
        Update,
        Delete,
        Merge,
    }
}
