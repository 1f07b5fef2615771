using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.BurryingDelay
{
	public sealed class BurryingDelayTestCopier
	{

		/// <summary>
		/// Starts at -1 so that Execute throws until a positive count is set.
		/// </summary>
		public Int32 Count { get; set; } = -1;

		private readonly List<Guid> _copiedIds = new List<Guid>();

		public List<Guid> CopiedIds
		{
			get { return this._copiedIds; }
		}

		public BusinessResult BR { get; set; }

		public ILogger Logger { get; set; }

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
				// The collection holds whatever GetEntities returns for this Count, and only those
				// entities get new ids and are saved.
				BurryingDelayCollection burryingDelaysToAdd = new BurryingDelayCollection(DataManipulatorHelper.GetEntities(burryingDelays, this.Count));
				Random rand = new Random();

				foreach (Lanlavik.PV.Common.List.Burrying.BurryingDelay burryingDelay in burryingDelaysToAdd)
				{
					// Giving each entity a fresh Guid means the add stores it under an id that was
					// not loaded.
					burryingDelay.Id = Guid.NewGuid();
					// Random.Next(0, 1000) yields a suffix from 0 to 999.
					burryingDelay.Name += "_" + rand.Next(0, 1000).ToString();
				}

				// The filter used for loading is also passed to the add.
				dalService.AddBurryingDelays(filter, burryingDelaysToAdd, this.BR);
				if (this.BR.IsSuccess)
					this.CopiedIds.AddRange(burryingDelaysToAdd.Select(item => item.Id));
			}

			this.Logger.Log("DataManipulator - BurryingDelay - Add : " + this.CopiedIds.Count + "/" + this.Count);
		}
	}
}
