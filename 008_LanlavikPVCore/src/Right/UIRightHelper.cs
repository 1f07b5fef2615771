using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Help ton manage rights.
    /// </summary>
    public static class UIRightHelper
    {
        #region Constants

        private const string SiexRightId = "303";

        #endregion

        #region Public methods

        /// <summary>
		/// Test if the Siex right exist.
		/// </summary>
		/// <returns>True if it existe.</returns>
		public static bool HasSiex()
		{
            // Any right type other than UnAuthorized counts as having the right.
            return FunctionManager.Instance.GetFunction(SiexRightId).RightType != RightType.UnAuthorized;
		}

        #endregion
    }
}
