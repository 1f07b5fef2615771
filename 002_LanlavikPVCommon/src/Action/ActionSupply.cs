using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A supply (product) applied by an action; ProdFactId is the supply's id.</summary>
    public class ActionSupply : ActionProdFact<ActionSupportSupply>
    {
        public List<Guid> ActionSupplyBatchNumberIds { get; set; } = new List<Guid>();

        /// <summary>Thousand-grain weight (seeds).</summary>
        public decimal? Pmg { get; set; }

        public Guid? TargetId { get; set; }

        public Guid? TreatmentKindId { get; set; }

        public string Comment { get; set; }

        public short? FertilizerApplicationMethodId { get; set; }

        public string R10Waste { get; set; }

        public bool? SludgeApplication { get; set; }

        public Guid? ProducerId { get; set; }

        public short? TreatmentOriginId { get; set; }

        public DateTime? TreatmentDate { get; set; }

        public short? EffluentTreatmentId { get; set; }

        public int? DelayAfterApplication { get; set; }

        /// <summary>Key of the target (phyto use, crop, target) the supply is applied against.</summary>
        public EntityKey ActionSupplyTargetId { get; set; }

        /// <summary>The supply's shares on the plots of the action (its ActionSupportProdFacts).</summary>
        public ActionSupportProdFactCollection<ActionSupportSupply> ActionSupportSupplies
        {
            get { return ActionSupportProdFacts; }
            set { ActionSupportProdFacts = value; }
        }

        public int? SupportOrder { get; set; }

        /// <summary>A deep copy of the supply with its shares on the plots, as the import fills the treatment kinds of
        /// the copies and leaves the given supplies as they are.</summary>
        public object Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }
    }
}
