/*
 * Notice arguments for the sheet data-source footer notifier, adding nothing to
 * FooterNotifierEventArgs.
 */
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
	public class SheetDataSourceFooterNotifierEventArgs : FooterNotifierEventArgs
	{
		#region Constructeur

		public SheetDataSourceFooterNotifierEventArgs()
		{
		}

		#endregion Constructeur
    }
}
