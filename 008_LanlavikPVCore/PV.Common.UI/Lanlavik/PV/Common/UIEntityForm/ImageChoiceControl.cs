using System.Windows.Controls;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>
    /// A list of images from which one is chosen (a crop's image): the chosen image's id is the selected value.
    /// </summary>
    public class ImageChoiceControl : ListBox
    {
        public ImageChoiceControl()
        {
            SelectedValuePath = "Id";
        }
    }
}
