/*
 * Backs a lookup of islets: it loads the islets for the current parameters, turns a view into
 * display text, resolves typed text to a cached islet or builds a new one, and saves that new
 * islet through the islet service and the local data provider. Each of these branches on whether
 * function 239 has any right: with one, islets are shown, matched and created by ANCode; without
 * one, by numeric Code. UnknownValueToNewEntity has to run before SaveNewEntity, because it sets
 * the shared _needSave flag that the save reads.
 */
namespace Lanlavik.PV.Core.Parcels.Islet
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	using Lanlavik.ComponentModel;
	using Lanlavik.Data;
	using Lanlavik.Data.Query;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.List.Unit;
	using Lanlavik.PV.Common.Lookup;
	using Lanlavik.PV.Common.Parcels;
	using Lanlavik.PV.Common.Parcels.Islet;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.UIEntityForm;
	using Lanlavik.PV.Core.Location;
	using Lanlavik.PV.Core.Settings;
	using Lanlavik.Progiciel.Data.PostalAddress;
	using Lanlavik.Rights;
	using Lanlavik.ServiceModel;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Lookups;
	using Lanlavik.Windows.Rights;
	using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;

	public class LookupIsletModule : LookupModuleBase<LookupIsletModule, LookupIslet, LookupIsletView, Guid, LookupIsletQuery, EntityViewBase<LookupIsletQuery>>
	{
		/// <summary>
		/// Bindable forms of DisplayANCode and DisplayCode, both registered with a default of None.
		/// </summary>
		public static readonly ViewValueProperty<LookupIsletModule, RightType> DisplayANCodeProperty = new ViewValueProperty<LookupIsletModule, RightType>(nameof(DisplayANCode), Lanlavik.Rights.RightType.None);
		public static readonly ViewValueProperty<LookupIsletModule, RightType> DisplayCodeProperty = new ViewValueProperty<LookupIsletModule, RightType>(nameof(DisplayCode), Lanlavik.Rights.RightType.None);

		protected override IEnumerable<LookupIslet> LoadEntities()
		{
			var provider = InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description);

			// CheckBusinessResult runs before Value is read, so a failed load surfaces as a
			// business error instead of returning its value.
			var result = provider.GetEntities(Params.Entity);
			CheckBusinessResult(result);

			return result.Value;
		}

		protected override LookupIslet KeyToEntity(Guid key)
		{
			var provider = InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description);

			var result = provider.GetEntity(key);
			CheckBusinessResult(result);

			return result.Value;
		}

		protected override string ViewToText(LookupIsletView view)
		{
			// With any right, the ANCode is shown and an islet without one shows as empty;
			// otherwise the numeric Code is shown.
			if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
			{
				if (!string.IsNullOrEmpty(view.Entity.ANCode))
				{
					return view.Entity.ANCode;
				}
				return string.Empty;
			}

			return view.Entity.Code.ToString();
		}

		protected override LookupIslet UnknownValueToNewEntity(string text)
		{
			BusinessResult result;
			LookupIslet newLookupIslet = null;
			int code = 0;
			// Reset on every call, and cleared only when a cached islet matches, so SaveNewEntity
			// skips saving existing islets.
			_needSave = true;

			LookupIslet entityToReturn = null;
			if (!string.IsNullOrEmpty(text))
			{
				// Returns null both for empty text and when the user may not add islets.
				if (!Params.Entity.CanUserAddIslet)
				{
					return newLookupIslet;
				}

				var currentFarmId = Params.Entity.FarmIds.FirstOrDefault();
				var currentHarvestYearId = Params.Entity.HarvestYearId;

				var provider = InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description);

				if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
				{
					// With any right on function 239, the typed text is matched as a code string
					// and is not parsed as a number.
					entityToReturn = provider.TryGetCachedANCodeIslet(text, currentFarmId, currentHarvestYearId);
				}
				else if (int.TryParse(text, out code) && code != 0)
				{
					entityToReturn = provider.TryGetCachedIslet(code, currentFarmId, currentHarvestYearId);
				}
				if (entityToReturn == null)
				{
					newLookupIslet = new LookupIslet();
					newLookupIslet.Id = Guid.NewGuid();
					// This checks for any right other than None, like the lookup above, so
					// read-only users also get the text stored as ANCode.
					if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
					{
						newLookupIslet.ANCode = text;
					}
					else
					{
						newLookupIslet.Code = code;
					}
					newLookupIslet.Name = Params.Entity.PlotName;
					newLookupIslet.FarmId = currentFarmId;
					newLookupIslet.HarvestYearId = currentHarvestYearId;
					newLookupIslet.CityId = Params.Entity.PlotCityId;
					// The city name is filled in before the lookup's result is checked, and a
					// failed lookup then throws.
					var currentCity = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter() { CityId = newLookupIslet.CityId }, out result);
					if (currentCity != null)
					{
						newLookupIslet.CityName = currentCity.Name;
					}
					ThrowBusinessResult(result);
				}
				else
				{
					_needSave = false;
					return entityToReturn;
				}
			}
			return newLookupIslet;
		}

		protected override void SaveNewEntity(LookupIslet newEntity)
		{
			var result = new BusinessResult();
			var hasAncCodeValue = false;

			// When nothing is saved, the result stays a new empty BusinessResult, so the throw at
			// the end has nothing to report.
			if (Params.Entity.CanUserAddIslet && _needSave)
			{
				var islet = new Islet();

				var imageId = ServiceProviderHelper<IImageLibraryService>.Instance.LoadImagesByConcept(Concept.Islet, out result).First().Id;
				new IsletRule().InitializeDefaultValues(islet, newEntity.FarmId, newEntity.HarvestYearId, newEntity.CityId, imageId, PVIsletKinds.PlotIslet);
				islet.Id = newEntity.Id;

				if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
				{
					islet.ANCode = newEntity.ANCode;
					BusinessResult lastCodeResult;
					// The ANCode path numbers the islet after the last code: a last code of 7
					// gives 8. If that lookup fails, Code keeps the value set by
					// InitializeDefaultValues.
					int code = ServiceProviderHelper<IInputIsletService>.Instance.GetLastIsletCode(islet.FarmId, islet.HarvestYearId, PVIsletKinds.PlotIslet, out lastCodeResult);
					if (lastCodeResult.IsSuccess)
					{
						islet.Code = code + 1;
					}
				}
				else
				{
					islet.Code = newEntity.Code;
				}

				islet.Name = newEntity.Name;

				if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
				{
					// True exactly when function 239 has a right, the same condition that filled
					// ANCode above.
					hasAncCodeValue = true;
				}

				new IsletRule().CheckRequiredFields(islet, hasAncCodeValue, result);

				if (!result.HasViolations())
				{
					// The islet is added to the local provider only after the service accepted it,
					// so the lookup never lists an islet the service rejected.
					result.Merge(ServiceProviderHelper<IInputIsletService>.Instance.AddIslet(islet));

					if (!result.HasViolations())
					{
						InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).Add(newEntity);
					}
				}
			}

			ThrowBusinessResult(result);
		}

		protected override IEnumerable<LookupIsletView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
		{
			options.WithErrorMessage = false;

			int tempCode;
			// Without the right, numeric text is normalized before filtering: "007" becomes "7".
			if (FunctionManager.Instance.GetFunction("239").RightType == RightType.None && int.TryParse(param.Criteria.ToString(), out tempCode))
			{
				param.Criteria = tempCode.ToString(CultureInfo.InvariantCulture);
			}

			return base.Filter(param, options, out autocompletion);
		}

		public static Lanlavik.Rights.RightType DisplayANCode
		{
			get
			{
				// DisplayANCode and DisplayCode test the same right in opposite ways, so exactly
				// one of them is ReadWrite.
				return FunctionManager.Instance.GetFunction("239").RightType != RightType.None
					? RightType.ReadWrite
					: RightType.None;
			}
		}

		public static Lanlavik.Rights.RightType DisplayCode
		{
			get
			{
				return FunctionManager.Instance.GetFunction("239").RightType == RightType.None
					? RightType.ReadWrite
					: RightType.None;
			}
		}

		/// <summary>
		/// Written by UnknownValueToNewEntity and read by SaveNewEntity.
		/// </summary>
		private bool _needSave = true;
	}
}
