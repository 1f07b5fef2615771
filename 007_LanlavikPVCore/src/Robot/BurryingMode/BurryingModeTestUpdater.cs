using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.Robot.Log;


namespace Lanlavik.PV.Core.Robot.BurryingMode
{
	public sealed class BurryingModeTestUpdater
	{

		private readonly List<Guid> _excludedIds = new List<Guid>();

		public List<Guid> ExcludedIds
		{
			get { return this._excludedIds; }
		}

		/// <summary>
		/// Starts at -1 so that Execute throws unless a positive count is set.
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

			BurryingModeDalService dalService = new BurryingModeDalService();
			BurryingModeFilter filter = new BurryingModeFilter();
			filter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();

			BurryingModeCollection burryingModes = dalService.LoadBurryingModes(filter, this.BR);
			if (this.BR.IsSuccess)
			{
				burryingModes.RemoveAll(item => this.ExcludedIds.Contains(item.Id));
				// For example, 8 left with Count 3: the first 3 are updated. With 0 left, an empty
				// collection is still passed to the update.
				if (burryingModes.Count > 0 && burryingModes.Count > this.Count)
					burryingModes = new BurryingModeCollection(burryingModes.GetRange(0, this.Count));
				// The loaded modes go back unchanged through the filter used to load them.
				dalService.UpdateBurryingModes(filter, burryingModes, this.BR);
				if (this.BR.IsSuccess)
					this.UpdatedIds.AddRange(burryingModes.Select(item => item.Id));
			}

			// Logs recorded against requested, for example 3/3, or 0/3 after a failed load or
			// update.
			this.Logger.Log("DataManipulator - BurryingMode - Update : " + this.UpdatedIds.Count + "/" + this.Count);
		}
	}
}
