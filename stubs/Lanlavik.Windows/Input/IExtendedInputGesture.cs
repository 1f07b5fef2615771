// Stand-in for the maker's framework interface Lanlavik.Windows.Input.IExtendedInputGesture: a key gesture that runs a
// view command.
namespace Lanlavik.Windows.Input
{
    public interface IExtendedInputGesture
    {
        System.Windows.Input.InputGesture Gesture { get; }
    }
}
