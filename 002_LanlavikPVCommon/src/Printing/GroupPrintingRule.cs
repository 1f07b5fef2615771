using System;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// Detecte si un document, un concept est editable en mode group
    /// </summary>
    public static class GroupPrintingRule
    {
        /// <summary>
        /// Type de Document du mode group
        /// </summary>
        /// <param name="documentKind">Le type de document</param>
        /// <returns>Vrai si le document est printable</returns>
        public static bool IsGroupPrintableDocumentKind(DocumentKinds documentKind) {
            // The rule lives in the IsGroupPrintableAttribute on the enum member; a member without
            // the attribute is not group printable.
            IsGroupPrintableAttribute grpPrintableAttr = EnumHelperPV.GetAttribute<IsGroupPrintableAttribute>(documentKind);
            return (grpPrintableAttr != null && grpPrintableAttr.IsGroupPrintable);
        }

        /// <summary>
        /// Indique si le concept est imprimable depuis le mode group
        /// </summary>
        /// <param name="reportConceptKind">Le type de concept non imprimable par le workflow, donc un modèle de document non workflow. ReportConceptKind </param>
        /// <returns>Vrai si le concept est imprimable depuis le mode group</returns>
        public static bool IsGroupPrintableConcept(ReportConceptKinds reportConceptKind) {
            // Same rule as for document kinds, read from the attribute on the concept enum member.
            IsGroupPrintableAttribute grpPrintableAttr = EnumHelperPV.GetAttribute<IsGroupPrintableAttribute>(reportConceptKind);
            return (grpPrintableAttr != null && grpPrintableAttr.IsGroupPrintable);
        }

    }
}
