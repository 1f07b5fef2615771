/*
 * Loads exclusion spreading zones for the map module and keeps a lazily resolved surface unit for
 * them. A handler attached in the constructor answers the manager's load by calling the zone
 * service with the current business filter. If the result passes CheckBusinessResult, the handler
 * fills CurrentEntities. LoadData calls the manager's default load and then preloads the farms
 * referenced by the loaded items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class InputExclusionSPZoneModule : PVModule<ExclusionSPZone, ExclusionSPZoneView>
    {
		/// <summary>
		/// BusinessFilterModule must be an ExclusionSPZoneBusinessFilterModule. With any other type
		/// the as-cast yields null and the access throws NullReferenceException.
		/// </summary>
		public ExclusionSPZoneFilter Filter
		{
			get
			{
				return (this.BusinessFilterModule as ExclusionSPZoneBusinessFilterModule).CurrentEntity;
			}
			set
			{
				(this.BusinessFilterModule as ExclusionSPZoneBusinessFilterModule).CurrentEntity = value;
			}
		}

		public override Lanlavik.PV.Common.BusinessFilter.FilterBase GetBusinessFilter()
		{
			return this.Filter;
		}

		public InputExclusionSPZoneModule() : base(new UIModuleOption[]
		{
			UIModuleBaseOptions.ValidationScopeStable
        }){
            this.Manager.LoadExecuted += Manager_LoadExecuted;
        }

        /// <summary>
        /// When the result fails the check, the current entities are left unchanged.
        /// </summary>
        private void Manager_LoadExecuted(object sender, ExecutedEventArgs e)
        {
            Lanlavik.Data.BusinessResult<List<ExclusionSPZone>> businessResult = ServiceProviderHelper<IInputExclusionSPZoneService>.Instance.Load(Filter);
            if(CheckBusinessResult(businessResult))
            {
                CurrentEntities.LoadFrom(businessResult.Value);
            }

        }


        /// <summary>
        /// LoadCaches reads CurrentItems, so it runs after the load step.
        /// </summary>
        public void LoadData()
        {
            Manager.LoadExecutedDefault(this);
            LoadCaches();
        }
        private void LoadCaches()
        {
            // The HashSet drops repeated farm ids, so zones sharing a farm request that farm only
            // once, at the simplified loading level.
            LoadingListManager<ExclusionSPZone> loadingListManager = new LoadingListManager<ExclusionSPZone>();
            loadingListManager.GetEntities(new Lanlavik.PV.Common.Third.Farm.LookupFarmFilter
            {
                LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Simplified,
                IdsToLoad = new HashSet<Guid>(from item in base.CurrentItems
                                              select item.FarmId)
            });
            BusinessResult businessResult;
            loadingListManager.LoadEntities(this, out businessResult);
            this.CheckBusinessResult(businessResult);
        }

        internal static readonly ObjectDescription<InputExclusionSPZoneModule> Description = new ObjectDescription<InputExclusionSPZoneModule>(ObjectScope.Application);
        private LookupUnit _surfaceLookupUnit;
        public override string TitleModificationId
		{
			get
			{
				return "Core.Map.Spreading.ExclusionSPZone.Title";
			}
		}

		/// <summary>
		/// Map objects of this module can never be deleted.
		/// </summary>
		public override bool CanDeleteMapObject
		{
			get
			{
				return false;
			}
		}

		public override LookupUnit SurfaceLookupUnit
		{
			get
			{
				// Resolved once and then cached. While UnitSettings is null it returns null and
				// tries again on the next read. First throws InvalidOperationException if no
				// PlotKindSurfaceUnit matches the exclusion-zone kind id.
				if (this._surfaceLookupUnit == null && this.UnitSettings != null)
				{
					int plotKindSurfaceUnitId = Convert.ToInt32(Lanlavik.PV.Common.EnumHelperPV.StringValueOf(Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType.ExclusionZone), System.Globalization.CultureInfo.InvariantCulture);
					Guid unitId = (from item in this.UnitSettings.PlotKindSurfaceUnitCollection
					where item.PlotKindId == plotKindSurfaceUnitId
					select item).First<PlotKindSurfaceUnit>().UnitId;
					this._surfaceLookupUnit = base.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
				}
				return this._surfaceLookupUnit;
			}
		}
	}
}
