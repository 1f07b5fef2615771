namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Mode d'affichage d'une action
	/// </summary>
	public enum ActionViewMode
	{
		/// <summary>
		/// Default is 0, which is also the value of an unset field.
		/// </summary>
		Default = 0,
		Tracker = 1,
		Normal = 2
	}
}
