/*
 * A named list type of NBalanceStartDevelopment entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class NBalanceStartDevelopmentCollection : System.Collections.Generic.List<NBalanceStartDevelopment>
    {
    }
}
