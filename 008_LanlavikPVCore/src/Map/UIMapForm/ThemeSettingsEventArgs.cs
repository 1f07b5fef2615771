/*
 * Event data for the theme settings of one map category sheet view. The sheet is fixed at
 * construction, and DialogResult keeps its default until it is assigned.
 */
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.Windows;
using System;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class ThemeSettingsEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public DialogResult DialogResult { get; set; }

        public MapCategorySheetView Sheet { get; set; }

        #endregion

        #region  --  Constructeurs  --

        public ThemeSettingsEventArgs(MapCategorySheetView sheet)
        {
            Sheet = sheet;
        }

        #endregion
    }
}
