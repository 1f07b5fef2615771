using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Authentication;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Security;
using Lanlavik.Security.Cryptography;

namespace Lanlavik.PV.Common.UserDirectory
{
    /// <summary>
    /// Rules dedicated to PVUser management.
    /// </summary>
    public class PVUserDirectoryRule
    {
        /// <summary>
        /// One to ninety characters, none of them a space.
        /// </summary>
        private const string _LogOn_90 = "^[^ ]{1,90}$";

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a user.
        /// </summary>
        /// <param name="userInfo">Details of user informations.</param>
        /// <param name="businessResult">User creation result.</param>        
        public void CheckUserRequiredFields(User userInfo, bool isFAHDeployment, BusinessResult businessResult, string readablePassword = null)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            // Every check below runs even if an earlier one fails, so all violations are collected
            // in one pass.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Check user lastname consistency
            CheckUserLastNameConsistency(userInfo, businessResult);

            // Check user firstname consistency
            CheckUserFirstNameConsistency(userInfo, businessResult);

            // Check login
            CheckUserLogOnConsistency(userInfo, businessResult);

            // Check the passwords validity and concordance
            CheckUserPasswordConsistency(userInfo, isFAHDeployment, businessResult, readablePassword);

            // Emails in Email_1 and/or Email_2
            CheckUserEmailConsistency(userInfo, businessResult);

            // Check informations of user
            if (userInfo.Domain == null)
            {
                // The domain violation is recorded on the result itself rather than on a property.
                businessResult.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.DomainIdNotFound, BusinessViolationLevel.Error, ResourceTypes.CoreResource, "Startup.Errors.DomainIdNotFound");
            }
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a login.
        /// </summary>
        /// <param name="userInfo">Details of user informations.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserLogOnConsistency(User userInfo, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            // Null and length checks come first so the regular expression never sees a null login.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Login must not be null or empty or too long
            if (string.IsNullOrEmpty(userInfo.Login) || userInfo.Login.Length > 90 || !Regex.IsMatch(userInfo.Login, _LogOn_90, RegexOptions.None, System.TimeSpan.FromMilliseconds(100)))
            {
                businessResult.EntitiesRef[userInfo].PropertiesRef["Login"]
                                    .Violations.Add(
                                                        FrameworkBusinessErrorKinds.DomainRef.InvalidLogOn,
                                                        BusinessViolationLevel.Error,
                                                        ResourceTypes.CoreResource,
                                                        "Startup.Errors.InvalidLogin"
                                                    );
            }
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a login.
        /// </summary>
        /// <param name="userLogOn">User login to verify.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserLogOnConsistency(string userLogOn, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // A temporary user carries the login so the same rule and violation key are used as
            // for a full entry.
            var userInfo = new User()
            {
                Login = userLogOn
            };

