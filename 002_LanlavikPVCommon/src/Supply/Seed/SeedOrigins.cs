namespace Lanlavik.PV.Common.Supply.Seed
{
    /// <summary>
    /// The origin of a seed: a row of PV_System.SeedOrigin, its number the row's id (0, stored as NULL, when the origin is
    /// not given). The first commit names no member; the rows' ids other than 0 are carried as numbers.
    /// </summary>
    public enum SeedOrigins
    {
        None = 0
    }
}
