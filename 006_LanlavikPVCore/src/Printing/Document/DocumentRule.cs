/*
 * Validates that a printing document carries all its required values. Each missing value adds one
 * Required error to a new BusinessResult, and every check runs even after an earlier one fails.
 * The caller gets the full list of problems in one pass and decides what to do by inspecting the
 * returned result.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;

namespace Lanlavik.PV.Core.Printing.Document
{
    public class DocumentRule
    {
        /// <summary>
        /// To check if mandatory fields are valued in document.
        /// </summary>
        /// <param name="document">The document to check</param>
        /// <returns>business result data</returns>
        public BusinessResult CheckDocumentRequiredFields(Common.Printing.Document.Document document)
        {
            // A null document is rejected here, before any errors are collected.
            // DocumentDescription itself is read below without a check, so it must be non-null.
            ParameterHelper.CheckNullParameter( document, "document" );

            var businessResult = new BusinessResult();
            // string.IsNullOrEmpty treats null and "" alike, so both give the Required error; a
            // name made only of spaces passes.
            if ( string.IsNullOrEmpty( document.DocumentDescription.Name ) )
            {
                businessResult.AddError( () => document.DocumentDescription.Name, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.Document.Message.DataNameRequired" );
            }
            if ( string.IsNullOrEmpty( document.DocumentDescription.Version ) )
            {
                businessResult.AddError( () => document.DocumentDescription.Version, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.Document.Message.DataVersionRequired" );
            }
            if ( document.DocumentDescription.PrintingDataKind == PrintingDataKind.None )
            {
                businessResult.AddError( () => document.DocumentDescription.PrintingDataKind, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.Document.Message.DataTypeRequired" );
            }
            if ( string.IsNullOrEmpty( document.DocumentDescription.Code ) )
            {
                businessResult.AddError( () => document.DocumentDescription.Code, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.Document.Message.DataCodeRequired" );
            }
            // A null Reports collection and an empty one both count as missing, so a document
            // needs at least one report.
            if ( document.Reports.IsNullOrEmpty() )
            {
                businessResult.AddError( () => document.Reports, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.Document.Message.DataReportRequired" );
            }
            // An id of 0 is taken as no document kind chosen, in the same way as
            // PrintingDataKind.None above.
            if ( document.DocumentDescription.DocumentKindId == 0)
            {
                businessResult.AddError( () => document.DocumentDescription.DocumentKindId,BusinessErrorKindsPV.FieldRef.Required,"Core.Printing.Document.Message.DataPrintingDataKindRequired" );
            }
            return businessResult;
        }
    }
}
