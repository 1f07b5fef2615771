/*
 * A named list type of FarmstarCode entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class FarmstarCodeCollection : System.Collections.Generic.List<FarmstarCode>
    {
    }
}
