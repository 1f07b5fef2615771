/*
 * IPVModule joins the map module and business module contracts into one entity form module, adding
 * the current item, edit state, display modes, filter modules, selection queries and data totals.
 * OpenModeState lists the none, read and edit open modes. IUpAndDownArrowModule is a separate
 * contract for moving items up or down, made of Validate, a Save taking the current item and the
 * one it switches places with, and Refresh.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.UIEntityForm
{
    public interface IPVModule : IMapModule, IBusinessModule
    {
        bool IsModeMapAllowed { get; set; }
        EditableAdapterBase CurrentItem { get; }
        /// <summary>Where the module's edit stands (the form cancels an open edit when it closes).</summary>
        EditState EditState { get; }
        /// <summary>Whether an edit of the module is open (the inventory form saves only then).</summary>
        bool IsModifying { get; }
        /// <summary>
        /// Detail format states keyed by a string, settable as a whole dictionary.
        /// </summary>
        Dictionary<string, DisplayDataControlFormatState> DetailFormatStateByMode { get; set; }
        bool HasBusinessFilterApplied { get; set; }
        int CurrentTabControlIndex { get; set; }
        Concept SearchConcept { get; set; }

        /// <summary>
        /// The selection is reported both as a list of ids and as a Concept.
        /// </summary>
        List<Guid> GetSelectedIds();
        Concept GetSelectedConcept();

        event EventHandler<Lanlavik.Windows.Data.ExecutedEventArgs> NeedDataActualized;

        IBusinessFilterModule BusinessFilterModule { get; }
        MapModeFilterModule MapModeFilterModule { get; }
        ViewCommand CopyToCommand { get; }

        void InitGroupDataTotals();
        void ClearDataTotal();

        DisplayDataMode CurrentDisplayDataMode { get; set; }

        SidebarControlFormatState TextSidebarControlFormat();
    }

    public enum OpenModeState
    {
        None,
        Read,
        Edit
    }

	public interface IUpAndDownArrowModule
    {
		bool Validate();

		void Save(IUpAndDownArrowItem currenItem, IUpAndDownArrowItem switchItem);

		void Refresh();
    }
}
