using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Footer event args for the Variety module.
    /// </summary>
    public class VarietyFooterNotifierEventArgs : FooterNotifierEventArgs
    {        
        #region Constructors

        /// <summary>
        /// Parameterless constructor; the class adds nothing to its base event args.
        /// </summary>
        public VarietyFooterNotifierEventArgs()
        {
        }

        #endregion
    }
}
