/*
 * Holds a globally shared list of external variables with a dictionary index by name, so lookups
 * by key need no scan; Reset must run before Get, which otherwise meets a null index.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map.Copy;

namespace Lanlavik.PV.Core.Map.SideBar.Copy
{
	public class LookupExternalVariableDataProvider : BusinessDataProviderBase
	{
		public static readonly BusinessDataProviderDescription<LookupExternalVariableDataProvider> Description =
			new BusinessDataProviderDescription<LookupExternalVariableDataProvider>(ObjectScope.GlobalSingleton);

		private List<ExternalVariable> _items;
		private Dictionary<string, ExternalVariable> _itemsIndex;

		public IEnumerable<ExternalVariable> Items
		{
			get { return _items; }
		}

		public void Reset(List<ExternalVariable> items)
		{
			_items = items;
			// Duplicate or null names make ToDictionary throw, leaving _items already replaced
			// while _itemsIndex keeps its old value.
			_itemsIndex = _items.ToDictionary(item => item.Name);
		}

		public ExternalVariable Get(string name)
		{
			ExternalVariable result;
			_itemsIndex.TryGetValue(name, out result);
			return result;
		}
	}
}
