/*
 * Walks an expression tree and computes its value. Each visit override evaluates one kind of node
 * and leaves its result in the single _currentValue field. Operators therefore evaluate a child,
 * copy _currentValue into a local, then evaluate the next child, which overwrites the field.
 * EvaluateNode starts the walk from the root and returns whatever the last visit stored. Values
 * are boxed as string, bool, decimal, DateTime, List<string> or null, and operators pick a branch
 * from each child's declared NodeValueType, not from the runtime value. Variable and table lookups
 * go through the BellatroFertiEngine given to the constructor, and most arithmetic and ordering
 * operators treat a null operand as 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Engine.Parser
{
    /// <summary>
    /// Tree evaluator built on the Visitor base: the visit overrides return nothing and communicate
    /// only through _currentValue, so the order in which children are visited decides which value
    /// each step sees.
    /// </summary>
    public class Evaluator : Visitor
    {
        /// <summary>
        /// Result of the most recently visited node. Each visit overwrites it, so a caller must
        /// copy it into a local before visiting another child. One instance holds one such value at
        /// a time.
        /// </summary>
        private object _currentValue;
        /// <summary>
        /// Source for variable and table values. It is set once in the constructor and used only by
        /// VisitVariableNode and VisitTableNode.
        /// </summary>
        private readonly BellatroFertiEngine _bellatroFertiEngine;

        public Evaluator(BellatroFertiEngine bellatroFertiEngine)
        {
            _bellatroFertiEngine = bellatroFertiEngine;
        }

        /// <summary>
        /// Visits the root, which recursively visits its children, then returns the value the root
        /// left behind. A second call on the same instance replaces the previous result.
        /// </summary>
        public object EvaluateNode(Node node)
        {
            VisitNode(node);
            return _currentValue;
        }

        /// <summary>
        /// Unboxes the constant's stored value into the type its NodeValueType declares. A Value
        /// whose runtime type does not match the declared type makes the cast throw
        /// InvalidCastException, and a NodeValueType outside these four cases throws.
        /// </summary>
        protected override void VisitConstantNode(ConstantNode constantNode)
        {
            switch (constantNode.NodeValueType)
            {
                case NodeValueType.Alpha:
                    _currentValue = (string)constantNode.Value;
                    break;
                case NodeValueType.Boolean:
                    // The cast to bool? and decimal? lets a constant carry null while still being
                    // declared Boolean or Numeric. Boxing a null nullable stores plain null in
                    // _currentValue.
                    _currentValue = (bool?)constantNode.Value;
                    break;
                case NodeValueType.Numeric:
                    _currentValue = (decimal?)constantNode.Value;
                    break;
                case NodeValueType.Null:
                    _currentValue = null;
                    break;
                default:
                    throw new NotImplementedException("Unknown node type");
            }
        }

        /// <summary>
        /// Only the chosen branch is visited, so the other branch's lookups never run.
        /// </summary>
        protected override void VisitIfThenElseNode(IfThenElseNode ifThenElseNode)
        {
            VisitNode(ifThenElseNode.IfChild);
            // A null condition selects the else branch, the same as false. A non-null condition
            // must be a boxed bool, or the unboxing throws InvalidCastException.
            var evaluationResult = _currentValue != null ? (bool)_currentValue : false;
            if (evaluationResult)
                VisitNode(ifThenElseNode.ThenChild);
            else
                VisitNode(ifThenElseNode.ElseChild);
        }

        /// <summary>
        /// Only the year is an expression. Month and day come fixed from the node.
        /// </summary>
        protected override void VisitPeriodNode(PeriodNode periodNode)
        {
            VisitNode(periodNode.Year);
            // The year child must leave a boxed int. A decimal or a null here makes the unboxing
            // throw, and a month or day out of range makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            var year = (int)_currentValue;
            _currentValue = new DateTime(year, periodNode.Month, periodNode.Day);
        }

        /// <summary>
        /// Unlike the equality dispatchers, this one does not visit the left child itself. It only
        /// inspects the declared type and leaves both visits to the helper.
        /// </summary>
        protected override void VisitOperatorAdd(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                //Date + Numeric = Date
                case NodeValueType.Date:
                    VisitRightPartOperatorDateAdd(binaryNode);
                    break;

                //Numeric + Numeric = Numeric
                case NodeValueType.Numeric:
                    VisitRightPartOperatorNumericAdd(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("subtraction operator only supports dates and decimal");
            }
        }

        /// <summary>
        /// Handles date + number by shifting the left date by a number of days, where fractions
        /// count. For example, adding 1.5 moves the date forward one day and twelve hours.
        /// </summary>
        private void VisitRightPartOperatorDateAdd(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            // The left date must not be null, because unboxing null into DateTime throws
            // NullReferenceException.
            var leftDate = (DateTime)_currentValue;

            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
            {
                double doubleCurrentValue = Convert.ToDouble(_currentValue, CultureInfo.InvariantCulture);
                
                _currentValue = leftDate.AddDays(doubleCurrentValue);
            }
            else
                throw new NotSupportedException("a date can only be added to a decimal");
        }

        /// <summary>
        /// Handles a numeric left side. A null left counts as 0 before the right side is visited.
        /// </summary>
        private void VisitRightPartOperatorNumericAdd(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            decimal leftNumeric = 0;
            if (_currentValue != null)
                leftNumeric = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

            VisitNode(binaryNode.RightChild);

            switch (binaryNode.RightChild.NodeValueType)
            {
                //Numeric + Date
                case NodeValueType.Date:
                    // For number + date the result is a date. The number is used as a day count
                    // applied to the right date, so 2 + D gives D plus two days.
                    if (_currentValue != null)
                    {
                        var rightDate = (DateTime)_currentValue;
                        
                        _currentValue = rightDate.AddDays(Convert.ToDouble(leftNumeric, CultureInfo.InvariantCulture));
                    }
                    else _currentValue = default(DateTime);
                    break;

                //Numeric + Numeric
                case NodeValueType.Numeric:
                    // Both null sides count as 0. For example, null + 4 gives 4, and null + null
                    // gives 0.
                    decimal rightNumeric = 0;
                    if (_currentValue != null)
                        rightNumeric = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                    _currentValue = leftNumeric + rightNumeric;
                    break;
            }
        }

        /// <summary>
        /// As with addition, this dispatcher only reads the declared type of the left child. The
        /// helpers do both visits.
        /// </summary>
        protected override void VisitOperatorSubstract(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                //Date - Date or Date - Numeric
                case NodeValueType.Date:
                    VisitRightPartOperatorDateSubstract(binaryNode);
                    break;

                //Numeric - Numeric
                case NodeValueType.Numeric:
                    VisitRightPartOperatorNumericSubstract(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("subtraction operator only supports dates and decimal");
            }
        }

        /// <summary>
        /// Subtracts from a date. The result is a decimal day count when the right side is a date,
        /// and a shifted date when the right side is a number.
        /// </summary>
        private void VisitRightPartOperatorDateSubstract(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            // A null left date ends the operation with null as the result. The right child is
            // never visited in that case.
            if (_currentValue == null) return;
            
            var leftDate = (DateTime)_currentValue;
            VisitNode(binaryNode.RightChild);
            switch (binaryNode.RightChild.NodeValueType)
            {
                //Date - Date
                case NodeValueType.Date:
                    // A null right date leaves null as the result, as a null left date does.
                    if (_currentValue == null)
                        break;
                    DateTime rightDate = (DateTime)_currentValue;

                    // TimeSpan.TotalDays keeps the fraction. Two dates 36 hours apart give 1.5,
                    // and reversing the operands gives -1.5.
                    _currentValue = Convert.ToDecimal(leftDate.Subtract(rightDate).TotalDays, CultureInfo.InvariantCulture);
                    break;

                //Date - Numeric
                case NodeValueType.Numeric:
                    // A null day count counts as 0, so the left date comes back unchanged.
                    // Otherwise the count is negated and added, so D - 3 gives three days earlier.
                    double rightValue = 0;
                    if (_currentValue != null)
                        rightValue = Convert.ToDouble(_currentValue, CultureInfo.InvariantCulture);

                    _currentValue = leftDate.AddDays(-rightValue);
                    break;

                default:
                    throw new NotImplementedException("a date can only be subtracted to a decimal or to another date");
            }
        }

        /// <summary>
        /// Number - number with null on either side counting as 0. For example, 10 - null gives 10
        /// and null - 4 gives -4.
        /// </summary>
        private void VisitRightPartOperatorNumericSubstract(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);

            decimal leftNumeric = 0;
            if (_currentValue != null)
                leftNumeric = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
            {
                decimal rightNumeric = 0;
                if (_currentValue != null)
                    rightNumeric = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                _currentValue = leftNumeric - rightNumeric;
            }
            else
                throw new NotSupportedException("a number can only be substracted to anther number");
        }

        /// <summary>
        /// Both sides must be declared Numeric, and null counts as 0, so any null factor makes the
        /// product 0. Decimal multiplication throws OverflowException if the product exceeds the
        /// decimal range.
        /// </summary>
        protected override void VisitOperatorMult(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if (binaryNode.LeftChild.NodeValueType == NodeValueType.Numeric)
            {
                decimal leftValue = 0;
                if (_currentValue != null)
                    leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
                {
                    decimal rightValue = 0;
                    if (_currentValue != null)
                        rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                    _currentValue = leftValue * rightValue;
                }
                else
                    throw new NotSupportedException("multiplication operator only supports decimals");
            }
            else
                throw new NotSupportedException("multiplication operator only supports decimals");
        }

        /// <summary>
        /// Divides two numbers, with null counting as 0 on either side.
        /// </summary>
        protected override void VisitOperatorDiv(BinaryNode binaryNode)
        {
            decimal leftValue = default(decimal);
            decimal rightValue = default(decimal);
            VisitNode(binaryNode.LeftChild);
            if (binaryNode.LeftChild.NodeValueType == NodeValueType.Numeric)
            {
                if (_currentValue != null)
                    leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
                {
                    if (_currentValue != null)
                        rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                    // A zero or null divisor is replaced by 1, so the result is the left value
                    // itself. For example, 7 / 0 gives 7 and 7 / null gives 7, and no
                    // DivideByZeroException is raised.
                    if (rightValue == 0)
                        rightValue = 1;

                    _currentValue = leftValue / rightValue;
                }
                else
                    throw new NotSupportedException("division operator only supports decimal");
            }
            else
                throw new NotSupportedException("division operator only supports decimal");
        }

        /// <summary>
        /// Evaluates with short-circuiting. When the left side is false, the right child is not
        /// visited and false stays in _currentValue. Otherwise the result is whatever the right
        /// child leaves, and it is not checked to be a bool. A null left value throws
        /// NullReferenceException on unboxing.
        /// </summary>
        protected override void VisitOperatorAnd(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if ((bool)_currentValue)
                VisitNode(binaryNode.RightChild);
        }

        /// <summary>
        /// Mirror of And: a true left side is kept as the result without visiting the right child.
        /// A false left side hands the result over to the right child. A null left value throws on
        /// unboxing.
        /// </summary>
        protected override void VisitOperatorOr(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if (!(bool)_currentValue)
                VisitNode(binaryNode.RightChild);
        }

        /// <summary>
        /// Visits the left child once here, then hands off to a helper by the left's declared type.
        /// Every helper reads the left value from _currentValue before visiting the right child, so
        /// no helper should visit the left child again.
        /// </summary>
        protected override void VisitOperatorEqual(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            switch (binaryNode.LeftChild.NodeValueType)
            {
                //alpha = alpha
                case NodeValueType.Alpha:
                    VisitOperatorAlphaEqual(binaryNode);
                    break;

                //boolean = boolean
                case NodeValueType.Boolean:
                    VisitOperatorBooleanEqual(binaryNode);
                    break;

                //date = date
                case NodeValueType.Date:
                    VisitOperatorDateEqual(binaryNode);
                    break;

                //numeric = numeric
                case NodeValueType.Numeric:
                    VisitOperatorNumericEqual(binaryNode);
                    break;

                //null = null
                case NodeValueType.Null:
                    VisitOperatorNullEqual(binaryNode);
                    break;

                //list = list
                case NodeValueType.ValueList:
                    VisitOperatorValueListEqual(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Equal Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// The left string is captured before the right child overwrites _currentValue. String ==
        /// compares characters ordinally and treats two nulls as equal.
        /// </summary>
        private void VisitOperatorAlphaEqual(BinaryNode binaryNode)
        {
            var leftValue = (string)_currentValue;
            VisitNode(binaryNode.RightChild);
            switch (binaryNode.RightChild.NodeValueType)
            {
                //string = string
                case NodeValueType.Alpha:
                    string rightValue = (string)_currentValue;
                    _currentValue = (leftValue == rightValue);
                    break;

                //string = null
                case NodeValueType.Null:
                    // The right side is a Null node, so the test reduces to whether the left
                    // string is null.
                    _currentValue = (leftValue == null);
                    break;

                //string = stringlist
                case NodeValueType.ValueList:
                    // String against a list is a membership test. For example, "a" = ("a","b") is
                    // true.
                    var rightValues = (List<string>)_currentValue;
                    _currentValue = rightValues.Contains(leftValue);
                    break;

                default:
                    throw new NotSupportedException("Equal string can only be achieved with another string or with string list");
            }
        }

        /// <summary>
        /// Both sides must be declared Boolean and hold non-null values. Unboxing a null into bool
        /// throws NullReferenceException.
        /// </summary>
        private void VisitOperatorBooleanEqual(BinaryNode binaryNode)
        {
            var leftValue = (bool)_currentValue;
            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Boolean)
            {
                var rightValue = (bool)_currentValue;
                _currentValue = (leftValue == rightValue);
            }
            else
                throw new NotSupportedException("Equal boolean can only be achieved with another boolean");
        }

        /// <summary>
        /// Splits on whether the already-evaluated left date is null, because a null date still has
        /// the declared type Date.
        /// </summary>
        private void VisitOperatorDateEqual(BinaryNode binaryNode)
        {
            if (_currentValue != null)
            {
                var leftDate = (DateTime?)_currentValue;
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //date = date
                    case NodeValueType.Date:
                        var rightDate = (DateTime?)_currentValue;
                        // Equality is delegated to the IsEqualTo extension with
                        // DateComparisonType.TruncateBoth. A null right date goes through the same
                        // call, since rightDate is nullable.
                        _currentValue = leftDate.IsEqualTo(rightDate, DateComparisonType.TruncateBoth);
                        break;

                    //date = null
                    case NodeValueType.Null:
                        // A non-null date never equals a Null node.
                        _currentValue = false;
                        break;

                    default:
                        throw new NotSupportedException("Equal date can only be achieved with another date");
                }
            }
            else
            {
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //null = date
                    case NodeValueType.Date:
                        // Left is a null date here, so the result is true only when the right date
                        // is null too.
                        _currentValue = _currentValue == null;
                        break;

                    //null = null
                    case NodeValueType.Null:
                        _currentValue = true;
                        break;

                    default:
                        throw new NotSupportedException("Equal date can only be achieved with another date");
                }
            }
        }

        /// <summary>
        /// Same structure as the date case. A null left number is kept apart rather than counted as
        /// 0, so null = 0 comes out false.
        /// </summary>
        private void VisitOperatorNumericEqual(BinaryNode binaryNode)
        {
            if (_currentValue != null)
            {
                var leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //number = number
                    case NodeValueType.Numeric:
                        // This branch does not check the right value for null. Convert.ToDecimal
                        // returns 0 for a null object, so 5 = null-valued number is false while 0
                        // = null-valued number is true.
                        var rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                        _currentValue = (leftValue == rightValue);
                        break;

                    //number = null
                    case NodeValueType.Null:
                        _currentValue = false;
                        break;

                    default:
                        throw new NotSupportedException("Equal number can only be achieved with another number");
                }
            }
            else
            {
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //null = number
                    case NodeValueType.Numeric:
                        // With a null left, the result is true only when the right number is also
                        // null.
                        _currentValue = _currentValue == null;
                        break;

                    //null = null
                    case NodeValueType.Null:
                        _currentValue = true;
                        break;

                    default:
                        throw new NotSupportedException("Equal number can only be achieved with another number");
                }
            }
        }

        /// <summary>
        /// The left child is a Null node, so the answer depends only on whether the right value is
        /// null. A right side declared Boolean or ValueList falls to the default branch and throws.
        /// </summary>
        private void VisitOperatorNullEqual(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.RightChild);
            switch (binaryNode.RightChild.NodeValueType)
            {
                //null = string
                case NodeValueType.Alpha:
                    var rightValue = (string)_currentValue;
                    _currentValue = (rightValue == null);
                    break;

                //null = date || null = number
                case NodeValueType.Date:
                case NodeValueType.Numeric:
                    _currentValue = _currentValue == null;
                    break;

                //null = null
                case NodeValueType.Null:
                    _currentValue = true;
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// ToList makes a separate copy of the left list, so nothing done to the list object that
        /// _currentValue held can change the captured operand.
        /// </summary>
        private void VisitOperatorValueListEqual(BinaryNode binaryNode)
        {
            var leftValues = ((List<string>)_currentValue).ToList();
            VisitNode(binaryNode.RightChild);
            switch (binaryNode.RightChild.NodeValueType)
            {
                //stringlist = string
                case NodeValueType.Alpha:
                    var rightValue = (string)_currentValue;
                    // List = string is a membership test, the mirror of string = list.
                    _currentValue = leftValues.Contains(rightValue);
                    break;

                //stringlist = stringlist
                case NodeValueType.ValueList:
                    var rightValues = ((List<string>)_currentValue).ToList();
                    // Two lists are judged equal by ListHelper.Compare on the two copies.
                    _currentValue = ListHelper.Compare(leftValues, rightValues);
                    break;

                default:
                    throw new NotSupportedException("Equal string list can only be achieved with another string list or with a string");
            }
        }

        /// <summary>
        /// Inequality mirrors VisitOperatorEqual: the left child is visited here, and each helper
        /// reads it from _currentValue before visiting the right child.
        /// </summary>
        protected override void VisitOperatorDiff(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            switch (binaryNode.LeftChild.NodeValueType)
            {
                //alpha != alpha
                case NodeValueType.Alpha:
                    VisitOperatorAlphaDiff(binaryNode);
                    break;

                //boolean != boolean
                case NodeValueType.Boolean:
                    VisitOperatorBooleanDiff(binaryNode);
                    break;

                //date != date
                case NodeValueType.Date:
                    VisitOperatorDateDiff(binaryNode);
                    break;

                //number != number
                case NodeValueType.Numeric:
                    VisitOperatorNumericDiff(binaryNode);
                    break;

                //null != null
                case NodeValueType.Null:
                    VisitOperatorNullDiff(binaryNode);
                    break;

                case NodeValueType.ValueList:
                    VisitOperatorValueListDiff(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Difference Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// Each branch is the negation of the matching equality branch. For example, "a" !=
        /// ("a","b") is false, and a null string != a Null node is false.
        /// </summary>
        private void VisitOperatorAlphaDiff(BinaryNode binaryNode)
        {
            string leftValue = (string)_currentValue;
            VisitNode(binaryNode.RightChild);
            switch (binaryNode.RightChild.NodeValueType)
            {
                //string != string
                case NodeValueType.Alpha:
                    string rightValue = (string)_currentValue;
                    _currentValue = (leftValue != rightValue);
                    break;

                //string != null
                case NodeValueType.Null:
                    _currentValue = (leftValue != null);
                    break;

                //string != stringlist
                case NodeValueType.ValueList:
                    var rightValues = (List<string>)_currentValue;
                    _currentValue = rightValues.Contains(leftValue) == false;
                    break;

                default:
                    throw new NotSupportedException("Difference string can only be achieved with another string or with string list");
            }
        }

        /// <summary>
        /// Requires non-null boolean values on both sides, as the equality case does. The result is
        /// true when the two differ.
        /// </summary>
        private void VisitOperatorBooleanDiff(BinaryNode binaryNode)
        {
            bool leftValue = (bool)_currentValue;
            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Boolean)
            {
                bool rightValue = (bool)_currentValue;
                _currentValue = !(leftValue == rightValue);
            }
            else
                throw new NotSupportedException("Difference boolean can only be achieved with another boolean");
        }

        /// <summary>
        /// Branches on the left date being null, as VisitOperatorDateEqual does, and returns the
        /// negation of each equality answer.
        /// </summary>
        private void VisitOperatorDateDiff(BinaryNode binaryNode)
        {
            if (_currentValue != null)
            {
                DateTime? leftValue = (DateTime?)_currentValue;
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //date != date
                    case NodeValueType.Date:
                        DateTime? rightValue = (DateTime?)_currentValue;
                        // This is the negation of IsEqualTo with the same TruncateBoth comparison
                        // type, so it stays consistent with date equality.
                        _currentValue = !leftValue.IsEqualTo(rightValue, DateComparisonType.TruncateBoth);
                        break;

                    //date != null
                    case NodeValueType.Null:
                        _currentValue = true;
                        break;

                    default:
                        throw new NotSupportedException("Difference date can only be achieved with another date");
                }
            }
            else
            {
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //null != date
                    case NodeValueType.Date:
                        // A null left date differs from the right date only when the right date is
                        // non-null.
                        _currentValue = _currentValue != null;
                        break;

                    //null != null
                    case NodeValueType.Null:
                        _currentValue = false;
                        break;

                    default:
                        throw new NotSupportedException("Difference date can only be achieved with another date");
                }
            }
        }

        /// <summary>
        /// The negation of VisitOperatorNumericEqual in every branch. Null stays distinct from 0 on
        /// the left side.
        /// </summary>
        private void VisitOperatorNumericDiff(BinaryNode binaryNode)
        {
            if (_currentValue != null)
            {
                decimal leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //number != number
                    case NodeValueType.Numeric:
                        // As in equality, a null right value becomes 0 through Convert.ToDecimal
                        // here, so 5 != null-valued number is true and 0 != null-valued number is
                        // false.
                        decimal rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                        _currentValue = (leftValue != rightValue);
                        break;

                    //number != null
                    case NodeValueType.Null:
                        _currentValue = true;
                        break;

                    default:
                        throw new NotSupportedException("Difference number can only be achieved with another number");
                }
            }
            else
            {
                VisitNode(binaryNode.RightChild);
                switch (binaryNode.RightChild.NodeValueType)
                {
                    //null != number
                    case NodeValueType.Numeric:
                        // A null left number differs only from a non-null right number.
                        _currentValue = _currentValue != null;
                        break;

                    //null != null
                    case NodeValueType.Null:
                        _currentValue = false;
                        break;

                    default:
                        throw new NotSupportedException("Difference number can only be achieved with another number");
                }
            }
        }

        /// <summary>
        /// The left side is a Null node, so the result is true exactly when the right value is not
        /// null. A right side declared Boolean or ValueList throws.
        /// </summary>
        private void VisitOperatorNullDiff(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.RightChild);
            switch (binaryNode.RightChild.NodeValueType)
            {
                //null != string
                case NodeValueType.Alpha:
                    string rightValue = (string)_currentValue;
                    _currentValue = (rightValue != null);
                    break;

                //null != date || numeric
                case NodeValueType.Date:
                case NodeValueType.Numeric:
                    _currentValue = _currentValue != null;
                    break;

                //null != null
                case NodeValueType.Null:
                    _currentValue = false;
                    break;

                default:
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Copies the left list first, as the equality version does, then negates membership or the
        /// ListHelper.Compare result.
        /// </summary>
        private void VisitOperatorValueListDiff(BinaryNode binaryNode)
        {
            var leftValues = ((List<string>)_currentValue).ToList();
            VisitNode(binaryNode.RightChild);
            switch (binaryNode.RightChild.NodeValueType)
            {
                //stringlist != string
                case NodeValueType.Alpha:
                    var rightValue = (string)_currentValue;
                    _currentValue = !leftValues.Contains(rightValue);
                    break;

                //stringlist != stringlist
                case NodeValueType.ValueList:
                    var rightValues = ((List<string>)_currentValue).ToList();
                    _currentValue = !ListHelper.Compare(leftValues, rightValues);
                    break;

                default:
                    throw new NotSupportedException("Difference string list can only be achieved with another string list or with a string");
            }
        }

        /// <summary>
        /// Only Date and Numeric left operands are ordered. Each helper visits both children
        /// itself.
        /// </summary>
        protected override void VisitOperatorGreater(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                case NodeValueType.Date:
                    VisitOperatorDateGreater(binaryNode);
                    break;

                case NodeValueType.Numeric:
                    VisitOperatorNumericGreater(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Compare Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// Compares nullable dates through IsGreaterThan with TruncateBoth. This helper has no else
        /// branch, so a right side declared with another type leaves that right value as the
        /// result.
        /// </summary>
        private void VisitOperatorDateGreater(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            DateTime? leftValue = (DateTime?)_currentValue;
            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Date)
            {
                DateTime? rightValue = (DateTime?)_currentValue;
                _currentValue = leftValue.IsGreaterThan(rightValue, DateComparisonType.TruncateBoth);
            }
        }

        /// <summary>
        /// A null on either side counts as 0. For example, null &gt; -1 is true and null &gt; 0 is
        /// false.
        /// </summary>
        private void VisitOperatorNumericGreater(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            decimal leftValue = 0;
            if (_currentValue != null)
                leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
            {
                decimal rightValue = 0;
                if (_currentValue != null)
                    rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                _currentValue = leftValue > rightValue;
            }
            else
                throw new NotSupportedException("Comparison of a un number can only be carried with anoter number");
        }

        /// <summary>
        /// Dispatches like VisitOperatorGreater, using the left child's declared type.
        /// </summary>
        protected override void VisitOperatorLower(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                case NodeValueType.Date:
                    VisitOperatorDateLower(binaryNode);
                    break;

                case NodeValueType.Numeric:
                    VisitOperatorNumericLower(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Compare Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// Uses IsLessThan with TruncateBoth on nullable dates. As in the other date comparisons, a
        /// right side declared with another type leaves its value in _currentValue.
        /// </summary>
        private void VisitOperatorDateLower(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            DateTime? leftValue = (DateTime?)_currentValue;
            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Date)
            {
                DateTime? rightValue = (DateTime?)_currentValue;
                _currentValue = leftValue.IsLessThan(rightValue, DateComparisonType.TruncateBoth);
            }
        }

        /// <summary>
        /// Null counts as 0 on both sides, so 0 &lt; null is false and -2 &lt; null is true.
        /// </summary>
        private void VisitOperatorNumericLower(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            decimal leftValue = 0;
            if (_currentValue != null)
                leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
            {
                decimal rightValue = 0;
                if (_currentValue != null)
                    rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                _currentValue = leftValue < rightValue;
            }
            else
                throw new NotSupportedException("Comparison of a un number can only be carried with anoter number");
        }

        /// <summary>
        /// Dispatches on the declared type of the left child. Date and Numeric are the only
        /// accepted types.
        /// </summary>
        protected override void VisitOperatorLowerOrEqual(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                case NodeValueType.Date:
                    VisitOperatorDateLowerOrEqual(binaryNode);
                    break;

                case NodeValueType.Numeric:
                    VisitOperatorNumericLowerOrEqual(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Compare Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// Null counts as 0, so null &lt;= null is true.
        /// </summary>
        private void VisitOperatorNumericLowerOrEqual(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            decimal leftValue = 0;
            if (_currentValue != null)
                leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
            {
                decimal rightValue = 0;
                if (_currentValue != null)
                    rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                _currentValue = leftValue <= rightValue;
            }
            else
                throw new NotSupportedException("Comparison of a un number can only be carried with anoter number");
        }

        /// <summary>
        /// Delegates to IsLessThanOrEqualTo with TruncateBoth. With no else branch, a right side
        /// declared with another type leaves its value as the result.
        /// </summary>
        private void VisitOperatorDateLowerOrEqual(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            DateTime? leftValue = (DateTime?)_currentValue;
            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Date)
            {
                DateTime? rightValue = (DateTime?)_currentValue;
                _currentValue = leftValue.IsLessThanOrEqualTo(rightValue, DateComparisonType.TruncateBoth);
            }
        }

        /// <summary>
        /// Dispatches on the left child's declared type, the same way as the other ordering
        /// operators.
        /// </summary>
        protected override void VisitOperatorGreaterOrEqual(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                case NodeValueType.Date:
                    VisitOperatorDateGreaterOrEqual(binaryNode);
                    break;

                case NodeValueType.Numeric:
                    VisitOperatorNumericGreaterOrEqual(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Compare Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// Null counts as 0 on both sides, so 0 &gt;= null is true.
        /// </summary>
        private void VisitOperatorNumericGreaterOrEqual(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            decimal leftValue = 0;
            if (_currentValue != null)
                leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
            {
                decimal rightValue = 0;
                if (_currentValue != null)
                    rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);

                _currentValue = leftValue >= rightValue;
            }
            else
                throw new NotSupportedException("Comparison of a un number can only be carried with anoter number");
        }

        /// <summary>
        /// Uses IsGreaterThanOrEqualTo with TruncateBoth. As with the other date helpers, a
        /// mismatched right type leaves the right value in place.
        /// </summary>
        private void VisitOperatorDateGreaterOrEqual(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            DateTime? leftValue = (DateTime?)_currentValue;
            VisitNode(binaryNode.RightChild);
            if (binaryNode.RightChild.NodeValueType == NodeValueType.Date)
            {
                DateTime? rightValue = (DateTime?)_currentValue;
                _currentValue = leftValue.IsGreaterThanOrEqualTo(rightValue, DateComparisonType.TruncateBoth);
            }
        }

        /// <summary>
        /// Returns the larger of two dates or numbers. Here null means the operand is missing, not
        /// 0.
        /// </summary>
        protected override void VisitOperatorMax(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                case NodeValueType.Date:
                    VisitOperatorDateMax(binaryNode);
                    break;

                case NodeValueType.Numeric:
                    VisitOperatorNumericMax(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Compare Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// Unlike the arithmetic operators, null is not treated as 0. max(3, null) gives 3, and
        /// max(-3, null) gives -3.
        /// </summary>
        private void VisitOperatorNumericMax(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if (_currentValue == null)
            {
                // With a null left side, the result is the right value exactly as it was visited,
                // without conversion. It must be declared Numeric and be non-null, otherwise
                // NotSupportedException is thrown. For example, max(null, 5) gives 5, and
                // max(null, null) throws.
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType != NodeValueType.Numeric || _currentValue == null)
                    throw new NotSupportedException();
            }
            else
            {
                decimal leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
                {
                    if (_currentValue != null)
                    {
                        decimal rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                        _currentValue = Math.Max(leftValue, rightValue);
                    }
                    else
                        _currentValue = leftValue;

                }
                else
                    throw new NotSupportedException("The maximum number cannot be achieved between numbers");
            }
        }

        /// <summary>
        /// Same null rules as the numeric max. A null left side needs a non-null right date, and a
        /// null right date returns the left date.
        /// </summary>
        private void VisitOperatorDateMax(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if (_currentValue == null)
            {
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType != NodeValueType.Date || _currentValue == null)
                    throw new NotSupportedException();
            }
            else
            {
                DateTime leftValue = (DateTime)_currentValue;
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType == NodeValueType.Date)
                {
                    if (_currentValue != null)
                    {
                        DateTime rightValue = (DateTime)_currentValue;
                        // Ties keep the left date, because Compare returns 0 for equal values.
                        if (DateTime.Compare(leftValue, rightValue) >= 0)
                            _currentValue = leftValue;
                        else
                            _currentValue = rightValue;
                    }
                    else
                        _currentValue = leftValue;
                }
                else
                    throw new NotSupportedException("The maximum date cannot be achieved between dates");
            }
        }

        /// <summary>
        /// Mirror of VisitOperatorMax, using the left child's declared type to pick the date or
        /// numeric helper.
        /// </summary>
        protected override void VisitOperatorMin(BinaryNode binaryNode)
        {
            switch (binaryNode.LeftChild.NodeValueType)
            {
                case NodeValueType.Date:
                    VisitOperatorDateMin(binaryNode);
                    break;

                case NodeValueType.Numeric:
                    VisitOperatorNumericMin(binaryNode);
                    break;

                default:
                    throw new NotImplementedException("Compare Operator requested on an unknown type");
            }
        }

        /// <summary>
        /// Null means a missing operand, as in max. min(3, null) gives 3, min(null, 5) gives the
        /// right value as visited, and min(null, null) throws NotSupportedException.
        /// </summary>
        private void VisitOperatorNumericMin(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if (_currentValue == null)
            {
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType != NodeValueType.Numeric || _currentValue == null)
                    throw new NotSupportedException();
            }
            else
            {
                decimal leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
                {
                    if (_currentValue != null)
                    {
                        decimal rightValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                        _currentValue = Math.Min(leftValue, rightValue);
                    }
                    else
                        _currentValue = leftValue;

                }
                else
                    throw new NotSupportedException("The minimum number cannot be achieved between numbers");
            }
        }

        /// <summary>
        /// Same shape as the date max, with the comparison reversed.
        /// </summary>
        private void VisitOperatorDateMin(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if (_currentValue == null)
            {
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType != NodeValueType.Date || _currentValue == null)
                    throw new NotSupportedException();
            }
            else
            {
                DateTime leftValue = (DateTime)_currentValue;
                VisitNode(binaryNode.RightChild);
                if (binaryNode.RightChild.NodeValueType == NodeValueType.Date)
                {
                    if (_currentValue != null)
                    {
                        DateTime rightValue = (DateTime)_currentValue;
                        // Ties keep the left date.
                        if (DateTime.Compare(leftValue, rightValue) <= 0)
                            _currentValue = leftValue;
                        else
                            _currentValue = rightValue;
                    }
                    else
                        _currentValue = leftValue;
                }
                else
                    throw new NotSupportedException("The minimum date cannot be achieved between dates");
            }
        }

        /// <summary>
        /// Raises the left number to the right number using double arithmetic, then converts back
        /// to decimal.
        /// </summary>
        protected override void VisitOperatorPower(BinaryNode binaryNode)
        {
            double leftValue = 0;
            double rightValue = 0;
            VisitNode(binaryNode.LeftChild);
            if (binaryNode.LeftChild.NodeValueType == NodeValueType.Numeric)
            {
                if (_currentValue != null)
                    leftValue = Convert.ToDouble(_currentValue, CultureInfo.InvariantCulture);

                // A zero or null base returns 0 without visiting the right child, so even 0 ^ 0
                // and null ^ x give 0. The right side is not type-checked on this path.
                if (leftValue == 0)
                    _currentValue = Convert.ToDecimal(0);
                else
                {
                    VisitNode(binaryNode.RightChild);
                    if (binaryNode.RightChild.NodeValueType == NodeValueType.Numeric)
                    {
                        if (_currentValue != null)
                            rightValue = Convert.ToDouble(_currentValue, CultureInfo.InvariantCulture);

                        // For example, 2 ^ 3 gives 8, and a null exponent counts as 0, so 5 ^ null
                        // gives 1. Convert.ToDecimal throws OverflowException when Math.Pow
                        // returns NaN, infinity or a value beyond the decimal range, as with (-8)
                        // ^ 0.5.
                        _currentValue = Convert.ToDecimal(Math.Pow(leftValue, rightValue), CultureInfo.InvariantCulture);
                    }
                    else
                        throw new NotSupportedException("Power operator cannot be achieved between numbers");
                }
            }
            else
                throw new NotSupportedException("Power operator cannot be achieved between numbers");
        }


        /// <summary>
        /// Returns the left number when it is not null, otherwise the right value. For example,
        /// isnull(4, 9) gives 4 and isnull(null, 9) gives 9.
        /// </summary>
        protected override void VisitOperatorIsnull(BinaryNode binaryNode)
        {
            VisitNode(binaryNode.LeftChild);
            if (binaryNode.LeftChild.NodeValueType == NodeValueType.Numeric)
            {
                decimal? leftValue;
                if (_currentValue != null)
                    leftValue = Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture);
                else
                    leftValue = null;

                // When the left side is not null, the right child is never visited, and
                // _currentValue still holds the left value as it was boxed, not the converted
                // decimal.
                if (leftValue == null)
                {
                    VisitNode(binaryNode.RightChild);
                    // The right value becomes the result unconverted and may itself be null. Only
                    // its declared type is checked.
                    if (binaryNode.RightChild.NodeValueType != NodeValueType.Numeric)
                        throw new NotSupportedException("IsNull operator cannot be achieved between numbers");
                }
            }
            else
                throw new NotSupportedException("IsNull operator cannot be achieved between numbers");
        }

        /// <summary>
        /// Requires a child declared Boolean with a non-null value. Unboxing null into bool throws
        /// NullReferenceException.
        /// </summary>
        protected override void VisitOperatorNot(UnaryNode unaryNode)
        {
            VisitNode(unaryNode.Child);
            if (unaryNode.Child.NodeValueType == NodeValueType.Boolean)
                _currentValue = (!((bool)_currentValue));
            else
                throw new NotSupportedException("L'opération Not ne s'effectuer qu'avec un booléen");
        }

        /// <summary>
        /// Negates a number, and a null operand gives 0.
        /// </summary>
        protected override void VisitOperatorMinus(UnaryNode unaryNode)
        {
            VisitNode(unaryNode.Child);
            if (unaryNode.Child.NodeValueType == NodeValueType.Numeric)
            {
                if (_currentValue != null)
                    _currentValue = -((decimal)_currentValue);
                else
                    _currentValue = 0M;
            }
            else
                throw new NotSupportedException("L'opération d'opposition ne s'effectuer qu'avec un nombre");
        }

        /// <summary>
        /// Returns the absolute value through Convert.ToDecimal, so any convertible numeric box
        /// works. A null operand gives 0.
        /// </summary>
        protected override void VisitOperatorAbs(UnaryNode unaryNode)
        {
            VisitNode(unaryNode.Child);
            if (unaryNode.Child.NodeValueType == NodeValueType.Numeric)
            {
                if (_currentValue != null)
                    _currentValue = (Math.Abs(Convert.ToDecimal(_currentValue, CultureInfo.InvariantCulture)));
                else
                    _currentValue = 0M;
            }
            else
                throw new NotSupportedException("L'opération valeur absolue ne s'effectuer qu'avec un nombre");
        }

        /// <summary>
        /// Computes e raised to the number in double. A null operand gives 0, not the value of e^0,
        /// which is 1.
        /// </summary>
        protected override void VisitOperatorExp(UnaryNode unaryNode)
        {
            VisitNode(unaryNode.Child);
            if (unaryNode.Child.NodeValueType == NodeValueType.Numeric)
            {
                if (_currentValue != null)
                    _currentValue = ((decimal)Math.Exp(Convert.ToDouble(_currentValue, CultureInfo.InvariantCulture)));
                else
                    _currentValue = 0M;
            }
            else
                throw new NotSupportedException("L'opération exponentielle ne s'effectuer qu'avec un nombre");
        }

        /// <summary>
        /// Asks the engine for the variable's value by code and local code, passing null where a
        /// table lookup passes criteria. Whatever the engine returns becomes the result.
        /// </summary>
        protected override void VisitVariableNode(VariableNode variableNode)
        {
            _currentValue = _bellatroFertiEngine.GetVariableValue(variableNode.Code, variableNode.LocalCode, null);
        }

        /// <summary>
        /// Builds a fresh string list from the children's raw Value fields. The children are read
        /// directly, not visited, so VisitValueListNode is not involved here.
        /// </summary>
        protected override void VisitListNode(ListNode listNode)
        {
            var list = new List<string>();
            foreach (ValueListNode valueNode in listNode.ValueListNodes)
                list.Add(valueNode.Value);

            _currentValue = list;
        }

        /// <summary>
        /// Same engine lookup as a variable, but with the table node's criteria as the third
        /// argument.
        /// </summary>
        protected override void VisitTableNode(TableNode tableNode)
        {
            _currentValue = _bellatroFertiEngine.GetVariableValue(tableNode.Code, tableNode.LocalCode, tableNode.Criterias);
        }

        /// <summary>
        /// Appends to the list already in _currentValue, so a List&lt;string&gt; must be there when
        /// this runs. Otherwise the cast throws InvalidCastException, or NullReferenceException
        /// when the value is null.
        /// </summary>
        protected override void VisitValueListNode(ValueListNode valueListNode)
        {
            ((List<string>)_currentValue).Add(valueListNode.Value);
        }
    }
}
