/*
 * Turns a violated foreign key on a Document's report link into a business violation, placed
 * either on the document's Reports path or, when there is no entity, on the result itself.
 */
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Report;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Printing.Document
{
	//----------------------------------------------------------------------------------
	/// <summary>
	/// Classe SqlDataExceptionHandlerDocument.
	/// </summary>
	public class SqlDataExceptionHandlerDocument : SqlDataExceptionHandler<Common.Printing.Document.Document>
	{
    #region Methods

		//------------------------------------------------------------------------------
		/// <inheritdoc />
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Printing.Document.Document entity, BusinessResult businessResult)
		{
			// Only this constraint is handled; any other foreign key leaves the result unchanged
			// by this override.
			if (err.ConstraintName == Document_Report.FK_Document_Report_Report_ReportId)
			{
				// Both branches add the same error kind, level and message key; only the place
				// differs.
				if (entity != null)
				{
					businessResult.EntitiesRef[entity]
						            .PropertiesRef["PlotCrop"] // names of the property path, as nameof(PlotCropPV.PlotCrop) gave them
						            .EntityChildRef[entity.Reports]
						            .PropertiesRef["Reports"]
						            .Violations
						            .Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Detected, "Core.Printing.Document.Message.DocumentDalFKReport");
				}
				else
				{
					// Without an entity there is no path to attach to, so the message goes to the
					// result's top-level violations.
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Detected, "Core.Printing.Document.Message.DocumentDalFKReport");
				}
			}
		}
		#endregion
	}
}
