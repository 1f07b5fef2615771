/*
 * Gives Warning value semantics and a text form: ToString produces "Warning { Code = ..., Message
 * = ... }" through PrintMembers, and equality and hashing both use the code and message with
 * case-sensitive ordinal comparison, so equal warnings hash alike.
 */
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Shared.ErrorHandler;

public readonly partial struct Warning
{
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(nameof(Warning));
        stringBuilder.Append(" { ");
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
        builder.Append((object)Message);
        // Always true, so ToString always adds a space before the closing brace.
        return true;
    }
    public static bool operator !=(Warning left, Warning right) => !(left == right);


    public static bool operator ==(Warning left, Warning right) => left.Equals(right);

    /// <summary>
    /// Same multiply-and-add scheme as Error, over two fields; a null field hashes to 0.
    /// </summary>
    public override int GetHashCode() => (EqualityComparer<string>.Default.GetHashCode(this._code) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this._message);


    public override bool Equals(object obj) => obj is Warning other && this.Equals(other);

    public bool Equals(Warning other) => EqualityComparer<string>.Default.Equals(this._code, other._code) && EqualityComparer<string>.Default.Equals(this._message, other._message);

}
