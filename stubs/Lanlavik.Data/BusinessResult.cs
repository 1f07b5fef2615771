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

        public override string ToString() => $"{Code}: {Message}";
    }

    public class BusinessResult
    {
        public BusinessViolationCollection Violations { get; } = new BusinessViolationCollection();

        public BusinessViolationCollection AllViolations() => Violations;

        public IEnumerable<BusinessViolation> AllErrors => Violations.Where(v => v.Level != BusinessViolationLevel.Warning);

        public IEnumerable<BusinessViolation> AllWarnings => Violations.Where(v => v.Level == BusinessViolationLevel.Warning);

        public bool IsSuccess => !AllErrors.Any();

        public bool HasViolations() => Violations.Count > 0;

        public void AddError(int code, string message) => Violations.Add(new BusinessViolation(code, message, BusinessViolationLevel.Error));

        public void AddWarning(int code, string message) => Violations.Add(new BusinessViolation(code, message, BusinessViolationLevel.Warning));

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
