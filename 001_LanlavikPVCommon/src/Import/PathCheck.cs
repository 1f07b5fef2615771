/*
 * Makes a file name usable locally by replacing each character from Path.GetInvalidFileNameChars
 * with an underscore.
 */
namespace Lanlavik.PV.Common.Import
{
    using System.Text;
    using System.IO;

    public static class PathCheck
    {
        private static char replacementChar = '_';
		
        /// <summary>
        /// Get a valid local file name
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>File name</returns>
        public static string GetValidLocalFileName(string fileName)
        {
            return ReplaceAllChars(fileName, Path.GetInvalidFileNameChars(), replacementChar);
		}

        /// <summary>
        /// Replace all char in a file path
        /// </summary>
        /// <param name="str">File path</param>
        /// <param name="oldChars">All invalid char</param>
        /// <param name="newChar">Character replacement</param>
        /// <returns>Valid file path</returns>
		private static string ReplaceAllChars(string str, char[] oldChars, char newChar)
        {
            // Each invalid character is replaced everywhere it occurs; for example "a:b" becomes
            // "a_b" where ":" is invalid.
            var sb = new StringBuilder(str);
            foreach (var c in oldChars)
            {
                sb.Replace(c, newChar);
            }

            return sb.ToString();
        }
    }
}
