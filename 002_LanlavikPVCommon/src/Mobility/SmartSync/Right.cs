namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>
    /// A smartphone user's right on a kind of supply: the settings sent to the phone say Consultation (read), ContributionRepository
    /// (read, and add from the referential) or Creation (create); the phone's referential searches send READ or READ_WRITE.
    /// </summary>
    public enum Right
    {
        NONE = 0,
        Consultation = 1,
        ContributionRepository = 2,
        Creation = 3,
        READ = Consultation,
        READ_WRITE = ContributionRepository
    }
}
