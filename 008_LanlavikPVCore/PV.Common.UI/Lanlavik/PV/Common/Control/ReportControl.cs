/*
 * Builds a report view in code, with five dependency properties that are bound by default to the
 * inherited data context's CurrentItem. Inner elements bind back to those same properties on the
 * control. Data flows from CurrentItem into the control's properties and from them into the image,
 * the three text blocks and the document viewer. Setting a property locally replaces its default
 * binding, so a caller can override one part while the others still follow the data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// The report of a result form (a synchronisation's business report): its image and title with the subtitle and
    /// explanation text beside them, above the report's document. Each part follows the current item of the form's
    /// module (its <c>ReportImage</c>, <c>Title</c>, <c>SubTitle</c>, <c>Text</c> and <c>ReportDocument</c>) unless
    /// set otherwise.
    /// </summary>
    public class ReportControl : ContentControl
    {
        public static readonly DependencyProperty ReportImageProperty =
            DependencyProperty.Register(nameof(ReportImage), typeof(ImageSource), typeof(ReportControl));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ReportControl));

        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.Register(nameof(SubTitle), typeof(string), typeof(ReportControl));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(ReportControl));

        public static readonly DependencyProperty ReportDocumentProperty =
            DependencyProperty.Register(nameof(ReportDocument), typeof(FlowDocument), typeof(ReportControl));

        public ReportControl()
        {
            // These bindings have no Source, so they resolve against the inherited DataContext. If
            // it has no CurrentItem, or the item lacks the property, the binding fails without
            // throwing and the property stays null.
            SetBinding(ReportImageProperty, new Binding("CurrentItem.ReportImage"));
            SetBinding(TitleProperty, new Binding("CurrentItem.Title"));
            SetBinding(SubTitleProperty, new Binding("CurrentItem.SubTitle"));
            SetBinding(TextProperty, new Binding("CurrentItem.Text"));
            SetBinding(ReportDocumentProperty, new Binding("CurrentItem.ReportDocument"));

            var image = new Image { Width = 48, Height = 48, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Top };
            // With Source = this, the image reads the control's own ReportImage rather than its
            // DataContext, so a locally set value reaches the display as well as a bound one.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(ReportImage)) { Source = this });

            // Title and subtitle are both bold and wrap; the subtitle and text are set 4 units
            // below the line above them.
            var title = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 14, TextWrapping = TextWrapping.Wrap };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });
            var subTitle = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
            subTitle.SetBinding(TextBlock.TextProperty, new Binding(nameof(SubTitle)) { Source = this });
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(Text)) { Source = this });

            var texts = new StackPanel();
            texts.Children.Add(title);
            texts.Children.Add(subTitle);
            texts.Children.Add(text);

            // The image is docked left, and the text stack, added after it, fills the remaining
            // width because DockPanel fills with its last child by default.
            var header = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
            DockPanel.SetDock(image, Dock.Left);
            header.Children.Add(image);
            header.Children.Add(texts);

            // Scrolling is vertical and appears only when the document is taller than the space
            // left under the header.
            var document = new FlowDocumentScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            document.SetBinding(FlowDocumentScrollViewer.DocumentProperty, new Binding(nameof(ReportDocument)) { Source = this });

            // The header must be added before the viewer. As the last child, the viewer fills all
            // space below the docked header.
            var layout = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            layout.Children.Add(header);
            layout.Children.Add(document);
            Content = layout;
        }

        public ImageSource ReportImage
        {
            get { return (ImageSource)GetValue(ReportImageProperty); }
            set { SetValue(ReportImageProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FlowDocument ReportDocument
        {
            get { return (FlowDocument)GetValue(ReportDocumentProperty); }
            set { SetValue(ReportDocumentProperty, value); }
        }
    }
}
