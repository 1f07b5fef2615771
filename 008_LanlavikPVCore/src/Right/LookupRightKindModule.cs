/*
 * Builds the list of right kinds a lookup offers, depending on the RightKinds value of the entity
 * held in Params. LoadEntities picks a fixed subset of RightKind members for each case. It turns
 * each member into a LookupRightKind through KeyToEntity, which sets the numeric Id, the enum key
 * and a localized Name from resources. ViewToText then shows that Name as the text of a selected
 * row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Module UI Lanlavik.Windows.Lookups.UICustomLookupModule
    /// </summary>
   
    public class LookupRightKindModule : UICustomLookupModule<LookupRightKindModule, LookupRightKind, RightKind, LookupRightKindFilter>
    {
        /// <summary>
        /// Convertit la clé du lookup en entité métier du lookup
        /// </summary>
        /// <param name="key">Clé du lookup</param>
        /// <returns>Retourne l'entité métier du lookup</returns>
        protected override LookupRightKind KeyToEntity(RightKind key)
        {
            // Id is the underlying integer of the enum member, converted with the invariant
            // culture so it does not depend on regional settings; Name is resolved from resources
            // for that same member.
            return new LookupRightKind
            {
                Id = Convert.ToInt32(key, CultureInfo.InvariantCulture),
                RightKind = key,
                Name = EnumHelper.GetResourceString<RightKind>(key)
            };

        }

        /// <summary>
        /// Charge la liste des entités nécessaires pour le lookup.
        /// </summary>
        /// <returns>Retourne la liste des entités du lookup</returns>
        protected override IEnumerable<LookupRightKind> LoadEntities()
        {
            // A new list is built on each call; if the RightKinds value matches no case below, it
            // is returned empty, since the switch has no default branch.
            List<LookupRightKind> result = new List<LookupRightKind>();
            switch (this.Params.Entity.RightKind)
            {
                // MasterDealer, Dealer, PartnerManager, Technician and Worker each yield the same
                // four entries in the order MasterDealerRight, DealerRight, TechnicianRight,
                // WorkerRight, which is the order the lookup receives them.
                case RightKinds.MasterDealer:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    result.Add(KeyToEntity(RightKind.DealerRight));
                    result.Add(KeyToEntity(RightKind.TechnicianRight));
                    result.Add(KeyToEntity(RightKind.WorkerRight));
                    break;
                case RightKinds.Dealer:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    result.Add(KeyToEntity(RightKind.DealerRight));
                    result.Add(KeyToEntity(RightKind.TechnicianRight));
                    result.Add(KeyToEntity(RightKind.WorkerRight));
                    break;
                // PVSUser and Partner yield only MasterDealerRight and DealerRight, in that order.
                case RightKinds.PVSUser:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    result.Add(KeyToEntity(RightKind.DealerRight));
                    break;
                // EngraftAdminUser yields a single entry, MasterDealerRight.
                case RightKinds.EngraftAdminUser:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    break;
                case RightKinds.Partner:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    result.Add(KeyToEntity(RightKind.DealerRight));
                    break;
                case RightKinds.PartnerManager:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    result.Add(KeyToEntity(RightKind.DealerRight));
                    result.Add(KeyToEntity(RightKind.TechnicianRight));
                    result.Add(KeyToEntity(RightKind.WorkerRight));
                    break;
                case RightKinds.Technician:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    result.Add(KeyToEntity(RightKind.DealerRight));
                    result.Add(KeyToEntity(RightKind.TechnicianRight));
                    result.Add(KeyToEntity(RightKind.WorkerRight));
                    break;
                case RightKinds.Worker:
                    result.Add(KeyToEntity(RightKind.MasterDealerRight));
                    result.Add(KeyToEntity(RightKind.DealerRight));
                    result.Add(KeyToEntity(RightKind.TechnicianRight));
                    result.Add(KeyToEntity(RightKind.WorkerRight));
                    break;

            }

            return result;
        }

        #region Methodes spécifiques

        protected override String ViewToText(Lanlavik.Windows.Data.EntityViewBase<Common.Right.LookupRightKind> view)
        {
            // Returns the Name set by KeyToEntity, so the displayed text is the resource string
            // rather than the enum member name.
            return view.Entity.Name;
        }

        #endregion
    }
}
