namespace Lanlavik.PV.Common.Third
{
    /// <summary>Juridical status of a third (PV_System.JuridicalStatus).</summary>
    public enum JuridicalStatusKinds
    {
        None = 0,

        /// <summary>No juridical status read (the column is null).</summary>
        N = None,
        /// <summary>The import's names of no juridical status (an association to none is not saved).</summary>
        Unknown = None,
        Undefined = None
    }
}
