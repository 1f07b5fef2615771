/*
 * A plain List of OADValidating with no members of its own.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class OADValidatingCollection : System.Collections.Generic.List<OADValidating>
    {
    }
}
