namespace Lanlavik.PV.Core.Settings
{
	using System;
	using Lanlavik.PV.Common.Settings;

	/// <summary>
	/// Event data and enable to cancel <see cref="SettingsManager.DefaultFilterSettingsChanging"/> change.
	/// </summary>
	public class DefaultFilterSettingsChangingEventArgs : EventArgs
	{
        /// <summary>
        /// The change flags
        /// </summary>
		private readonly ChangedFilters _changedFilters;
        /// <summary>
        /// The current value
        /// </summary>
		private readonly DefaultFilterSettings _currentValue;
        /// <summary>
        /// The proposed value
        /// </summary>
		private readonly DefaultFilterSettings _proposedValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultFilterSettingsChangingEventArgs"/> class.
		/// </summary>
		/// <param name="changedFilters">The change flags.</param>
		/// <param name="currentValue">The current value.</param>
		/// <param name="proposedValue">The proposed value.</param>
		public DefaultFilterSettingsChangingEventArgs(ChangedFilters changedFilters, DefaultFilterSettings currentValue, DefaultFilterSettings proposedValue)
		{
			// The args only carry references; whoever raises the event decides whether a set
			// Cancel stops the change, so handlers should treat CurrentValue and ProposedValue as
			// read-only inputs.
			_changedFilters = changedFilters;
			_currentValue = currentValue;
			_proposedValue = proposedValue;
		}

		/// <summary>
		/// Gets the change flags.
		/// </summary>
		/// <value>The changed filters.</value>
		public ChangedFilters ChangedFilters
		{
			get
			{
				return _changedFilters;
			}
		}

		/// <summary>
		/// Gets the current value.
		/// </summary>
		/// <value>The current value.</value>
		public DefaultFilterSettings CurrentValue
		{
			get
			{
				return _currentValue;
			}
		}

		/// <summary>
		/// Gets the proposed value.
		/// </summary>
		/// <value>The proposed value.</value>
		public DefaultFilterSettings ProposedValue
		{
			get
			{
				return _proposedValue;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the event should be canceled.
		/// </summary>
		/// <value>
		///     <c>true</c> if the event should be canceled; otherwise, <c>false</c>.
		/// </value>
		public bool Cancel
		{
			// Starts false, so the change goes ahead unless some handler sets it to true; any
			// handler can set it, not only the last one called.
			get;
			set;
		}
	}
}
