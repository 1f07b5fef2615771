/*
 * Adds hand-written properties to the IESettings view that decide how the islet choice and plot
 * warning controls behave, based on which concepts in IEChoiceDatas are present and chosen.
 * IsletDisplayChoice and HasIslet scan that list, and IsletChoiceOverrideRightType combines them
 * with the rights on function "191". When islets are present but cannot be chosen alone, it also
 * resets IsIsletKind to PVPasDilot. Both right-type getters depend on every item's IsChosen, so
 * they are re-read when a choice changes.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using Lanlavik.Data;
using Lanlavik.PV.Common.Right;

using Lanlavik.PV.Common.Parcels.Islet;


namespace Lanlavik.PV.Core.Import.WizardImport
{
    public partial class IESettingsView
    {
        #region Properties

        #region IESettings

        public PVIsletKinds IsIsletKind
        {
            get
            {
                return GetValue(IsIsletKindProperty);
            }
            set 
            {
                SetValue(IsIsletKindProperty, value);
            }
        }

        /// <summary>
        /// True only when the islet concept is chosen and the plot concept is not. If several items
        /// share a concept, the last one read decides. IsChosen must hold a value on plot and islet
        /// items, because .Value is read.
        /// </summary>
        internal bool IsletDisplayChoice
        {
            get
            {
                bool isPlotIndivualised = false;
                bool isIslet = false;
                foreach (ChoiceConceptView chDataView in IEChoiceDatas)
                {
                    if (chDataView.IEConcept == Concept.PlotConcept)
                    {
                        isPlotIndivualised = chDataView.IsChosen.Value;
                    }
                    else if (chDataView.IEConcept == Concept.IsletConcept)
                    {
                        isIslet = chDataView.IsChosen.Value;
                    }
                }

                if (!isPlotIndivualised && isIslet)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Counts the islet concept as present whether or not it is chosen.
        /// </summary>
        internal bool HasIslet
        {
            get
            {
                foreach (ChoiceConceptView chDataView in IEChoiceDatas)
                {
                    if (chDataView.IEConcept == Concept.IsletConcept)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        [DependOn("IEChoiceDatas[AnyItems].IsChosen")]
        public RightType IsletChoiceOverrideRightType
        {
            get 
            {
                // Without modification or creation rights on "191", the islet choice is left
                // editable and no reset happens.
                if (FunctionManager.Instance.IsRightTypeModification("191")
                    || FunctionManager.Instance.IsRightTypeCreation("191"))
                {
                    if (HasIslet)
                    {
                        //Le Choix d'affiner par ilot a ete choisi
                        if (IsletDisplayChoice)
                        {
                            //Il faut afficher les 3 choix
                            return RightType.NotActive;
                        }
                        else
                        {
                            //Il faut retirer le choix
                            if (IsIsletKind != PVIsletKinds.PVPasDilot)
                            {
                                // Reading this getter can write IsIsletKind, and it writes only
                                // when the value differs, which avoids a redundant set.
                                IsIsletKind = PVIsletKinds.PVPasDilot;
                            }
                            return RightType.ReadOnly;
                        }
                    }
                    else
                    {
                        return RightType.Modification;
                    }
                }
                else
                {
                    return RightType.Modification;
                }
            }
        }

        [DependOn("IEChoiceDatas[AnyItems].IsChosen")]
        public RightType PlotWarningOverrideRightType
        {
            get
            {
                // Only the first plot item is examined, since either branch returns.
                foreach (ChoiceConceptView chDataView in IEChoiceDatas)
                {
                    if (chDataView.IEConcept == Concept.PlotConcept)
                    {
                        if (chDataView.IsChosen.Value)
                        {
                            return RightType.NotActive;
                        }
                            
                        return RightType.Modification;
                    }
                }
                //Le concept plot n est pas present : on autorise le changement
                return RightType.Modification;
            }
        }

        #endregion

        #endregion

    }
}
