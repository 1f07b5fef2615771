namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Error kinds of the merge of farm groups (numbers chosen past the others).</summary>
        public static class Merge
        {
            /// <summary>The merge was partial: the violation's message gives the number of farm groups merged.</summary>
            public const int NumberMerged = 41001;
        }
    }
}
