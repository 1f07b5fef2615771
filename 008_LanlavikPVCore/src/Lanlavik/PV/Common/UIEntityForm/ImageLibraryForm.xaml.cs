using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>
    /// The image library of some concepts (the map's point aspects pick their image in it): the kinds of images of those
    /// concepts, and the images of the kind chosen; the image chosen is the form's current image.
    /// </summary>
    public partial class ImageLibraryForm : UIForm
    {
        public ImageLibraryForm(List<Concept> concepts)
        {
            InitializeComponent();
            xImageKindList.SelectionChanged += ImageKindList_SelectionChanged;
            BusinessResult businessResult;
            xImageKindList.ItemsSource = ServiceProviderHelper<IImageLibraryService>.Instance.LoadImageKinds(concepts, out businessResult);
            UIBusinessResultHelper.ShowViolations(businessResult, false);
        }

        /// <summary>The image chosen; null while none is.</summary>
        public Image CurrentImage => xImageList.SelectedItem as Image;

        /// <summary>
        /// Opens the library on an image: on the kind given, or, for an empty kind id, on the first kind holding the image.
        /// </summary>
        public void SelectedImage(Guid imageKindId, Guid imageId)
        {
            IEnumerable<ImageKind> kinds = xImageKindList.ItemsSource as IEnumerable<ImageKind> ?? Enumerable.Empty<ImageKind>();
            xImageKindList.SelectedItem = imageKindId != Guid.Empty
                ? kinds.FirstOrDefault(kind => kind.Id == imageKindId)
                : kinds.FirstOrDefault(kind => kind.Images != null && kind.Images.Contains(imageId));
            xImageList.SelectedItem = (xImageList.ItemsSource as IEnumerable<Image>)?.FirstOrDefault(image => image.Id == imageId);
        }

        private void ImageKindList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var kind = xImageKindList.SelectedItem as ImageKind;
            if (kind?.Images == null || kind.Images.Count == 0)
            {
                xImageList.ItemsSource = null;
                return;
            }
            BusinessResult businessResult;
            xImageList.ItemsSource = ServiceProviderHelper<IImageLibraryService>.Instance.LoadImages(kind.Images, out businessResult);
            UIBusinessResultHelper.ShowViolations(businessResult, false);
        }
    }
}
