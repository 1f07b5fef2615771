using System;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Names the wizard step to show (the import, export, migration, raster and mobile device wizards switch on it: "FileChoice",
    /// "Options", "Welcome"...).
    /// </summary>
    public class StepIdEventArgs : EventArgs
    {
        /// <summary>The id of the step (WizardStepId.Id).</summary>
        public string StepId { get; set; }
    }
}
