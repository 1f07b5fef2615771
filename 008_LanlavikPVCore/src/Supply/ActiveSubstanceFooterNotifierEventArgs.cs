using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Footer notification of the active substance lookup: the phyto screen is told when a substance is about to be
    /// created (Main), was created (MainAfter, with its id) or whether it may be (None: the listeners answer through
    /// CanExecute).
    /// </summary>
    public class ActiveSubstanceFooterNotifierEventArgs : FooterNotifierEventArgs
    {
    }
}
