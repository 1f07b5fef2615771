// Stand-in for the maker's framework class Lanlavik.Progiciel.Authentication.PasswordRulesHelper: checks a clear password against the password rules.
// The framework's rules are not in the checkout; this one asks for at least 8 characters with a letter and a digit.
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;

namespace Lanlavik.Progiciel.Authentication
{
    public static class PasswordRulesHelper
    {
        public const int MinimumLength = 8;

        public static BusinessResult CheckPasswordValue(string password)
        {
            BusinessResult result = new BusinessResult();
            if (string.IsNullOrEmpty(password) || password.Length < MinimumLength)
                result.Violations.Add(Data.FrameworkBusinessErrorKinds.DomainRef.InvalidPassword, BusinessViolationLevel.Error, ResourceTypes.CoreResource, "Startup.Errors.PasswordTooShort");
            else if (!password.Any(char.IsLetter) || !password.Any(char.IsDigit))
                result.Violations.Add(Data.FrameworkBusinessErrorKinds.DomainRef.InvalidPassword, BusinessViolationLevel.Error, ResourceTypes.CoreResource, "Startup.Errors.PasswordLettersAndDigits");

            return result;
        }
    }
}
