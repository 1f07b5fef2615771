namespace Lanlavik.PV.Core.Economic.Supply.Entities
{
    /// <summary>The farm table (PV.Farm) as the supply entry rules name its columns: they pass the name of its farm id
    /// column (nameof) when they look up the farm groups of the entries' farms. It stands beside the rules, where
    /// the aliases named Entities of other folders (Action, Wanaka) do not see it.</summary>
    public class Farm
    {
        public System.Guid FarmId { get; set; }
    }
}
