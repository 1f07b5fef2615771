/*
 * Gathers the column names that animal category reads use as string constants, each value equal to
 * its own name. A misspelled constant therefore fails to compile instead of failing a lookup at
 * run time.
 */
namespace Lanlavik.PV.Common.List.AnimalCategory
{
    /// <summary>The column names of PV.AnimalCategory as the animal category loads read them.</summary>
    public static class AnimalCategoryColumns
    {
        /// <summary>
        /// Each value must match its column name exactly. Because these are const, their values are
        /// copied into callers at compile time, so changing one requires those callers to be
        /// rebuilt.
        /// </summary>
        public const string Id = "Id";
        public const string Name = "Name";
        public const string AnimalCategoryKindId = "AnimalCategoryKindId";
        public const string LivestockKindId = "LivestockKindId";
        public const string N = "N";
        public const string NManageable = "NManageable";
        public const string P = "P";
        public const string K = "K";
        public const string LivestockUnit = "LivestockUnit";
        public const string IsNManageableUsed = "IsNManageableUsed";
        public const string IsLocked = "IsLocked";
        public const string IsVisible = "IsVisible";
        public const string NationalId = "NationalId";
        public const string MilkProduction = "MilkProduction";
        public const string TotalConcentrate = "TotalConcentrate";
    }
}
