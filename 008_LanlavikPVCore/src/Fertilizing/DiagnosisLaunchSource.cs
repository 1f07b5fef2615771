namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Origine du lancement d'un diagnostic
	/// </summary>
	public enum DiagnosisLaunchSource
	{
		/// <summary>
		/// Undefined is 0, which is also the value of an unset field.
		/// </summary>
		Undefined = 0,
		Automatic = 1,
		ByDiagCommand = 2
	}
}
