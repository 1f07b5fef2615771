namespace Lanlavik.PV.Common
{
    /// <summary>Text helpers of the product (the cadastral plot rule cuts imported values to their column lengths with it).</summary>
    public static class PVStringHelper
    {
        /// <summary>The text cut to at most maxLength characters; null stays null.</summary>
        public static string Trunc(string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
                return value;
            return value.Substring(0, maxLength);
        }
    }
}
