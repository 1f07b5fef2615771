namespace Lanlavik.PV.Common.Economic.Operation
{
    /// <summary>Settings of the operation prices list.</summary>
    public class OperationPriceSettings : Lanlavik.PV.Common.Settings.SettingsBase
    {
        /// <summary>Only the operations used in an action are listed.</summary>
        public bool IsFilteredOnUsedOperations { get; set; }
    }
}
