// Stand-in for the maker's framework enum Lanlavik.WaitDialogMode: how a wait is shown (its dialog modal or not, with a
// progress bar or indeterminate, the job run on a thread of its own).
namespace Lanlavik
{
    public enum WaitDialogMode
    {
        Standard = 0,
        Simple = 1,
        Progress = 2,
        Indeterminate = 3,
        NonModal = 4,
        WithThread = 5,
        Fullscreen = 6,
        WithProgressBarOnly = 7,
        Determinated = Progress,
        Modeless = NonModal
    }
}
