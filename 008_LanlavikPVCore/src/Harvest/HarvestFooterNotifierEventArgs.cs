using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Harvest
{
    /// <summary>
    /// Harvest events notifier arguments. 
    /// </summary>
    public sealed class HarvestFooterNotifierEventArgs : FooterNotifierEventArgs
	{
		/// <summary>
		/// Gets or sets a value indicating whether the addition command is cancelled.
		/// </summary>
		/// <value><c>true</c> to cancel addition command; otherwise, <c>false</c>.</value>
		public bool CancelAdd
		{
			get
			{
				return this._cancelAdd;
			}
			set
			{
				this._cancelAdd = value;
			}
		}

		/// <summary>
		/// Gets or sets the new botanical species identifier.
		/// </summary>
		/// <value>The botanical species identifier.</value>
		public int BotanicalSpeciesId
		{
			// Plain auto-property; its default is 0.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the botanical species is locked.
		/// </summary>
		/// <value><c>true</c> if botanical species locked; otherwise, <c>false</c>.</value>
		public bool LockBotanicalSpecies
		{
			get
			{
				return this._lockBotanicalSpecies;
			}
			set
			{
				this._lockBotanicalSpecies = value;
			}
		}

		/// <summary>
		/// Both flags default to false, so additions go ahead and the species stays unlocked unless
		/// a handler sets them.
		/// </summary>
		private bool _cancelAdd;

		private bool _lockBotanicalSpecies;
	}
}
