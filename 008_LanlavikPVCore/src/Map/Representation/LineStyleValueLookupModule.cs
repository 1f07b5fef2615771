/*
 * Supplies the values of a line-style lookup and maps its selection to a single LineStyle. The
 * value list is built once and cached in _lineStyles, with LINESTYLE_MIXED first, the other enum
 * values in Enum.GetValues order, and LINESTYLE_NULL last. Setting SelectedLineStyle goes through
 * SetIsSelectedKey, which flags the matching item view and commits the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.IC.Core.Representation;
using Lanlavik.PV.Common.Entities;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class LineStyleValueLookupModule : UIValueLookupModule<LineStyleValueLookupModule, LineStyle, Lanlavik.Windows.Lookups.Internal.LookupParamsEmpty>
    {
        #region Members

        private List<LineStyle> _lineStyles;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the selected LineStyle.
		/// </summary>
		public LineStyle SelectedLineStyle
        {
			get
            {
				// Returns the first selected key, or the enum's default value when nothing is
				// selected.
				return SelectedKeys.FirstOrDefault();
			}
			set
            {
				SetIsSelectedKey(value, true);
			}
		}

		#endregion

		#region Methods

		public void SetIsSelectedKey(LineStyle key, bool value)
        {
			LookupManagerBase manager = ((ILookupModule)this).CurrentManager;
            // When no item has this key, nothing is flagged, but the commit below still runs.
            EntityViewBase<ValueEntity<LineStyle>> item = Items.FirstOrDefault(itemView => itemView.Entity.Value == key);
			if (item != null)
            {
				item.IsSelected = value;
			}
			Lookup.CommitSelectionCommand.Execute(manager);
		}

        protected override IEnumerable<LineStyle> LoadValues()
        {
            // Built on the first call only; later calls return the same list.
            if (_lineStyles == null)
            {
                _lineStyles = new List<LineStyle>();
                _lineStyles.Add(LineStyle.LINESTYLE_MIXED);

                foreach (LineStyle style in Enum.GetValues(typeof(LineStyle)))
                {
                    switch (style)
                    {
                        // Both special values are skipped here so that each appears exactly once,
                        // at its fixed position.
                        case LineStyle.LINESTYLE_NULL:
                            break;
                        case LineStyle.LINESTYLE_MIXED:
                            break;
                        default:
                            _lineStyles.Add(style);
                            break;
                    }
                }

                _lineStyles.Add(LineStyle.LINESTYLE_NULL);
            }
            return _lineStyles;
        }

        protected override string ValueToText(LineStyle value)
        {
			// The displayed text is the enum member name.
			return value.ToString();
		}

		#endregion
    }
}
