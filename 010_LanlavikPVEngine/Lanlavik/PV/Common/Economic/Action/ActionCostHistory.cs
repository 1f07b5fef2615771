namespace Lanlavik.PV.Common.Economic.Action
{
    /// <summary>
    /// One column of the action cost graph's comparison: the costs per kind of the support without the action and with
    /// it (History names the column), and their total (null when no kind has a cost).
    /// </summary>
    public class ActionCostHistory
    {
        public string History { get; set; }

        public decimal? OperationCost { get; set; }

        public decimal? FarmlaborCost { get; set; }

        public decimal? SupplyCost { get; set; }

        public decimal? EquipmentCost { get; set; }

        public decimal? TotalCost { get; set; }
    }
}
