/*
 * Describes the view over a company labor description by declaring static property descriptors and
 * exposing them as typed properties. CompanyId and IsVisible read and write through GetValue and
 * SetValue with their descriptor, so their storage is handled by the base view's value mechanism,
 * not by fields of this class.
 */
using System;

using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Third.CompanyLabor.InputCompanyLabor
{
    public class CompanyLaborDescriptionView : EntityViewBase<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription>
    {
        #region Statiques

        /// <summary>
        /// Instance descriptor binding this view type to its entity type; CompanyLaborView declares
        /// the same kind of descriptor for itself.
        /// </summary>
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView> CompanyLaborDescriptionViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView>();


        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView, Guid> CompanyIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView, Guid>("CompanyId");


        /// <summary>
        /// Declared as short rather than bool, so callers pass numeric flag values.
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView, short> IsVisibleProperty
          = new EntityValueProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView, short>("IsVisible");

        #endregion

        #region Properties

        public Guid CompanyId
        {
            get { return GetValue(CompanyIdProperty); }
            set { SetValue(CompanyIdProperty, value); }
        }

        public short IsVisible
        {
            get { return GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        #endregion
    }
}
