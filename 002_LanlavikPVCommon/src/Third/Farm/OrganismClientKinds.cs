namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Kinds of client of an organism: with or without the advice tool.</summary>
    public enum OrganismClientKinds
    {
        None = 0,
        ClientOad,
        ClientWithoutOad,

        /// <summary>A client of the advice tool (the farm group's customer id is an OAD customer's).</summary>
        OAD = ClientOad,

        /// <summary>A client of the smartphone tools only.</summary>
        Mobile = ClientWithoutOad,

        /// <summary>No client kind read (the column is null).</summary>
        N = None,

        /// <summary>The farm rules' names: a CAST client (number chosen) and an advice-tool client, both free to share a customer id.</summary>
        Cast = 3,
        Oad = ClientOad
    }
}
