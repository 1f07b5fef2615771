// Stand-in for the framework's list of countries (Lanlavik.Progiciel.Data.PostalAddress.CountryCollection).
using System.Collections.Generic;

namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class CountryCollection : List<Country>
    {
    }
}
