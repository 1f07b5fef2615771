/*
 * Backs the excluded-area filter panel, which shows one checkbox per surface kind split into Aqua
 * and Residential groups. SetFilter turns a stored filter into the UI entity. LoadFilter calls
 * SetFilter with an all-kinds filter when no entity is loaded yet. GetFilter turns the UI entity
 * back into a filter that carries a copy of the default settings. ClearFilter checks every kind
 * and commits the edit if validation passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Znt.Filter
{
	public class ExcludedZntAreaBusinessFilterModule : UIItemModule<ExcludedZntAreaFilterUI, ExcludedZntAreaFilterUIView>, IBusinessFilterModule
	{
		public InputDefaultFilterSettingsModule DefaultFilterSettingsModule
		{
			get;
			set;
		}

		public IPVModule HostModule
		{
			get;
			set;
		}

		public ExcludedZntAreaBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
		{
			DefaultFilterSettingsModule = defaultFilterSettingsModule;
			DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
		}

		private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
		{
			DefaultFilterSettingsChanged(e.ChangedFilters);
		}

		public void ClearFilter()
		{
			// Each kind view is changed inside its own BeginEdit/EndEdit pair.
			foreach (ZntKindView item in base.CurrentItem.Aqua.Concat(base.CurrentItem.Resident))
			{
				item.BeginEdit();
				item.IsChecked = true;
				item.EndEdit();
			}
			// The module edit is committed only when validation succeeds.
			if (Validate(CultureInfo.CurrentCulture))
			{
				EndEdit();
			}
		}

		public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
		{
		}

		public void LoadFilter()
		{
			if (base.CurrentEntity == null)
			{
				SetFilter(new ExcludedZntAreaFilter());
			}
		}

		public void SaveFilter()
		{
		}

		public void SetFilter(ExcludedZntAreaFilter filter)
		{
			// A null id list means no restriction, so every known kind starts checked. Otherwise
			// only the listed ids are checked, and listed ids the provider does not know are
			// ignored.
			HashSet<Guid> hashSet = ((filter.ZntKindIds == null) ? new HashSet<Guid>(from item in InstanceFor<ZntKindDataProvider>(ZntKindDataProvider.Description).Content.Values
				select item.Id) : new HashSet<Guid>(filter.ZntKindIds));
			ExcludedZntAreaFilterUI excludedZntAreaFilterUI = new ExcludedZntAreaFilterUI();
			excludedZntAreaFilterUI.Aqua = new List<ZntKind>();
			excludedZntAreaFilterUI.Resident = new List<ZntKind>();
			// Sorting by kind and then by Order groups the kinds by category, ordered within each.
			// Only Aqua and Residential kinds are supported; any other kind throws
			// NotSupportedException.
			foreach (ZNTKind zntKind in from item in InstanceFor<ZntKindDataProvider>(ZntKindDataProvider.Description).Content.Values
				orderby Tuple.Create((int)item.Kind, item.Order)
				select item)
			{
				ZntKind item2 = new ZntKind
				{
					Id = zntKind.Id,
					IsChecked = hashSet.Contains(zntKind.Id)
				};
				ZntKindKind kind = zntKind.Kind;
				if (kind != ZntKindKind.Aqua)
				{
					if (kind != ZntKindKind.Residential)
					{
						throw new NotSupportedException();
					}
					excludedZntAreaFilterUI.Resident.Add(item2);
				}
				else
				{
					excludedZntAreaFilterUI.Aqua.Add(item2);
				}
			}
			base.CurrentEntity = excludedZntAreaFilterUI;
		}

		public ExcludedZntAreaFilter GetFilter(DefaultFilterSettings defaultFilter)
		{
			ExcludedZntAreaFilter excludedZntAreaFilter = new ExcludedZntAreaFilter();
			excludedZntAreaFilter.DefaultFilterSettings = defaultFilter.Clone();
			ExcludedZntAreaFilterUI currentEntity = base.CurrentEntity;
			// When IsEmpty holds, ZntKindIds stays null, which SetFilter reads as all kinds
			// checked.
			if (!currentEntity.IsEmpty())
			{
				excludedZntAreaFilter.ZntKindIds = (from item in currentEntity.Aqua.Concat(currentEntity.Resident).Where((ZntKind item) => item.IsChecked)
					select item.Id).ToList();
			}
			return excludedZntAreaFilter;
		}
	}
}
