namespace Lanlavik.PV.Common.Third
{
    /// <summary>Juridical status of a third (PV_System.JuridicalStatus).</summary>
    public enum JuridicalStatusKinds
    {
        None = 0
    }
}
