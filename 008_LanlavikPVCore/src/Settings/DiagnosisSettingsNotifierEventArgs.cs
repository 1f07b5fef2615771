namespace Lanlavik.PV.Core.Settings
{
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Settings;

	/// <summary>
	/// <see cref="DiagnosisSettings"/> notifier events arguments.
	/// </summary>
	public sealed class DiagnosisSettingsNotifierEventArgs : SettingsNotifierEventArgs<DiagnosisSettings>
	{
	}
}
