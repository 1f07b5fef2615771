/*
 * A bindable view over a SheetLabel. It exposes the label's Id and Order through static property
 * descriptors, plus a display Name taken from the lookup variable whose key equals Id.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map
{
    public class SheetLabelView : EntityViewBase<SheetLabel>
    {
        #region Propriétés

        public readonly static EntityInstanceProperty<SheetLabel, SheetLabelView> SheetLabelViewInstance = new EntityInstanceProperty<SheetLabel, SheetLabelView>();

        /// <summary>
        /// The Id and Order properties below read and write their values through these descriptors
        /// with GetValue and SetValue.
        /// </summary>
        public readonly static EntityValueProperty<SheetLabel, SheetLabelView, Guid> IdProperty = new EntityValueProperty<SheetLabel, SheetLabelView, Guid>("Id");

        public readonly static EntityValueProperty<SheetLabel, SheetLabelView, int> OrderProperty = new EntityValueProperty<SheetLabel, SheetLabelView, int>("Order");

        #endregion

        #region Modèle

        public string Name
        {
            get
            {
                // Name is worked out on each read by asking the LookupVariableDataProvider for the
                // entity keyed by this label's Id; the view does not store it.
                LookupVariable variable = Module.InstanceFor<LookupVariableDataProvider>(LookupVariableDataProvider.ContextDescription).GetEntity(Id);
                if (variable != null)
                {
                    return variable.Name;
                }
                // When no variable matches Id, the name is an empty string rather than null.
                return string.Empty;
            }
        }

        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public int Order
        {
            get { return GetValue(OrderProperty); }
            set { SetValue(OrderProperty, value); }
        }

        #endregion Modèle
    }
}
