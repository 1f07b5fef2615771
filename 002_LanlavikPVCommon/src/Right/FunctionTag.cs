namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Ids of the functions (rights) the farm labor price screen and its print ask the function manager for by name.
    /// </summary>
    public static class FunctionTag
    {
        /// <summary>The farm labors' input (their worksite hours): the function whose farm group display info the farm labor
        /// service reads ("21").</summary>
        public const string ThirdInputFarmLaborSaisieHeuresChantiers = "21";
    }
}
