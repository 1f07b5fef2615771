/*
 * Groups ZDH views by farm through Farms, which is keyed by FarmId. A farm's Aspect id is the
 * group key and its name is the label. Unknown farms get DefaultAspectId and the localized
 * "without farm" text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Map.ZDH.InputZDH;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Map.Representation.Legend.ZDH
{
	public class FarmZDHLegendMaker : ZDHLegendMaker
	{
		public Dictionary<Guid, LookupFarm> Farms { get; set; }

		protected override Guid GetAspectId(ZDHView inputItem)
		{
			LookupFarm farm;

			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			// A known farm without an Aspect is grouped under DefaultAspectId but keeps its name
			// as the label.
			if (farm != null && farm.Aspect != null)
			{
				return farm.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(ZDHView inputItem)
		{
			LookupFarm farm;

			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			if (farm == null)
			{
				return ApplicationResources.Instance.GetString("Core.Map.ZDH.InputZDHForm.WithoutFarm");
			}

			return farm.Name;
		}
	}
}
