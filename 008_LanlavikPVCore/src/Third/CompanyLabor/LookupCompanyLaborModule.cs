using System;
using System.Collections.Generic;

using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.CompanyLabor;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    /// <summary>
    ///  Cette classe permet de gérer la liste des tiers pour le lookup
    /// </summary>
    public class LookupCompanyLaborModule : LookupModuleBase<LookupCompanyLaborModule, LookupCompanyLabor, EntityViewBase<LookupCompanyLabor>, Guid, LookupCompanyLaborFilter, EntityViewBase<LookupCompanyLaborFilter>>
    {
        /// <summary>
        /// Starts as an empty list instead of null; the setter accepts whatever it is given, null
        /// included.
        /// </summary>
        private List<Guid> _companyLaborIds = new List<Guid>();

        /// <summary>
        /// Ids des tiers spécifiés.
        /// </summary>
        public List<Guid> CompanyLaborIds
        {
            get
            {
                return _companyLaborIds;
            }
            set
            {
                _companyLaborIds = value;
            }
        }

        /// <summary>
        /// Implémentation de la méthode KeyToEntity permettant de récupérer un entité depuis le dataProvider à partir d'une clé
        /// </summary>
        /// <param name="key">Clé à paraser</param>
        /// <returns>L'entité Third</returns>
        protected override LookupCompanyLabor KeyToEntity(Guid key)
        {
            // Resolves through the shared application-scoped provider, so keys of rows that are
            // hidden can still be turned back into entities.
            return InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Implémentation de la méthode LoadEntities permettant de récupérer les données.
        /// </summary>
        /// <returns>L'ensemble des entités Third</returns>
        protected override IEnumerable<LookupCompanyLabor> LoadEntities()
        {
            // Params.Entity must be a LookupCompanyLaborFilter, or the cast throws an
            // InvalidCastException.
            BusinessResult<IEnumerable<LookupCompanyLabor>> result = this.InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).GetEntities((LookupCompanyLaborFilter)Params.Entity);
            // Business errors are checked before Value is returned, so a failed load does not hand
            // back partial data silently.
            this.CheckBusinessResult(result);
            return result.Value;            
        }

        /// <summary>
        /// Implémentation de la méthode ViewToText permettant de convertir une vue Third en texte
        /// </summary>
        /// <param name="view">La vue Third à paraser</param>
        /// <returns>Nom du tiers concaténé au prénom</returns>
        protected override string ViewToText(EntityViewBase<LookupCompanyLabor> view)
        {
            // Shows "Name FirstName", e.g. "Martin Paul", and just the name when the first name is
            // null or empty, so there is no trailing space.
            if (!string.IsNullOrEmpty(((EntityViewBase<LookupCompanyLabor>)view).Entity.FirstName))
            {
                return ((EntityViewBase<LookupCompanyLabor>)view).Entity.Name + " " + ((EntityViewBase<LookupCompanyLabor>)view).Entity.FirstName;
            }
            else
            {
                return ((EntityViewBase<LookupCompanyLabor>)view).Entity.Name;
            }
        }
    }
}
