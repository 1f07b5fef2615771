namespace Lanlavik.PV.Common
{
    /// <summary>The values the lookup entries' flags are stored with (IsReferential, IsVisible: 1 or 0).</summary>
    public static class DataCommonHelper
    {
        /// <summary>Where an entry comes from: the user's own data (0) or the referential (1), as the loads set IsReferential.</summary>
        public enum ReferentialFlag : short
        {
            Personal = 0,
            Referential = 1
        }

        /// <summary>Whether an entry is shown in the lists (IsVisible).</summary>
        public enum VisibilityFlag : short
        {
            Hidden = 0,
            Visible = 1
        }
    }
}
