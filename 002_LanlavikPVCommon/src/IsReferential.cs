namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Values of an item's IsReferential flag (a smallint): whether the item comes from the referential (the product's
    /// shared catalogue) rather than from the user's data.
    /// </summary>
    public enum IsReferential : short
    {
        No = 0,
        Yes = 1
    }
}
