namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>The kinds of information a lookup is asked for, as data kinds of its filter.</summary>
    public static class InformationKind
    {
        /// <summary>The supplies used in operations (whatever their farm group).</summary>
        public const DataKinds UsedInOperation = DataKinds.UsedInOperation;
    }
}
