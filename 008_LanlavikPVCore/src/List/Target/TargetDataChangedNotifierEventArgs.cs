/*
 * Event data for a change to target data; it adds nothing to DataChangedNotifierEventArgs beyond
 * its own type.
 */
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List.Target
{
    #region WPF EventArgs definition
	public class TargetDataChangedNotifierEventArgs : DataChangedNotifierEventArgs
    {
        public TargetDataChangedNotifierEventArgs()
            : base()
        { }
    }
    #endregion WPF EventArgs definition
}
