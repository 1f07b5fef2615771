namespace Lanlavik.PV.Common.Right
{
    /// <summary>A computed right of the referential (PV_System.ComputedRight): the entity kind whose SQL errors the computed
    /// right loads report.</summary>
    public class ComputedRight
    {
    }
}
