/*
 * Defines an immutable error value made of a code, a message and an ErrorType. The constructor is
 * private, so callers build instances through the shared NullValue or the static factories. Each
 * factory fixes the ErrorType and supplies a default code and text that callers may override.
 * Equality and formatting for these three parts live in the other half of the partial struct.
 */
using System;
using System.Text.Json.Serialization;

namespace Lanlavik.PV.Shared.ErrorHandler
{
    public readonly partial struct Error : IEquatable<Error>
    {
        public static readonly Error NullValue = new("Error.NullValue", "Null value was provided.", ErrorType.Failure);
        private readonly string _code;
        private readonly string _message;

        private Error(string code, string message, ErrorType errorType)
        {
            _code = code;
            _message = message;
            ErrorType = errorType;
        }

        public string Code => _code;
        public string Message => _message;
        /// <summary>
        /// Left out of JSON written with System.Text.Json, so serialized errors carry only Code and
        /// Message, although equality still compares ErrorType.
        /// </summary>
        [JsonIgnore]
        public ErrorType ErrorType { get; }

        public static Error Custom(string code, string description, ErrorType errorType) => new(code, description, errorType);

        public static Error Failure(string code = "Error.Failure", string description = "A failure has occured.") => new(code, description, ErrorType.Failure);

        public static Error Validation(string code = "Error.Validation", string description = "A validation error has occured.") => new(code, description, ErrorType.Validation);

        public static Error NotFound(string code = "Error.Not_Found", string description = "A 'Not Found' has occured.") => new(code, description, ErrorType.NotFound);

        /// <summary>
        /// The message is built from the arguments: propertyName "Order" and id "42" give "Order
        /// with id 42 does not exist.", and the code defaults to an empty string.
        /// </summary>
        public static Error NotFoundByIdWithGenericalMessage(string propertyName = "", string id = "", string code = "") => new(code, $"{propertyName} with id {id} does not exist.", ErrorType.NotFound);

        public static Error NotFoundWithGenericalMessage(string code = "") => new(code: code, message: "No information available.", errorType: ErrorType.NotFound);

        public static Error Conflict(string code = "Error.Conflict", string description = "A conflict error has occurred.") => new(code, description, ErrorType.Conflict);

        public static Error Business(string code = "Error.Business", string description = "A Business error has occurred.") => new(code, description, ErrorType.Business);

        public static Error Unauthorized(string code = "Error.Unauthorized", string description = "A unauthorized error has occurred.") => new(code, description, ErrorType.Unauthorized);

        public static Error Forbidden(string code = "Error.Forbidden", string description = "A forbidden error has occurred.") => new(code, description, ErrorType.Forbidden);
    }
}
