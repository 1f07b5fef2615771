namespace Lanlavik.PV.Common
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
        Oad = ClientOad,

        /// <summary>The farm view's kinds of an organism client: fixed and floating (complete, fixed, organism: the kind
        /// may be changed) or standard fixed (shown read only); numbers chosen.</summary>
        Complete_Fixed_Floating_Organism = 4,
        Fixed_Floating_Fixed = 5,
        Fixed_Floating_Organism = 6,
        Standard_Fixed = 7,
        /// <summary>The farm screen's kinds of the mobile-only clients: of the advice tool (its dedicated customer id), a
        /// farmer with the GPS tools only (no customer), and the two kinds leaving which keeps the customer id (numbers
        /// past the last).</summary>
        OADCustomer = 8,
        CanceledOutFarmer = 9,
        SaveFarmer = 10,
        OADAdvisor = 11
    }
}
