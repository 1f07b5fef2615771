namespace Lanlavik.PV.Core.Source
{
    /// <summary>The columns the source DAL reads the sources by (the aliases of its query).</summary>
    internal static class ColumnNames
    {
        public const string Id = "Id";

        public const string Code = "Code";

        public const string Name = "Name";

        public const string SourceKindId = "SourceKindId";
    }
}
