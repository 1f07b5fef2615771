/*
 * Abstracts starting a process from a URL, returning the resulting Process.
 */
using System.Diagnostics;

namespace Lanlavik.PV.Common
{
    public interface IProcessHelper
    {
        Process Start(string url);
    }
}
