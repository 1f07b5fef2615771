using System.Collections.Generic;

namespace Lanlavik.PV.Common.Robot.DataManipulator
{
    /// <summary>
    /// Service of the data manipulation robot.
    /// </summary>
    public interface IDataManipulatorService
    {
        Lanlavik.Data.BusinessResult Execute(IEnumerable<DataManipulatorParam> parameters);
    }
}
