/*
 * Lays a list out in rows of fixed width so that items sharing a key start on a new row when they
 * would not fit in the current one. Items are sorted and grouped by key, and each group can be
 * reordered. Before a group that would overflow the row, blanks from BlankItemCreator fill the
 * remaining slots. num counts the slots used in the current row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;

public sealed class BlankAdder<T>
{
	public BlankItemParams BlankItemParams { get; set; }

	public Func<T> BlankItemCreator { get; set; }

	public List<T> In { get; set; }

	public List<T> Out { get; private set; }

	public void Execute<TKey>(Func<T, TKey> keySelectorForGrouping, Func<IEnumerable<T>, List<T>> orderByFunc = null)
	{
		Out = new List<T>();
		IEnumerable<IGrouping<TKey, T>> enumerable = In.OrderBy(keySelectorForGrouping).GroupBy(keySelectorForGrouping);
		int num = 0;
		foreach (IGrouping<TKey, T> item in enumerable)
		{
			List<T> list = item.ToList();
			if (orderByFunc != null)
			{
				list = orderByFunc(list);
			}
			int count = list.Count;
			// A group wider than a row can never fit on one row, so it starts on a fresh row and
			// wraps.
			if (count > BlankItemParams.ItemsCountPerRow)
			{
				if (num > 0)
				{
					AddNBlank(BlankItemParams.ItemsCountPerRow - num);
					num = 0;
				}
				Out.AddRange(list);
				// num is 0 at this point, so this is count mod width; with width 4 and a group of
				// 6, num becomes 6 - 4 = 2.
				num = num + count - (num + count) / BlankItemParams.ItemsCountPerRow * BlankItemParams.ItemsCountPerRow;
				continue;
			}
			if (num + count > BlankItemParams.ItemsCountPerRow)
			{
				AddNBlank(BlankItemParams.ItemsCountPerRow - num);
				num = 0;
			}
			Out.AddRange(list);
			num += count;
		}
	}

	private void AddNBlank(int blankNumber)
	{
		for (int i = 0; i < blankNumber; i++)
		{
			Out.Add(BlankItemCreator());
		}
	}
}
