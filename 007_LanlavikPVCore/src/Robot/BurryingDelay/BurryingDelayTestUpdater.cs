using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.Robot.Log;


namespace Lanlavik.PV.Core.Robot.BurryingDelay
{
	public sealed class BurryingDelayTestUpdater
	{

		/// <summary>
		/// The manipulator puts freshly copied ids here, so new rows are not updated in the same
		/// run.
		/// </summary>
		private readonly List<Guid> _excludedIds = new List<Guid>();

		public List<Guid> ExcludedIds
		{
			get { return this._excludedIds; }
		}

		/// <summary>
		/// Starts at -1 so that an unset count makes Execute throw.
		/// </summary>
		public Int32 Count { get; set; } = -1;

		private readonly List<Guid> _updatedIds = new List<Guid>();

		public List<Guid> UpdatedIds
		{
			get { return this._updatedIds; }
		}

		private BusinessResult _br;

		public BusinessResult BR
		{
			get { return this._br; }
			set { this._br = value; }
		}

		private ILogger _logger;

		public ILogger Logger
		{
			get { return this._logger; }
			set { this._logger = value; }
		}

		public void Execute()
		{
			if (this.Count <= 0)
				throw new InvalidOperationException("Count should be stricly positive.");

			BurryingDelayDalService dalService = new BurryingDelayDalService();
			BurryingDelayFilter filter = new BurryingDelayFilter();
			filter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();

			BurryingDelayCollection burryingDelays = dalService.LoadBurryingDelays(filter, this.BR);
			if (this.BR.IsSuccess)
			{
				burryingDelays.RemoveAll(item => this.ExcludedIds.Contains(item.Id));
				// For example, 5 left with Count 2: the first 2 are updated. With 0 left, an empty
				// collection is still passed to the update.
				if (burryingDelays.Count > 0 && burryingDelays.Count > this.Count)
					burryingDelays = new BurryingDelayCollection(burryingDelays.GetRange(0, this.Count));
				dalService.UpdateBurryingDelays(filter, burryingDelays, this.BR);
				if (this.BR.IsSuccess)
					this.UpdatedIds.AddRange(burryingDelays.Select(item => item.Id));
			}

			// Logs recorded against requested, for example 2/2, or 0/3 after a failed load.
			this.Logger.Log("DataManipulator - BurryingDelay - Update : " + this.UpdatedIds.Count + "/" + this.Count);
		}
	}
}
