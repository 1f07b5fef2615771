namespace Lanlavik.PV.Common.Action
{
    /// <summary>An equipment used by an action; ProdFactId is the equipment's id.</summary>
    public class ActionEquipment : ActionProdFact<ActionSupportEquipment>
    {
        /// <summary>A deep copy with its shares on the plots, for the untouched copy of an action.</summary>
        public object Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }
    }
}
