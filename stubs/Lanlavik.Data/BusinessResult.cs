// Stand-in for the maker's framework class Lanlavik.Data.BusinessResult: collects the violations of a business call.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data
{
    public enum BusinessViolationLevel
    {
        Error,
        Warning,
        Fatal
    }

    public class BusinessViolation
    {
        public BusinessViolation(int code, string message, BusinessViolationLevel level)
        {
            Code = code;
            Message = message;
            Level = level;
        }

        public int Code { get; }

        public string Message { get; }

        public BusinessViolationLevel Level { get; }

        /// <summary>The kind of the violation: the code it was added with (an HTTP status or a BusinessErrorKinds value).</summary>
        public int ErrorKind => Code;

        public override string ToString() => $"{Code}: {Message}";
    }

    public class BusinessResult
    {
        public BusinessViolationCollection Violations { get; } = new BusinessViolationCollection();

        public BusinessViolationCollection AllViolations() => Violations;

        // Errors and warnings are read through the AllErrors()/AllWarnings() extensions of Lanlavik.Data.Internal.
        public bool IsSuccess => !Violations.Any(v => v.Level != BusinessViolationLevel.Warning);

        public bool HasViolations() => Violations.Count > 0;

        public void AddError(int code, string message) => Violations.Add(new BusinessViolation(code, message, BusinessViolationLevel.Error));

        /// <summary>Adds a warning; <paramref name="args"/> fill the {0}, {1}... of the message.</summary>
        public BusinessViolation AddWarning(int code, string message, params string[] args)
        {
            var warning = new BusinessViolation(code, args is { Length: > 0 } ? string.Format(message, args) : message, BusinessViolationLevel.Warning);
            Violations.Add(warning);
            return warning;
        }

        public BusinessResult Merge(BusinessResult other)
        {
            if (other != null && !ReferenceEquals(other, this))
                Violations.AddRange(other.Violations);
            return this;
        }

        public void Clear() => Violations.Clear();

        public string GetAllViolationMessages() => string.Join(System.Environment.NewLine, Violations.Select(v => v.Message));
    }

    public class BusinessResult<T> : BusinessResult
    {
        public BusinessResult()
        {
        }

        public BusinessResult(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public bool IsSuccessAndNotNull => IsSuccess && Value != null;
    }
}
