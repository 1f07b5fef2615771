using System;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Parameters of the duplication of an action (the action module's DuplicateAction): the action
    /// duplicated, whether the lookups of its values are loaded for the copy, and whether the duplication runs inside
    /// a save of its own (begun before, ended after) or is left to the caller's save (the duplication dialog's).
    /// </summary>
    public class DuplicateActionParams
    {
        /// <summary>Gets or sets the action duplicated.</summary>
        public Lanlavik.PV.Common.Action.Action DuplicatedAction { get; set; }

        /// <summary>Gets or sets whether the lookups of the action's values are loaded for the copy.</summary>
        public bool InitializeActionLookups { get; set; }

        /// <summary>Gets or sets whether a save is begun before the duplication.</summary>
        public bool BeginSave { get; set; }

        /// <summary>Gets or sets whether the duplication ends with a save.</summary>
        public bool EndSave { get; set; }
    }
}
