// Stand-in for the maker's framework class Lanlavik.Windows.FormatStateBehaviorBase: how the layout of one kind of control
// is read into its saved state and applied back from it. The behaviours are registered once for the process; a form's
// format state manager asks the one of each element's type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data.FormatState;

namespace Lanlavik.Windows
{
    public abstract class FormatStateBehaviorBase
    {
        private static readonly List<FormatStateBehaviorBase> Behaviors = new List<FormatStateBehaviorBase>();

        /// <summary>The type of control the behaviour serves (and the types derived from it).</summary>
        public abstract Type ElementType { get; }

        /// <summary>The saved state of the control's layout.</summary>
        public abstract FormatStateElementBase GetFormatState(FrameworkElement element);

        /// <summary>Lays the control out as the state saved says.</summary>
        public abstract void ApplyFormatState(FrameworkElement element, FormatStateElementBase formatState);

        /// <summary>Registers the behaviour (one by control type: a later one replaces it).</summary>
        public static void RegisterBehavior(FormatStateBehaviorBase behavior)
        {
            lock (Behaviors)
            {
                Behaviors.RemoveAll(item => item.ElementType == behavior.ElementType);
                Behaviors.Add(behavior);
            }
        }

        /// <summary>The behaviour of the element's type (the closest registered base type); null when none is.</summary>
        public static FormatStateBehaviorBase GetBehavior(FrameworkElement element)
        {
            lock (Behaviors)
            {
                for (Type type = element.GetType(); type != null; type = type.BaseType)
                {
                    FormatStateBehaviorBase behavior = Behaviors.FirstOrDefault(item => item.ElementType == type);
                    if (behavior != null)
                        return behavior;
                }
                return null;
            }
        }
    }
}
