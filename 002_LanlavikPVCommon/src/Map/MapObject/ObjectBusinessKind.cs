namespace Lanlavik.PV.Common.Map.MapObject
{
    /// <summary>The business kind of a map object.</summary>
    public class ObjectBusinessKind
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.ObjectBusinessKind";
    }
}
