using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>Spanish field-notebook (cuaderno) data of an action: the good practices followed.</summary>
    public class CuadernoAction
    {
        /// <summary>A deep copy (as the action's own), for a generated or split action.</summary>
        public CuadernoAction Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }

        public List<short> GoodPracticeIds { get; set; }

        public DateTime? ValidationDate { get; set; }

        public string ValidationComment { get; set; }

        public bool ValidationConfirmation { get; set; }

        public bool ContractValidation { get; set; }

        public bool Validation { get; set; }

        public DateTime? DryingDate { get; set; }

        public DateTime? FloodingDate { get; set; }
    }
}
