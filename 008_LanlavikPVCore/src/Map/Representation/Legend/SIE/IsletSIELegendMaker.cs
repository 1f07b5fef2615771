/*
 * Groups SIE views by the islet they belong to, using the Islets lookup keyed by IsletId. The
 * group key is the islet's AspectId and the label is its Code as text. An SIE with no islet id, or
 * an unknown one, goes to DefaultAspectId with the localized "without islet" label. The geometry
 * type comes from the view itself, so this legend can mix point and polygon entries.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.SIE.InputSIE;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Core.Map.Representation.Legend.SIE
{
	public class IsletSIELegendMaker : LegendMaker<SIEView>
	{
		public Dictionary<Guid, Lanlavik.PV.Common.Parcels.Islet.LookupIslet> Islets { get; set; }

		protected override decimal GetSurface(SIEView inputItem)
		{
			return inputItem.SurfaceForLegend;
		}

		protected override Guid GetAspectId(SIEView inputItem)
		{
			Lanlavik.PV.Common.Parcels.Islet.LookupIslet islet = null;

			if (inputItem.IsletId.HasValue)
			{
				this.Islets.TryGetValue(inputItem.IsletId.Value, out islet);

                if (islet != null)
                {
                    // The AspectId is read directly from the islet, so an islet whose AspectId is
                    // Guid.Empty is left out of the legend.
                    return islet.AspectId;
                }

				return this.DefaultAspectId;
			}
			
            return this.DefaultAspectId;		
		}

		protected override string GetLabel(SIEView inputItem)
		{
            Lanlavik.PV.Common.Parcels.Islet.LookupIslet islet = null;

			if (inputItem.IsletId.HasValue)
			{
				this.Islets.TryGetValue(inputItem.IsletId.Value, out islet);

				if (islet == null)
				{
					return ApplicationResources.Instance.GetString("Core.Map.SIE.InputSIEForm.WithoutIslet");
				}

				return islet.Code.ToString();
			}

			return ApplicationResources.Instance.GetString("Core.Map.SIE.InputSIEForm.WithoutIslet");
		}

		protected override GeometryType GetGeometryType(SIEView inputItem)
		{
			return inputItem.GetGeometryType();
		}
	}
}
