// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.FormatStateManager: the layout of a form: the saved
// states of its elements whose layout is kept (a format state mode other than None), read and applied by the registered
// behaviour of each element's type, the element known by its name. Saving hands the form's layout to its module's manager
// (SaveFormatState), whose handlers store it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Progiciel.Windows
{
    public class FormatStateManager
    {
        private readonly UIForm _form;
        private readonly Dictionary<string, FormatStateElementBase> _applied = new Dictionary<string, FormatStateElementBase>();

        public FormatStateManager(UIForm form)
        {
            _form = form;
        }

        /// <summary>The layout of the form: the state of each of its elements whose layout is kept.</summary>
        public MainFormatState GetFormatState()
        {
            var mainFormatState = new MainFormatState { IdForm = _form.GetType().FullName };
            foreach (FrameworkElement element in Elements().Where(item => UIFormatStateManager.GetFormatStateMode(item) != FormatStateMode.None))
            {
                FormatStateElementBase formatState = GetFormatState(element.Name);
                if (formatState != null)
                    mainFormatState.FormatStates.Add(formatState);
            }
            return mainFormatState;
        }

        /// <summary>The state of the element of that name: as its behaviour reads it, else the one last applied to it; null
        /// when there is neither.</summary>
        public FormatStateElementBase GetFormatState(string name)
        {
            FrameworkElement element = Find(name);
            FormatStateBehaviorBase behavior = element == null ? null : FormatStateBehaviorBase.GetBehavior(element);
            FormatStateElementBase formatState = behavior?.GetFormatState(element);
            if (formatState != null)
            {
                formatState.Name = name;
                return formatState;
            }
            return _applied.TryGetValue(name, out FormatStateElementBase applied) ? applied : null;
        }

        /// <summary>Lays out the element of that name as the state says (kept to be applied when the element has no
        /// behaviour or is not there yet).</summary>
        public void ApplyFormat(string name, FormatStateElementBase formatState)
        {
            _applied[name] = formatState;
            FrameworkElement element = Find(name);
            FormatStateBehaviorBase behavior = element == null ? null : FormatStateBehaviorBase.GetBehavior(element);
            behavior?.ApplyFormatState(element, formatState);
        }

        /// <summary>Hands the form's layout to its module's manager to be stored; gives the layout saved.</summary>
        public MainFormatState SaveFormatState()
        {
            MainFormatState formatState = GetFormatState();
            return _form.InternalModule is IUIModule module ? module.Manager.RaiseSaveFormatState(formatState) : formatState;
        }

        private FrameworkElement Find(string name) => Elements().FirstOrDefault(item => item.Name == name);

        /// <summary>The form's elements, the form's own content first (the logical tree).</summary>
        private IEnumerable<FrameworkElement> Elements()
        {
            var pending = new Stack<object>();
            pending.Push(_form);
            while (pending.Count > 0)
            {
                object current = pending.Pop();
                if (current is FrameworkElement element)
                    yield return element;
                if (current is DependencyObject dependencyObject)
                    foreach (object child in LogicalTreeHelper.GetChildren(dependencyObject).Cast<object>().Reverse())
                        pending.Push(child);
            }
        }
    }
}
