/*
 * Gives Error value semantics and a text form: ToString wraps PrintMembers output as "Error { Code
 * = ..., Message = ..., ErrorType = ... }", while both operators, both Equals overloads and
 * GetHashCode use the same three parts, so equal errors also hash alike.
 */
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Shared.ErrorHandler;

public readonly partial struct Error
{
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(nameof(Error));
        stringBuilder.Append(" { ");
        // PrintMembers always returns true, so a space is always added before the closing brace.
        if (this.PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Code = ");
        builder.Append((object)Code);
        builder.Append(", Message = ");
        // A null message, as in default(Error), appends nothing here.
        builder.Append((object)Message);
        builder.Append(", ErrorType = ");
        builder.Append(ErrorType.ToString());
        return true;
    }
    public static bool operator !=(Error left, Error right) => !(left == right);
       

    public static bool operator ==(Error left, Error right) => left.Equals(right);

    /// <summary>
    /// Combines the three hashes by multiplying and adding; overflow wraps in the default unchecked
    /// context, and a null string hashes to 0.
    /// </summary>
    public override int GetHashCode() => (((EqualityComparer<string>.Default.GetHashCode(this._code) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this._message)) * -1521134295 )+ EqualityComparer<ErrorType>.Default.GetHashCode(this.ErrorType);


    public override bool Equals(object obj) => obj is Error other && this.Equals(other);

    /// <summary>
    /// String parts compare case-sensitively and ordinally, so "Error.X" and "error.x" are
    /// different errors.
    /// </summary>
    public bool Equals(Error other) =>
                EqualityComparer<string>.Default.Equals(this._code, other._code)
                && EqualityComparer<string>.Default.Equals(this._message, other._message)
                && EqualityComparer<ErrorType>.Default.Equals(this.ErrorType, other.ErrorType);

}
