/*
 * Groups islet views by farm through the Farms lookup keyed by FarmId. The farm's Aspect id and
 * name become the group key and label. Unknown farms get DefaultAspectId and the localized
 * "without farm" text.
 */
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Islet
{
    public class FarmIsletLegendMaker : IsletLegendMaker
    {
		public Dictionary<Guid, LookupFarm> Farms { get; set; }

		protected override Guid GetAspectId(IsletView inputItem)
		{
			LookupFarm farm;

			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			// A farm without an Aspect is grouped under DefaultAspectId but still labelled with
			// its name.
			if (farm != null && farm.Aspect != null)
			{
				return farm.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(IsletView inputItem)
		{
			LookupFarm farm;

			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			if (farm == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.WithoutFarm");
			}

			return farm.Name;
		}
	}
}
