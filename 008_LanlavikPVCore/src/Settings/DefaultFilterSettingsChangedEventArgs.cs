using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings {

	/// <summary>
	/// Arguments de l'évènement déclenché lors de la modification des filtres par défaut (lors du chargement des datafilters et lors de la sauvegarde des datafilters)
	/// </summary>
	public class DefaultFilterSettingsChangedEventArgs : EventArgs {
		/// <summary>
		/// Raised both when data filters are loaded and when they are saved.
		/// </summary>
		private DefaultFilterSettings _changedFilters;

		public DefaultFilterSettings ChangedFilters
		{
			get { return _changedFilters; }
			set { _changedFilters = value; }
		}
	}
}
