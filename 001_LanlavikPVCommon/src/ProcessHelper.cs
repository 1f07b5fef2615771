/*
 * Opens a URL through Process.Start, behind the IProcessHelper interface.
 */
using System.Diagnostics;

namespace Lanlavik.PV.Common
{
    public class ProcessHelper : IProcessHelper
    {
        public Process Start(string url)
        {
            return Process.Start(url);
        }
    }
}
