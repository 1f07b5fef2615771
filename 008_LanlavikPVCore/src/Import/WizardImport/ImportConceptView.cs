using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
    public partial class ImportConceptView : EntityViewBase<ImportConcept>
    {
        #region ConceptId


        /// <summary>
        /// Exposes the Concept enum as an int so XAML can bind to it.
        /// </summary>
        public static readonly ViewBase<ImportConcept>.ViewValueProperty<ImportConceptView, int> ConceptIdProperty = new ViewBase<ImportConcept>.ViewValueProperty<ImportConceptView, int>(nameof(ConceptId));

        /// <summary>
        /// Concept (l'Id sert pour le XAML).
        /// </summary>
        [DependOn(nameof(Concept))]
        public int ConceptId
        {
            // Read straight from Concept, which the setter also writes;
            // refresh comes from the DependOn on Concept.
            get { return (int)Concept; }
            set { SetValue(ConceptIdProperty, value); Concept = (Concept)value; }
        }
        #endregion ConceptId

        #region TransverseDataRight


        /// <summary>
        /// Droit d'accès aux données à la délimitation, à la récupération des informations sur l'unité associative
        /// </summary>
        [DependOn(nameof(ImportVariables) + "." + nameof(ListView<ImportVariableView>.CurrentPosition))]
        public RightType BOImportedDataAssoUnitColumnsRightType
        {
            get
            {
                // Without import variables (null or empty list) the concept needs only the general
                // import right; with at least one, it needs the shared parcel data right.
                if (ImportVariables.IsNullOrEmpty())
                    return RightsDB.sz_GESTION_IMPORT;
                return RightsDB.sz_GESTION_IMPORT_PARCELSTRANSV;
            }
        }
        #endregion TransverseDataRight
    }
}
