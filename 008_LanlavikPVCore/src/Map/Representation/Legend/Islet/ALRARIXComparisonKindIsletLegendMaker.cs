/*
 * Builds an islet legend from a comparison result stored on map geometry rather than on the islet
 * itself. The sheet passed to the constructor is queried with each islet's MapObjectId. The
 * geometry's IdAspect becomes the group key, and AlrarixComparisonAspects translates that aspect
 * into a comparison kind, whose fixed localized text is the label. Islets with no geometry on the
 * sheet go to DefaultAspectId.
 */
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Islet
{
    public class ALRARIXComparisonKindIsletLegendMaker : IsletLegendMaker
	{
		private readonly SheetRef _sheet;

		public ALRARIXComparisonKindIsletLegendMaker(SheetRef sheet)
		{
			_sheet = sheet;
		}

		public Dictionary<Guid, ALRARIXComparisonKind> AlrarixComparisonAspects { get; set; }

		protected override Guid GetAspectId(IsletView inputItem)
        {
			// The aspect is taken from the geometry as stored, without checking it against
			// AlrarixComparisonAspects; GetLabel repeats the same sheet query.
			var geometry = _sheet.Get(inputItem.MapObjectId);

            if (geometry == null)
				return this.DefaultAspectId;

			return geometry.IdAspect;
        }

        protected override string GetLabel(IsletView inputItem)
        {
			var geometry = _sheet.Get(inputItem.MapObjectId);

			// Stays Undefined when there is no geometry, or when its aspect is not in
			// AlrarixComparisonAspects.
			var comparisonKind = ALRARIXComparisonKind.Undefined;

			// On a miss, TryGetValue writes default(ALRARIXComparisonKind) into comparisonKind, so
			// the reset below restores Undefined. AlrarixComparisonAspects must be set whenever a
			// geometry is found.
			if (geometry != null && !this.AlrarixComparisonAspects.TryGetValue(geometry.IdAspect, out comparisonKind))
			{
				comparisonKind = ALRARIXComparisonKind.Undefined;
			}	

			switch (comparisonKind)
			{
				case ALRARIXComparisonKind.Undefined:
					return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.WithoutALRARIXComparison");
				case ALRARIXComparisonKind.Missing:
					return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonMissing");
				case ALRARIXComparisonKind.DifferentGeometry:
					return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonDifferentGeometry");
				case ALRARIXComparisonKind.DifferentCode:
					return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonDifferentCode");
				case ALRARIXComparisonKind.Equal:
					return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonEqual");
				// Any ALRARIXComparisonKind value not listed above throws a NotSupportedException, so
				// new kinds need a label here.
				default:
					throw new NotSupportedException();
			}
		}
    }
}
