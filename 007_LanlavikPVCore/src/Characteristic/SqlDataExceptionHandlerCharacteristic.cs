namespace Lanlavik.PV.Core.Characteristic
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.DalTools;

    /// <summary>
    /// Class SqlDataExceptionHandlerCharacteristic that handles SqlDataException with BusinessResult.
    /// </summary>
    public class SqlDataExceptionHandlerCharacteristic : SqlDataExceptionHandler<Lanlavik.PV.Common.Characteristic.Characteristic>
    {
    }
}
