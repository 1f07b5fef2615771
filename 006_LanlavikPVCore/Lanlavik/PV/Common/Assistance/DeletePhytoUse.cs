namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>The assistance action deleting every phyto use of the domain (it carries no data: the service counts and
    /// deletes them).</summary>
    public class DeletePhytoUse
    {
    }
}
