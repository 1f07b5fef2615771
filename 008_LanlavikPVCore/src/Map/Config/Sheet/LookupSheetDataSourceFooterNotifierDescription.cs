/*
 * Holds a lazily created, process-scoped description used to reach the UINotifier for sheet
 * data-source footer notices; the instance is built on first read and then reused.
 */
namespace Lanlavik.PV.Core.Map.Config.Sheet
{
	public static class LookupSheetDataSourceFooterNotifierDescription
	{
		private static Lanlavik.ComponentModel.ObjectDescription<Lanlavik.ComponentModel.UINotifier<SheetDataSourceFooterNotifierEventArgs>> _description;

		public static Lanlavik.ComponentModel.ObjectDescription<Lanlavik.ComponentModel.UINotifier<SheetDataSourceFooterNotifierEventArgs>> Description
		{
			get
			{
				if ((object)_description == null)
				{
					_description = new Lanlavik.ComponentModel.ObjectDescription<Lanlavik.ComponentModel.UINotifier<SheetDataSourceFooterNotifierEventArgs>>(Lanlavik.ComponentModel.ObjectScope.Process);
				}
				return _description;
			}
		}
	}
}
