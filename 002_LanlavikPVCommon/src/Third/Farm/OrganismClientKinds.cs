namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Kinds of client of an organism: with or without the advice tool.</summary>
    public enum OrganismClientKinds
    {
        None = 0,
        ClientOad,
        ClientWithoutOad
    }
}
