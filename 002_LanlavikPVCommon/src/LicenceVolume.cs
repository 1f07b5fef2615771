namespace Lanlavik.PV.Common
{
    /// <summary>Volumes a licence counts.</summary>
    public enum LicenceVolume
    {
        NONE,
        FARMNUMBER,
        COMPANYUSERNUMBER,
        FARMUSERNUMBER,

        // The names the used-volume check (CheckUsedVolumePV) gives the same counts.
        /// <summary>The company users (collaborators).</summary>
        Collaborator = COMPANYUSERNUMBER,
        /// <summary>The farm labourers with a user.</summary>
        Farm = FARMUSERNUMBER,
        /// <summary>The farms (exploitations).</summary>
        Exploitation = FARMNUMBER
    }
}
