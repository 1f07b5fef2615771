namespace Lanlavik.PV.Common.Farm
{
    /// <summary>A farm.</summary>
    public class Farm
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.Farm";
    }
}
