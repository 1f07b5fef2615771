using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Action.InputAction
{
    //[fr] Classe métier synthèse permettant de représenter la fiche action avec ses supports et les cultures qu'elle impacte.
    public class ActionThirdView:
        ActionProdFactView<ActionThird,
                                ActionThirdView,
                                ActionSupportThird,
                                ActionSupportThirdView>
    {
        #region Constructor
        public ActionThirdView():base()
        {
            // The work-type check runs only when a contractor (ProdFactId) is selected.
            ActionProdFactViewInstance.Validating += ActionProdFactViewInstance_Validating;
        }

        private void ActionProdFactViewInstance_Validating(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<ActionThird, ActionThirdView> e)
        {
            //Check si tiers sélectionné qu'il y est au moins une action de type travaux
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.ProdFactId))
            {
                ActionRule ar = new ActionRule();
                ar.CheckActionThird(e.EntityView.UpdatingEntity, e.BusinessResult);
            }
        }
        #endregion Constructor

        #region Propriétés

        /// <summary>
        /// graisse de la police : gras si la quantité de travail a été répartie entre les supports
        /// </summary>
        [DependOn("ActionSupportProdFacts[AnyItems].PieceWorkQuantity")]
        public FontWeight PieceWorkFontWeight
        {
            get
            {
                // Bold marks a quantity spread unevenly across plots, which is when
                // IsWorkQuantityDetailed is true.
                return IsWorkQuantityDetailed
                    ? FontWeights.Bold
                    : FontWeights.Normal;
            }
        }

        /// <summary>
        /// quantité de travail totale à thématique
        /// </summary>
        [DependOn("ActionSupportProdFacts[AnyItems].PieceWorkQuantity")]
        public decimal TotalPieceWorkQuantity
        {
            get
            {
                return GetTotalPieceWorkQuantity();
            }
            set
            {
                // An unchanged total returns early, so an even split already in place is not
                // recomputed and overwritten.
                if (value == GetTotalPieceWorkQuantity())
                    return;

                if (this.ActionSupportProdFacts == null)
                    return;

                //Pré-calculer les surfaces car si occurrences "déletées", on ne peut pas accéder au ActionSupport(ajouter un requery de view)
                Dictionary<Guid, decimal> dicSurface = new Dictionary<Guid, decimal>();
                // Surfaces are read here, before the split, because the supports of deleted
                // occurrences can no longer be reached later. Plots with no ActionPlotView are
                // left out of the dictionary and count as zero surface in the split.
                foreach (ActionSupportThirdView aspf in this.ActionSupportProdFacts)
                {
                    ActionPlotView actionPlotView = GetActionPlotView(aspf.SupportId);
                    if (actionPlotView != null)
                    {
                        dicSurface[aspf.SupportId] = actionPlotView.WorkedSurface.HasValue
                                                    ? actionPlotView.WorkedSurface.Value
                                                    : Decimal.Zero;
                    }
                }

                this.InitTotalPieceWorkQuantity(value, dicSurface);
            }
        }

        private decimal GetTotalPieceWorkQuantity()
        {
            decimal re = new decimal();
            if (this.ActionSupportProdFacts == null)
                return Decimal.Zero;
            foreach (ActionSupportThirdView aspf in this.ActionSupportProdFacts)
            {
                re += aspf.PieceWorkQuantity;
            }
            return re;
        }

        internal void InitTotalPieceWorkQuantity(decimal quantity, Dictionary<Guid, decimal> dicSurface)
        {
            //Calcul de la surface totale travaillée
            decimal surfaceTotale = new decimal();
            // An empty list returns before EndEdit, so the record is left untouched.
            if (ActionSupportProdFacts == null || !ActionSupportProdFacts.Any())
                return;

            foreach (ActionSupportThirdView assve in ActionSupportProdFacts)
            {
                surfaceTotale += (dicSurface.ContainsKey(assve.SupportId) ? dicSurface[assve.SupportId] : Decimal.Zero);
            }

            foreach (ActionSupportThirdView assve in ActionSupportProdFacts)
            {
                // When the total worked surface is zero, the quantity is split evenly between
                // plots. Otherwise the share follows the surface:
                // surfaces 2 and 3 with a quantity of 10 give 4 and 6.
                decimal prop = Decimal.One / ActionSupportProdFacts.Count;
                //Calcul du pourcentage que cela représente
                decimal workedSurface = (dicSurface.ContainsKey(assve.SupportId) ? dicSurface[assve.SupportId] : Decimal.Zero);
                if (surfaceTotale != Decimal.Zero)
                {
                    prop = workedSurface / surfaceTotale;
                }

                //Quantité de travail = Quantité totale de travail * surface Culture/surface totale travaillée
                if (prop * quantity != assve.PieceWorkQuantity)
                {
                    assve.BeginEdit();
                    assve.PieceWorkQuantity = prop * quantity;
                    assve.EndEdit();
                }
            }
            this.EndEdit();
        }

        /// <summary>
        /// vrai si la quantité de travail a été répartie entre les supports
        /// </summary>
        public bool IsWorkQuantityDetailed
        {
            get
            {
                //Calcul de la surface totale travaillée
                ActionView actionView = GetActionView();
                if (actionView != null && actionView.ActionPlots != null)
                {
                    // ToDictionary throws if two plots share a SupportId.
                    Dictionary<Guid, decimal> dicSurface = actionView.ActionPlots.ToDictionary(item => item.SupportId,
                        item2 => item2.WorkedSurface.HasValue
                                    ? item2.WorkedSurface.Value
                                    : Decimal.Zero);
                    return ComputeIsWorkQuantityDetailed(dicSurface);
                }
                return false;
            }
        }

        public bool ComputeIsWorkQuantityDetailed(Dictionary<Guid, decimal> dicSurface)
        {
            //Calcul de la surface totale travaillée
            decimal surfaceTotale = new decimal();
            decimal totalQuantity = new decimal();
            // A single plot cannot hold an uneven split, so an empty list or one plot is never
            // reported as detailed.
            if (this.ActionSupportProdFacts == null || !this.ActionSupportProdFacts.Any() || this.ActionSupportProdFacts.Count == 1)
                return false;

            foreach (ActionSupportThirdView assve in this.ActionSupportProdFacts)
            {
                surfaceTotale += (dicSurface.ContainsKey(assve.SupportId) ? dicSurface[assve.SupportId] : Decimal.Zero);
                totalQuantity += assve.PieceWorkQuantity;
            }

            // With no surface there is no reference split, and this check also prevents dividing
            // by zero below.
            if (surfaceTotale == Decimal.Zero)
                return false;

            foreach (ActionSupportThirdView assve in this.ActionSupportProdFacts)
            {
                //Calcul du pourcentage que cela représente
                decimal workedSurface = (dicSurface.ContainsKey(assve.SupportId) ? dicSurface[assve.SupportId] : Decimal.Zero);
                decimal part = workedSurface / surfaceTotale;

                //Quantité de travail = Quantité totale de travail * surface Culture/surface totale travaillée
                if (Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Universal, assve.PieceWorkQuantity, 4)
                        != Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Universal, part * totalQuantity, 4))
                    return true;
            }
            return false;
        }

        public void ErasePieceWorkQuantity()
        {
            if (this.ActionSupportProdFacts == null)
                return;
            // Rows already at zero are skipped, so only real changes go through BeginEdit and
            // EndEdit.
            foreach (ActionSupportThirdView assve in this.ActionSupportProdFacts
                .Where(aspf => aspf.PieceWorkQuantity != Decimal.Zero))
            {
                assve.BeginEdit();
                assve.PieceWorkQuantity = Decimal.Zero;
                assve.EndEdit();
            }
            base.EndEdit();
        }


        [DependOn("ProdFactId")]
        public RightType HasRightOnAllActionsRightType
        {
            get
            {
                // A read-only override wins over every other right, including the global right on
                // all actions.
                if (ActionProdFactOverrideRightType == RightType.ReadOnly)
                    return ActionProdFactOverrideRightType;

                if (InputActionModule.GetHasRightOnAllActions())
                    return RightType.AllRights;

                // A record whose contractor is not the current contractor user is shown read-only,
                // so the user does not think it can be edited.
                if (ProdFactId != PVContextManager.GetCurrentThirdUserId())
                    return RightType.ReadOnly; // forcage RO afin que l'utilisateur ne pensa pas que les actions test sont en ecriture 

                return RightType.AllRights;
            }
        }

        #endregion Propriétés
    }
}
