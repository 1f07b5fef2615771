/*
 * Holds one lazily built ObjectDescription per settings kind, each describing a UINotifier typed
 * by that kind's event-args class and created with ObjectScope.Workstation. Each public getter
 * checks its own private static field, builds the description on first access and then hands back
 * the stored instance. The seven getters share no state and need no call order. The file also
 * defines the event-args class carried by the unit settings notifier.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
	#region Settings notifier descriptions

	/// <summary>
	/// Static and never instantiated: callers reach a notifier description by naming the property
	/// for its settings kind, for example UnitSettingsNotifierDescription for unit settings
	/// changes.
	/// </summary>
	public static class SettingsNotifierDescriptions
	{
		#region Methods

		/// <summary>Gets the actions settings notifier description.</summary>
		public static ObjectDescription<UINotifier<ActionSettingsNotifierEventArgs>> ActionSettingsNotifierDescription
		{
			get
			{
				// A null field means this getter has not run yet, so the description is built
				// here. Later calls skip the branch and return the same object, so every caller
				// that reads this property after the first read gets that one description.
				if (_actionSettingsNotifierDescription == null)
					_actionSettingsNotifierDescription = new ObjectDescription<UINotifier<ActionSettingsNotifierEventArgs>>(ObjectScope.Workstation);
				return _actionSettingsNotifierDescription;
			}
		}

		/// <summary>Gets the diagnosis settings notifier description.</summary>
		public static ObjectDescription<UINotifier<DiagnosisSettingsNotifierEventArgs>> DiagnosisSettingsNotifierDescription
		{
			get
			{
				if (_diagnosisSettingsNotifierDescription == null)
					_diagnosisSettingsNotifierDescription = new ObjectDescription<UINotifier<DiagnosisSettingsNotifierEventArgs>>(ObjectScope.Workstation);
				return _diagnosisSettingsNotifierDescription;
			}
		}

		/// <summary>Gets the botanicalSpecies settings notifier description.</summary>
		public static ObjectDescription<UINotifier<BotanicalSpeciesSettingsNotifierEventArgs>> BotanicalSpeciesSettingsNotifierDescription
		{
			get
			{
				if (_botanicalSpeciesSettingsNotifierDescription == null)
					_botanicalSpeciesSettingsNotifierDescription = new ObjectDescription<UINotifier<BotanicalSpeciesSettingsNotifierEventArgs>>(ObjectScope.Workstation);
				return _botanicalSpeciesSettingsNotifierDescription;
			}
		}

		/// <summary>Gets the plots settings notifier description.</summary>
		public static ObjectDescription<UINotifier<PlotSettingsNotifierEventArgs>> PlotSettingsNotifierDescription
		{
			get
			{
				if (_plotSettingsNotifierDescription == null)
					_plotSettingsNotifierDescription = new ObjectDescription<UINotifier<PlotSettingsNotifierEventArgs>>(ObjectScope.Workstation);
				return _plotSettingsNotifierDescription;
			}
		}

		/// <summary>Gets the unit settings notifier description.</summary>
		public static ObjectDescription<UINotifier<UnitSettingsNotifierEventArgs>> UnitSettingsNotifierDescription
		{
			get
			{
				if (_unitSettingsNotifierDescription == null)
					_unitSettingsNotifierDescription = new ObjectDescription<UINotifier<UnitSettingsNotifierEventArgs>>(ObjectScope.Workstation);
				return _unitSettingsNotifierDescription;
			}
		}

		/// <summary>Gets the input map settings notifier description.</summary>
		public static ObjectDescription<UINotifier<InputMapSettingsNotifierEventArgs>> InputMapSettingsNotifierDescription
		{
			get
			{
				if (_inputMapSettingsNotifierDescription == null)
					_inputMapSettingsNotifierDescription = new ObjectDescription<UINotifier<InputMapSettingsNotifierEventArgs>>(ObjectScope.Workstation);
				return _inputMapSettingsNotifierDescription;
			}
		}

		/// <summary>Gets the input attraction settings notifier description.</summary>
		public static ObjectDescription<UINotifier<InputAttractionSettingsNotifierEventArgs>> InputAttractionSettingsNotifierDescription
		{
			get
			{
				if (_inputAttractionSettingsNotifierDescription == null)
					_inputAttractionSettingsNotifierDescription = new ObjectDescription<UINotifier<InputAttractionSettingsNotifierEventArgs>>(ObjectScope.Workstation);
				return _inputAttractionSettingsNotifierDescription;
			}
		}
		#endregion

		#region Fields

		/// <summary>
		/// Backing stores for the getters above, one per settings kind. They start null and are
		/// assigned only inside their matching getter, and nothing in this class resets them.
		/// </summary>
		private static ObjectDescription<UINotifier<ActionSettingsNotifierEventArgs>> _actionSettingsNotifierDescription;
		private static ObjectDescription<UINotifier<DiagnosisSettingsNotifierEventArgs>> _diagnosisSettingsNotifierDescription;
		private static ObjectDescription<UINotifier<BotanicalSpeciesSettingsNotifierEventArgs>> _botanicalSpeciesSettingsNotifierDescription;
		private static ObjectDescription<UINotifier<PlotSettingsNotifierEventArgs>> _plotSettingsNotifierDescription;
		private static ObjectDescription<UINotifier<UnitSettingsNotifierEventArgs>> _unitSettingsNotifierDescription;
		private static ObjectDescription<UINotifier<InputMapSettingsNotifierEventArgs>> _inputMapSettingsNotifierDescription;
		private static ObjectDescription<UINotifier<InputAttractionSettingsNotifierEventArgs>> _inputAttractionSettingsNotifierDescription;
		#endregion

	}
	#endregion
	#region SettingsNotifierEventArgs (Classes)

	/// <summary>
	/// Specializes SettingsNotifierEventArgs for UnitSettings so UnitSettingsNotifierDescription
	/// can type its UINotifier. It is sealed, adds no members and has only a parameterless
	/// constructor, so any payload it carries comes from the generic base.
	/// </summary>
	public sealed class UnitSettingsNotifierEventArgs : SettingsNotifierEventArgs<UnitSettings>
	{

		#region Constructors, destructor


		/// <summary>
		///  Constructor.
		/// </summary>
		public UnitSettingsNotifierEventArgs()
		{
		}
		#endregion
	}
	#endregion
}