            CheckUserLogOnConsistency(userInfo, businessResult);
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a password.
        /// </summary>
        /// <param name="userInfo">Details of user informations.</param>
        /// <param name="businessResult">User creation informations.</param>
        public static void CheckUserPasswordConsistency(User userInfo, bool isFAHDeployment, BusinessResult businessResult, string readablePassword)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // A non-null readable password takes priority and the stored password is then not
            // checked.
            if (readablePassword != null)
            {
                // The masked placeholder means the password was left unchanged, so no rule is
                // applied.
                if (!readablePassword.Equals("******"))
                {
                    BusinessResult passwordRuleResult = PasswordRulesHelper.CheckPasswordValue(readablePassword);
                    if (!passwordRuleResult.IsSuccess)
                    {
                        // Each rule violation is copied with its own level and message under the
                        // ReadablePassword property.
                        foreach (BusinessViolation pRRViolation in passwordRuleResult.Violations)
                        {
                            businessResult.EntitiesRef[userInfo].PropertiesRef["ReadablePassword"]
                                                                                    .Violations.Add(
                                                                                                        FrameworkBusinessErrorKinds.DomainRef.InvalidPassword,
                                                                                                        pRRViolation.Level,
                                                                                                        pRRViolation.ResourceType,
                                                                                                        pRRViolation.Message
                                                                                                    );
                        }
                    }
                }
            }
            // CryptedPassword test
            else if (isFAHDeployment)
            {
                // The password is required
                if (IsEmptyPasswordOnSecureString(userInfo.Password))
                {
                    // Only in this deployment mode is a missing stored password an error.
                    businessResult.EntitiesRef[userInfo].PropertiesRef["ReadablePassword"]
                                                            .Violations.Add(
                                                                                FrameworkBusinessErrorKinds.DomainRef.InvalidPassword,
                                                                                BusinessViolationLevel.Error,
                                                                                ResourceTypes.CoreResource,
                                                                                "Startup.Errors.InvalidPassword"
                                                                            );
                }
            }
        }

        private static bool IsEmptyPasswordOnSecureString(string password)
        {
            // Null and empty both count as no password.
            if (password.IsNullOrEmpty())
            {
                return true;
            }

            // Also treats a stored value equal to the encoding of an empty string as empty.
            return PasswordHelper.CheckPassword(PasswordHelper.CryptPassword(""), PasswordHelper.EncodePassword(password));
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a password.
        /// </summary>
        /// <param name="password">password to test</param>
        /// <param name="businessResult">User creation informations.</param>
        public static void CheckUserPasswordConsistency(string password, bool isFAHDeployment, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            var user = new User()
            {
                Password = password
            };

            // Null readable password forces the stored-password branch.
            CheckUserPasswordConsistency(user, isFAHDeployment, businessResult, null);
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a password confirmation.
        /// </summary>
        /// <param name="userInfo">Details of user informations.</param>
        /// <param name="password">Password.</param>
        /// <param name="passwordConfirmation">Confirmation of password.</param>
        /// <param name="businessResult">User creation informations.</param>
        public static void CheckUserPasswordConfirmation(User userInfo, string password, string passwordConfirmation, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Rule checks apply to the confirmation only when something was typed.
            if (!string.IsNullOrEmpty(passwordConfirmation))
            {
                BusinessResult passwordRuleResult = PasswordRulesHelper.CheckPasswordValue(passwordConfirmation);
                if (!passwordRuleResult.IsSuccess)
                {
                    foreach (BusinessViolation pRRViolation in passwordRuleResult.Violations)
                    {
                        businessResult.EntitiesRef[userInfo].PropertiesRef["ReadablePasswordConfirmation"]
                                                                .Violations.Add(
                                                                                    FrameworkBusinessErrorKinds.DomainRef.InvalidPassword,
                                                                                    pRRViolation.Level,
                                                                                    pRRViolation.ResourceType,
                                                                                    pRRViolation.Message
                                                                                );
                    }
                }
            }

            // Passwords must be indentical and not empty
            if (!string.IsNullOrEmpty(password) ||
                !string.IsNullOrEmpty(passwordConfirmation))
            {
                // Fires when exactly one field is filled or both differ; both empty passes.
                if (string.IsNullOrEmpty(password) ||
                    string.IsNullOrEmpty(passwordConfirmation) ||
                    !password.Equals(passwordConfirmation))
                {
                    // The mismatch is reported on ReadablePassword, not on the confirmation field.
                    businessResult.EntitiesRef[userInfo].PropertiesRef["ReadablePassword"]
                        .Violations.Add(
                                            FrameworkBusinessErrorKinds.DomainRef.WrongPasswordConfirmation,
                                            BusinessViolationLevel.Error,
                                            ResourceTypes.CoreResource,
                                            "Startup.Errors.WrongPasswordConfirmation"
                                        );
                }
            }
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a user first name.
        /// </summary>
        /// <param name="userInfo">Details of user informations.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserFirstNameConsistency(User userInfo, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // User first name must not be too long
            if (!string.IsNullOrEmpty(userInfo.FirstName) && userInfo.FirstName.Length > 30)
            {
                businessResult.EntitiesRef[userInfo].PropertiesRef["FirstName"]
                    .Violations.Add(
                                        BusinessErrorKindsPV.FieldRef.Required,
                                        BusinessViolationLevel.Error,
                                        ResourceTypes.CoreResource,
                                        "Startup.DomainInitialization.EmptyFirstNameError"
                                    );
            }
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a user first name.
        /// </summary>
        /// <param name="firstName">User first name to verify.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserFirstNameConsistency(string firstName, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            var userInfo = new User()
            {
                FirstName = firstName
            };

            CheckUserFirstNameConsistency(userInfo, businessResult);
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a user last name.
        /// </summary>
        /// <param name="userInfo">Details of user informations.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserLastNameConsistency(User userInfo, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // User last name must not be null or empty
            if (string.IsNullOrEmpty(userInfo.LastName) || userInfo.LastName.Length > 50)
            {
                businessResult.EntitiesRef[userInfo].PropertiesRef["LastName"]
                    .Violations.Add(
                                        BusinessErrorKindsPV.FieldRef.Required,
                                        BusinessViolationLevel.Error,
                                        ResourceTypes.CoreResource,
                                        "Startup.DomainInitialization.EmptyLastNameError"
                                    );
            }
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a user last name.
        /// </summary>
        /// <param name="lastName">User last name to verify.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserLastNameConsistency(string lastName, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            var userInfo = new User()
            {
                LastName = lastName
            };

            CheckUserLastNameConsistency(userInfo, businessResult);
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a user email.
        /// </summary>
        /// <param name="userInfo">Details of user informations.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserEmailConsistency(User userInfo, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Email is optional and only its length, up to 90 characters, is checked.
            if (!string.IsNullOrEmpty(userInfo.Email) && userInfo.Email.Length > 90)
            {
                businessResult.EntitiesRef[userInfo].PropertiesRef["Email"]
                    .Violations.Add(
                                        BusinessErrorKindsPV.FieldRef.Required,
                                        BusinessViolationLevel.Error,
                                        ResourceTypes.CoreResource,
                                        "Startup.Errors.InvalidMail"
                                    );
            }
        }

        /// <summary>
        /// Controls the consistency of rules concerning the entry of a user email.
        /// </summary>
        /// <param name="email">User email to verify.</param>
        /// <param name="businessResult">User creation informations.</param>
        public void CheckUserEmailConsistency(string email, BusinessResult businessResult)
        {
            // Parameter
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            var userInfo = new User()
            {
                Email = email
            };

            CheckUserEmailConsistency(userInfo, businessResult);
        }
    }
}
