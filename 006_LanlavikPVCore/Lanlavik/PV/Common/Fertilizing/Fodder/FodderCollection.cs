/*
 * A plain List of Fodder with no members of its own.
 */
namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    public class FodderCollection : System.Collections.Generic.List<Fodder>
    {
    }
}
