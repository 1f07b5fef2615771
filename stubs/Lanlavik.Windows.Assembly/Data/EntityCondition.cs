// Stand-in for the maker's framework markup extension Lanlavik.Windows.Data.EntityCondition (assembly Lanlavik.Windows):
// a condition on a row's view, written as a comparison whose {0} is the value the argument (a property description of
// the view, or the view itself through its instance property) reads from the view, as "{0} != false".
using System;
using System.Windows.Markup;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Data
{
    public class EntityCondition : MarkupExtension
    {
        public EntityCondition(string expression, object argument)
        {
            Expression = expression;
            Argument = argument;
        }

        /// <summary>The comparison, its value written {0}.</summary>
        public string Expression { get; }

        /// <summary>What gives the value compared.</summary>
        public object Argument { get; }

        /// <summary>Whether the condition holds for the view: its value compared (== or !=) with the literal of the expression.</summary>
        public bool IsTrue(object view)
        {
            object value = Argument is IPropertyDescriptor property ? property.GetValue(view) : view;
            string[] parts = Expression.Split(new[] { "!=", "==" }, 2, StringSplitOptions.None);
            if (parts.Length != 2)
                return false;
            string literal = parts[1].Trim();
            bool equal = string.Equals(value == null ? "null" : value.ToString(), literal, StringComparison.OrdinalIgnoreCase);
            return Expression.Contains("!=") ? !equal : equal;
        }

        /// <summary>The condition, as the test a column runs on a row's view.</summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Predicate<object>(IsTrue);
        }
    }
}
