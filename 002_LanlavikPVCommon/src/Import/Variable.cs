namespace Lanlavik.PV.Common.Import
{
    /// <summary>Codes of the import variables, one nested class per concept.</summary>
    public static class Variable
    {
        /// <summary>Variables of the equipment concept.</summary>
        public static class Equipment
        {
            /// <summary>The equipment's name (its association key joins the label and the farm group).</summary>
            public const string Name = "VAR_EQUIPMENT_NAME";
        }
    }
}
