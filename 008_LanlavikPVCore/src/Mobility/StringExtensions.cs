namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Classe d'extention pour les strings
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// gets the containsstring.
        /// </summary>
        /// <returns>Indicateur si la chaine contient ou non</returns>
        public static bool Contains(this string source, string toCheck, System.StringComparison comp)
        {
            // Matches when toCheck occurs anywhere in source under the given comparison; an empty
            // toCheck matches at index 0, so it always returns true, and a null source throws
            // before the search.
            return source.IndexOf(toCheck, comp) >= 0;
        }
    }
}
