using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.BurryingDelay
{
	public sealed class BurryingDelayTestDeleter
	{

		private readonly List<Guid> _excludedIds = new List<Guid>();

		public List<Guid> ExcludedIds
		{
			get { return this._excludedIds; }
		}

		public Int32 Count { get; set; } = -1;

		private readonly List<Guid> _deletedIds = new List<Guid>();

		public List<Guid> DeletedIds
		{
			get { return this._deletedIds; }
		}

		/// <summary>
		/// This backing field holds the result object set by the caller and shared with the other
		/// steps.
		/// </summary>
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
				// For example, 7 remaining with Count 3: the first three are deleted. With 2
				// remaining and Count 3, both are deleted.
				if (burryingDelays.Count > 0 && burryingDelays.Count > this.Count)
					burryingDelays = new BurryingDelayCollection(burryingDelays.GetRange(0, this.Count));

				// The ids are captured before the delete, so the recorded ids are exactly the ones
				// sent.
				List<Guid> toDeleteIds = burryingDelays.Select(item => item.Id).ToList();

				dalService.DeleteBurryingDelays(filter, toDeleteIds, this.BR);
				if (this.BR.IsSuccess)
					this.DeletedIds.AddRange(toDeleteIds);
			}

			// Suppression des erreurs car c'est ce qu'on recherche
			this.BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);

			// After a refused delete, DeletedIds stays empty. Once the clear above has run, the
			// manipulator's success check can still pass and record nothing.
			this.Logger.Log("DataManipulator - BurryingDelay - Delete : " + this.DeletedIds.Count + "/" + this.Count);
		}
	}
}
