/*
 * Supplies the rows for the target lookup. LoadEntities first skips the query when the typed text
 * is too short. It then syncs the unapproved-targets flag between the filter view and the query
 * entity, builds a family mask from the four checkboxes, and queries the data provider. In modal
 * mode it keeps only the rows of the checked families. It then raises any business violations and
 * sorts the rows by kind name and then target name. The other overrides load a single entity by
 * key, give the autocompletion text, reset the filters, and decide when a filter error message is
 * shown.
 */
namespace Lanlavik.PV.Core.List.Target
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.Query;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.Windows.Lookups;

    /// <summary>Custom lookup module: cible</summary>
    public class LookupActionSupplyTargetModule : UICustomLookupModule<LookupActionSupplyTargetModule, LookupActionSupplyTarget, LookupActionSupplyTargetView, EntityKey, LookupActionSupplyTargetFilter, LookupActionSupplyTargetFilterView>
    {
        /// <summary>Load a lookup target using the data provider</summary>
        protected override LookupActionSupplyTarget KeyToEntity(EntityKey key)
        {
            // The provider is resolved through this module's InstanceFor and the provider's
            // Description. The key is then passed straight to GetEntity.
            LookupActionSupplyTargetDataProvider dataSource = this.InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description);

            return dataSource.GetEntity(key);
        }

        /// <summary>Load lookup targets using the data provider</summary>
        protected override IEnumerable<LookupActionSupplyTarget> LoadEntities()
        {
            // le chargement des entités ne se fait que si l'utilisateur a saisi dans le champ de saisie un nombre de caractère minimum.
            // cela rattrape les cas où la touche entrée est utilisée pour valider l'autocomplétion sans avoir pour autant saisi
            // le nombre de caractère minimum
            if (Params.Entity.LoadingLevel == LoadingLevel.Filter
                && Params.Entity.FilterValue.Length < Params.Entity.FilterValueMinLength)
            {
                // Returning an empty list here means the provider is never called for short input.
                return new List<LookupActionSupplyTarget>();
            }

            if (Params.Entity.IsOpenInModalMode)
            {
                if (Params.Entity.DisplayUnapprovedTargets)
                {
                    // When the query entity already asks for unapproved targets, the filter view
                    // takes that value, so it persists on Params for later loads.
                    Params.DisplayUnapprovedTargets = true;
                }
                else
                {
                    // Otherwise the entity takes the filter view's value, so a choice made in the
                    // filter reaches the query.
                    Params.Entity.DisplayUnapprovedTargets = Params.DisplayUnapprovedTargets;
                }
            }

            // No family checked is treated as "all families" rather than "none".
            if (!Params.IsDiseases && !Params.IsOthers && !Params.IsPests && !Params.IsWeeds)
            {
                Params.Entity.Families = TargetKinds.Weeds | TargetKinds.Diseases | TargetKinds.Pests | TargetKinds.Others;
            }
            else
            {
                // The mask starts empty and each checked flag ORs in its family. For example,
                // IsPests and IsWeeds alone give Pests | Weeds.
                Params.Entity.Families = 0;
                if (Params.IsDiseases)
                {
                    // OR sets the Diseases bit in Families, which starts empty. The three
                    // blocks below do the same for their own family.
                    Params.Entity.Families = Params.Entity.Families | TargetKinds.Diseases;
                }

                if (Params.IsOthers)
                {
                    Params.Entity.Families = Params.Entity.Families | TargetKinds.Others;
                }

                if (Params.IsPests)
                {
                    Params.Entity.Families = Params.Entity.Families | TargetKinds.Pests;
                }

                if (Params.IsWeeds)
                {
                    Params.Entity.Families = Params.Entity.Families | TargetKinds.Weeds;
                }
            }

            BusinessResult result;
            List<LookupActionSupplyTarget> lookupResult = null;
            List<LookupActionSupplyTarget> finalResult = new List<LookupActionSupplyTarget>();
            // The query uses the whole filter entity, including the Families mask and the
            // unapproved flag set above. Violations reported in result are only acted on after the
            // modal filtering below.
            lookupResult = InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description).GetEntities(
                            Params.Entity,
                            out result).ToList();

            //  #58955 start
            if (Params.Entity.IsOpenInModalMode)
            {
                // Resetting the entity's flag after the query means the next modal load takes its
                // value from Params at the sync step above, unless the entity was set to true
                // again.
                Params.Entity.DisplayUnapprovedTargets = false;
                IEnumerable<LookupActionSupplyTarget> tarGetList = null;
                // With no flag checked, the unfiltered result from the all-families query is kept
                // as it is.
                if (Params.IsDiseases || Params.IsOthers || Params.IsPests || Params.IsWeeds)
                {
                    if (Params.IsDiseases)
                    {
                        // A row is kept when the string form of its integer TargetKindId equals
                        // the data value that EnumHelper gives for the family. The four blocks
                        // append in the order Diseases, Others, Pests, Weeds, and the sort below
                        // then reorders the rows.
                        tarGetList = lookupResult.FindAll(item => item.TargetKindId.ToString() == EnumHelper.GetDataValue<TargetKinds>(TargetKinds.Diseases));
                        if (tarGetList != null)
                        {
                            finalResult.AddRange(tarGetList);
                        }
                    }
                    if (Params.IsOthers)
                    {
                        tarGetList = lookupResult.FindAll(item => item.TargetKindId.ToString() == EnumHelper.GetDataValue<TargetKinds>(TargetKinds.Others));
                        if (tarGetList != null)
                        {
                            finalResult.AddRange(tarGetList);
                        }
                    }
                    if (Params.IsPests)
                    {
                        tarGetList = lookupResult.FindAll(item => item.TargetKindId.ToString() == EnumHelper.GetDataValue<TargetKinds>(TargetKinds.Pests));
                        if (tarGetList != null)
                        {
                            finalResult.AddRange(tarGetList);
                        }
                    }
                    if (Params.IsWeeds)
                    {
                        tarGetList = lookupResult.FindAll(item => item.TargetKindId.ToString() == EnumHelper.GetDataValue<TargetKinds>(TargetKinds.Weeds));
                        if (tarGetList != null)
                        {
                            finalResult.AddRange(tarGetList);
                        }
                    }
                    if (finalResult != null)
                    {
                        // If flags are checked but no row matches any of them, lookupResult
                        // becomes an empty list here.
                        lookupResult = finalResult;
                    }
                }
            }
            // #58955 end

            if (result.HasViolations())
            {
                // This check follows the filtering, so the filtered list is built before
                // violations are handed to ThrowBusinessResult.
                this.ThrowBusinessResult(result);
            }

            if (lookupResult.Count > 0)
            {
                // Rows are sorted by kind name first and by target name within each kind. An empty
                // list is returned unsorted.
                lookupResult = lookupResult.OrderBy(item => item.TargetKindName).ThenBy(item => item.TargetName).ToList();
            }

            return lookupResult;
        }

        /// <summary>Return the string to put in the textBox when text-autocompletion is used</summary>
        protected override string ViewToText(LookupActionSupplyTargetView view)
        {
            // This target name is the text placed in the box when autocompletion picks a row.
            return view.Entity.TargetName;
        }

        /// <summary>Clear all the filters of the lookup</summary>
        public override void ClearFilters()
        {
            // With all four family flags false, the next LoadEntities queries every family.
            Params.CurrentTargetKindId = 0;
            Params.IsDiseases = false;
            Params.IsOthers = false;
            Params.IsPests = false;
            Params.IsWeeds = false;
            // 58955 start
            Params.DisplayUnapprovedTargets = false;
            //58955 end
        }

        /// <summary>Filtrage : le message d'erreur n'est affiché que si le texte à filtrer atteint la longueur minimale</summary>
        protected override IEnumerable<LookupActionSupplyTargetView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // For example, with a minimum length of 3, the criteria "ab" gives WithErrorMessage =
            // false and "abc" gives true. The base Filter then runs with these adjusted options.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }
    }
}
