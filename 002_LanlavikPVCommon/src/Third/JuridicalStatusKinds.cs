namespace Lanlavik.PV.Common.Third
{
    /// <summary>Juridical status of a third (PV_System.JuridicalStatus).</summary>
    public enum JuridicalStatusKinds
    {
        None = 0,

        /// <summary>No juridical status read (the column is null).</summary>
        N = None
    }
}
