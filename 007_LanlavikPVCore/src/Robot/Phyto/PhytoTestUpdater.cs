/*
 * Re-saves existing phytos. It loads them without sync and with specific data, sorts them by id
 * through the helper, removes those in ExcludedIds, keeps the first Count, and updates them with a
 * fresh filter. UpdatedIds grows only when BR stays successful after the update. The
 * updated/requested count is logged whenever Count is valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;

using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Robot.Log;
using System.Globalization;


namespace Lanlavik.PV.Core.Robot.Phyto
{
	public sealed class PhytoTestUpdater
	{
		#region Variables

		private readonly List<Guid> _updatedIds = new List<Guid>();

		#endregion

		#region Properties

		public BusinessResult BR { get; set; }

		public ILogger Logger { get; set; }

		public List<Guid> ExcludedIds { get; } = new List<Guid>();

		public Int32 Count { get; set; } = -1;

		public List<Guid> UpdatedIds => _updatedIds;

		#endregion
		public void Execute()
		{
			if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

			PhytoDalService phytoManager = new PhytoDalService();

			PhytoFilter phytoFilter = new PhytoFilter { RespectThreshold = false, PhytoInfoLevels = PhytoInfoLevels.Specific };

			BusinessResult<PhytoCollection> result = phytoManager.LoadNoSync(phytoFilter);

			BR.Merge(result);

			if (BR.IsSuccess)
			{
				PhytoCollection phytos = result.Value;

				// Sorting happens before exclusion and trimming, so the entries kept are the first
				// Count in sorted order rather than in load order.
				DataManipulatorHelper.SortEntities(phytos, (Lanlavik.PV.Common.Supply.Phyto.Phyto item) => item.Id);

				phytos.RemoveAll(action => ExcludedIds.Contains(action.Id));

				if (phytos.Count > 0 && phytos.Count > Count) phytos = new PhytoCollection(phytos.GetRange(0, Count));

				//Effective Update ...

				phytoFilter = new PhytoFilter();
				// The update filter is new and sets only the info level; RespectThreshold is not
				// set on it.
				phytoFilter.PhytoInfoLevels = PhytoInfoLevels.Specific;

				BR.Merge(phytoManager.UpdatePhytos(phytos, phytoFilter));

				if (BR.IsSuccess) UpdatedIds.AddRange(phytos.Select(action => action.Id));
			}

			Logger.Log(String.Format(CultureInfo.CurrentCulture, "DataManipulator - Phyto - Update : {0}/{1}", UpdatedIds.Count, Count));
		}
	}
}
