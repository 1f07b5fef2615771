#if PocketPC
using OpenNETCF.Text;
#else
#endif
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Parser
{
    using Lanlavik.PV.Engine.Fertilizing;

    public enum BinaryOperator
    {
        Add,
        Substract,
        Mult,
        Div,
        And,
        Or,
        Equal,
        Diff,
        Greater,
        Lower,
        LowerOrEqual,
        GreaterOrEqual,
        Max,
        Min,
        Power,
        IsNull
	}

    public enum UnaryOperator
    {
        Not,
        Minus,
        Abs,
        Exp
	}

    public enum NodeType
    {
        UnKnow,
        BinaryNode,
        UnaryNode,
        ConditionalNode,
        ConstantNode,
        VariableNode,
        TableNode,
        ListNode,
        ValueListNode,
        PeriodNode
    }
}
