/*
 * Groups ZDH views by density level. ZDHDensities, keyed by the integer ZDHDensityId, supplies the
 * density's AspectId and name. A missing id or an unknown id leads to DefaultAspectId and the
 * localized "without density" text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Core.Map.ZDH.InputZDH;


namespace Lanlavik.PV.Core.Map.Representation.Legend.ZDH
{
	public class ZDHDensityZDHLegendMaker : ZDHLegendMaker
	{
		public Dictionary<int, LookupZDHDensity> ZDHDensities { get; set; }

        protected override Guid GetAspectId(ZDHView inputItem)
		{
            LookupZDHDensity density = null;

            // An input without a density id has no density and goes to the default group.
            if (inputItem.ZDHDensityId.HasValue)
                this.ZDHDensities.TryGetValue(inputItem.ZDHDensityId.Value, out density);

            // AspectId is nullable here: a density with no aspect goes to the default group, while
            // GetLabel still returns its name.
            if (density != null &&
                density.AspectId != null)
                return density.AspectId.Value;

            return this.DefaultAspectId;
        }

		protected override string GetLabel(ZDHView inputItem)
		{
            LookupZDHDensity density = null;

            if (inputItem.ZDHDensityId.HasValue)
                this.ZDHDensities.TryGetValue(inputItem.ZDHDensityId.Value, out density);

            if (density == null)
            {
                return ApplicationResources.Instance.GetString("Core.Map.ZDH.InputZDHForm.WithoutDensity");
            }

            return density.Name;
        }
	}
}
