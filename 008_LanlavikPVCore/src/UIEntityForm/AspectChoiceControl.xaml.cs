/*
 * A WPF control that holds an AspectView in a dependency property. When ModifyAspect_Click runs,
 * it opens a ConfigAspectForm for the aspect's entity and copies the chosen surface settings back
 * into the aspect's existing surface. Nothing is copied unless the dialog returns Ok.
 */
namespace Lanlavik.PV.Core.UIEntityForm
{
    using System.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.PV.Core.Map.Representation;
    using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
    using Lanlavik.Windows;
    using Lanlavik.PV.Core.Map.Representation.Surface;

    /// <summary>Interaction logic for AspectChoiceControl.xaml.</summary>
    public partial class AspectChoiceControl : UIControl
    {
        /// <summary>Identifies the Aspect dependency property.</summary>
        public static readonly DependencyProperty AspectProperty =
            DependencyProperty.Register("Aspect", typeof(AspectView), typeof(AspectChoiceControl), new UIPropertyMetadata(null));
        /// <summary>Gets or sets an AspectView.</summary>
        public AspectView Aspect
        {
            get { return (AspectView)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        /// <summary>Initializes a new instance of the <see cref="AspectChoiceControl"/> class.</summary>
        public AspectChoiceControl()
        {
            this.InitializeComponent();
        }
        /// <summary>Aspect association (Fired by .NET).</summary>
        private void ModifyAspect_Click(object sender, RoutedEventArgs e)
        {
            // Aspect must be set before the click, because the form is built from its
            // UpdatingEntity.
            ConfigAspectForm form = new ConfigAspectForm(this.Aspect.UpdatingEntity, false);
            if (form.ShowDialog(false) == DialogResult.Ok)
            {
                // Edit mode is opened on the surface before any of its fields are assigned.
                this.Aspect.AspectSurface.BeginEdit();
                this.Aspect.AspectSurface.FillColor = form.Module.CurrentItem.AspectSurface.FillColor;
                this.Aspect.AspectSurface.LineColor = form.Module.CurrentItem.AspectSurface.LineColor;
                this.Aspect.AspectSurface.LineStyle = form.Module.CurrentItem.AspectSurface.LineStyle;
                // The form's width is nullable, but the target takes a plain value, so a null
                // width is stored as 0.
                this.Aspect.AspectSurface.LineWidth = form.Module.CurrentItem.AspectSurface.LineWidth ?? 0;
                this.Aspect.AspectSurface.PatternColor = form.Module.CurrentItem.AspectSurface.PatternColor;
                // The brush pattern gets its own edit mode. Only its Id and ResourceId are copied,
                // so the existing pattern object is kept.
                this.Aspect.AspectSurface.BrushPattern.BeginEdit();
                this.Aspect.AspectSurface.BrushPattern.Id = form.Module.CurrentItem.AspectSurface.BrushPattern.Id;
                this.Aspect.AspectSurface.BrushPattern.ResourceId = form.Module.CurrentItem.AspectSurface.BrushPattern.ResourceId;
            }
        }
    }
}
