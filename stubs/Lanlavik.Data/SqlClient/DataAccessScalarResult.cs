// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessScalarResult: the first value a command returned.
using System;
using System.Globalization;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessScalarResult : IDisposable
    {
        public DataAccessScalarResult(object value, BusinessResult businessResult)
        {
            CommandResult = value == DBNull.Value ? null : value;
            BusinessResult = businessResult;
        }

        public BusinessResult BusinessResult { get; }

        public object CommandResult { get; }

        public int? CommandResultAsInt => CommandResult == null ? null : Convert.ToInt32(CommandResult, CultureInfo.InvariantCulture);

        public long? CommandResultAsLong => CommandResult == null ? null : Convert.ToInt64(CommandResult, CultureInfo.InvariantCulture);

        public decimal? CommandResultAsDecimal => CommandResult == null ? null : Convert.ToDecimal(CommandResult, CultureInfo.InvariantCulture);

        public string CommandResultAsString => CommandResult == null ? null : Convert.ToString(CommandResult, CultureInfo.InvariantCulture);

        public Guid? CommandResultAsGuid => CommandResult == null ? null : CommandResult is Guid g ? g : Guid.Parse(CommandResult.ToString());

        public DateTime? CommandResultAsDateTime => CommandResult == null ? null : Convert.ToDateTime(CommandResult, CultureInfo.InvariantCulture);

        public static explicit operator int(DataAccessScalarResult result) => result.CommandResultAsInt.Value;

        public static explicit operator string(DataAccessScalarResult result) => result?.CommandResultAsString;

        public static explicit operator Guid?(DataAccessScalarResult result) => result?.CommandResultAsGuid;

        public override string ToString() => CommandResultAsString;

        public void Dispose() => GC.SuppressFinalize(this);
    }
}
