// Stand-in for the GOLD parser engine's enum GOLD.ParseMessage: what one call of Parser.Parse() met.
namespace GOLD
{
    public enum ParseMessage
    {
        TokenRead = 0,
        Reduction = 1,
        Accept = 2,
        NotLoadedError = 3,
        LexicalError = 4,
        SyntaxError = 5,
        GroupError = 6,
        InternalError = 7,
        CommentError = GroupError
    }
}
