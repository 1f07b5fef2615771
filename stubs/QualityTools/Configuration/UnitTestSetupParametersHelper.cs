// Stand-in for the maker's test tooling class QualityTools.Configuration.UnitTestSetupParametersHelper: runs a piece of a
// test with the client's setup parameters read from another settings file (one per simulated user), then puts the
// settings file back.
using System;
using System.IO;
using Lanlavik.Configuration;

namespace QualityTools.Configuration
{
    public static class UnitTestSetupParametersHelper
    {
        /// <summary>
        /// Runs <paramref name="action"/> while <see cref="SetupParameters.Default"/> reads <paramref name="fileName"/>
        /// (a name without folder is taken beside the current settings file).
        /// </summary>
        public static void ChangeSetupParametersConfigFileName(string fileName, Action action)
        {
            string previousFile = SetupParameters.SettingsFile;
            string folder = Path.GetDirectoryName(previousFile);

            SetupParameters.SettingsFile = Path.IsPathRooted(fileName) || string.IsNullOrEmpty(folder) ? fileName : Path.Combine(folder, fileName);
            try
            {
                action();
            }
            finally
            {
                SetupParameters.SettingsFile = previousFile;
            }
        }
    }
}
