namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Parameters of entities written twice when their type derives from a parent type: under PCFormatNode as
    /// themselves, then under ParentPCFormatNode as the parent.
    /// </summary>
    public class PCFormatFromEntityParameters<TEntity, TParentEntity, TKey> : PCFormatFromEntityParameters
    {
        public PCFormatNode ParentPCFormatNode { get; set; }
    }
}
