/*
 * Immutable warning holding a code and a message; with a private constructor, instances are built
 * through Create, whose description becomes Message.
 */
using System;

namespace Lanlavik.PV.Shared.ErrorHandler
{
    public readonly partial struct Warning : IEquatable<Warning>
    {
        private readonly string _code;
        private readonly string _message;

        private Warning(string code, string message)
        {
            _code = code;
            _message = message;
        }

        public string Code => _code;
        public string Message => _message;

        public static Warning Create(string code, string description) => new(code, description);
    }
}
