// Stand-in for the maker's framework helper Lanlavik.Data.BusinessHelper: shared business checks of input values.
using System;
using System.Net.Mail;

namespace Lanlavik.Data
{
    public static class BusinessHelper
    {
        /// <summary>
        /// Checks an e-mail address: a violation of the given level when the address is not of the form name@domain,
        /// or when it is empty and <paramref name="isRequired"/> is set. The result is never null.
        /// </summary>
        public static void CheckEmail(string email, out BusinessResult businessResult, BusinessViolationLevel level = BusinessViolationLevel.Error, bool isRequired = false)
        {
            businessResult = new BusinessResult();
            if (string.IsNullOrWhiteSpace(email))
            {
                if (isRequired)
                    businessResult.Violations.Add(BusinessErrorKinds.FieldRef.Required, level);
                return;
            }

            bool valid;
            try
            {
                var address = new MailAddress(email);
                valid = address.Address == email.Trim() && address.Host.Contains('.', StringComparison.Ordinal);
            }
            catch (FormatException)
            {
                valid = false;
            }

            if (!valid)
                businessResult.Violations.Add(BusinessErrorKinds.FieldRef.InputFormat, level);
        }
    }
}
