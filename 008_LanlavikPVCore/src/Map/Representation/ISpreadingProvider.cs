namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// How legend values are typed.
    /// </summary>
    public enum LegendValueTypes
	{
		String,
		Integer,
		// Names the supply, fertilizing and economic screens use; numbers chosen past the others.
		DateTime = 2,
		// The plot screen's name of a long text value (the number past the others).
		LongString = 3
	}
	
	/// <summary>
	/// What a legend entry totals: nothing, surface, length or a count of objects.
	/// </summary>
	public enum LegendTotalisationTypes
	{
		None,
		Surface,
		Length,
		Count
	}

}
