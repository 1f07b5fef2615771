/*
 * Offers the PVLineStyle enum values as a lookup list and exposes the selection as a single style.
 * Reading SelectedLineStyle returns the first selected key. Setting it marks the matching item
 * through SetIsSelectedKey, which then commits the selection on the current lookup manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Module de lookup PVLineStyle
    /// </summary>
    public class PVLineStyleValueLookupModule : UIValueLookupModule<PVLineStyleValueLookupModule, PVLineStyle, LookupParamsEmpty>
    {
        #region Propriétés instances

        public PVLineStyle SelectedLineStyle
        {
            get
            {
                return this.SelectedKeys.FirstOrDefault();
            }
            set
            {
                SetIsSelectedKey(value, true);
            }
        }

        public void SetIsSelectedKey(PVLineStyle key, bool value)
        {
            LookupManagerBase manager = ((ILookupModule)this).CurrentManager;

            // Items are matched by entity value. When no item matches, nothing is marked, but the
            // commit below still runs.
            var viewTopreSelect = this.Items.FirstOrDefault(item => item.Entity.Value == key);
            if (viewTopreSelect != null)
            {
                viewTopreSelect.IsSelected = value;
            }
            LookupCommands.CommitSelectionCommand.Execute(manager);
        }
        #endregion

        #region Autres membres de ValueLookupModuleBase

        private List<PVLineStyle> _lineStyles;

        protected override IEnumerable<PVLineStyle> LoadValues()
        {
            // The list is built once and reused on later calls. WithoutLine is placed first and
            // Plain last, with every other enum value in between in the order Enum.GetValues
            // returns them.
            if (_lineStyles == null)
            {
                _lineStyles = new List<PVLineStyle>();

                _lineStyles.Add(PVLineStyle.WithoutLine);

                foreach (PVLineStyle item in Enum.GetValues(typeof(PVLineStyle)))
                {
                    if (item != PVLineStyle.WithoutLine && item != PVLineStyle.Plain)
                        _lineStyles.Add(item);
                }

                _lineStyles.Add(PVLineStyle.Plain);
            }

            return _lineStyles;
        }

        protected override string ValueToText(PVLineStyle value)
        {
            return value.ToString();
        }


        #endregion
    }
}
