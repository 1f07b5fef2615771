/*
 * Groups islet views by city. The string CityId is parsed into a Guid to look up Cities; the
 * city's Aspect id is the group key and its name is the label. An empty or unknown id leads to
 * DefaultAspectId and the localized "without city" text.
 */
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Islet
{
    public class CityIsletLegendMaker : IsletLegendMaker
    {
		public Dictionary<Guid, CityPV> Cities { get; set; }

		protected override Guid GetAspectId(IsletView inputItem)
		{
			CityPV city = null;

			// A non-empty CityId that is not a valid Guid makes the Guid constructor throw
			// FormatException.
			if (!string.IsNullOrEmpty(inputItem.CityId))
			{
				Cities.TryGetValue(new Guid(inputItem.CityId), out city);
			}

			if (city != null && city.Aspect != null)
			{
				return city.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(IsletView inputItem)
		{
			CityPV city = null;

			if (!string.IsNullOrEmpty(inputItem.CityId))
			{
				Cities.TryGetValue(new Guid(inputItem.CityId), out city);
			}

			if (city == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.WithoutCity");
			}

			return city.Name;
		}
	}
}
