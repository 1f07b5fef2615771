// Stand-in for the maker's framework type Lanlavik.Windows.Data.UIModuleOption: one option given to a module's constructor,
// an option of every module (UIModuleBaseOptions) or of a list module (UIListModuleOptions).
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Windows.Data
{
    public readonly struct UIModuleOption
    {
        private UIModuleOption(UIModuleBaseOptions baseOption, UIListModuleOptions listOption)
        {
            BaseOption = baseOption;
            ListOption = listOption;
        }

        public UIModuleBaseOptions BaseOption { get; }

        public UIListModuleOptions ListOption { get; }

        public static implicit operator UIModuleOption(UIModuleBaseOptions option) => new UIModuleOption(option, UIListModuleOptions.None);

        public static implicit operator UIModuleOption(UIListModuleOptions option) => new UIModuleOption(UIModuleBaseOptions.None, option);

        /// <summary>The options of every module among these.</summary>
        internal static UIModuleBaseOptions BaseOptions(IEnumerable<UIModuleOption> options) =>
            (options ?? Enumerable.Empty<UIModuleOption>()).Aggregate(UIModuleBaseOptions.None, (all, option) => all | option.BaseOption);

        /// <summary>The options of a list module among these.</summary>
        internal static UIListModuleOptions ListOptions(IEnumerable<UIModuleOption> options) =>
            (options ?? Enumerable.Empty<UIModuleOption>()).Aggregate(UIListModuleOptions.None, (all, option) => all | option.ListOption);
    }
}
