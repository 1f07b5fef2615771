namespace Lanlavik.PV.Common.Right
{
    /// <summary>Kinds of a technical right, as flags.</summary>
    [System.Flags]
    public enum TechnicalRightKinds
    {
        None = 0,
        Read = 1,
        Write = 2,
        AddFromReferential = 4,
        Aggregation = 8,
        ManageAccess = 16,
        ReadOnlyAccess = 32,
        ReadWriteAccess = 64,
        TransmitOnly = 128,
        PersonalLicence = 256,
        PersonalInitialization = 512,
        FromPersonalLicenceActivity = 1024,
        /// <summary>A limit on the data a role loads, and on the data it modifies (technical role rights with a value and a
        /// maximum); numbers chosen.</summary>
        LoadLimit = 2048,
        ModificationLimit = 4096
    }
}
