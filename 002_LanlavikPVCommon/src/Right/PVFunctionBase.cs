namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Base of the product's functions (rights): the names of the entity properties a function's rights are checked on
    /// (the farm group a supply belongs to, whose violations the screens put on that property).
    /// </summary>
    public abstract class PVFunctionBase
    {
        /// <summary>The name of the farm group property of an entity.</summary>
        public const string FarmGroupIdName = "FarmGroupId";
    }
}
