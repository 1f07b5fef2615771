namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Where a PC-format synchronisation service writes its entities in the exchange file: the node of the entity and the
    /// node of its parent (the same node for an entity written in one).
    /// </summary>
    public class UpdatePCFormatFilterExtended : UpdatePCFormatFilter
    {
        public PCFormatNode ParentPCFormatNode { get; set; }
    }
}
