// Stand-in for the maker's framework class Lanlavik.Windows.Data.WizardStepId: the name of a step of a wizard (two ids of
// the same name are the same step).
namespace Lanlavik.Windows.Data
{
    public class WizardStepId
    {
        public WizardStepId(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override bool Equals(object obj) => obj is WizardStepId other && other.Id == Id;

        public override int GetHashCode() => Id?.GetHashCode() ?? 0;

        public override string ToString() => Id;

        public static bool operator ==(WizardStepId first, WizardStepId second) => Equals(first, second);

        public static bool operator !=(WizardStepId first, WizardStepId second) => !Equals(first, second);
    }

    /// <summary>A step a wizard went through.</summary>
    public class WizardStep
    {
        public WizardStep(WizardStepId id)
        {
            Id = id;
        }

        public WizardStepId Id { get; }
    }

    /// <summary>Asks whether a wizard command (next, previous, cancel, finish) may run: handlers set CanExecute.</summary>
    public class WizardCanExecuteEventArgs : System.EventArgs
    {
        public bool CanExecute { get; set; }
    }

    /// <summary>The wizard is finishing; a handler may cancel it.</summary>
    public class WizardFinishEventArgs : System.ComponentModel.CancelEventArgs
    {
    }
}
