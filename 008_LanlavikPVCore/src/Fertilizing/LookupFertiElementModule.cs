/*
 * Lookup module listing six fertilizer elements (N, P2O5, K2O, CaO, MgO, SO3) in that fixed order,
 * each with an icon resource id and a localized tooltip. The element's text in the lookup is its
 * icon resource id, so the list is shown by icon rather than by name.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Модуль подстановки элементов удобрения.
	/// </summary>
	public class LookupFertiElementModule : UICustomLookupModule<LookupFertiElementModule, LookupFertiElement, FertiElements>
	{
		protected override IEnumerable<LookupFertiElement> LoadEntities()
		{
			List<FertiElements> requiredElements = new List<FertiElements>();
			requiredElements.Add(FertiElements.N);
			requiredElements.Add(FertiElements.P2O5);
			requiredElements.Add(FertiElements.K2O);
			requiredElements.Add(FertiElements.CaO);
			requiredElements.Add(FertiElements.MgO);
			requiredElements.Add(FertiElements.SO3);

			List<LookupFertiElement> listFertiElements = new List<LookupFertiElement>();
			foreach (FertiElements element in requiredElements)
			{
				if (element == FertiElements.None)
					continue;

				LookupFertiElement lookup = new LookupFertiElement();
				lookup.FertiElement = element;
				lookup.ResourceId = GetImageResourceId(element);
				// The enum name (for example "P2O5") is passed as the format argument of the
				// localized resource string.
				lookup.ToolTip = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.SellOffIntakeDose", element.ToString());

				listFertiElements.Add(lookup);
			}

			return listFertiElements;
		}

		private static string GetImageResourceId(FertiElements fertiElement)
		{
			switch (fertiElement)
			{
				case FertiElements.N:
					return "IconeAzote";
				case FertiElements.P2O5:
					return "IconePhosphore";
				case FertiElements.K2O:
					return "IconePotasium";
				case FertiElements.MgO:
					return "IconeMagnesium";
				case FertiElements.SO3:
					return "IconeSoufre";
				case FertiElements.CaO:
					return "IconeCalcium";
				default:
					// Elements without an icon get an empty resource id; all six loaded elements
					// have a case above.
					return string.Empty;
			}
		}

		protected override string ViewToText(EntityViewBase<LookupFertiElement> view)
		{
			// Returns the icon key, not a label, because the lookup displays elements as images.
			return view.Entity.ResourceId;
		}

		protected override LookupFertiElement KeyToEntity(FertiElements key)
		{
			return new LookupFertiElement();
		}
	}
}
