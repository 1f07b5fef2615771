using System;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// What a screen opening the action input dialog gives it (IActionModal.PrepareActionModal): the mode (add, update,
    /// duplicate), the state the input module is put in, the operation kinds offered and the operation chosen first, the
    /// default filter, the dialog's title, the advice the action belongs to, the tab shown first, the action duplicated
    /// and how the diagnosis runs.
    /// </summary>
    public class ActionModalParameter
    {
        public ActionModes ActionMode { get; set; }

        public Lanlavik.State State { get; set; }

        public OperationKinds OperationKinds { get; set; }

        public Guid? DefaultOperationId { get; set; }

        public DefaultFilterSettings DefaultFilterSettings { get; set; }

        public string ActionFormTitle { get; set; }

        public Lanlavik.PV.Common.Advice.Advice Advice { get; set; }

        public ActionTabItem ActionTabItem { get; set; }

        public Action DuplicatedAction { get; set; }

        public DiagnosisParameters DiagnosisParameters { get; set; }
    }
}
