using Lanlavik.Data;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot
{
  /// <summary>
  /// Describes the data manipulator behavior.
  /// </summary>
  public interface IDataManipulator
  {
    /// <summary>
    /// Result.
    /// </summary>
    BusinessResult BR { get; set; }

    /// <summary>
    /// Logger.
    /// </summary>
    ILogger Logger { get; set; }

    /// <summary>
    /// Adds data.
    /// </summary>
    /// <param name="count">Count.</param>
    void Add(int count);

    /// <summary>
    /// Updates data.
    /// </summary>
    /// <param name="count">Count.</param>
    void Update(int count);

    /// <summary>
    /// Deletes data.
    /// </summary>
    /// <param name="count">Count.</param>
    void Delete(int count);
  }
}
