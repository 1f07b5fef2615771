/*
 * Event data: received streams keyed by file name and a per-file session flag.
 */
namespace Lanlavik.PV.Common.Import
{
    using System.Collections.Generic;
    using System.IO;

    public class ReceiveEventArgs : System.EventArgs
    {
        public Dictionary<string, Stream> Datas { get; set; }

        public bool EachFileNeedsOneSession { get; set; }
    }
}
