/*
 * Both the display cell and the editing cell are fresh copies of CellTemplate, so a cell looks the
 * same while it is being edited. The cast gives null if the template root is not a
 * FrameworkElement.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Controls;
using Microsoft.Windows.Controls;
using DataGridCell = System.Windows.Controls.DataGridCell;

namespace Lanlavik.PV.Core.List.Crop
{
    public class WithoutYearTemplateColumn : DisplayDataTemplateColumn
    {
        public override FrameworkElement GetDisplayFrameworkElement(DataGridCell cell, object dataItem)
        {
            return CellTemplate.LoadContent() as FrameworkElement;
        }

        public override FrameworkElement GetEditingFrameworkElement(DataGridCell cell, object dataItem)
        {
            return CellTemplate.LoadContent() as FrameworkElement;
        }
    }
}
