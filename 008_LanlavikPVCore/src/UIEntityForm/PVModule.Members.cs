using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.UIEntityForm
{
	/// <summary>
	/// The members of the base of the modules that the screens call and its other parts declare nowhere: the refresh of
	/// the module's data with or without every visible sheet.
	/// </summary>
	public abstract partial class PVModule<TEntity, TEntityView>
	{
		/// <summary>
		/// Loads the module's data again; with <paramref name="refreshAllVisibleEntities"/> the entities of every sheet
		/// shown are loaded again too, else no sheet is.
		/// </summary>
		public void RefreshData(bool refreshAllVisibleEntities = false)
		{
			RefreshData(null, refreshAllVisibleEntities ? null : new List<LookupSheet>(), true);
		}
	}
}
