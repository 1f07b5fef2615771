using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Représente un module attaché à un contrôle de sélection unique (combo) qui gère l'affichage d'un type de sol EDI.
    /// </summary>
    public class LookupEDISoilKindModule : UICustomLookupModule<LookupEDISoilKindModule, LookupEDISoilKind, int, LookupEDISoilKindFilter>
    {
        /// <summary>
        /// Charge les entités suivant les critères définis dans la propriété 'Params'.
        /// </summary>
        /// <returns>Liste des entités chargées.</returns>
        protected override IEnumerable<LookupEDISoilKind> LoadEntities()
        {
            // Load violations are turned into an exception, so the combo never shows a partial
            // list without reporting the error.
            BusinessResult loadResult;
            // Params.Entity is the filter shared with the data provider, so the cache equality
            // rules decide whether this call reaches the server.
            IEnumerable<LookupEDISoilKind> entities = InstanceFor<LookupEDISoilKindDataProvider>().GetEntities(Params.Entity, out loadResult);
            if (loadResult.HasViolations())
                ThrowBusinessResult(loadResult);
            return entities;
        }

        /// <summary>
        /// Retourne l'entité qui correspond à l'identifiant fourni en paramètre.
        /// </summary>
        /// <param name="key">Identifiant de l'entité recherchée.</param>
        /// <returns>Entité correspondant à l'identifiant, null si non trouvé.</returns>
        protected override LookupEDISoilKind KeyToEntity(int key)
        {
            return InstanceFor<LookupEDISoilKindDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Retourne sous forme de texte la représentation de la vue.
        /// </summary>
        /// <param name="view">Vue associée à l'objet source.</param>
        /// <returns>Descriptif de la vue.</returns>
        protected override String ViewToText(EntityViewBase<LookupEDISoilKind> view)
        {
            // The displayed text is the name alone, so two entries with the same name look
            // identical in the combo.
            return view.Entity.Name;
        }

        /// <summary>
        /// Retourne la liste des vues filtrées à partir des paramètres de l'interrogation.
        /// </summary>
        /// <param name="param">Paramètres qui définissent les critères d'interrogation.</param>
        /// <param name="options">Options associées à l'interrogation.</param>
        /// <param name="autocompletion">En sortie, texte à placer automatiquement dans le contrôle associé.</param>
        /// <returns>Liste des vues filtrées.</returns>
        protected override IEnumerable<EntityViewBase<LookupEDISoilKind>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // The error message appears only once the typed text reaches the minimum filter
            // length. For example, with a minimum of 3, typing "ab" shows no error, while "abc"
            // with no match does.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }
    }
}
