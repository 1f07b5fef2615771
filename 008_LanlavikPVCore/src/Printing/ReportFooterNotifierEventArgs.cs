/*
 * Footer notification event data with an added CancelAdd flag that handlers can set for the code
 * that raised the event to read.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Core.Printing
{
    public class ReportFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        private bool _cancelAdd;

        public bool CancelAdd
        {
            get { return _cancelAdd; }
            set { _cancelAdd = value; }
        }

        public ReportFooterNotifierEventArgs() { }
    }
}
