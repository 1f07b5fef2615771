namespace Lanlavik.PV.Core.LoadTest
{
    /// <summary>
    /// Entity of the load tests' launching screen: the screen keeps its state (test parameters, result) in its module.
    /// </summary>
    public class LoadTestLauncher
    {
    }
}
