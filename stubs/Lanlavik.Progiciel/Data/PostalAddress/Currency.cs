// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.PostalAddress.Currency: a currency (code and symbol).
namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class Currency
    {
        public string Code { get; set; }

        public string Symbol { get; set; }

        public string CurrencySymbol { get; set; }

        public string CurrencyLabel { get; set; }
    }
}
