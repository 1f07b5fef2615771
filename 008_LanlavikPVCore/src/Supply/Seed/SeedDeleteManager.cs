using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.Supply.Seed.InputSeed;
using Lanlavik.ServiceModel;

using Lanlavik.Windows.Data;
using System.Collections.Generic;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Supply.Seed
{
	public class SeedDeleteManager : EntityDeleteManager<Common.Supply.Seed.Seed, InputSeed.SeedView, System.Guid>
	{
		public SeedDeleteManager(UIListModule<Common.Supply.Seed.Seed, SeedView> module)
			: base(module)
		{
			this.DeleteMessagesPath = @"Core.Supply.Seed.%Activity%";
		}

		protected override void DeleteEntities(List<System.Guid> ids, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			List<System.Guid> readOnlySeedId = new List<System.Guid>();

			foreach (SeedView seedview in this.DeletedViews)
			{
				if (seedview.IsReadOnly)
				{
					readOnlySeedId.Add(seedview.Id);
				}
			}

			foreach (System.Guid seedId in readOnlySeedId)
			{
				ids.Remove(seedId);
				RemoveEntityFromDeletedEntities(this.DeletedViews.First(seed => seed.Id == seedId).Entity);
			}

			if (ids != null && ids.Count > 0)
			{
				businessResult = ServiceProviderHelper<IInputSeedService>.Instance.DeleteSeeds(ids);
			}
		}

		protected override string GetName(SeedView view)
		{
			return view.SupplyDescription.Name;
		}

		protected override void UpdateEntityView(SeedView view)
		{
			if (view != null)
			{
				if (view.Entity.SupplyDescription.IsVisible != (short)0)
					view.Entity.SupplyDescription.IsVisible = (short)0;

				SupplyDescriptionView param = view.SupplyDescription;
				SupplyDescriptionView.IsVisibleProperty.RaiseProperty(param);
			}
		}
	}
}
