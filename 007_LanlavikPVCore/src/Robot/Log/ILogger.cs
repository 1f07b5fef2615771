/*
 * Minimal logging contract taking one message string per call.
 */
namespace Lanlavik.PV.Core.Robot.Log
{
  public interface ILogger
  {
    void Log(string message);
  }
}
