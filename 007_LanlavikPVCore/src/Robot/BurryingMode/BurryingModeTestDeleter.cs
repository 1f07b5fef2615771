using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.BurryingMode
{
	public sealed class BurryingModeTestDeleter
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
			// On an empty load nothing is deleted and the log reads 0/Count. If every loaded mode
			// is excluded, an empty id list still reaches the delete call.
			if (this.BR.IsSuccess && burryingModes.Count > 0)
			{
				burryingModes.RemoveAll(item => this.ExcludedIds.Contains(item.Id));
				// For example, 6 remaining with Count 4: the first 4 are deleted. With 3
				// remaining, all 3 are deleted.
				if (burryingModes.Count > this.Count)
					burryingModes = new BurryingModeCollection(burryingModes.GetRange(0, this.Count));

				// The ids are captured before the delete, so the recorded ids are exactly the ones
				// sent.
				List<Guid> toDeleteIds = burryingModes.Select(item => item.Id).ToList();

				dalService.DeleteBurryingModes(filter, toDeleteIds, this.BR);
				if (this.BR.IsSuccess)
					this.DeletedIds.AddRange(toDeleteIds);
			}

			// Suppression des erreurs car c'est ce qu'on recherche
			this.BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);

			// The logged figure counts only ids recorded after a successful delete.
			this.Logger.Log("DataManipulator - BurryingMode - Delete : " + this.DeletedIds.Count + "/" + this.Count);
		}
	}
}
