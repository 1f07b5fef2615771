/*
 * Keeps a CommentHeight dependency property in step with the contact group box's height and
 * narrows the city and postal code lookups of the postal address control. The constructor wires
 * three handlers after InitializeComponent, and both lookups share one handler. That handler
 * builds a location filter that adds user data only when the current user holds the creation or
 * add-from-referential right on function "31". The size handler subtracts the comment label's
 * height and baseline offset from the group's new height.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Location;
using Lanlavik.Progiciel.Data;
using Lanlavik.Windows.Controls;
using System.Windows;
using Lanlavik.Progiciel.Windows.Controls;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Interaction logic for InputThirdDescriptionDetailControl.xaml
    /// </summary>
    public partial class InputThirdDescriptionDetailControl : Lanlavik.Windows.UIControl
    {

        #region Properties
        /// <summary>
        /// Identify the <see cref="CommentHeight"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CommentHeightProperty =
            DependencyProperty.Register("CommentHeight", typeof(double), typeof(InputThirdDescriptionDetailControl),
                 new UIPropertyMetadata(0.0));
        #endregion Properties


        /// <summary>
        /// Call InitialiseComponent.
        /// </summary>
        public InputThirdDescriptionDetailControl()
        {
            // Handlers are attached after InitializeComponent because the x-named elements exist
            // only once the XAML is loaded.
            this.InitializeComponent();
            this.xContactGroup.SizeChanged += new SizeChangedEventHandler(this.ContactGroup_SizeChanged);
            this.xPostalAddress.LookupCityInitializing += new PostalAddressControl.LookupInitializeEventHandler(this.PostalAddress_LookupCityInitializing);
            // The postal code lookup reuses the city handler, so both lookups receive the same
            // data kinds filter.
            this.xPostalAddress.LookupPostalCodeInitializing += new PostalAddressControl.LookupInitializeEventHandler(this.PostalAddress_LookupCityInitializing);
        }

        /// <summary>
        /// Handle LookupInitializing event of PostalAddress_Lookup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PostalAddress_LookupCityInitializing(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.Progiciel.Data.PostalAddress.LocationFilter> e)
        {
            DataKinds lDataKinds = DataKinds.DefaultData;
            bool lCanCreateUserDataFromReferential = false;
            // Rights are checked only when FilterParams is set, so with null params the filter
            // stays at default data and creation from referential stays off.
            if (e.FilterParams != null)
            {
                // Either right is enough to unlock user data.
                if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "31") ||
                    Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Lanlavik.Windows.Rights.FunctionManager.Instance, "31"))
                {
                    lDataKinds |= DataKinds.UserData;
                    lCanCreateUserDataFromReferential = true;
                }
            }
            // The lookup's own Params object is changed in place, and any earlier CustomFilter on
            // it is overwritten at each initialization.
            Lanlavik.Progiciel.Data.PostalAddress.LocationFilter lCurrentFilter = e.Params;
            lCurrentFilter.CustomFilter = new LocationPVFilter()
            {
                DataKinds = lDataKinds,
                CanCreateUserDataFromReferential = lCanCreateUserDataFromReferential
            };
        }

        /// <summary>
        /// Size of the GroupBox has been changed
        /// </summary>
        /// <param name="sender">ContactGroup the Control</param>
        /// <param name="e"><see cref="SizeChangedEventHandler"/> params</param>
        private void ContactGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, a group height of 200 with a label ActualHeight of 20 and a
            // BaselineOffset of 15 gives a CommentHeight of 165. The value is recomputed only when
            // the group resizes, not when the label does.
            this.SetValue(InputThirdDescriptionDetailControl.CommentHeightProperty, e.NewSize.Height - xCommentLabel.ActualHeight - xCommentLabel.BaselineOffset);
        }
    }
}
