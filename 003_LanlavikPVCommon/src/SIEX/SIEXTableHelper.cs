#region Using

using System;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common.Entities;

#endregion

namespace Lanlavik.PV.Common.SIEX
{
	internal static class SIEXTableHelper
	{
		# region "TrackerResult"

		/// <summary>
		/// Retourne la structure des de l'objet DataTable typée SiexTrackingDataDetail 
		/// </summary>		
		internal static DataTable Create()
		{
			// The table is disposed if adding columns throws, so a half-built instance is never
			// leaked; on success the caller owns and disposes it.
			DataTable dataTable = new DataTable();

			try
			{
				dataTable.Locale = CultureInfo.InvariantCulture;

				dataTable.Columns.Add("ExportHistoryId", typeof(Guid));
				dataTable.Columns.Add("Id", typeof(Guid));
				dataTable.Columns.Add("DomainId", typeof(int));
				dataTable.Columns.Add("TrackerResultCodeDetailsId", typeof(int));
				dataTable.Columns.Add("Description", typeof(string));
			}
			catch
			{
				dataTable.Dispose();
				throw;
			}

			return dataTable;
		}
		#endregion

		#region "Common methods"

		/// <summary>
		/// Insere un enregistrement de type SiexTrackingDataDetail dans un DataTable représentant un tableau d'objets  SiexTrackingDataDetail
		/// </summary>
		/// <param name="siexTrackingDataDetail">L'enregistrement a insérer</param>
		internal static void Insert(DataTable dataTable, Guid exportHistoryId, SiexTrackingDataDetail siexTrackingDataDetail, 
			int trackerResultCodeDetailsId, int domainId)
		{
			//créé un nouvelle enregistrement dans la datatable
			DataRow row = dataTable.NewRow();
			row["ExportHistoryId"] = exportHistoryId;
			// Each result row gets a fresh id, so inserting the same details twice gives distinct
			// rows, not duplicates by key.
			row["Id"] = Guid.NewGuid();
			row["DomainId"] = domainId;
			row["TrackerResultCodeDetailsId"] = trackerResultCodeDetailsId;
			row["Description"] = siexTrackingDataDetail.Description;

			// ajoute l'enregistrement dans la table
			dataTable.Rows.Add(row);
		}
		#endregion
	}
}
