namespace Lanlavik.PV.Core.Settings
{
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Settings;

	/// <summary>
	/// <see cref="PlotSettings"/> notifier events arguments.
	/// </summary>
	public sealed class PlotSettingsNotifierEventArgs : SettingsNotifierEventArgs<PlotSettings>
	{
    }
}
