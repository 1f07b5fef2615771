// Stand-in for the maker's framework interface Lanlavik.IWaitService: what shows the client's wait status and the progress
// of a long job (the steps done out of the maximum, a status message), and tells whether the user asked to stop it.
namespace Lanlavik
{
    public interface IWaitService
    {
        /// <summary>Whether a wait is under way (between Start and Stop).</summary>
        bool Active { get; }

        /// <summary>How many Start calls are under way (nested waits).</summary>
        int Deep { get; }

        /// <summary>The steps done.</summary>
        int Position { get; set; }

        /// <summary>The steps of the wait under way.</summary>
        int MaximumStep { get; }

        /// <summary>What the wait tells the user.</summary>
        object Status { get; set; }

        /// <summary>Starts a wait of maximumStep steps, under that title, with that status (a nested Start goes on in the wait under way).</summary>
        void Start(WaitDialogMode mode, WaitOptions options, int maximumStep, string title, object status);

        /// <summary>Ends the wait started last.</summary>
        void Stop();

        /// <summary>Moves on count steps.</summary>
        void Progress(int count);

        /// <summary>Moves on one step.</summary>
        void ProgressOne();

        /// <summary>Whether the user asked to stop the job.</summary>
        bool CheckCancel();

        /// <summary>Shows the wait status until as many <see cref="DisableWaitStatus"/> calls have been made.</summary>
        void EnableWaitStatus();

        /// <summary>Ends an <see cref="EnableWaitStatus"/>; the last one ends the wait status.</summary>
        void DisableWaitStatus();

        /// <summary>Shows the wait status until the dispatcher is idle again.</summary>
        void ShowWaitStatus();
    }

    /// <summary>How the wait is shown.</summary>
    public enum WaitDialogMode
    {
        Standard,
        Simple,
        Progress,
        Determinated,
        Indeterminate,
        Modeless,
        NonModal,
        Fullscreen,
        WithProgressBarOnly,
        WithThread
    }

    /// <summary>Options of a wait.</summary>
    [System.Flags]
    public enum WaitOptions
    {
        None = 0,
        Default = None,
        /// <summary>The progress shows the position.</summary>
        Position = 1,
        /// <summary>Shown only once the job lasts.</summary>
        StartDelayed = 2,
        /// <summary>The wait status stays until stopped.</summary>
        VisualWaitForEver = 4
    }
}
