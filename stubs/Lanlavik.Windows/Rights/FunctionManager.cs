// Stand-in for the maker's framework class Lanlavik.Windows.Rights.FunctionManager: the functions (rights) of the
// signed-in user on the client, by id; filled at sign-in from the rights the server computes. Its attached properties
// give a control the function it stands for and let a screen override the right or the visibility a control gets.
using System.Collections.Concurrent;
using System.Windows;
using Lanlavik.Rights;

namespace Lanlavik.Windows.Rights
{
    public class FunctionManager : IFunctionManager
    {
        private readonly ConcurrentDictionary<string, Function> _functions = new ConcurrentDictionary<string, Function>();

        public static FunctionManager Instance { get; } = new FunctionManager();

        /// <summary>Raised when a function is added or its right replaced.</summary>
        public event RoutedRightTypeEventHandler FunctionChange;

        /// <summary>The function of that id, or null when the user holds none.</summary>
        public Function GetFunction(string functionId)
        {
            return functionId != null && _functions.TryGetValue(functionId, out Function function) ? function : null;
        }

        public bool ContainFunction(string functionId)
        {
            return functionId != null && _functions.ContainsKey(functionId);
        }

        /// <summary>Adds the function, or replaces the one of the same id.</summary>
        public void AddFunction(Function function)
        {
            _functions[function.Id] = function;
            FunctionChange?.Invoke(this, new RightTypeEventArgs(function.Id, function.RightType));
        }

        #region Attached properties

        /// <summary>The id of the function a control stands for: the control gets the user's right on it.</summary>
        public static readonly DependencyProperty FunctionProperty =
            DependencyProperty.RegisterAttached("Function", typeof(string), typeof(FunctionManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, (d, e) => Apply(d)));

        /// <summary>A right given to the control whatever the user holds on its function.</summary>
        public static readonly DependencyProperty OverrideRightTypeProperty =
            DependencyProperty.RegisterAttached("OverrideRightType", typeof(RightType?), typeof(FunctionManager),
                new PropertyMetadata(null, (d, e) => Apply(d)));

        /// <summary>A visibility given to the control whatever its right.</summary>
        public static readonly DependencyProperty OverrideVisibilityProperty =
            DependencyProperty.RegisterAttached("OverrideVisibility", typeof(Visibility?), typeof(FunctionManager),
                new PropertyMetadata(null, (d, e) => Apply(d)));

        /// <summary>The visibility of a control on which the user holds no right (Collapsed by default).</summary>
        public static readonly DependencyProperty DefaultVisibilityWithRightTypeNoneProperty =
            DependencyProperty.RegisterAttached("DefaultVisibilityWithRightTypeNone", typeof(Visibility), typeof(FunctionManager),
                new PropertyMetadata(Visibility.Collapsed, (d, e) => Apply(d)));

        /// <summary>Whether the control takes the function of its parents (true by default).</summary>
        public static readonly DependencyProperty InheritParentsRightsProperty =
            DependencyProperty.RegisterAttached("InheritParentsRights", typeof(bool), typeof(FunctionManager),
                new PropertyMetadata(true, (d, e) => Apply(d)));

        public static string GetFunction(DependencyObject element) => (string)element.GetValue(FunctionProperty);

        public static void SetFunction(DependencyObject element, string value) => element.SetValue(FunctionProperty, value);

        public static RightType? GetOverrideRightType(DependencyObject element) => (RightType?)element.GetValue(OverrideRightTypeProperty);

        public static void SetOverrideRightType(DependencyObject element, RightType? value) => element.SetValue(OverrideRightTypeProperty, value);

        public static Visibility? GetOverrideVisibility(DependencyObject element) => (Visibility?)element.GetValue(OverrideVisibilityProperty);

        public static void SetOverrideVisibility(DependencyObject element, Visibility? value) => element.SetValue(OverrideVisibilityProperty, value);

        public static Visibility GetDefaultVisibilityWithRightTypeNone(DependencyObject element) => (Visibility)element.GetValue(DefaultVisibilityWithRightTypeNoneProperty);

        public static void SetDefaultVisibilityWithRightTypeNone(DependencyObject element, Visibility value) => element.SetValue(DefaultVisibilityWithRightTypeNoneProperty, value);

        public static bool GetInheritParentsRights(DependencyObject element) => (bool)element.GetValue(InheritParentsRightsProperty);

        public static void SetInheritParentsRights(DependencyObject element, bool value) => element.SetValue(InheritParentsRightsProperty, value);

        /// <summary>The right a control gets: its override, else the user's right on its function (its own one when it
        /// does not inherit its parents'), else a full right when it stands for no function.</summary>
        public static RightType GetEffectiveRightType(DependencyObject element)
        {
            RightType? overridden = GetOverrideRightType(element);
            if (overridden.HasValue)
                return overridden.Value;
            string functionId = GetInheritParentsRights(element)
                ? GetFunction(element)
                : element.ReadLocalValue(FunctionProperty) as string;
            if (functionId == null)
                return RightType.Write;
            return Instance.GetFunction(functionId)?.RightType ?? RightType.None;
        }

        /// <summary>Shows, hides, enables or disables the control by its visibility override or its right.</summary>
        private static void Apply(DependencyObject element)
        {
            if (!(element is UIElement uiElement))
                return;
            Visibility? overriddenVisibility = GetOverrideVisibility(element);
            RightType rightType = GetEffectiveRightType(element);
            uiElement.Visibility = overriddenVisibility
                ?? (rightType == RightType.None ? GetDefaultVisibilityWithRightTypeNone(element) : Visibility.Visible);
            uiElement.IsEnabled = rightType != RightType.None && rightType != RightType.Read;
        }

        #endregion
    }

    /// <summary>Handles a change of the right held on a function.</summary>
    public delegate void RoutedRightTypeEventHandler(object sender, RightTypeEventArgs e);

    /// <summary>The function whose right changed, and its new right.</summary>
    public class RightTypeEventArgs : RoutedEventArgs
    {
        public RightTypeEventArgs(string functionId, RightType rightType)
        {
            FunctionId = functionId;
            RightType = rightType;
        }

        public string FunctionId { get; }

        public RightType RightType { get; }
    }
}
